/*
 * Holds report, database, export and mail settings as one shared set of values for the whole
 * process. Every property reads and writes a static field, so a value set through one instance is
 * seen through any other instance, including ones created later. Program.ReadXMLFile fills the
 * report fields from the settings file before the main form starts. After that, the rest of the
 * program reaches the same values just by constructing a new object. Nothing is validated or
 * converted, and each property stores exactly what it is given.
 */
namespace ValriRex
{
    /// <summary>
    /// There is no explicit constructor, so the default one is used. Creating an object carries no
    /// state of its own, because all state lives in the static fields below.
    /// </summary>
    public sealed class ConnectionInfo
    {

        /// <summary>
        /// All fields are static and start at their defaults. Strings stay null until assigned, so
        /// readers must expect null for any value that has not been loaded.
        /// </summary>
        private static string exportType;
        private static string exportDestination;
        private static string serverName;
        private static string dbUserName;
        private static string dbPassword;
        private static string databaseName;
        private static string winAuth;
        private static string connString;
        private static string rptPath;
        private static string rptCustomPath;
        /// <summary>
        /// Kept as text rather than bool because it receives the raw inner text of the Batch
        /// element, so its possible values are whatever the settings file contains.
        /// </summary>
        private static string isBatch;
        private static string rptFile;
        private static string rptGroup;
        /// <summary>
        /// StartDt, EndDt and the two range pairs are stored as the raw strings read from the file;
        /// this class does no date or number parsing.
        /// </summary>
        private static string startDt;
        private static string endDt;
        private static string startRg1;
        private static string endRg1;
        private static string startRg2;
        private static string endRg2;
        private static string taskNo;
        private static string supplier;
        private static string emailAddress;
        private static string emailSubject;
        /// <summary>
        /// The explicit false and 0 here match the defaults a static bool and int would get anyway.
        /// </summary>
        private static bool isSMTPEmail = false;
        private static string sMTPPassword;
        private static string sMTPUserID;
        private static string sMTPServer;
        private static string sMTPFromAddress;
        private static int sMTPPort = 0;
        private static bool sSL;
        private static string strCompanyName;
        private static string rptDateField;
        private static string rptField1;
        private static string rptField2;
        /// <summary>
        /// An int rather than a bool; ReadXMLFile does not set it, so it reads 0 unless another
        /// caller assigns it.
        /// </summary>
        private static int isDateRange;
        private static string toAddress;
        private static string ccAddress;
        private static string subject;
        private static string message;
        private static string reportPreviewMinMax;

        /// <summary>
        /// Every property below uses the same pattern: the setter overwrites the shared static
        /// field and the getter returns it, so the last write from any instance wins.
        /// </summary>
        public string ExportType
        {
            set { exportType = value; }
            get { return exportType; }
        }
        public string ExportDestination
        {
            set { exportDestination = value; }
            get { return exportDestination; }
        }
        public string ServerName
        {
            set { serverName = value; }
            get { return serverName; }
        }
        public string DbUserName
        {
            set { dbUserName = value; }
            get { return dbUserName; }
        }
        public string DbPassword
        {
            set { dbPassword = value; }
            get { return dbPassword; }
        }
        public string DatabaseName
        {
            set { databaseName = value; }
            get { return databaseName; }
        }
        public string WinAuth
        {
            set { winAuth = value; }
            get { return winAuth; }
        }
        public string ConnString
        {
            set { connString = value; }
            get { return connString; }
        }
        public string RptPath
        {
            set { rptPath = value; }
            get { return rptPath; }
        }
        public string RptCustomPath
        {
            set { rptCustomPath = value; }
            get { return rptCustomPath; }
        }
        public string IsBatch
        {
            set { isBatch = value; }
            get { return isBatch; }
        }
        /// <summary>
        /// Filled from the Rptfile element at start-up; the tag spelling differs from the property
        /// name.
        /// </summary>
        public string RptFile
        {
            set { rptFile = value; }
            get { return rptFile; }
        }
        /// <summary>
        /// Filled from the MyGroup element, not from an element named after the property.
        /// </summary>
        public string RptGroup
        {
            set { rptGroup = value; }
            get { return rptGroup; }
        }
        public string StartDt
        {
            set { startDt = value; }
            get { return startDt; }
        }
        public string EndDt
        {
            set { endDt = value; }
            get { return endDt; }
        }
        public string StartRg1
        {
            set { startRg1 = value; }
            get { return startRg1; }
        }
        public string EndRg1
        {
            set { endRg1 = value; }
            get { return endRg1; }
        }
        public string StartRg2
        {
            set { startRg2 = value; }
            get { return startRg2; }
        }
        public string EndRg2
        {
            set { endRg2 = value; }
            get { return endRg2; }
        }
        public string TaskNo
        {
            set { taskNo = value; }
            get { return taskNo; }
        }
        public string Supplier
        {
            set { supplier = value; }
            get { return supplier; }
        }
        public string EmailAddress
        {
            set { emailAddress = value; }
            get { return emailAddress; }
        }
        public string EmailSubject
        {
            set { emailSubject = value; }
            get { return emailSubject; }
        }
        /// <summary>
        /// Like SMTPPort and SSL, this non-string setting is not read by ReadXMLFile, so it keeps
        /// its default until assigned.
        /// </summary>
        public bool IsSMTPEmail
        {
            set { isSMTPEmail = value; }
            get { return isSMTPEmail; }
        }
        public string SMTPPassword
        {
            set { sMTPPassword = value; }
            get { return sMTPPassword; }
        }
        public string SMTPUserID
        {
            set { sMTPUserID = value; }
            get { return sMTPUserID; }
        }
        public string SMTPServer
        {
            set { sMTPServer = value; }
            get { return sMTPServer; }
        }
        public string SMTPFromAddress
        {
            set { sMTPFromAddress = value; }
            get { return sMTPFromAddress; }
        }
        /// <summary>
        /// Returns 0 until a caller assigns a port, because the backing field starts at 0.
        /// </summary>
        public int SMTPPort
        {
            set { sMTPPort = value; }
            get { return sMTPPort; }
        }
        public bool SSL
        {
            set { sSL = value; }
            get { return sSL; }
        }
        public string StrCompanyName
        {
            set { strCompanyName = value; }
            get { return strCompanyName; }
        }

        public string RptDateField
        {
            set { rptDateField = value; }
            get { return rptDateField; }
        }

        public string RptField1
        {
            set { rptField1 = value; }
            get { return rptField1; }
        }

        public string RptField2
        {
            set { rptField2 = value; }
            get { return rptField2; }
        }

        public int IsDateRange
        {
            set { isDateRange = value; }
            get { return isDateRange; }
        }

        /// <summary>
        /// ToAddress, CcAddress, Subject and Message are separate from EmailAddress and
        /// EmailSubject, which ReadXMLFile fills; setting one group does not change the other.
        /// </summary>
        public string ToAddress
        {
            set { toAddress = value; }
            get { return toAddress; }
        }

        public string CcAddress
        {
            set { ccAddress = value; }
            get { return ccAddress; }
        }

        public string Subject
        {
            set { subject = value; }
            get { return subject; }
        }

        public string Message
        {
            set { message = value; }
            get { return message; }
        }
        /// <summary>
        /// Stored as free text; the class accepts any value, including null.
        /// </summary>
        public string ReportPreviewMinMax
        {
            set { reportPreviewMinMax = value; }
            get { return reportPreviewMinMax; }
        }
    }
}
