/*
 * The xUnit tests drive the service through TestService and check what it leaves behind: event-log
 * messages, rows in the Version table and report files in the temp folder. Each report test starts
 * from Started and old output files are deleted first, so an existing file can only come from the
 * Tick under test. Because they share one database, these files and the process working folder,
 * the assembly turns off parallel test runs.
 */
using System;
using System.Collections;
using System.IO;
using Xunit;

namespace ValsaLio.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void InstallLogsThatTheServiceCouldNotBeStarted()
        {
            var before = TestService.EventFiles();
            var installer = new ProjectInstaller();
            // Install gets a new context and an empty state dictionary; the test only checks what
            // it logs.
            installer.Context = new System.Configuration.Install.InstallContext();
            installer.Install(new Hashtable());
            Assert.Contains(TestService.Events(before), m => m.StartsWith("The service could not be started."));
        }

        [Fact]
        public void StartRecordsThisMachineOnceAndStopIsLogged()
        {
            // Built only for its constructor, which sets the working folder before the Version
            // table is cleared.
            new TestService();
            TestService.Run("DELETE FROM Version");
            var before = TestService.EventFiles();

            var service = new TestService();
            service.Start();
            Assert.Equal(1, TestService.Run("SELECT COUNT(*) FROM Version WHERE Program = 'ValsaLio' AND ComputerName = @Name", ("@Name", Environment.MachineName)));
            // Backdating LastStartup lets the check below show that the second Start updated the
            // existing row, while the count stays at one.
            TestService.Run("UPDATE Version SET LastStartup = @Old", ("@Old", new DateTime(2001, 1, 1)));
            service.Start();
            service.Stop();

            Assert.Equal(1, TestService.Run("SELECT COUNT(*) FROM Version"));
            Assert.True((DateTime)TestService.Run("SELECT LastStartup FROM Version") > DateTime.Now.AddMinutes(-1));
            // Both starts and the stop are logged, in that order, and nothing else is logged after
            // the snapshot.
            Assert.Equal(new[] { "ValsaLio Service Started.", "ValsaLio Service Started.", "ValsaLio Service Stopped." }, TestService.Events(before));
        }

        [Fact]
        public void TickRunsTheReportDueThisMinute()
        {
            var service = TestService.Started();
            TestService.AddReport("Report", "Sales.rpt");
            // This second row has the same report name but a different group, a print time five
            // minutes later and its own output file, so only the row due now may write.
            TestService.AddReport("Report", "Sales.rpt", ("MyGroup", "Later"), ("PrintTime", DateTime.Now.AddMinutes(5)), ("FileName", Path.GetTempPath() + "Later"));
            File.Delete(Path.GetTempPath() + "Sales.txt");
            File.Delete(Path.GetTempPath() + "Later.txt");

            service.Tick();

            // The working folder is ValsaLio\bin\Debug\net48, so four ".." steps lead back to the
            // root, where the report resolves under stubs\Reports.
            Assert.Contains("Report: ..\\..\\..\\..\\stubs\\Reports\\Sales.rpt", File.ReadAllText(Path.GetTempPath() + "Sales.txt"));
            Assert.False(File.Exists(Path.GetTempPath() + "Later.txt"));
        }

        [Fact]
        public void CustomRunsBesideTheReportDue()
        {
            var service = TestService.Started();
            TestService.AddReport("Report", "Sales.rpt");
            TestService.AddReport("Custom", "Stock.rpt");
            File.Delete(Path.GetTempPath() + "Sales.txt");
            File.Delete(Path.GetTempPath() + "Stock.txt");

            service.Tick();

            Assert.True(File.Exists(Path.GetTempPath() + "Sales.txt"));
            // Reports from the Custom table resolve under the Custom folder.
            Assert.Contains("Report: ..\\..\\..\\..\\stubs\\Custom\\Stock.rpt", File.ReadAllText(Path.GetTempPath() + "Stock.txt"));
        }

        [Theory]
        [InlineData("Weekly", "DayOfWeek")]
        [InlineData("Monthly", "DayOfMonth")]
        public void WeeklyAndMonthlyRunOnTheirDayOnly(string schedule, string dayColumn)
        {
            // Weekly days count from 1, with Sunday at 1. A Tuesday gives 3, and the other row
            // then gets 3 % 7 + 1 = 4.
            int today = schedule == "Weekly" ? (int)DateTime.Now.DayOfWeek + 1 : DateTime.Now.Day;
            var service = TestService.Started();
            TestService.AddReport("Report", "Sales.rpt", ("Daily", false), (schedule, true), (dayColumn, today));
            // today % 7 + 1 lies between 1 and 7 and never equals today. For example, the 7th
            // gives 1 and the 31st gives 4.
            TestService.AddReport("Report", "Sales.rpt", ("MyGroup", "Other day"), ("Daily", false), (schedule, true), (dayColumn, today % 7 + 1),
                ("FileName", Path.GetTempPath() + "OtherDay"));
            File.Delete(Path.GetTempPath() + "Sales.txt");
            File.Delete(Path.GetTempPath() + "OtherDay.txt");

            service.Tick();

            Assert.True(File.Exists(Path.GetTempPath() + "Sales.txt"));
            Assert.False(File.Exists(Path.GetTempPath() + "OtherDay.txt"));
        }

        [Theory]
        [InlineData("another-machine", "Test Co", false, false)]
        [InlineData(null, "Test Co", true, false)]
        [InlineData("$DralanixNet", "Sample Site Customer", false, true)]
        public void ReportsRunOnTheDesignMachineUnlessTurnedOff(string designComp, string company, bool off, bool runs)
        {
            // The rows are another design machine (no run), this machine with reports turned off
            // (no run), and a design value with a company name that runs although the value is not
            // this machine's name.
            var service = TestService.Started(designComp, company, off);
            TestService.AddReport("Report", "Sales.rpt");
            File.Delete(Path.GetTempPath() + "Sales.txt");
            service.Tick();
            Assert.Equal(runs, File.Exists(Path.GetTempPath() + "Sales.txt"));
        }

        [Fact]
        public void DatabaseErrorIsLogged()
        {
            var service = TestService.Started();
            var info = new ConnectionInfo();
            string good = info.ConnString;
            // The password is restored in finally, so later tests and Run can connect again even
            // if Tick throws.
            info.ConnString = good.Replace("Password=" + info.DbPassword, "Password=wrong");
            var before = TestService.EventFiles();
            try
            {
                service.Tick();
            }
            finally
            {
                info.ConnString = good;
            }
            // The login failure reaches the event log, which shows that the tick reports the error
            // rather than leaving it only as an exception.
            Assert.Contains(TestService.Events(before), m => m.Contains("failed. Message: Login failed for user 'dralanix'."));
        }
    }
}
