/*
 * Tests ValsaLio's report runs. Each test stores a report row through TestService, then runs it
 * either by a service tick or by a direct GenerateReport call. The output is read back from the
 * temp folder, the mail folder, the console or the event log. ReportDocument here renders a report
 * as text, so the record selection and subtitle formulas ValsaLio builds can be compared as
 * strings. The last test starts the built service under mono-service and checks that it exits for
 * restart at its reset time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ValsaLio.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// GetTempPath ends in a separator, so Temp plus a name is a file in that folder.
        /// </summary>
        private static readonly string Temp = Path.GetTempPath();

        [Fact]
        public void ToFileExportsTheFormulaBuiltFromTheRow()
        {
            var service = TestService.Started();
            TestService.AddReport("Report", "Sales.rpt", ("FileType", "Csv"), ("AStartDate", new DateTime(2026, 1, 5)), ("AEndDate", new DateTime(2026, 2, 3)),
                ("DateField", "Report.PrintTime"), ("Field1", "Report.DayOfMonth"), ("AStartRange1", "1"), ("AEndRange1", "15"),
                ("Field2", "Vend.MyNo"), ("AStartRange2", "V1"), ("AEndRange2", "V9"));
            File.Delete(Temp + "Sales.csv");

            service.Tick();

            // The Csv export uses a comma separator and a quote delimiter, so each label and value
            // is quoted and inner quotes are doubled. For example, <> "" becomes <> """", and the
            // subtitle "From 01/05/2026 to 02/03/2026" gains a second quote at each end. The dates
            // 2026-01-05 and 2026-02-03 appear as DateTime(2026,1,5, 0, 0, 0) and
            // DateTime(2026,2,3, 0, 0, 0).
            Assert.Equal("\"Report\",\"..\\..\\..\\..\\stubs\\Reports\\Sales.rpt\"\n\"Server\",\"127.0.0.1,14330\"\n\"Database\",\"dralanix\"\n\"Parameter name\",\"Test Co\"\n" +
                "\"Record selection formula\",\"{Vend.Name} <> \"\"\"\" and {Report.PrintTime} in Date(DateTime(2026,1,5, 0, 0, 0)) to Date(DateTime(2026,2,3, 0, 0, 0))" +
                " and {Report.DayOfMonth} >= 1 and { Report.DayOfMonth} <= 15 and {Vend.MyNo} >= 'V1' and { Vend.MyNo} <= 'V9'\"\n" +
                "\"Formula subtitle\",\"\"\"From 01/05/2026 to 02/03/2026\"\"\"\n", File.ReadAllText(Temp + "Sales.csv"));
        }

        /// <summary>
        /// Each ADateRange value overrides the stored AStartDate of 2001. A value of 1 gives today
        /// to today, and 2 gives yesterday to yesterday. A value of 3 gives seven days back to
        /// yesterday, and 4 gives thirty days back to today.
        /// </summary>
        [Theory]
        [InlineData(1, 0, 0)]
        [InlineData(2, -1, -1)]
        [InlineData(3, -7, -1)]
        [InlineData(4, -30, 0)]
        public void DateRangesSetTheDatesAlone(int dateRange, int startDays, int endDays)
        {
            TestService.Started();
            TestService.AddReport("Custom", "Stock.rpt", ("ADateRange", dateRange), ("DateField", "Custom.PrintTime"), ("AStartDate", new DateTime(2001, 1, 1)));
            new ConnectionInfo().RptFile = "Stock.rpt";

            new ReportGenerationThread().GenerateReport("Stock.rpt", true, "Tests");

            DateTime start = DateTime.Today.AddDays(startDays), end = DateTime.Today.AddDays(endDays);
            string text = File.ReadAllText(Temp + "Stock.txt");
            Assert.Contains("Record selection formula: {Custom.PrintTime} in Date(DateTime(" + start.Year + "," + start.Month + "," + start.Day + ", 0, 0, 0)) to Date(DateTime("
                + end.Year + "," + end.Month + "," + end.Day + ", 0, 0, 0))" + Environment.NewLine, text);
            // The subtitle uses the current culture's short date, while the formula writes year,
            // month and day as plain numbers.
            Assert.Contains("Formula subtitle: \"From " + start.ToShortDateString() + " to " + end.ToShortDateString() + "\"", text);
        }

        [Fact]
        public void OneStoredDateLeavesTheDateFilterOut()
        {
            TestService.Started();
            TestService.AddReport("Custom", "Stock.rpt", ("DateField", "Custom.PrintTime"), ("AStartDate", new DateTime(2026, 1, 5)));
            new ConnectionInfo().RptFile = "Stock.rpt";
            File.Delete(Temp + "Stock.txt");

            new ReportGenerationThread().GenerateReport("Stock.rpt", true, "Tests");

            // A start date with no end date writes no date filter. The formula is then empty and
            // renders as the label and ": " directly before the line break.
            Assert.Contains("Record selection formula: " + Environment.NewLine, File.ReadAllText(Temp + "Stock.txt"));
        }

        [Fact]
        public void ReportRunReturnsItsConnections()
        {
            TestService.Started();
            TestService.AddReport("Custom", "Stock.rpt");
            var info = new ConnectionInfo();
            string pooled = info.ConnString;
            // This allows a pool of one connection with a five-second connect timeout. If the run
            // held a connection open while opening another, that open would wait on the pool, time
            // out and leave no Stock.txt.
            info.ConnString = pooled + ";Max Pool Size=1;Connect Timeout=5";
            info.RptFile = "Stock.rpt";
            File.Delete(Temp + "Stock.txt");
            try
            {
                new ReportGenerationThread().GenerateReport("Stock.rpt", true, "Tests");
            }
            finally
            {
                info.ConnString = pooled;
            }
            Assert.True(File.Exists(Temp + "Stock.txt"));
        }

        /// <summary>
        /// The extension is appended to FileName. Unknown gets none, so the file is named exactly
        /// StockUnknown.
        /// </summary>
        [Theory]
        [InlineData("PDF", ".pdf")]
        [InlineData("Text", ".txt")]
        [InlineData("ExcelXLS", ".xls")]
        [InlineData("WordForWindows", ".doc")]
        [InlineData("XML", ".xml")]
        [InlineData("Unknown", "")]
        public void FileTypeGivesTheExtension(string fileType, string extension)
        {
            TestService.Started();
            TestService.AddReport("Custom", "Stock.rpt", ("FileType", fileType), ("FileName", Temp + "Stock" + fileType));
            new ConnectionInfo().RptFile = "Stock.rpt";
            File.Delete(Temp + "Stock" + fileType + extension);

            new ReportGenerationThread().GenerateReport("Stock.rpt", true, "Tests");

            Assert.True(File.Exists(Temp + "Stock" + fileType + extension));
        }

        /// <summary>
        /// The file is kept when WritePaths gets "1" or ToFile is set; otherwise none is left after
        /// mailing.
        /// </summary>
        [Theory]
        [InlineData("0", false, false)]
        [InlineData("1", false, true)]
        [InlineData("0", true, true)]
        public void ToEmailMailsEachVendorOrUserAddress(string keepReports, bool toFile, bool kept)
        {
            var service = TestService.Started();
            TestService.WritePaths(keepReports);
            // V1 matches a vendor, so its EMail is split on ';' with empty entries skipped, which
            // gives the vendor and buyer addresses and leaves user-v1 unmailed. ADMIN has no
            // vendor row, so its MyUser address is used, making three mails in all.
            TestService.Run("INSERT INTO Vend (MyNo, EMail) VALUES ('V1', 'vendor@example.test;;buyer@example.test;')");
            TestService.Run("INSERT INTO MyUser (MyUser, EMail) VALUES ('V1', 'user-v1@example.test'), ('ADMIN', 'admin@example.test')");
            TestService.AddReport("Report", "Sales.rpt", ("ToFile", toFile), ("ToEmail", true), ("EmailAddress", "V1,ADMIN"), ("FileName", Temp + "Mailed"));
            File.Delete(Temp + "Mailed.txt");
            Directory.CreateDirectory(TestService.MailDir);
            var before = Directory.GetFiles(TestService.MailDir);

            service.Tick();

            var mails = Directory.GetFiles(TestService.MailDir).Except(before).Select(File.ReadAllText).ToList();
            Assert.Equal(new[] { "admin@example.test", "buyer@example.test", "vendor@example.test" },
                mails.Select(m => m.Split('\n').First(l => l.StartsWith("To: ")).Substring(4).Trim()).OrderBy(a => a));
            Assert.All(mails, m => Assert.Contains("Subject: Dralanix Automated Report - Tests:Test report", m));
            Assert.All(mails, m => Assert.Contains("filename=Mailed.txt", m));
            Assert.Equal(kept, File.Exists(Temp + "Mailed.txt"));
        }

        [Fact]
        public void ToPrintWritesTheReportToThePrinter()
        {
            var service = TestService.Started();
            TestService.AddReport("Report", "Sales.rpt", ("ToFile", false), ("ToPrint", true));
            var output = new StringWriter();
            var console = Console.Out;
            // The printer writes to standard output, which is captured here. "(default)" shows
            // that ValsaLio left PrinterName empty, since null would print "Printer :".
            Console.SetOut(output);
            try
            {
                service.Tick();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.StartsWith("Printer (default):" + Environment.NewLine + "Report: ..\\..\\..\\..\\stubs\\Reports\\Sales.rpt", output.ToString());
        }

        /// <summary>
        /// Missing.rpt fails on load because the file is missing, and a Field1 with no table part
        /// fails with an index error. Either way the second report, in group Next, must still write
        /// Sales.txt.
        /// </summary>
        [Theory]
        [InlineData("Missing.rpt", "Report.DayOfMonth", "Missing.rpt failed. Message: Could not find file")]
        [InlineData("Sales.rpt", "DayOfMonth", "Sales.rpt failed. Message: Index was outside the bounds of the array.")]
        public void FailingReportIsLoggedAndTheNextStillRuns(string name, string field1, string message)
        {
            var service = TestService.Started();
            TestService.AddReport("Report", name, ("Field1", field1), ("FileName", Temp + "Failing"));
            TestService.AddReport("Report", "Sales.rpt", ("MyGroup", "Next"));
            File.Delete(Temp + "Sales.txt");
            var before = TestService.EventFiles();

            service.Tick();

            Assert.Contains(TestService.Events(before), m => m.StartsWith(message));
            Assert.True(File.Exists(Temp + "Sales.txt"));
        }

        [Fact]
        public void ServiceExitsForRestartAtResetTime()
        {
            string dir = Path.Combine(Temp, "ValsaLioRestart");
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
            while (DateTime.Now.Second < 5 || DateTime.Now.Second > 45) Thread.Sleep(1000);
            // The reset minute is written as HH:mm one minute ahead. After the wait above, it is
            // 15 to 55 seconds away: at 10:30:20, for example, the reset is 10:31, 40 seconds off
            // and well within the two-minute wait.
            TestService.WritePaths("0", DateTime.Now.AddMinutes(1).ToString("HH:mm"), dir);
            // mono-service keeps this lock file, and one left by an earlier run could stop it
            // starting.
            File.Delete(Path.Combine(dir, "lock"));
            var before = TestService.EventFiles();

            var start = new ProcessStartInfo("mono-service", "--debug -d:" + dir + " -l:" + dir + "/lock " + dir + "/ValsaLio.exe") { UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(120000));
                // Exit code 1 marks the restart exit, and the log must show only the start and
                // shutdown messages.
                Assert.Equal(1, process.ExitCode);
            }
            Assert.Equal(new[] { "ValsaLio Service Started.", "Service is shutting down for restart." }, TestService.Events(before));
        }
    }
}
