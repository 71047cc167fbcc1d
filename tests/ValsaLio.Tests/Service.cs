/*
 * Tests run the report service in-process. They call its start, stop and timer handler directly,
 * and they set up its database rows, its Paths.ini and its working folder first. Started clears
 * the tables, writes one Company row and Paths.ini, and then starts the service with its timer
 * stopped, so reports run only when a test calls Tick. Run opens a new connection for each
 * statement. EventFiles and Events compare snapshots of the event-log folder to read the messages
 * logged after a given point.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValsaLio.Tests
{
    /// <summary>The service as the service host runs it, with its tick called at once.</summary>
    public class TestService : ValsaLio
    {
        /// <summary>
        /// Found once, by walking up from the test binaries until the solution file appears; the
        /// working folder and the mail folder are both built from it.
        /// </summary>
        public static readonly string Root = FindRoot();
        public static readonly string MailDir = Path.Combine(Root, ".run", "mail", "new");

        /// <summary>The registry's Reports and Custom folders are relative to the service's working folder, its exe's.</summary>
        public TestService() => Directory.SetCurrentDirectory(Path.Combine(Root, "ValsaLio", "bin", "Debug", "net48"));

        public void Start()
        {
            // OnStart may start the report timer, so it is stopped right away; the null check
            // covers a start that leaves the timer unset.
            OnStart(new string[0]);
            timerCheckReports?.Stop();
        }

        public void Stop() => OnStop();

        public void Tick()
        {
            // OnElapsedTime is private, so it is reached through reflection with a null sender and
            // null event args, and the timer is stopped again after the call, leaving ticks to
            // explicit Tick calls.
            typeof(ValsaLio).GetMethod("OnElapsedTime", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(this, new object[] { null, null });
            timerCheckReports.Stop();
        }

        /// <summary>A started service, the tables emptied and one Company row that names this machine.</summary>
        public static TestService Started(string designComp = null, string name = "Test Co", bool autoReportsOff = false)
        {
            var service = new TestService();
            // Clears all five tables so rows from earlier tests cannot be picked up; the Company
            // row written next is then the only one.
            Run("DELETE FROM Report; DELETE FROM Custom; DELETE FROM Company; DELETE FROM Vend; DELETE FROM MyUser");
            // @Off feeds both SSL and AutoReportsOff. The design computer defaults to this
            // machine's name, which is the case where reports run.
            Run("INSERT INTO Company (Name, DesignComp, SMTPServer, SMTPUserID, EmailPassword, SMTPFromAddress, SMTPPort, SSL, AutoReportsOff) " +
                "VALUES (@Name, @DesignComp, '127.0.0.1', 'reports', 'secret', 'reports@dralanix.test', 2525, @Off, @Off)",
                ("@Name", name), ("@DesignComp", designComp ?? Environment.MachineName), ("@Off", autoReportsOff));
            WritePaths("0");
            service.Start();
            return service;
        }

        /// <summary>Paths.ini beside the exe, its reset time half an hour away.</summary>
        public static void WritePaths(string keepReports, string resetTime = null, string dir = null)
        {
            // Without a reset time the default is now plus 30 minutes, as HH:mm; at 14:45 it
            // writes 15:15.
            File.WriteAllText(Path.Combine(dir ?? AppDomain.CurrentDomain.BaseDirectory, "Paths.ini"),
                "[AutoReports]\nkeepReports=" + keepReports + "\nresetTime=" + (resetTime ?? DateTime.Now.AddMinutes(30).ToString("HH:mm")) + "\n");
        }

        /// <summary>A report row due this minute every day, with the given columns over the defaults.</summary>
        public static void AddReport(string table, string name, params (string Column, object Value)[] columns)
        {
            // FileName drops ".rpt", so "Sales.rpt" becomes Sales in the temp folder, and the
            // tests then look for Sales.txt there.
            var values = new Dictionary<string, object>
            {
                ["Name"] = name, ["MyGroup"] = "Tests", ["Description"] = "Test report", ["Daily"] = true,
                ["PrintTime"] = DateTime.Now, ["ADateRange"] = 0, ["ToFile"] = true,
                ["FileName"] = Path.Combine(Path.GetTempPath(), name.Replace(".rpt", "")), ["FileType"] = "Text",
            };
            // A column that is also a default replaces the default value, and any other column is
            // added.
            foreach (var column in columns) values[column.Column] = column.Value;
            // Column names go straight into the SQL text, so they must be real columns of the
            // table; the values travel as parameters named "@" plus the column.
            Run("INSERT INTO " + table + " (" + string.Join(", ", values.Keys) + ") VALUES (" + string.Join(", ", values.Keys.Select(k => "@" + k)) + ")",
                values.Select(v => ("@" + v.Key, v.Value)).ToArray());
        }

        public static object Run(string sql, params (string Name, object Value)[] parameters)
        {
            using (var connection = new SqlConnection(new ConnectionInfo().ConnString))
            using (var command = new SqlCommand(sql, connection))
            {
                foreach (var parameter in parameters) command.Parameters.AddWithValue(parameter.Name, parameter.Value);
                connection.Open();
                // ExecuteScalar gives the first column of the first row, which COUNT and
                // single-value queries need; for statements that return no rows it gives null.
                return command.ExecuteScalar();
            }
        }

        public static HashSet<string> EventFiles()
        {
            // The variable must be set. Its first six characters are cut off by length as the
            // "local:" prefix, and the rest is the log folder.
            string dir = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length);
            return new HashSet<string>(Directory.Exists(dir) ? Directory.GetFiles(dir, "*.log", SearchOption.AllDirectories) : new string[0]);
        }

        /// <summary>The messages of the event-log entries written after the given snapshot, oldest first.</summary>
        public static List<string> Events(HashSet<string> before)
        {
            // File names must parse as integers or int.Parse throws. The name breaks ties between
            // files with the same write time.
            return EventFiles().Where(f => !before.Contains(f))
                .OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => int.Parse(Path.GetFileNameWithoutExtension(f)))
                .Select(f => File.ReadAllText(f).Split(new[] { "ReplacementStrings: 1\n" }, StringSplitOptions.None).Last().Trim().TrimEnd('\0'))
                .ToList();
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Dralanix.sln"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }
}
