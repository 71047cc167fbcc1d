/*
 * Holds the service's connection and report settings in static fields behind instance properties,
 * so every ConnectionInfo object reads and writes one shared set of values. The ValsaLio
 * constructor fills the database settings and connection string from the registry. Later calls
 * such as OnStart and each timer tick create fresh instances that see those values, and each tick
 * also writes mail, company and current-report values into the same storage. Values stay until
 * overwritten, and nothing here resets them between ticks.
 */
namespace ValsaLio
{
    /// <summary>
    /// The class has no constructor of its own and each property forwards to a static field, so
    /// setting ServerName on one instance and reading it on another returns the same string.
    /// </summary>
    public sealed class ConnectionInfo
    {
        /// <summary>
        /// Reference fields start null, so a getter returns null until some caller assigns the
        /// value, as ConnString does before the ValsaLio constructor runs.
        /// </summary>
        static string companyName = null;
        static string serverName = null;
        static string dbUserName = null;
        static string dbPassword = null;
        static string databaseName = null;
        static string winAuth = null;
        /// <summary>
        /// Built once in the ValsaLio constructor from the server, the database and either
        /// integrated security or the login and decoded password; every SqlConnection in the
        /// scheduler is opened with it.
        /// </summary>
        static string connString = null;
        static string rptPath= null;
        static string rptCustomPath = null;
        static string rptFile = null;
        static string rptCategory = null;
        static string startDt = null;
        static string endDt = null;
        static string startRg1 = null;
        static string endRg1 = null;
        static string startRg2 = null;
        static string endRg2 = null;
        static string taskNo = null;
        static string supplier = null;
        static string emailAddress = null;
        static string emailSubject = null;
        /// <summary>
        /// Fields without initializers take the type defaults: false for the bools, null for the
        /// strings, and 0 for the port until the Company query stores its value, which is 25 when
        /// the column is null.
        /// </summary>
        static bool isSMTPEmail;
        static string sMTPPassword;
        static string sMTPUserID;
        static string sMTPServer;
        static string sMTPFromAddress;
        static int sMTPPort;
        static bool sSL;
        static string strCompanyName;
        static string rptDateField = null;
        static string rptField1 = null;
        static string rptField2 = null;
        static int isDateRange = 0;
        static string exportFileType = null;
        static string exportLocation = null;
        static bool keepFiles = false;
        static string timeToReset = null;
        static string exceptionMessage = null;
        static bool autoReportsOff = false;

        public string CompanyName
        {
            get { return companyName; }
            set { companyName = value; }
        }
        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }
        public string DbUserName
        {
            get { return dbUserName; }
            set { dbUserName = value; }
        }
        /// <summary>
        /// Holds the output of decryptAC rather than the raw registry text, and goes into
        /// ConnString only when WinAuth is not "1".
        /// </summary>
        public string DbPassword
        {
            get { return dbPassword; }
            set { dbPassword = value; }
        }

        public string DatabaseName
        {
            get { return databaseName; }
            set { databaseName = value; }
        }

        public string WinAuth
        {
            get { return winAuth; }
            set { winAuth = value; }
        }

        public string ConnString
        {
            get { return connString; }
            set { connString = value; }
        }

        public string RptPath
        {
            get { return rptPath; }
            set { rptPath = value; }
        }

        public string RptCustomPath
        {
            get { return rptCustomPath; }
            set { rptCustomPath = value; }
        }
        /// <summary>
        /// Overwritten with each report name just before that report is passed to GenerateReport,
        /// so after a failure it holds the last name reached, which the tick's error message reads.
        /// </summary>
        public string RptFile
        {
            get { return rptFile; }
            set { rptFile = value; }
        }

        public string RptCategory
        {
            get { return rptCategory; }
            set { rptCategory = value; }
        }

        public string StartDt
        {
            get { return startDt; }
            set { startDt = value; }
        }

        public string EndDt
        {
            get { return endDt; }
            set { endDt = value; }
        }

        public string StartRg1
        {
            get { return startRg1; }
            set { startRg1 = value; }
        }

        public string EndRg1
        {
            get { return endRg1; }
            set { endRg1 = value; }
        }

        public string StartRg2
        {
            get { return startRg2; }
            set { startRg2 = value; }
        }

        public string EndRg2
        {
            get { return endRg2; }
            set { endRg2 = value; }
        }

        public string TaskNo
        {
            get { return taskNo; }
            set { taskNo = value; }
        }

        public string Supplier
        {
            get { return supplier; }
            set { supplier = value; }
        }

        public string EmailAddress
        {
            get { return emailAddress; }
            set { emailAddress = value; }
        }

        public string EmailSubject
        {
            get { return emailSubject; }
            set { emailSubject = value; }
        }

        public bool IsSMTPEmail
        {
            get { return isSMTPEmail; }
            set { isSMTPEmail = value; }
        }
        public string SMTPPassword
        {
            get { return sMTPPassword; }
            set { sMTPPassword = value; }
        }
        public string SMTPUserID
        {
            get { return sMTPUserID; }
            set { sMTPUserID = value; }
        }
        public string SMTPServer
        {
            get { return sMTPServer; }
            set { sMTPServer = value; }
        }
        public string SMTPFromAddress
        {
            get { return sMTPFromAddress; }
            set { sMTPFromAddress = value; }
        }

        public int SMTPPort
        {
            get { return sMTPPort; }
            set { sMTPPort = value; }
        }

        public bool SSL
        {
            get { return sSL; }
            set { sSL = value; }
        }

        /// <summary>
        /// This property and CompanyName are both loaded from the same Name column of the Company
        /// table; CompanyName is the one compared with a fixed literal to choose which name must
        /// match DesignComp.
        /// </summary>
        public string StrCompanyName
        {
            get { return strCompanyName; }
            set { strCompanyName = value; }
        }

        public string RptDateField
        {
            get { return rptDateField; }
            set { rptDateField = value; }
        }

        public string RptField1
        {
            get { return rptField1; }
            set { rptField1 = value; }
        }

        public string RptField2
        {
            get { return rptField2; }
            set { rptField2 = value; }
        }

        public int IsDateRange
        {
            get { return isDateRange; }
            set { isDateRange = value; }
        }

        public string ExportFileType
        {
            get { return exportFileType; }
            set { exportFileType = value; }
        }

        public string ExportLocation
        {
            get { return exportLocation; }
            set { exportLocation = value; }
        }

        /// <summary>
        /// Refreshed on each tick only when Paths.ini exists: "1" gives true, and an empty or any
        /// other value gives false. Without the file, the previous value stays.
        /// </summary>
        public bool KeepFiles
        {
            get { return keepFiles; }
            set { keepFiles = value; }
        }

        /// <summary>
        /// Raw resetTime text from Paths.ini; the tick treats an empty string as 23:59 when it
        /// compares this with the current minute.
        /// </summary>
        public string TimeToReset
        {
            get { return timeToReset; }
            set { timeToReset = value; }
        }

        public string ExceptionMessage
        {
            get { return exceptionMessage; }
            set { exceptionMessage = value; }
        }
        /// <summary>
        /// Loaded from the Company table with null read as 0; when true, the tick skips every
        /// Report and Custom query.
        /// </summary>
        public bool AutoReportsOff
        {
            get { return autoReportsOff; }
            set { autoReportsOff = value; }
        }
        
    }
}
