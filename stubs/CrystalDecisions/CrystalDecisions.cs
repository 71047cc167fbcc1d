// Stand-in of the Crystal Reports engine and of the printer: Crystal Reports can't be had on this
// machine. A .rpt file here is a text file holding the report's saved record selection formula
// (empty for none). Export writes a plain-text rendering of the report to a file, and
// PrintToPrinter writes the same rendering to standard output under the printer's name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Shared
{
    public enum OpenReportMethod { OpenReportByDefault, OpenReportByTempCopy }

    public enum ExportDestinationType { NoDestination, DiskFile }

    public enum ExportFormatType
    {
        NoFormat, CrystalReport, RichText, WordForWindows, Excel, PortableDocFormat, ExcelRecord,
        Text, CharacterSeparatedValues, TabSeperatedText, Xml
    }

    public class ConnectionInfo
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public bool IntegratedSecurity { get; set; }
    }

    public class TableLogOnInfo
    {
        public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();
    }

    public class ParameterDiscreteValue
    {
        public object Value { get; set; }
    }

    public class ParameterValues : List<ParameterDiscreteValue>
    {
    }

    public class DiskFileDestinationOptions
    {
        public string DiskFileName { get; set; }
    }

    public class CharacterSeparatedValuesFormatOptions
    {
        public string SeparatorText { get; set; }
        public string Delimiter { get; set; }
    }

    public class ExportOptions
    {
        public ExportFormatType ExportFormatType { get; set; }
        public ExportDestinationType ExportDestinationType { get; set; }
        public object ExportFormatOptions { get; set; }
        public object ExportDestinationOptions { get; set; }

        public static CharacterSeparatedValuesFormatOptions CreateCharacterSeparatedValuesFormatOptions()
        {
            return new CharacterSeparatedValuesFormatOptions();
        }
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class Table
    {
        /// <summary>
        /// Does nothing here, whereas in Crystal Reports it applies the server, database and
        /// credentials to that table's connection.
        /// </summary>
        public void ApplyLogOnInfo(TableLogOnInfo logOnInfo)
        {
        }
    }

    public class Tables : List<Table>
    {
    }

    public class Database
    {
        /// <summary>
        /// Always holds one table whatever the .rpt holds, whereas a Crystal report lists the
        /// tables it was designed with.
        /// </summary>
        public Tables Tables { get; } = new Tables { new Table() };
    }

    public class FormulaFieldDefinition
    {
        public string Text { get; set; } = "";
    }

    /// <summary>The stand-in's .rpt holds no field list, so a field is made on first use.</summary>
    public class FieldDefinitions<T> : SortedDictionary<string, T> where T : new()
    {
        public new T this[string name]
        {
            get
            {
                if (!TryGetValue(name, out T field))
                    Add(name, field = new T());
                return field;
            }
        }
    }

    public class FormulaFieldDefinitions : FieldDefinitions<FormulaFieldDefinition>
    {
    }

    public class ParameterFieldDefinition
    {
        public ParameterValues CurrentValues { get; private set; } = new ParameterValues();

        public void ApplyCurrentValues(ParameterValues values)
        {
            CurrentValues = values;
        }
    }

    public class ParameterFieldDefinitions : FieldDefinitions<ParameterFieldDefinition>
    {
    }

    public class DataDefinition
    {
        public string RecordSelectionFormula { get; set; } = "";
        public FormulaFieldDefinitions FormulaFields { get; } = new FormulaFieldDefinitions();
        public ParameterFieldDefinitions ParameterFields { get; } = new ParameterFieldDefinitions();
    }

    public class PrintOptions
    {
        public string PrinterName { get; set; }
    }

    public class ReportDocument : IDisposable
    {
        private string fileName;
        private string serverName;
        private string databaseName;

        public Database Database { get; } = new Database();
        public DataDefinition DataDefinition { get; } = new DataDefinition();
        public PrintOptions PrintOptions { get; } = new PrintOptions();

        public void Load(string filename, OpenReportMethod openMethod)
        {
            DataDefinition.RecordSelectionFormula = File.ReadAllText(filename).TrimEnd('\r', '\n');
            fileName = filename;
        }

        /// <summary>
        /// Only server and database are kept, for the rendering, and user and password are dropped;
        /// Crystal uses all four to log on to the report's tables.
        /// </summary>
        public void SetDatabaseLogon(string user, string password, string server, string database)
        {
            serverName = server;
            databaseName = database;
        }

        /// <summary>The report as text: a label and a value a line, each enclosed in the delimiter.</summary>
        public string Render(string separator, string delimiter)
        {
            var lines = new List<string[]>
            {
                new[] { "Report", fileName },
                new[] { "Server", serverName },
                new[] { "Database", databaseName },
            };
            foreach (var parameter in DataDefinition.ParameterFields)
                foreach (ParameterDiscreteValue value in parameter.Value.CurrentValues)
                    lines.Add(new[] { "Parameter " + parameter.Key, Convert.ToString(value.Value) });
            lines.Add(new[] { "Record selection formula", DataDefinition.RecordSelectionFormula });
            foreach (var formula in DataDefinition.FormulaFields)
                lines.Add(new[] { "Formula " + formula.Key, formula.Value.Text });

            var text = new StringBuilder();
            foreach (string[] line in lines)
                text.Append(Enclose(line[0], delimiter)).Append(separator).Append(Enclose(line[1], delimiter)).Append(Environment.NewLine);
            return text.ToString();
        }

        private static string Enclose(string value, string delimiter) =>
            delimiter == "" ? value : delimiter + value.Replace(delimiter, delimiter + delimiter) + delimiter;

        public void Export(ExportOptions options)
        {
            var fileOptions = (DiskFileDestinationOptions)options.ExportDestinationOptions;
            var csv = options.ExportFormatOptions as CharacterSeparatedValuesFormatOptions;
            File.WriteAllText(fileOptions.DiskFileName,
                csv == null ? Render(": ", "") : Render(csv.SeparatorText, csv.Delimiter));
        }

        /// <summary>
        /// Copies, collation and page range are ignored and a single rendering is written, unlike
        /// Crystal, which prints the copies and pages asked for.
        /// </summary>
        public void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN)
        {
            Console.Write("Printer " + (PrintOptions.PrinterName == "" ? "(default)" : PrintOptions.PrinterName) + ":" + Environment.NewLine + Render(": ", ""));
            Console.Out.Flush();
        }

        /// <summary>
        /// Close and Dispose release nothing here, while in Crystal they close the report and free
        /// its engine resources.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace CrystalDecisions.Windows.Forms
{
    using System.Windows.Forms;
    using CrystalDecisions.CrystalReports.Engine;

    /// <summary>Shows the stand-in's rendering of its ReportSource as read-only text.</summary>
    public class CrystalReportViewer : TextBox
    {
        private object reportSource;

        public CrystalReportViewer()
        {
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Both;
        }

        public object ReportSource
        {
            get { return reportSource; }
            set
            {
                reportSource = value;
                Text = ((ReportDocument)value).Render(": ", "");
            }
        }
    }
}
