/*
 * Runs as a Windows service that finds scheduled reports due in the current minute and passes each
 * one to ReportGenerationThread. The constructor reads registry settings into the shared
 * ConnectionInfo storage and builds the connection string, and InitializeComponent sets up the
 * event log. OnStart records this machine's version row and starts a one-minute timer. Each tick
 * stops the timer and reads Paths.ini, which can make the process exit at a set minute. It then
 * loads Company settings and, only if this machine is the designated one, queries the daily,
 * weekly and monthly schedules in both the Report and Custom tables. The finally block restarts
 * the timer unless the process has exited.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using Microsoft.Win32;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using CrystalDecisions.Shared;
using System.Net.Mail;
using System.Drawing;

namespace ValsaLio
{
    /// <summary>
    /// Derives from ServiceBase, so the service host calls OnStart and OnStop; scheduling state
    /// lives in ConnectionInfo's static fields and in the single timer field.
    /// </summary>
    public class ValsaLio : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Writes to the custom log named in InitializeComponent; it stays null until the
        /// constructor calls that method, so OnStart and OnStop depend on construction having
        /// finished.
        /// </summary>
        public System.Diagnostics.EventLog AutoReportsLog;
        
        
        /// <summary>
        /// Win32 INI reader: copies the key's value, or the given default when the key is absent,
        /// into the StringBuilder, truncated to fit nSize characters including the terminator.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFilePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint WritePrivateProfileString(string lpAppName, string lpKeyName, string lpValue, string lpFilePath);

        [DllImport("kernel32.dll")]
        private static extern uint GetSystemDefaultLCID();
        /// <summary>
        /// The LCType that makes GetLocaleInfo return a locale's default ANSI code page as decimal
        /// text.
        /// </summary>
        public const int LOCALE_IDEFAULTANSICODEPAGE = 0x00001004; 
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int GetLocaleInfo(uint Locale, uint LCType, [Out] StringBuilder lpLCData, int cchData);

        /// <summary>
        /// Created in OnStart with a 60000 ms interval; the tick handler stops it first and
        /// restarts it at the end, so the next minute is counted from when a check finishes.
        /// </summary>
        protected System.Timers.Timer timerCheckReports;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Reads the database location and credentials from the registry and stores them and the
        /// finished connection string in ConnectionInfo before any SQL runs, then prepares the
        /// event log.
        /// </summary>
        public ValsaLio()
        {
            ConnectionInfo myConn = new ConnectionInfo();
            RegistryKey myReg;
            RegistryKey HKLM = Registry.LocalMachine;
            string sRegLoc = "";
            // IntPtr.Size is 4 in a 32-bit process, which reads the key directly; a 64-bit process
            // reads the same values under the Wow6432Node path, where 32-bit software keys are
            // kept.
            if (IntPtr.Size == 4)
                sRegLoc = @"Software\Dralanix\Paths";
            else
                sRegLoc = @"Software\Wow6432Node\Dralanix\Paths";

            // Opened read-only. A missing key or value makes OpenSubKey or GetValue return null,
            // the following ToString throws, and construction fails.
            myReg = HKLM.OpenSubKey(sRegLoc, false);
            myConn.ServerName = myReg.GetValue("SERVER").ToString();
            myConn.DatabaseName = myReg.GetValue("DATABASENAME").ToString();
            myConn.DbUserName = myReg.GetValue("LOGIN").ToString();
            string sACPW = myReg.GetValue("PASSWORD").ToString();
            myConn.RptPath = myReg.GetValue("Reports").ToString();
            myConn.RptCustomPath = myReg.GetValue("Custom").ToString();
            // The stored PASSWORD text goes through decryptAC before use; the raw value stays only
            // in the local sACPW.
            myConn.DbPassword = decryptAC(sACPW);
            myConn.WinAuth = myReg.GetValue("WinAuth").ToString();
            // Only a WinAuth value of exactly "1" selects integrated security and ignores the
            // login and password; any other value, including an empty string, builds a SQL-login
            // string. Both forms use a 90-second connect timeout.
            if (myConn.WinAuth == "1")
                myConn.ConnString = "Data Source=" + myConn.ServerName + ";Initial Catalog=" + myConn.DatabaseName + ";Persist Security Info=True;Connect Timeout=90;Integrated Security=True";
            else
                myConn.ConnString = "Data Source=" + myConn.ServerName + ";Initial Catalog=" + myConn.DatabaseName + ";Persist Security Info=True;User ID=" + myConn.DbUserName + ";Password=" + myConn.DbPassword + ";Connect Timeout=90";             

            // Creates AutoReportsLog with its log and source; the check below then registers
            // ValsaLio_Log under that same log name if the source is not yet known.
            InitializeComponent();
            if (!System.Diagnostics.EventLog.SourceExists("ValsaLio_Log"))
                System.Diagnostics.EventLog.CreateEventSource("ValsaLio_Log", "AC Auto Reports Log");
        }

        /// <summary>
        /// Records this machine's startup in the Version table, then starts the timer. Any
        /// exception before the timer is created is logged, and the service keeps running with no
        /// scheduled checks.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                AutoReportsLog.WriteEntry("ValsaLio Service Started.", EventLogEntryType.Information);

                ConnectionInfo myConn = new ConnectionInfo();
                // The executing assembly's four-part version text is the value stored in the
                // Version column.
                string DralaNixVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                SqlConnection myVrsnConn = new SqlConnection(myConn.ConnString);
                // Counts the rows for this program and machine name so the next step can choose
                // between insert and update.
                SqlCommand myVrsnCmd = new SqlCommand(@"SELECT COUNT(*) FROM Version WHERE Program = 'ValsaLio' AND ComputerName = @ComputerName", myVrsnConn);
                myVrsnCmd.Parameters.AddWithValue("@ComputerName", Environment.MachineName);
                myVrsnConn.Open();
                int iVrsnRow = Convert.ToInt32(myVrsnCmd.ExecuteScalar());
                myVrsnConn.Close();

                // The same command object is reused, so its text and its @ComputerName parameter
                // are cleared and the next statement starts with an empty parameter list.
                myVrsnCmd.CommandText = @"";
                myVrsnCmd.Parameters.Clear();
                // With no ValsaLio row for this machine, one is inserted; otherwise that row is
                // updated.
                if (iVrsnRow == 0)
                {
                    myVrsnCmd.CommandText = @"INSERT Version (Program, ComputerName, Version, LastStartup) VALUES ('ValsaLio', @ComputerName, @Version, GETDATE())";
                    myVrsnCmd.Parameters.AddWithValue("@ComputerName", Environment.MachineName);
                    myVrsnCmd.Parameters.AddWithValue("@Version", DralaNixVersion);
                    myVrsnConn.Open();
                    myVrsnCmd.ExecuteNonQuery();
                    myVrsnConn.Close();
                }
                else
                {
                    myVrsnCmd.CommandText = @"UPDATE Version SET Version = @Version, LastStartup = GETDATE() WHERE Program = 'ValsaLio' AND ComputerName = @ComputerName";
                    myVrsnCmd.Parameters.AddWithValue("@Version", DralaNixVersion);
                    myVrsnCmd.Parameters.AddWithValue("@ComputerName", Environment.MachineName);
                    myVrsnConn.Open();
                    myVrsnCmd.ExecuteNonQuery();
                    myVrsnConn.Close();
                }

                // 60000 ms fires OnElapsedTime about once a minute, which suits schedule times
                // that are compared only to the minute.
                timerCheckReports = new System.Timers.Timer(60000);
                timerCheckReports.Elapsed += new System.Timers.ElapsedEventHandler(this.OnElapsedTime);
                timerCheckReports.Start();
            }
            catch (Exception exc)
            {
                AutoReportsLog.WriteEntry("Error starting the ValsaLio service. Error: " + exc.Message + Environment.NewLine + exc.StackTrace, EventLogEntryType.Error);
            }
        }

        protected override void OnStop()
        {
            AutoReportsLog.WriteEntry("ValsaLio Service Stopped.", EventLogEntryType.Warning);
        }

        /// <summary>
        /// One scheduling pass. It stops the timer and handles the optional daily exit from
        /// Paths.ini. It then reads Company settings and, if this machine is designated and reports
        /// are not switched off, runs every Report and Custom row whose time, and where set the
        /// weekday or day of month, matches now.
        /// </summary>
        private void OnElapsedTime(object source, ElapsedEventArgs e)
        {
            try
            {
                // Stopping first keeps the timer from raising further Elapsed events while this
                // check runs.
                timerCheckReports.Stop();

                ConnectionInfo myConn = new ConnectionInfo();

                // Paths.ini is looked for in the service's base directory; when it is absent, the
                // keep-files and reset steps are skipped and KeepFiles keeps its last value.
                string selGetLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Paths.ini");

                if (System.IO.File.Exists(selGetLocation))
                {
                    StringBuilder strKeep = new StringBuilder(50);
                    // Reads at most 49 characters of keepReports, and only the exact text "1" sets
                    // KeepFiles.
                    GetPrivateProfileString("AutoReports", "keepReports", "", strKeep, 50, selGetLocation);
                    if (strKeep.ToString() == "")
                        myConn.KeepFiles = false;
                    else
                    {
                        if (strKeep.ToString() == "1")
                            myConn.KeepFiles = true;
                        else
                            myConn.KeepFiles = false;
                    }

                    StringBuilder strReset = new StringBuilder(10);
                    GetPrivateProfileString("AutoReports", "resetTime", "", strReset, 10, selGetLocation);
                    myConn.TimeToReset = strReset.ToString();

                    // An empty resetTime defaults to "23:59". Text that Convert.ToDateTime cannot
                    // parse throws, which sends the tick to the catch block and skips the reports.
                    // A value such as "2:30" parses and formats as "02:30".
                    System.DateTime dtResetTime= Convert.ToDateTime(myConn.TimeToReset == "" ? "23:59" : myConn.TimeToReset);                    

                    // Both sides are 24-hour HH:mm, so any tick landing in the reset minute
                    // matches; for example, a tick at 23:59:40 gives "23:59" and matches the
                    // default.
                    string dtNow = System.DateTime.Now.ToString("HH:mm");
                    string dtFormatReset = dtResetTime.ToString("HH:mm");

                    if (dtFormatReset == dtNow)
                    {
                        // reset the service
                        WriteEventToWindowsLog("ValsaLio", "Service is shutting down for restart.");
                        // Ends the process with exit code 1; the finally block and its timer
                        // restart do not run.
                        System.Environment.Exit(1); 
                    }
                }

                string CompName = "";
                SqlConnection connCompany = new SqlConnection(myConn.ConnString);
                // ISNULL supplies defaults so the typed getters below never meet DBNull: empty
                // strings, port 25, and 0 for the SSL and AutoReportsOff flags.
                SqlCommand cmdCompany = new SqlCommand("SELECT ISNULL(SMTPServer, ''), ISNULL(SMTPUserID, ''), ISNULL(EmailPassword, ''), ISNULL(SMTPFromAddress, ''), ISNULL(DesignComp, ''), ISNULL(Name, ''), ISNULL(SMTPPort, 25), ISNULL(SSL, 0), ISNULL(AutoReportsOff, 0), ISNULL(Name, '') FROM Company", connCompany);
                connCompany.Open();
                SqlDataReader drCompany = cmdCompany.ExecuteReader();
                if (drCompany.HasRows)
                {
                    // Every row is read and each one overwrites the previous values, so with
                    // several Company rows the last row returned wins. With no rows, CompName
                    // stays empty and no reports run.
                    while (drCompany.Read())
                    {
                        myConn.SMTPServer = drCompany.GetString(0);
                        myConn.SMTPUserID = drCompany.GetString(1);
                        myConn.SMTPPassword = drCompany.GetString(2);
                        myConn.SMTPFromAddress = drCompany.GetString(3);
                        // DesignComp names the machine allowed to run reports; it is kept in a
                        // local for the comparison below, not in ConnectionInfo.
                        CompName = drCompany.GetString(4);
                        myConn.StrCompanyName = drCompany.GetString(5);
                        myConn.SMTPPort = drCompany.GetInt32(6);
                        myConn.SSL = drCompany.GetBoolean(7);
                        myConn.AutoReportsOff = drCompany.GetBoolean(8);
                        myConn.CompanyName = drCompany.GetString(9);
                    }
                }
                drCompany.Close();
                connCompany.Close();

                string getCompName = "";
                // For one specific company name, the expected value is a fixed literal,
                // upper-cased; otherwise it is this machine's name. Only a DesignComp that matches
                // the expected value, ignoring case, lets the schedules run.
                if (myConn.CompanyName == "Sample Site Customer")
                    getCompName = "$DralanixNet".ToUpper();
                else
                    getCompName = System.Environment.MachineName.ToUpper();

                if (CompName.ToUpper() == getCompName && myConn.AutoReportsOff == false)
                {
                    DateTime dt = System.DateTime.Now;
                    // DayOfWeek counts Sunday as 0, so adding 1 gives Sunday 1 through Saturday 7
                    // for comparison with the DayOfWeek column.
                    int myDayOfWeek = ((int)dt.DayOfWeek) + 1;
                    int myDayOfMonth = dt.Day;
                    // The queries cut PrintTime to the same HH:mm form with CONVERT style 108
                    // (hh:mi:ss) and LEFT 5, so a PrintTime of 14:05:30 matches a tick at 14:05.
                    string myDateTime = dt.ToString("HH:mm");

                    // connCompany is reused after its earlier Close, and each schedule query
                    // reopens it.
                    SqlCommand cmd = new SqlCommand("SELECT RTRIM(LTRIM(ISNULL(Name, ''))), RTRIM(LTRIM(ISNULL(MyGroup, ''))) FROM Report WHERE Daily = 1 and LEFT(ISNULL(CONVERT(VARCHAR, PrintTime, 108), ''), 5) = @PrintTime", connCompany);
                    cmd.Parameters.AddWithValue("@PrintTime", myDateTime);
                    connCompany.Open();
                    SqlDataReader dr = cmd.ExecuteReader();                    
                    // The Custom table is queried too, so custom reports scheduled for the same
                    // minute also run.
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            myConn.RptFile = dr.GetString(0);
                            myConn.RptCategory = dr.GetString(1);
                            ReportGenerationThread reportJob = new ReportGenerationThread();
                            // false marks a row from the Report table; the Custom loops pass true.
                            reportJob.GenerateReport(myConn.RptFile, false, myConn.RptCategory);
                        }
                    }
                    {
                        // A second connection is needed because dr is still open on connCompany,
                        // and a SqlClient connection holds one open reader at a time unless
                        // multiple active result sets are enabled, which this connection string
                        // does not set.
                        SqlConnection connCompanyCust = new SqlConnection(myConn.ConnString);
                        SqlCommand cmdCustom = new SqlCommand("SELECT RTRIM(LTRIM(ISNULL(Name, ''))), RTRIM(LTRIM(ISNULL(MyGroup, ''))) FROM Custom WHERE Daily = 1 and LEFT(ISNULL(CONVERT(VARCHAR, PrintTime, 108), ''), 5) = @PrintTime", connCompanyCust);
                        cmdCustom.Parameters.AddWithValue("@PrintTime", myDateTime);
                        connCompanyCust.Open();
                        SqlDataReader drCustom = cmdCustom.ExecuteReader();
                        if (drCustom.HasRows)
                        {
                            while (drCustom.Read())
                            {
                                myConn.RptFile = drCustom.GetString(0);
                                myConn.RptCategory = drCustom.GetString(1);

                                ReportGenerationThread reportJob = new ReportGenerationThread();
                                reportJob.GenerateReport(myConn.RptFile, true, myConn.RptCategory);
                            }
                        }
                        drCustom.Close();
                        connCompanyCust.Close();
                    }
                    // The daily Report reader and its connection close only after the daily custom
                    // reports have been handed off.
                    dr.Close();
                    connCompany.Close();


                    // Weekly rows must also match today's weekday number; the Report and Custom
                    // halves follow the daily pattern.
                    SqlCommand cmdWeekly = new SqlCommand(@"SELECT RTRIM(LTRIM(ISNULL(Name, ''))), RTRIM(LTRIM(ISNULL(MyGroup, ''))) FROM Report WHERE Weekly = 1 and LEFT(ISNULL(CONVERT(VARCHAR, PrintTime, 108), ''), 5) = @PrintTime AND DayOfWeek = @DayOfWeek", connCompany);
                    cmdWeekly.Parameters.AddWithValue("@PrintTime", myDateTime);
                    cmdWeekly.Parameters.AddWithValue("@DayOfWeek", myDayOfWeek);
                    connCompany.Open();
                    SqlDataReader drWeekly = cmdWeekly.ExecuteReader();
                    if (drWeekly.HasRows)
                    {
                        while (drWeekly.Read())
                        {
                            myConn.RptFile = drWeekly.GetString(0);
                            myConn.RptCategory = drWeekly.GetString(1);

                            ReportGenerationThread reportJob = new ReportGenerationThread();
                            reportJob.GenerateReport(myConn.RptFile, false, myConn.RptCategory);
                        }
                    }
                    {
                        SqlConnection connCompanyCust = new SqlConnection(myConn.ConnString);
                        SqlCommand cmdCustom = new SqlCommand(@"SELECT RTRIM(LTRIM(ISNULL(Name, ''))), RTRIM(LTRIM(ISNULL(MyGroup, ''))) FROM Custom WHERE Weekly = 1 and LEFT(ISNULL(CONVERT(VARCHAR, PrintTime, 108), ''), 5) = @PrintTime AND DayOfWeek = @DayOfWeek", connCompanyCust);
                        cmdCustom.Parameters.AddWithValue("@PrintTime", myDateTime);
                        cmdCustom.Parameters.AddWithValue("@DayOfWeek", myDayOfWeek);
                        connCompanyCust.Open();
                        SqlDataReader drCustom = cmdCustom.ExecuteReader();
                        if (drCustom.HasRows)
                        {
                            while (drCustom.Read())
                            {
                                myConn.RptFile = drCustom.GetString(0);
                                myConn.RptCategory = drCustom.GetString(1);

                                ReportGenerationThread reportJob = new ReportGenerationThread();
                                reportJob.GenerateReport(myConn.RptFile, true, myConn.RptCategory);
                            }
                        }
                        drCustom.Close();
                        connCompanyCust.Close();
                    }
                    drWeekly.Close();
                    connCompany.Close();

                    // Monthly rows match on the day of the month, 1 to 31, so a row set for day 31
                    // fires only in months that have one.
                    SqlCommand cmdMonthly = new SqlCommand(@"SELECT RTRIM(LTRIM(ISNULL(Name, ''))), RTRIM(LTRIM(ISNULL(MyGroup, ''))) FROM Report WHERE Monthly = 1 and LEFT(ISNULL(CONVERT(VARCHAR, PrintTime, 108), ''), 5) = @PrintTime AND DayOfMonth = @DayOfMonth", connCompany);
                    cmdMonthly.Parameters.AddWithValue("@PrintTime", myDateTime);
                    cmdMonthly.Parameters.AddWithValue("@DayOfMonth", myDayOfMonth);
                    connCompany.Open();
                    SqlDataReader drMonthly = cmdMonthly.ExecuteReader();
                    if (drMonthly.HasRows)
                    {
                        while (drMonthly.Read())
                        {
                            myConn.RptFile = drMonthly.GetString(0);
                            myConn.RptCategory = drMonthly.GetString(1);

                            ReportGenerationThread reportJob = new ReportGenerationThread();
                            reportJob.GenerateReport(myConn.RptFile, false, myConn.RptCategory);
                        }
                    }
                    {
                        SqlConnection connCompanyCust = new SqlConnection(myConn.ConnString);
                        SqlCommand cmdCustom = new SqlCommand(@"SELECT RTRIM(LTRIM(ISNULL(Name, ''))), RTRIM(LTRIM(ISNULL(MyGroup, ''))) FROM Custom WHERE Monthly = 1 and LEFT(ISNULL(CONVERT(VARCHAR, PrintTime, 108), ''), 5) = @PrintTime AND DayOfMonth = @DayOfMonth", connCompanyCust);
                        cmdCustom.Parameters.AddWithValue("@PrintTime", myDateTime);
                        cmdCustom.Parameters.AddWithValue("@DayOfMonth", myDayOfMonth);
                        connCompanyCust.Open();
                        SqlDataReader drCustom = cmdCustom.ExecuteReader();
                        if (drCustom.HasRows)
                        {
                            while (drCustom.Read())
                            {
                                myConn.RptFile = drCustom.GetString(0);
                                myConn.RptCategory = drCustom.GetString(1);

                                ReportGenerationThread reportJob = new ReportGenerationThread();
                                reportJob.GenerateReport(myConn.RptFile, true, myConn.RptCategory);
                            }
                        }
                        drCustom.Close();
                        connCompanyCust.Close();
                    }
                    drMonthly.Close();
                    connCompany.Close();
                }

            }
            catch (Exception exc)
            {
                // A new instance reads the shared static RptFile, so the message names the last
                // report assigned before the failure; if no name has been set since startup, the
                // null concatenates as empty.
                ConnectionInfo myConn = new ConnectionInfo();
                timerCheckReports.Start();
                WriteEventToWindowsLog("ValsaLio", myConn.RptFile + " failed. Message: " + exc.Message);
            }
            finally
            {
                    timerCheckReports.Start();
            }
        }

        /// <summary>
        /// Converts each character to its byte in the system default ANSI code page, subtracts 114
        /// and appends the result as a char; for example, a byte of 200 gives (char)86, 'V'. Only
        /// the first byte of each encoding is used, and a byte below 114 gives a negative int that
        /// the unchecked cast wraps to a char near U+FFFF.
        /// </summary>
        private string decryptAC(string strValue)
        {
            string strCrypt = string.Empty;

            StringBuilder stbcpg = new StringBuilder(10);
            // Fills stbcpg with the code page number as text, which is parsed to an int inside the
            // loop for every character.
            GetLocaleInfo(GetSystemDefaultLCID(), LOCALE_IDEFAULTANSICODEPAGE, stbcpg, 10);

            //use the system's default ANSI code page to convert each char in input to its byte value
            foreach (char c in strValue)
            {
                char[] cc = new char[1];
                cc[0] = c;
                System.Text.Encoding defaultEncoding = System.Text.Encoding.GetEncoding(Convert.ToInt32(stbcpg.ToString()));
                byte[] ascii = defaultEncoding.GetBytes(cc);
                int asciiInt = ascii[0];
                asciiInt = asciiInt - 114;
                strCrypt = strCrypt + (char)(asciiInt);
            }
            return strCrypt;
        }

        /// <summary>
        /// Parses the text with the current culture and returns year, month and day joined by
        /// commas without zero padding, so the fifth day of the third month ends in ",3,5".
        /// Unparseable text throws.
        /// </summary>
        private string CrDateToStr(string strDateIn)
        {
            string strMONTHDAY;

            DateTime dtDate = Convert.ToDateTime(strDateIn);
            string strDay = dtDate.Day.ToString();
            string strMonth = dtDate.Month.ToString();
            string strYear = dtDate.Year.ToString();
            strMONTHDAY = strYear + "," + strMonth + "," + strDay;
            return strMONTHDAY;
        }

        /// <summary>
        /// Registers the source under the Application log on first use, then writes the message
        /// under that source as a Warning entry.
        /// </summary>
        public void WriteEventToWindowsLog(string strMyApp, string strEvent)
        {
            if (!System.Diagnostics.EventLog.SourceExists(strMyApp))
                System.Diagnostics.EventLog.CreateEventSource(strMyApp, "Application");

            System.Diagnostics.EventLog myLog = new System.Diagnostics.EventLog();
            myLog.Source = strMyApp;
            myLog.WriteEntry(strEvent, EventLogEntryType.Warning);
        }

        /// <summary>
        /// Follows the dispose pattern: it releases designer components only when disposing is
        /// true, then lets ServiceBase release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Creates AutoReportsLog, binds it to the custom log and the ValsaLio_Log source, and sets
        /// the name the service host knows this service by.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoReportsLog = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.AutoReportsLog)).BeginInit();
            // 
            // AutoReportsLog
            // 
            this.AutoReportsLog.Log = "AC Auto Reports Log";
            this.AutoReportsLog.Source = "ValsaLio_Log";
            // 
            // ValsaLio
            // 
            this.ServiceName = "ValsaLio";
        }
    }
}
