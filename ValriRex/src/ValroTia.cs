/*
 * Loads a Crystal Reports file when the form opens, points its tables at the SQL Server database
 * that the local machine registry names, and narrows its records with a selection formula built
 * from the dates and ranges on a shared settings object. It then either shows the report in the
 * docked viewer or exports it to PDF and mails it. The load handler runs the steps in a fixed
 * order: registry, database settings, report build, then show or mail. Each step fills or reads
 * the same settings object, so every later step relies on fields an earlier one set.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace ValriRex
{
    /// <summary>
    /// Shows the report that Report.xml names, filtered by its dates and ranges. In batch mode the
    /// report is emailed as a PDF instead, and the window closes.
    /// </summary>
    public class ValroTia : Form
    {
        /// <summary>
        /// These two imports and the constant below serve only decryptAC, which uses them to find
        /// the machine's default ANSI code page.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetSystemDefaultLCID();
        /// <summary>
        /// LCType value that makes GetLocaleInfo write the default ANSI code page number as a
        /// decimal string.
        /// </summary>
        public const int LOCALE_IDEFAULTANSICODEPAGE = 0x00001004;
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int GetLocaleInfo(uint Locale, uint LCType, [Out] StringBuilder lpLCData, int cchData);

        /// <summary>
        /// Docked to fill the form, and given the report only when the run is not a batch run.
        /// </summary>
        private CrystalDecisions.Windows.Forms.CrystalReportViewer crystalReportViewer1;
        private System.ComponentModel.IContainer components = null;

        public ValroTia()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the settings, builds the report and shows or emails it. Any failure is shown the
        /// way Program shows it, and the window stays open.
        /// </summary>
        private void ValroTia_Load(object sender, EventArgs e)
        {
            try
            {
                // Order matters here: ReadReportSettings needs ConnString from ReadRegistry, and
                // BuildReport needs the company name and filter fields that ReadReportSettings
                // sets.
                ConnectionInfo myConn = new ConnectionInfo();
                ReadRegistry(myConn);
                ReadReportSettings(myConn);
                ReportDocument reportDocument = BuildReport(myConn);

                // Only the exact string "1" selects batch mode. If EmailReport throws, Close is
                // skipped and the catch below shows the message instead.
                if (myConn.IsBatch == "1")
                {
                    EmailReport(myConn, reportDocument);
                    Close();
                }
                else
                    crystalReportViewer1.ReportSource = reportDocument;
            }
            catch (Exception exc)
            {
                // One handler covers every step, so in batch mode a failure leaves the form open
                // behind a message box.
                MessageBox.Show("Error: " + exc.Message, "Dralanix Error");
            }
        }

        /// <summary>
        /// The same key and values as the service reads: a 64-bit process reads the Wow6432Node
        /// copy, and only WinAuth "1" selects Windows authentication.
        /// </summary>
        private void ReadRegistry(ConnectionInfo myConn)
        {
            // IntPtr.Size is 4 in a 32-bit process, which Windows already redirects to the 32-bit
            // registry view. A 64-bit process names the Wow6432Node path itself to reach the same
            // values.
            string sRegLoc = IntPtr.Size == 4 ? @"Software\Dralanix\Paths" : @"Software\Wow6432Node\Dralanix\Paths";
            // OpenSubKey returns null for a missing key, and GetValue returns null for a missing
            // value. Either way the ToString calls below throw, which the Load handler reports.
            RegistryKey myReg = Registry.LocalMachine.OpenSubKey(sRegLoc, false);
            myConn.ServerName = myReg.GetValue("SERVER").ToString();
            myConn.DatabaseName = myReg.GetValue("DATABASENAME").ToString();
            myConn.DbUserName = myReg.GetValue("LOGIN").ToString();
            myConn.DbPassword = decryptAC(myReg.GetValue("PASSWORD").ToString());
            myConn.RptPath = myReg.GetValue("Reports").ToString();
            myConn.RptCustomPath = myReg.GetValue("Custom").ToString();
            myConn.WinAuth = myReg.GetValue("WinAuth").ToString();
            // With Windows authentication the process account is used. LOGIN and PASSWORD are
            // still read, and BuildReport still passes them to SetDatabaseLogon.
            if (myConn.WinAuth == "1")
                myConn.ConnString = "Data Source=" + myConn.ServerName + ";Initial Catalog=" + myConn.DatabaseName + ";Persist Security Info=True;Connect Timeout=90;Integrated Security=True";
            else
                myConn.ConnString = "Data Source=" + myConn.ServerName + ";Initial Catalog=" + myConn.DatabaseName + ";Persist Security Info=True;User ID=" + myConn.DbUserName + ";Password=" + myConn.DbPassword + ";Connect Timeout=90";
        }

        /// <summary>
        /// The report's filter fields come from its Report row, and the company name and mail
        /// settings from Company, where the last row wins.
        /// </summary>
        private void ReadReportSettings(ConnectionInfo myConn)
        {
            using (SqlConnection conn = new SqlConnection(myConn.ConnString))
            {
                conn.Open();
                // ISNULL turns NULL columns into empty strings so GetString never meets a DBNull.
                // If no row matches, the filter fields keep whatever the object already held. If
                // several rows match, the last row read wins.
                SqlCommand cmd = new SqlCommand("SELECT ISNULL(DateField, ''), ISNULL(Field1, ''), ISNULL(Field2, '') FROM Report WHERE Name = @Name AND MyGroup = @Group", conn);
                cmd.Parameters.AddWithValue("@Name", myConn.RptFile);
                cmd.Parameters.AddWithValue("@Group", myConn.RptGroup);
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        myConn.RptDateField = dr.GetString(0);
                        myConn.RptField1 = dr.GetString(1);
                        myConn.RptField2 = dr.GetString(2);
                    }
                }

                // ISNULL gives port 25 and SSL off for NULLs. GetInt32 and GetBoolean expect int
                // and bit columns and throw InvalidCastException for other types.
                cmd = new SqlCommand("SELECT ISNULL(Name, ''), ISNULL(SMTPServer, ''), ISNULL(SMTPUserID, ''), ISNULL(EmailPassword, ''), ISNULL(SMTPFromAddress, ''), ISNULL(SMTPPort, 25), ISNULL(SSL, 0) FROM Company", conn);
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        myConn.StrCompanyName = dr.GetString(0);
                        myConn.SMTPServer = dr.GetString(1);
                        myConn.SMTPUserID = dr.GetString(2);
                        myConn.SMTPPassword = dr.GetString(3);
                        myConn.SMTPFromAddress = dr.GetString(4);
                        myConn.SMTPPort = dr.GetInt32(5);
                        myConn.SSL = dr.GetBoolean(6);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the report and joins the date and range filters of Report.xml to its saved record
        /// selection formula, as the service does with the stored values.
        /// </summary>
        private ReportDocument BuildReport(ConnectionInfo myConn)
        {
            // This logon info is applied to every table so each one reads from the registry's
            // server and database rather than the location saved in the report.
            TableLogOnInfo reportTableLogOnInfo = new TableLogOnInfo();
            if (myConn.WinAuth == "1")
                reportTableLogOnInfo.ConnectionInfo.IntegratedSecurity = true;
            else
            {
                reportTableLogOnInfo.ConnectionInfo.UserID = myConn.DbUserName;
                reportTableLogOnInfo.ConnectionInfo.Password = myConn.DbPassword;
            }
            reportTableLogOnInfo.ConnectionInfo.ServerName = myConn.ServerName;
            reportTableLogOnInfo.ConnectionInfo.DatabaseName = myConn.DatabaseName;

            ReportDocument reportDocument = new ReportDocument();
            // The report path is the registry's Reports folder joined to RptFile with a backslash.
            reportDocument.Load(myConn.RptPath + "\\" + myConn.RptFile, OpenReportMethod.OpenReportByDefault);
            reportDocument.SetDatabaseLogon(myConn.DbUserName, myConn.DbPassword, myConn.ServerName, myConn.DatabaseName);
            for (int i = 0; i < reportDocument.Database.Tables.Count; i++)
                reportDocument.Database.Tables[i].ApplyLogOnInfo(reportTableLogOnInfo);

            ParameterValues currentParameterValues = new ParameterValues();
            currentParameterValues.Add(new ParameterDiscreteValue { Value = myConn.StrCompanyName });
            // The report's parameter called name receives the company name read from Company.
            reportDocument.DataDefinition.ParameterFields["name"].ApplyCurrentValues(currentParameterValues);

            string strSubtitle = "";
            string strSelectFormula = reportDocument.DataDefinition.RecordSelectionFormula;
            // A formula holding only a line break counts as empty, so no leading " and " is added
            // to it.
            if (strSelectFormula == "\r\n")
                strSelectFormula = "";

            // The date clause is added only when both dates and a date field are present. Each
            // date becomes DateTime(year, month, day, 0, 0, 0) wrapped in Date, giving an
            // inclusive range.
            if ((myConn.StartDt.Length > 0 && myConn.EndDt.Length > 0) && myConn.RptDateField != "")
            {
                if (strSelectFormula.Length > 0)
                    strSelectFormula = strSelectFormula + " and ";
                strSelectFormula = strSelectFormula + "{" + myConn.RptDateField + "} in Date(DateTime(" + CrDateToStr(myConn.StartDt) + ", 0, 0, 0)) to Date(DateTime(" + CrDateToStr(myConn.EndDt) + ", 0, 0, 0))";
                // The subtitle is wrapped in double quotes because it becomes the text of a
                // Crystal formula field, where it must be a string literal. Without a date filter
                // the field is set to an empty formula.
                strSubtitle = "\"From " + myConn.StartDt + " to " + myConn.EndDt + "\"";
            }
            // Each range is joined after the existing and date clauses. AddRange returns the
            // formula unchanged when it has nothing to add.
            strSelectFormula = AddRange(myConn, strSelectFormula, myConn.RptField1, myConn.StartRg1, myConn.EndRg1);
            strSelectFormula = AddRange(myConn, strSelectFormula, myConn.RptField2, myConn.StartRg2, myConn.EndRg2);

            reportDocument.DataDefinition.RecordSelectionFormula = strSelectFormula;
            reportDocument.DataDefinition.FormulaFields["subtitle"].Text = strSubtitle;
            return reportDocument;
        }

        /// <summary>
        /// Joins "{Table.Field} between start and end" to the formula. The column's type decides
        /// the quoting: text and bit values are quoted, any other, or an unknown column, not.
        /// </summary>
        private string AddRange(ConnectionInfo myConn, string strSelectFormula, string strField, string strStart, string strEnd)
        {
            // A range is skipped only when both bounds are empty or no field is set. A range with
            // one empty bound still produces a clause, with that side left blank.
            if ((strStart.Length == 0 && strEnd.Length == 0) || strField == "")
                return strSelectFormula;

            // strField must have the form Table.Field. Without a dot, s[1] throws
            // IndexOutOfRangeException.
            string[] s = strField.Split('.');
            int sqlType;
            using (SqlConnection conn = new SqlConnection(myConn.ConnString))
            {
                SqlCommand sqlCmdtypes = new SqlCommand("SELECT xtype FROM dbo.syscolumns WHERE (id = OBJECT_ID(N'[dbo].[' + @Table + ']')) AND (name = @Field)", conn);
                sqlCmdtypes.Parameters.AddWithValue("@Table", s[0]);
                sqlCmdtypes.Parameters.AddWithValue("@Field", s[1]);
                conn.Open();
                // ExecuteScalar returns null when no column matches, and Convert.ToInt32(null)
                // gives 0. That is why an unknown column falls through to the unquoted branch.
                sqlType = Convert.ToInt32(sqlCmdtypes.ExecuteScalar());
            }

            if (strSelectFormula.Length > 0)
                strSelectFormula = strSelectFormula + " and ";
            //varchar, text, char, nvarchar, nchar, ntext, bit
            if (sqlType == 167 || sqlType == 35 || sqlType == 175 || sqlType == 231 || sqlType == 239 || sqlType == 99 || sqlType == 104)
                return strSelectFormula + "{" + strField + "} >= '" + strStart + "' and { " + strField + "} <= '" + strEnd + "'";
            // For a numeric field Orders.Qty with bounds 10 and 20 the clause is "{Orders.Qty} >=
            // 10 and { Orders.Qty} <= 20". The space after the second brace comes from the
            // literal.
            return strSelectFormula + "{" + strField + "} >= " + strStart + " and { " + strField + "} <= " + strEnd;
        }

        /// <summary>
        /// Exports the report as a PDF and mails it to each address in Email, split on ';' if any
        /// is present, otherwise on ','.
        /// </summary>
        private void EmailReport(ConnectionInfo myConn, ReportDocument reportDocument)
        {
            // The PDF goes to the temp folder under the report's name with every ".rpt" removed,
            // so each run overwrites the same file.
            string strExportFilePath = Path.Combine(Path.GetTempPath(), myConn.RptFile.Replace(".rpt", "") + ".pdf");
            DiskFileDestinationOptions PDO = new DiskFileDestinationOptions();
            PDO.DiskFileName = strExportFilePath;
            ExportOptions myExportOptions = new ExportOptions();
            myExportOptions.ExportFormatType = ExportFormatType.PortableDocFormat;
            myExportOptions.ExportDestinationType = ExportDestinationType.DiskFile;
            myExportOptions.ExportDestinationOptions = PDO;
            reportDocument.Export(myExportOptions);

            // Two addresses joined by ';' split on ';' even if commas also appear. Pieces split on
            // ',' keep any space that follows the comma.
            char delimiter_email = myConn.EmailAddress.Contains(";") ? ';' : ',';
            foreach (string strAdd in myConn.EmailAddress.Split(delimiter_email))
            {
                // A trailing delimiter leaves an empty piece, which is skipped.
                if (strAdd == "")
                    continue;
                MailMessage message1 = new MailMessage(myConn.SMTPFromAddress, strAdd);
                message1.Subject = myConn.EmailSubject;
                message1.Body = "";
                // Each message gets its own attachment, and disposing it after the send releases
                // the PDF so File.Delete can remove it.
                using (Attachment att = new Attachment(strExportFilePath))
                {
                    message1.Attachments.Add(att);
                    SmtpClient smtpClient1 = new SmtpClient(myConn.SMTPServer);
                    smtpClient1.Port = myConn.SMTPPort;
                    smtpClient1.EnableSsl = myConn.SSL;
                    smtpClient1.Credentials = new NetworkCredential(myConn.SMTPUserID, myConn.SMTPPassword);
                    // Send throws on failure, which skips the remaining recipients and the
                    // deletion of the PDF.
                    smtpClient1.Send(message1);
                }
            }
            File.Delete(strExportFilePath);
        }

        /// <summary>
        /// Each character's byte in the system's default ANSI code page, less 114, as the service
        /// decodes the stored password.
        /// </summary>
        private string decryptAC(string strValue)
        {
            StringBuilder stbcpg = new StringBuilder(10);
            // The buffer holds 10 characters, enough for the code page number that
            // LOCALE_IDEFAULTANSICODEPAGE returns.
            GetLocaleInfo(GetSystemDefaultLCID(), LOCALE_IDEFAULTANSICODEPAGE, stbcpg, 10);
            Encoding defaultEncoding = Encoding.GetEncoding(Convert.ToInt32(stbcpg.ToString()));
            string strCrypt = string.Empty;
            foreach (char c in strValue)
                strCrypt = strCrypt + (char)(defaultEncoding.GetBytes(new[] { c })[0] - 114);
            return strCrypt;
        }

        /// <summary>
        /// Returns "year,month,day" without leading zeros, as Crystal's DateTime(y, m, d, 0, 0, 0)
        /// expects.
        /// </summary>
        private string CrDateToStr(string strDateIn)
        {
            // Convert.ToDateTime parses with the current culture. An unparseable value throws
            // FormatException, which the Load handler shows.
            DateTime dt1 = Convert.ToDateTime(strDateIn);
            // Month and day are joined without padding, so month three yields 3 rather than 03.
            return dt1.Year + "," + dt1.Month + "," + dt1.Day;
        }

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null here unless other
            // code adds to it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.crystalReportViewer1 = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            this.SuspendLayout();
            //
            // crystalReportViewer1
            //
            this.crystalReportViewer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.crystalReportViewer1.Name = "crystalReportViewer1";
            //
            // ValroTia
            //
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.crystalReportViewer1);
            this.Name = "ValroTia";
            this.Text = "Dralanix Report";
            this.Load += new System.EventHandler(this.ValroTia_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
