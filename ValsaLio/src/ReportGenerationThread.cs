/*
 * Runs one scheduled report: reads the report's settings row from the Report or Custom table,
 * turns its date and range settings into a record selection formula, and then prints it, exports
 * it to disk and/or emails it. GenerateReport does every step in order and keeps the settings in
 * instance fields between steps, so concurrent calls on one instance would share those fields. The
 * column types of the two range fields are looked up in syscolumns to decide whether range bounds
 * are written quoted. Any exception ends the run and is written to the Application event log as a
 * warning by WriteEventToWindowsLog. CrDateToStr and SetCurrentValuesForParameterField are helpers
 * for the formula and for the report's name parameter.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Drawing.Printing;

namespace ValsaLio
{
    public class ReportGenerationThread
    {
		/// <summary>
		/// Settings read from one row of the settings table; the date and range fields may be
		/// replaced later in GenerateReport.
		/// </summary>
		private string rptName;
		private int IsDateRange;
		/// <summary>
		/// Dates arrive as mm/dd/yyyy text (CONVERT style 101), or in the current culture's short
		/// date form when a preset replaces them; an empty value means no date filter.
		/// </summary>
		private string StartDt;
		private string EndDt;
		private string StartRg1;
		private string EndRg1;
		private string StartRg2;
		private string EndRg2;
		private bool ToPrint;
		private bool ToEmail;
		private bool ToFile;
        private bool AutoGenerateName;
		private string EmailAddress;
        private string ExportFileName;
        private string ExportFileType;
		/// <summary>
		/// RptDateField, RptField1 and RptField2 are report field names in table.field form,
		/// written inside braces in the selection formula.
		/// </summary>
		private string RptDateField;
		private string RptField1;
		private string RptField2;
		private string RptCategory;
		private string RptDesc;
		/// <summary>
		/// Set to false only for the listed text or bit type codes; decides whether range bounds
		/// are written quoted.
		/// </summary>
		private bool IsRange1Numeric;
		private bool IsRange2Numeric;

        public ReportGenerationThread()
        {			
		}

        /// <summary>
        /// Reads the default printer from a new PrinterSettings and returns an empty string if that
        /// throws.
        /// </summary>
        public static string DefaultPrinterName()
        {
            string functionReturnValue;
            PrinterSettings settings = new PrinterSettings();
            try
            {
                functionReturnValue = settings.PrinterName;
            }
            catch (Exception ex)
            {
                functionReturnValue = "";
            }
            finally
            {
                settings = null;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// theRptName and theRptCategory select the settings row; IsCustom picks both the Custom
        /// table and the custom report folder.
        /// </summary>
        public void GenerateReport(string theRptName, bool IsCustom, string theRptCategory)
        {
            try
            {
				rptName = theRptName;
				
				ConnectionInfo CInfo = new ConnectionInfo();
				string sRptDir = "";
				
				if(IsCustom) 
				{
					sRptDir = "Custom";
				} 
				else 
				{
					sRptDir = "Report"; 
				}

				// ISNULL in the query below gives each column a default, so the typed getters
				// never meet DBNull; the table name comes from sRptDir, while name and group are
				// bound as parameters.
				SqlConnection RpCnn = new SqlConnection(CInfo.ConnString);
 
				//create a sql command and pass it the SQl statement and connection
				SqlCommand RpCmd = new SqlCommand("SELECT ISNULL(Name, ''), ISNULL(ADateRange, 0), ISNULL(CONVERT(VARCHAR, AStartDate, 101), ''), "
									+"ISNULL(CONVERT(VARCHAR, AEndDate, 101), ''), ISNULL(AStartRange1, ''), ISNULL(AEndRange1, ''), ISNULL(AStartRange2, ''), "
									+"ISNULL(AEndRange2, ''), ISNULL(ToPrint, 0), ISNULL(ToEmail, 0), ISNULL(ToFile, 0), ISNULL(AutoGenerateName, 0), "
									+"ISNULL(EmailAddress, ''), ISNULL(FileName, ''), ISNULL(FileType, ''), ISNULL(DateField, ''), "
									+"ISNULL(Field1, ''), ISNULL(Field2, ''), ISNULL(MyGroup, ''), ISNULL(Description, '') FROM " 
									+ sRptDir + " WHERE Name = @Name AND MyGroup = @Group", RpCnn);
				RpCmd.Parameters.AddWithValue("@Name", rptName);
				RpCmd.Parameters.AddWithValue("@Group", theRptCategory);
				
				//open the conenction to database
				RpCnn.Open();
				
				//create a SQL data reader to read the values from database. This case single Value per parameter name.
				SqlDataReader RpReader = RpCmd.ExecuteReader();

				// If several rows match, the last one read wins; if none match, the fields keep
				// whatever values they had.
				if (RpReader.HasRows) 
				{
					while (RpReader.Read()) 
					{
						IsDateRange = RpReader.GetInt32(1);
						StartDt = RpReader.GetString(2);
						EndDt = RpReader.GetString(3);
						StartRg1 = RpReader.GetString(4);
						EndRg1 = RpReader.GetString(5);
						StartRg2 = RpReader.GetString(6);
						EndRg2 = RpReader.GetString(7);
						ToPrint = RpReader.GetBoolean(8);
						ToEmail = RpReader.GetBoolean(9);
						ToFile = RpReader.GetBoolean(10);
						AutoGenerateName = RpReader.GetBoolean(11);
						EmailAddress = RpReader.GetString(12);
						ExportFileName = RpReader.GetString(13);
						ExportFileType = RpReader.GetString(14);
						RptDateField = RpReader.GetString(15);
						RptField1 = RpReader.GetString(16);
						RptField2 = RpReader.GetString(17);
						RptCategory = RpReader.GetString(18);
						RptDesc = RpReader.GetString(19);
					}
				}
				RpReader.Close();
				RpCnn.Close();
				// With no stored file name, the report name without .rpt under C:\ is used, e.g.
				// Sales.rpt gives C:\Sales; one specific CompanyName replaces this with a fixed
				// folder even when a name was stored.
				if(ExportFileName == "")
					ExportFileName = "C:\\" + rptName.Replace(".rpt", "");

				if(CInfo.CompanyName == "Harbor Depot")
					ExportFileName = "C:\\ReportsToBeDeleted\\" + rptName.Replace(".rpt", "");

				char[] delimiter = { '.' };

				string[] s;
				string strTbl1 = "";
				string strField1 = "";

				// RptField1 must be in table.field form: "Orders.Total" splits into table Orders
				// and column Total.
				if (RptField1.Length > 0) 
				{
					s = RptField1.Split(delimiter);
					strTbl1 = s[0];
					strField1 = s[1];
				}

				// Presets replace the stored dates: 1 today, 2 yesterday, 3 the seven days ending
				// yesterday, 4 the last 30 days through today; any other value keeps the stored
				// dates. Example: a run on 15 March with preset 3 gives 8 March to 14 March.
				switch (IsDateRange) 
				{
					case 1: //Today
						StartDt = DateTime.Now.Date.ToShortDateString();
						EndDt = DateTime.Now.Date.ToShortDateString();
						break;

					case 2: //Yesterday
						StartDt = System.DateTime.Now.AddDays(-1).Date.ToShortDateString();
						EndDt = System.DateTime.Now.AddDays(-1).Date.ToShortDateString();
						break;

					case 3: //Last 7 Days
						StartDt = System.DateTime.Now.AddDays(-7).Date.ToShortDateString();
						EndDt = System.DateTime.Now.AddDays(-1).Date.ToShortDateString();
						break;

					case 4: //Last 30 Days
						StartDt = System.DateTime.Now.AddDays(-30).Date.ToShortDateString();
						EndDt = System.DateTime.Now.Date.ToShortDateString();
						break;

				}
				
				SqlConnection CmdCnn = new SqlConnection(CInfo.ConnString);
				
				// Looks up the column's type code in syscolumns. When RptField1 is empty, both
				// parameters are empty and no row matches; ExecuteScalar then returns null,
				// Convert.ToInt32 turns that into 0, and 0 falls to the default (numeric) case.
				SqlCommand sqlCmdtypes = new SqlCommand("SELECT  xtype FROM dbo.syscolumns WHERE(id = OBJECT_ID(N'[dbo].[' + @Table + ']')) AND (name = @Field)", CmdCnn);
				sqlCmdtypes.Parameters.AddWithValue("@Table", strTbl1);
				sqlCmdtypes.Parameters.AddWithValue("@Field", strField1);
				
				CmdCnn.Open();
				int sqlType = Convert.ToInt32(sqlCmdtypes.ExecuteScalar());

				switch (sqlType) 
				{
					//varchar, text, char, nvarchar, nchar, ntext, bit
					case 167:
					case 35:
					case 175:
					case 231:
					case 239:
					case 99:
					case 104:
					{
						IsRange1Numeric = false;
					}
						break;
					
					default:
					{
						IsRange1Numeric = true;
					}
						break;
				}

				CmdCnn.Close();
								
				// If RptField2 is empty, the table and column from RptField1 are queried again;
				// IsRange2Numeric is only read when RptField2 is non-empty, so that result has no
				// effect.
				if (RptField2.Length > 0) 
				{
					string[] s1 = RptField2.Split(delimiter);
					strTbl1 = s1[0];
					strField1 = s1[1];
				}
				
				// Reuses CmdCnn, which was closed above and so can be opened again.
				sqlCmdtypes = new SqlCommand("SELECT  xtype FROM dbo.syscolumns WHERE(id = OBJECT_ID(N'[dbo].[' + @Table + ']')) AND (name = @Field)", CmdCnn);
				sqlCmdtypes.Parameters.AddWithValue("@Table", strTbl1);
				sqlCmdtypes.Parameters.AddWithValue("@Field", strField1);

				CmdCnn.Open();
				sqlType = Convert.ToInt32(sqlCmdtypes.ExecuteScalar());

				switch (sqlType) 
				{
					//varchar, text, char, nvarchar, nchar, ntext, bit
					case 167:
					case 35:
					case 175:
					case 231:
					case 239:
					case 99:
					case 104:
					{
						IsRange2Numeric = false;
					}
						break;
					
					default:
					{
						IsRange2Numeric = true;
					}
						break;
				}

				CmdCnn.Close();

				String rptPath = "";
				// IsCustom chooses the folder, but the file name is always CInfo.RptFile rather
				// than rptName.
				if(IsCustom) 
				{
					rptPath = CInfo.RptCustomPath + "\\" + CInfo.RptFile;
				} 
				else 
				{
					rptPath = CInfo.RptPath + "\\" + CInfo.RptFile; 
				}

				String strSubtitle = "", strSelectFormula = "";

				//** When there are parameters in selection record formula then we need to pass parameters to CrystalReportDocument.

				CrystalDecisions.Shared.TableLogOnInfo reportTableLogOnInfo = new CrystalDecisions.Shared.TableLogOnInfo();
				
				// "1" means Windows authentication; any other value uses the stored user name and
				// password.
				if(CInfo.WinAuth == "1")
					reportTableLogOnInfo.ConnectionInfo.IntegratedSecurity = true;
				else
				{
					reportTableLogOnInfo.ConnectionInfo.UserID = CInfo.DbUserName;
					reportTableLogOnInfo.ConnectionInfo.Password = CInfo.DbPassword;
				}
					
				reportTableLogOnInfo.ConnectionInfo.ServerName = CInfo.ServerName;
				reportTableLogOnInfo.ConnectionInfo.DatabaseName = CInfo.DatabaseName;
					
				//The report document takes current object of Report Class to Associate Crystalreports with our application
				CInfo.ExceptionMessage = rptPath;
				ReportDocument reportDocument = new ReportDocument();
					
				try
				{
					//using the actual path and name of the report
					reportDocument.Load(rptPath, CrystalDecisions.Shared.OpenReportMethod.OpenReportByDefault);

					//Set database credentials for the report.
					reportDocument.SetDatabaseLogon(CInfo.DbUserName, CInfo.DbPassword, CInfo.ServerName, CInfo.DatabaseName);

					// Every table in the report gets the same logon info, so each one connects to
					// the configured server and database.
					for (int i = 0; i < reportDocument.Database.Tables.Count; i++)
					{
						reportDocument.Database.Tables[i].ApplyLogOnInfo(reportTableLogOnInfo);
					}
						
					//set values into the parameters and execute the report...
					ArrayList aList = new ArrayList();
					// The company name is the one value passed to the report's parameter.
					aList.Add(CInfo.StrCompanyName);
					SetCurrentValuesForParameterField(reportDocument, aList,true);

					strSelectFormula = reportDocument.DataDefinition.RecordSelectionFormula;
					// A formula that is only a line break counts as none, so no leading " and " is
					// added to it.
					if (strSelectFormula == "\r\n")
						strSelectFormula = "";

					// Each of the three filters is appended after " and " when text already
					// exists. Example: StartDt 03/01/2024, EndDt 03/07/2024 and RptDateField
					// Orders.OrderDate give {Orders.OrderDate} in Date(DateTime(2024,3,1, 0, 0,
					// 0)) to Date(DateTime(2024,3,7, 0, 0, 0)), and the subtitle becomes a quoted
					// formula string, "From 03/01/2024 to 03/07/2024".
					if ((StartDt.Length > 0 && EndDt.Length > 0) && RptDateField != "") 
					{
						if (strSelectFormula.Length > 0)
							strSelectFormula = strSelectFormula + " and ";
						else
							strSelectFormula = "";

						string strStartDate = CrDateToStr(StartDt);
						string strEndDate = CrDateToStr(EndDt);
						strSelectFormula = strSelectFormula + "{" + RptDateField + "} in Date(DateTime(" + strStartDate + ", 0, 0, 0)) to Date(DateTime(" + strEndDate + ", 0, 0, 0))";
						strSubtitle = "\"From " + StartDt + " to " + EndDt + "\"";
					}

					// Either bound being set adds the filter, and both bounds are written into it.
					// A numeric column gives {T.F} >= 10 and { T.F} <= 20; any other column puts
					// the bounds in single quotes.
					if ((StartRg1.Length > 0 || EndRg1.Length > 0) && RptField1 != "") 
					{
						if (strSelectFormula.Length > 0)
							strSelectFormula = strSelectFormula + " and ";
						else
							strSelectFormula = "";

						if(IsRange1Numeric)
						{
							strSelectFormula = strSelectFormula + "{" + RptField1 + "} >= " + StartRg1 + " and { " + RptField1 + "} <= " + EndRg1;
						}
						else
						{
							strSelectFormula = strSelectFormula + "{" + RptField1 + "} >= '" + StartRg1 + "' and { " + RptField1 + "} <= '"+ EndRg1 + "'";
						}
					}

					// Same as the first range, but for RptField2 with its own type check.
					if ((StartRg2.Length > 0 || EndRg2.Length > 0) && RptField2 != "") 
					{
						if (strSelectFormula.Length > 0)
							strSelectFormula = strSelectFormula + " and ";
						else
							strSelectFormula = "";
				
						if(IsRange2Numeric)
						{
							strSelectFormula = strSelectFormula + "{" + RptField2 + "} >= " + StartRg2 + " and { " + RptField2 + "} <= " + EndRg2;
						}
						else
						{
							strSelectFormula = strSelectFormula + "{" + RptField2 + "} >= '" + StartRg2 + "' and { " + RptField2 + "} <= '"+ EndRg2 + "'";
						}
					}

					reportDocument.DataDefinition.RecordSelectionFormula = strSelectFormula;
					// Sets the report's formula field named subtitle; it stays an empty string
					// when no date filter was added.
					reportDocument.DataDefinition.FormulaFields["subtitle"].Text = strSubtitle;

					ExportFormatType myExportFormatType = ExportFormatType.NoFormat;
					string strFileExt = "";

					// Maps the stored type name to an export format and extension; a name that
					// matches no case leaves NoFormat and no extension. CharacterSeparated, Csv
					// and TabSeparated share one format and differ only in the separator set
					// later.
					switch (ExportFileType)
					{
						case "PDF":
							myExportFormatType = ExportFormatType.PortableDocFormat;
							strFileExt = ".pdf";
							break;
						case "Text":
							myExportFormatType = ExportFormatType.Text;
							strFileExt = ".txt";
							break;
						case "CharacterSeparated":
							myExportFormatType = ExportFormatType.CharacterSeparatedValues;
							strFileExt = ".txt";
							break;
						case "CrystalReportRPT":
							myExportFormatType = ExportFormatType.CrystalReport;
							strFileExt = ".rpt";
							break;
						case "Csv":
							myExportFormatType = ExportFormatType.CharacterSeparatedValues;
							strFileExt = ".csv";
							break;
						case "ExcelXLS":
							myExportFormatType = ExportFormatType.Excel;
							strFileExt = ".xls";
							break;
						case "RTF":
							myExportFormatType = ExportFormatType.RichText;
							strFileExt = ".rtf";
							break;
						case "TabSeparated":
							myExportFormatType = ExportFormatType.CharacterSeparatedValues;
							strFileExt = ".txt";
							break;
						case "TabSeparatedText":
							myExportFormatType = ExportFormatType.TabSeperatedText;
							strFileExt = ".txt";
							break;
						case "WordForWindows":
							myExportFormatType = ExportFormatType.WordForWindows;
							strFileExt = ".doc";
							break;
						case "XML":
							myExportFormatType = ExportFormatType.Xml;
							strFileExt = ".xml";
							break;
                        case "Excel (Data Only)":
                            myExportFormatType = ExportFormatType.ExcelRecord;
                            strFileExt = ".xls";
                            break;
                    }


                    if (ToPrint)
                    {
                        PrinterSettings settings = new PrinterSettings();
                        reportDocument.PrintOptions.PrinterName = settings.PrinterName;
                        // Prints one collated copy, pages 1 to 9999, on the machine's default
                        // printer.
                        reportDocument.PrintToPrinter(1, true, 1, 9999);
                    }

					if (ToFile) 
					{
						string strExportFilePath;
						
						// With AutoGenerateName, ExportFileName is a folder, and the name adds
						// month, day, year, hour, minute and second without zero padding.
						// Otherwise ExportFileName is the full path without extension. Example:
						// C:\Out, Sales.rpt and PDF at 14:07:09 on 5 March 2024 give
						// C:\Out\Sales3520241479.pdf.
						if (AutoGenerateName) 
						{
							strExportFilePath = ExportFileName + "\\" + rptName.Replace(".rpt", "") + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Year.ToString()+ DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + strFileExt;
						} 
						else 
						{
							strExportFilePath = ExportFileName + strFileExt;
						}
                        
						DiskFileDestinationOptions PDO = new DiskFileDestinationOptions();
                        ExportOptions myExportOptions = new ExportOptions();

						myExportOptions.ExportFormatType = myExportFormatType;

                        myExportOptions.ExportDestinationType = ExportDestinationType.DiskFile;
						PDO.DiskFileName = strExportFilePath;

                        // Delimiter '"' encloses each value. The separator between values is ",",
                        // "|" or a tab, depending on the type.
                        if ((ExportFileType == "Csv") || (ExportFileType == "CharacterSeparated") || (ExportFileType == "TabSeparated"))
                        {
                            CharacterSeparatedValuesFormatOptions DFO = ExportOptions.CreateCharacterSeparatedValuesFormatOptions();
                            DFO.Delimiter = "\"";

                            if (ExportFileType == "Csv")
                                DFO.SeparatorText = ",";
                            else if (ExportFileType == "CharacterSeparated")
                                DFO.SeparatorText = "|";
                            else
                                DFO.SeparatorText = "\t";

                            myExportOptions.ExportFormatOptions = DFO;
                        }

                        myExportOptions.ExportDestinationOptions = PDO;
						reportDocument.Export(myExportOptions);                      
                    }


					if (ToEmail) 
					{
						string strExportFilePath;
					
						if (AutoGenerateName) 
						{
							// The same name as the ToFile export, in the ExportFileName folder.
							strExportFilePath = ExportFileName + "\\" + rptName.Replace(".rpt", "") + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Year.ToString()+ DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + strFileExt;
						} 
						else 
						{
							strExportFilePath = ExportFileName + strFileExt;
						}
					
						
						DiskFileDestinationOptions PDO = new DiskFileDestinationOptions();

						ExportOptions myExportOptions = new ExportOptions();
						myExportOptions.ExportDestinationType = ExportDestinationType.DiskFile;
						myExportOptions.ExportFormatType = myExportFormatType;

						PDO.DiskFileName = strExportFilePath;

						if ((ExportFileType == "Csv") || (ExportFileType == "CharacterSeparated") || (ExportFileType == "TabSeparated"))
						{
							CharacterSeparatedValuesFormatOptions DFO = ExportOptions.CreateCharacterSeparatedValuesFormatOptions();
							DFO.Delimiter = "\"";

							if (ExportFileType == "Csv")
								DFO.SeparatorText = ",";
							else if (ExportFileType == "CharacterSeparated")
								DFO.SeparatorText = "|";
							else
								DFO.SeparatorText = "\t";

							myExportOptions.ExportFormatOptions = DFO;
						}

						myExportOptions.ExportDestinationOptions = PDO;
					
						// An existing file at the path is deleted before the export writes it
						// again.
						System.IO.FileInfo fileinfo = new System.IO.FileInfo(strExportFilePath);
						if (fileinfo.Exists) 
						{
							fileinfo.Delete();
						}

						reportDocument.Export(myExportOptions);

						// The list is split on ';' if it holds one, otherwise on ','; when it
						// holds both, ';' wins. Example: "V100;admin" gives V100 and admin. Each
						// entry is a lookup key, not an address.
						char delimiter_email = ',';

						if (EmailAddress.Contains(","))
							delimiter_email = ',';

						if (EmailAddress.Contains(";"))
							delimiter_email = ';';

						string[] e = EmailAddress.Split(
							delimiter_email
						);

						Attachment att = null;

                        foreach (string strAdd in e)
                        {
                            if (strAdd != "") 
							{
								SqlConnection RpCnn_email = new SqlConnection(CInfo.ConnString);

								string strEmailTo = "";
								// Each entry is first looked up as a MyNo in Vend. If that throws,
								// including when no row matches and ToString is called on the null
								// from ExecuteScalar, it is retried as a MyUser in MyUser; a
								// failure there ends the run through the outer catch.
								try
								{
									SqlCommand RpCmd_email = new SqlCommand("SELECT EMail FROM Vend WHERE MyNo = @MyNo", RpCnn_email);
									RpCmd_email.Parameters.AddWithValue("@MyNo", strAdd);
									RpCnn_email.Open();
									strEmailTo = RpCmd_email.ExecuteScalar().ToString();
									RpCnn_email.Close();
								} 
								catch 
								{
									RpCnn_email.Close();
									SqlCommand RpCmd_email = new SqlCommand("SELECT EMail FROM MyUser WHERE MyUser = @MyUser", RpCnn_email);
									RpCmd_email.Parameters.AddWithValue("@MyUser", strAdd);
									RpCnn_email.Open();
									strEmailTo = RpCmd_email.ExecuteScalar().ToString();
									RpCnn_email.Close();
								}

								// The looked-up EMail value may itself hold several addresses,
								// split by the same rule.
								char delimiter_email2 = ',';

								if (strEmailTo.Contains(","))
									delimiter_email2 = ',';

                                if (strEmailTo.Contains(";"))
                                    delimiter_email2 = ';';

								// Lets the operating system choose the TLS versions for
								// connections made through ServicePointManager.
								ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;

								string[] e2 = strEmailTo.Split(
									delimiter_email2
								);

								foreach (string strAdd2 in e2)
								{
									if (strAdd2 == "")
										continue;
									// One message per address, each with its own attachment on the
									// exported file; the attachment is disposed after sending,
									// which releases the file.
									MailMessage message1 = new MailMessage(CInfo.SMTPFromAddress, strAdd2);
									message1.Subject = "Dralanix Automated Report - " + RptCategory + ":" + RptDesc;
									message1.Body = "";

									att = new Attachment(strExportFilePath);
									message1.Attachments.Add(att);
									
									// A new SMTP client per message, using the server, port, SSL
									// flag and credentials from ConnectionInfo.
									SmtpClient smtpClient1 = new SmtpClient(CInfo.SMTPServer);
                                    smtpClient1.Port = CInfo.SMTPPort;
                                    smtpClient1.EnableSsl = CInfo.SSL;

                                    smtpClient1.Credentials = new NetworkCredential(CInfo.SMTPUserID, CInfo.SMTPPassword);
                                    smtpClient1.Send(message1);
                                    att.Dispose();
								}
							}
						}
						if (att != null)
							att.Dispose();
						
						// Only the emailed copy is removed, and not when it is also the ToFile
						// export. A ToFile export is always kept.
						if(!CInfo.KeepFiles && !ToFile) 
						{
							System.IO.FileInfo fileinfo2 = new System.IO.FileInfo(strExportFilePath);
							if (fileinfo2.Exists) 
							{
								fileinfo2.Delete();
							}
						}						
					}
				}
				finally 
				{
					// Closing and disposing the report document runs even when printing, export or
					// mail fails, before the outer catch logs the error.
					reportDocument.Close();
					reportDocument.Dispose();
				}
			}
			catch (Exception ex) 
			{
				// A fresh ConnectionInfo is created because the one in the try block is out of
				// scope here; the message names its RptFile, plus the inner exception's message if
				// there is one.
				ConnectionInfo CInfo = new ConnectionInfo();
                WriteEventToWindowsLog("ValsaLio", CInfo.RptFile + " failed. Message: " + ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }	
		}

        /// <summary>
        /// Creates the event source in the Application log on first use, then writes the text as a
        /// warning.
        /// </summary>
        public void WriteEventToWindowsLog(string strMyApp, string strEvent)
	    {
            if (!System.Diagnostics.EventLog.SourceExists(strMyApp))
			System.Diagnostics.EventLog.CreateEventSource(strMyApp, "Application");
			
		    EventLog MyLog = new EventLog();
		    MyLog.Source = strMyApp;
		    MyLog.WriteEntry(strEvent, EventLogEntryType.Warning);

	    }

        /// <summary>
        /// Sets the first list element, as text, as the single current value of the report
        /// parameter named name.
        /// </summary>
        private void SetCurrentValuesForParameterField(ReportDocument 
            reportDocument, ArrayList arrayList, bool blIsLabelReport)
        {
            ParameterValues currentParameterValues = new ParameterValues();
            ParameterDiscreteValue parameterDiscreteValue = new 
                ParameterDiscreteValue();

            parameterDiscreteValue.Value = arrayList[0].ToString();

            currentParameterValues.Add(parameterDiscreteValue);
            ParameterFieldDefinitions parameterFieldDefinitions = 
                reportDocument.DataDefinition.ParameterFields;
            ParameterFieldDefinition parameterFieldDefinition = 
                parameterFieldDefinitions["name"];
            parameterFieldDefinition.ApplyCurrentValues(currentParameterValues);
        }

        /// <summary>
        /// Parses the date with the current culture and returns year,month,day for the report's
        /// DateTime function; under a US culture, 03/07/2024 becomes 2024,3,7.
        /// </summary>
        private string CrDateToStr(string strDateIn)
        {
            DateTime dt1 = Convert.ToDateTime(strDateIn);
            string strDay = dt1.Day.ToString();
            string strMonth = dt1.Month.ToString();
            string strYear = dt1.Year.ToString();
            string strDateOut = strYear + "," + strMonth + "," + strDay;

            return strDateOut;
        }
    }
}
