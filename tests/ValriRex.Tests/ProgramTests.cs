/*
 * Runs ValriRex's entry point inside the test process and records each window it opens as one line
 * of text. Run first seeds the Company and Report tables, clears ConnectionInfo's static fields
 * and moves into the program's output folder. It then writes Report.xml beside the running
 * executable and invokes Main on an STA thread. An Application.Idle handler describes the newest
 * form and closes it, so viewers and message boxes both end and Main returns. Parallel runs are
 * off for the assembly because the tests share the database, the current folder, Report.xml and
 * those static fields.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValriRex.Tests
{
    public class ProgramTests
    {
        private const string ConnString = "Data Source=127.0.0.1,14330;Initial Catalog=dralanix;User ID=dralanix;Password=Valsa2026";
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
        private static readonly string MailDir = Path.Combine(Root, ".run", "mail", "new");

        [Fact]
        public void ShowsTheReportWithTheFormulaFromReportXml()
        {
            var windows = Run(ReportXml("0"));

            // Batch 0 gives exactly one viewer window. The .rpt path is four levels up from
            // ValriRex/bin/Debug/net48, so it lands in the root's stubs folder. The dates
            // 11/02/2026 and 11/30/2026 become DateTime(2026,11,2, 0, 0, 0) and
            // DateTime(2026,11,30, 0, 0, 0) on the Report row's DateField. The ranges 1 to 15 and
            // V1 to V9 apply to its Field1 and Field2.
            Assert.Equal(new[] { "ValroTia: Report: ..\\..\\..\\..\\stubs\\Reports\\Sales.rpt\nServer: 127.0.0.1,14330\nDatabase: dralanix\nParameter name: Viewer Co\n" +
                "Record selection formula: {Vend.Name} <> \"\" and {Report.PrintTime} in Date(DateTime(2026,11,2, 0, 0, 0)) to Date(DateTime(2026,11,30, 0, 0, 0))" +
                " and {Report.DayOfMonth} >= 1 and { Report.DayOfMonth} <= 15 and {Vend.MyNo} >= 'V1' and { Vend.MyNo} <= 'V9'\n" +
                "Formula subtitle: \"From 11/02/2026 to 11/30/2026\"\n" }, windows);
        }

        [Theory]
        [InlineData("<Subject>Batch of sales</Subject>", "Error: Object reference not set to an instance of an object")]
        [InlineData(null, "Error: Could not find file")]
        public void ReportXmlErrorIsShownThenTheWindowOpens(string tag, string message)
        {
            // Passing null deletes Report.xml and gives a file-not-found error, while dropping the
            // Subject tag gives a null reference. In both cases an error box comes first and the
            // viewer still opens last.
            var windows = Run(tag == null ? null : ReportXml("0").Replace(tag, ""));

            // A message box is recorded as its title, ": " and msgbox_text, so its title here is
            // "Dralanix Error" and its text begins with "Error:".
            Assert.StartsWith("Dralanix Error: " + message, windows.First());
            Assert.StartsWith("ValroTia: ", windows.Last());
        }

        [Fact]
        public void BatchMailsThePdfAndClosesTheWindow()
        {
            Directory.CreateDirectory(MailDir);
            var before = Directory.GetFiles(MailDir);

            var windows = Run(ReportXml("1"));

            var mails = Directory.GetFiles(MailDir).Except(before).Select(File.ReadAllText).ToList();
            Assert.Empty(windows);
            // The Email value holds two addresses split on ';', one mail each, and each mail's
            // recipient is read from its To: header line.
            Assert.Equal(new[] { "a@example.test", "b@example.test" }, mails.Select(m => m.Split('\n').First(l => l.StartsWith("To: ")).Substring(4).Trim()).OrderBy(a => a));
            Assert.All(mails, m => Assert.Contains("Subject: Batch of sales", m));
            Assert.All(mails, m => Assert.Contains("filename=Sales.pdf", m));
        }

        private static string ReportXml(string batch)
        {
            return "<Report><ReportInfo><Batch>" + batch + "</Batch><Rptfile>Sales.rpt</Rptfile><MyGroup>Sales</MyGroup>" +
                "<StartDt>11/02/2026</StartDt><EndDt>11/30/2026</EndDt><StartRg1>1</StartRg1><EndRg1>15</EndRg1><StartRg2>V1</StartRg2><EndRg2>V9</EndRg2>" +
                "<Task>7</Task><Supplier>V1</Supplier><Email>a@example.test;b@example.test</Email><Subject>Batch of sales</Subject></ReportInfo></Report>";
        }

        /// <summary>
        /// Starts ValriRex's Main as a new process would, with the given Report.xml beside the
        /// running executable (none for null). Each window it opens is described, then closed, so
        /// that no message box blocks.
        /// </summary>
        private static List<string> Run(string reportXml)
        {
            Sql("DELETE FROM Report; DELETE FROM Company");
            Sql("INSERT INTO Company (Name, SMTPServer, SMTPUserID, EmailPassword, SMTPFromAddress, SMTPPort, SSL) VALUES ('Viewer Co', '127.0.0.1', 'reports', 'secret', 'reports@dralanix.test', 2525, 0)");
            Sql("INSERT INTO Report (Name, MyGroup, DateField, Field1, Field2) VALUES ('Sales.rpt', 'Sales', 'Report.PrintTime', 'Report.DayOfMonth', 'Vend.MyNo')");
            // Puts every static field of ConnectionInfo back to its type's default, so values from
            // an earlier Main in this process do not carry into this run.
            foreach (FieldInfo field in typeof(ConnectionInfo).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            // The registry's Reports folder is relative to the program's own folder, where it starts.
            Directory.SetCurrentDirectory(Path.Combine(Root, "ValriRex", "bin", "Debug", "net48"));
            string xml = Path.Combine(Application.StartupPath, "Report.xml");
            if (reportXml == null) File.Delete(xml); else File.WriteAllText(xml, reportXml);

            var windows = new List<string>();
            var seen = new HashSet<Form>();
            var thread = new Thread(() =>
            {
                Application.Idle += (sender, e) =>
                {
                    // Idle fires each time the message loop empties. The last open form is the
                    // newest one, and seen stops a form from being recorded twice while its close
                    // is still pending.
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault();
                    if (top == null || !seen.Add(top)) return;
                    var viewer = top.Controls.OfType<CrystalDecisions.Windows.Forms.CrystalReportViewer>().FirstOrDefault();
                    var message = top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    windows.Add(viewer != null ? "ValroTia: " + viewer.Text.Replace(Environment.NewLine, "\n") : top.Text + ": " + message?.GetValue(top));
                    // Closing through BeginInvoke runs after this handler returns, so a modal
                    // dialog's loop ends and Main carries on.
                    top.BeginInvoke(new Action(top.Close));
                };
                typeof(ValroTia).Assembly.EntryPoint.Invoke(null, null);
            });
            // Windows Forms and its dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Main must return within 60 seconds, or the test fails.
            Assert.True(thread.Join(60000));
            File.Delete(xml);
            return windows;
        }

        private static void Sql(string sql)
        {
            using (var connection = new SqlConnection(ConnString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
