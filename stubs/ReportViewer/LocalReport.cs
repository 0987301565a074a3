// Stand-in for Microsoft.Reporting.WinForms.LocalReport (Microsoft ReportViewer): it reads the .rdlc
// named by ReportEmbeddedResource from the assembly that embeds it, takes the fields of its DataSet and
// renders the rows of the data source of that name under those fields as an Excel workbook (ClosedXML).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ClosedXML.Excel;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport
    {
        public List<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();

        public string ReportEmbeddedResource { get; set; }

        // The data sources are read when the report renders, so there is nothing to reload here.
        public void Refresh()
        {
        }

        /// <summary>
        /// The deviceInfo argument is ignored here, unlike ReportViewer, which reads page and
        /// rendering settings from it.
        /// </summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            // Only the Excel formats are accepted here, unlike ReportViewer, which also renders
            // PDF, Word and image output.
            if (!string.Equals(format, "EXCEL", StringComparison.OrdinalIgnoreCase) && !string.Equals(format, "EXCELOPENXML", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("The rendering format '" + format + "' is not supported.");

            ReportTable table = BuildTable();
            byte[] bytes;
            using (var workbook = new XLWorkbook())
            {
                IXLWorksheet sheet = workbook.Worksheets.Add(table.Name);
                for (int c = 0; c < table.Fields.Count; c++)
                {
                    sheet.Cell(1, c + 1).Value = table.Fields[c];
                    sheet.Cell(1, c + 1).Style.Font.Bold = true;
                }
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    for (int c = 0; c < table.Fields.Count; c++)
                    {
                        if (table.Rows[r][c] != null)
                            sheet.Cell(r + 2, c + 1).Value = table.Rows[r][c];
                    }
                }
                using (var stream = new MemoryStream())
                {
                    workbook.SaveAs(stream);
                    bytes = stream.ToArray();
                }
            }

            // Both EXCEL and EXCELOPENXML give an .xlsx workbook here, unlike ReportViewer, where
            // EXCEL gives an Excel 97-2003 .xls file with its own MIME type.
            mimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            encoding = null;
            fileNameExtension = "xlsx";
            streams = new string[0];
            warnings = new Warning[0];
            return bytes;
        }

        // The report's DataSet fields and, under them, the values of each row of the data source
        // that bears the DataSet's name.
        internal ReportTable BuildTable()
        {
            XDocument definition = LoadDefinition();
            XNamespace ns = definition.Root.Name.Namespace;
            // Only the first DataSet of the definition is read here, unlike ReportViewer, which
            // processes every DataSet the report uses.
            XElement dataSet = definition.Root.Element(ns + "DataSets").Element(ns + "DataSet");
            string dataSetName = (string)dataSet.Attribute("Name");
            List<XElement> fields = dataSet.Element(ns + "Fields").Elements(ns + "Field").ToList();

            ReportDataSource source = DataSources.FirstOrDefault(s => s.Name == dataSetName);
            if (source == null)
                throw new InvalidOperationException("A data source instance has not been supplied for the data source '" + dataSetName + "'.");

            var table = new ReportTable
            {
                Name = Path.GetFileNameWithoutExtension(ReportEmbeddedResource).Split('.').Last(),
                Fields = fields.Select(f => (string)f.Attribute("Name")).ToList()
            };
            List<string> dataFields = fields.Select(f => (string)f.Element(ns + "DataField")).ToList();

            foreach (object item in Rows(source.Value))
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                var values = new object[dataFields.Count];
                for (int c = 0; c < dataFields.Count; c++)
                {
                    PropertyDescriptor property = properties.Find(dataFields[c], false);
                    object value = property?.GetValue(item);
                    values[c] = value is DBNull ? null : value;
                }
                table.Rows.Add(values);
            }
            return table;
        }

        private static IEnumerable Rows(object value)
        {
            // A DataTable (an IListSource) lists its rows as DataRowViews; a BindingSource or a list
            // enumerates its items.
            if (value is IListSource listSource)
                return listSource.GetList();
            return value as IEnumerable ?? new object[0];
        }

        private XDocument LoadDefinition()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !assembly.GetManifestResourceNames().Contains(ReportEmbeddedResource))
                    continue;
                using (Stream stream = assembly.GetManifestResourceStream(ReportEmbeddedResource))
                    return XDocument.Load(stream);
            }
            throw new InvalidOperationException("The report definition '" + ReportEmbeddedResource + "' has not been specified or was not found.");
        }
    }

    internal class ReportTable
    {
        public string Name;
        public List<string> Fields;
        public List<object[]> Rows = new List<object[]>();
    }
}
