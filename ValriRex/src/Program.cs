/*
 * Starts the Windows Forms application by turning on visual styles, loading report settings into
 * the shared ConnectionInfo values, and then running the main ValroTia form. The settings come
 * from Report.xml in the executable's folder. Loading must finish before Application.Run so the
 * form sees the settings. A loading error is shown in a message box, and start-up continues with
 * whatever values had been set.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace ValriRex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both rendering settings must be applied before any window is created, which is why
            // they come before reading the file and running the form.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ReadXMLFile();
            Application.Run(new ValroTia());
        }
        private static void ReadXMLFile()
        {
            try
            {
                string filePath = Application.StartupPath + @"\Report.xml";
                // A short-lived instance is enough because ConnectionInfo keeps every value in
                // static fields that outlive this method.
                ConnectionInfo reportInfo = new ConnectionInfo();
                XmlDocument doc = new XmlDocument();
                XmlNodeList nodelist;
                // Throws if the file is missing or is not well-formed XML; the catch below shows
                // the error, and the report settings stay null.
                doc.Load(filePath);
                nodelist = doc.GetElementsByTagName("ReportInfo");
                // Each ReportInfo element is processed in document order, so if the file holds
                // more than one, the last element's values overwrite the earlier ones.
                foreach (XmlNode node1 in nodelist)
                {
                    XmlElement element = (XmlElement)node1;
                    // If a tag is absent, indexing [0] yields null and reading InnerText then
                    // throws. Assignments already made are kept, and the remaining fields keep
                    // their previous values.
                    reportInfo.IsBatch = element.GetElementsByTagName("Batch")[0].InnerText;
                    reportInfo.RptFile = element.GetElementsByTagName("Rptfile")[0].InnerText;
                    reportInfo.RptGroup = element.GetElementsByTagName("MyGroup")[0].InnerText;
                    reportInfo.StartDt = element.GetElementsByTagName("StartDt")[0].InnerText;
                    reportInfo.EndDt = element.GetElementsByTagName("EndDt")[0].InnerText;
                    reportInfo.StartRg1 = element.GetElementsByTagName("StartRg1")[0].InnerText;
                    reportInfo.EndRg1 = element.GetElementsByTagName("EndRg1")[0].InnerText;
                    reportInfo.StartRg2 = element.GetElementsByTagName("StartRg2")[0].InnerText;
                    reportInfo.EndRg2 = element.GetElementsByTagName("EndRg2")[0].InnerText;
                    reportInfo.TaskNo = element.GetElementsByTagName("Task")[0].InnerText;
                    reportInfo.Supplier = element.GetElementsByTagName("Supplier")[0].InnerText;
                    reportInfo.EmailAddress = element.GetElementsByTagName("Email")[0].InnerText;
                    reportInfo.EmailSubject = element.GetElementsByTagName("Subject")[0].InnerText;
                }
            }
            catch (Exception exc)
            {
                // The error is reported but not rethrown, so Main still goes on to run the form.
                MessageBox.Show("Error: " + exc.Message, "Dralanix Error");
            }
        }
    }
}
