/*
 * Writes a two-row Conditions table to an Excel file with the add-in's export helper. It then
 * reads the file back with ClosedXML the way the playbook import does and compares every cell as
 * text. Values such as "3/4", "=Area", "1|5|" and nulls must come back unchanged.
 */
using ClosedXML.Excel;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace XRAY.Tests
{
    public class PlaybookExcelTests
    {
        [Fact]
        public void PlaybookWorkbookReadsBackAsTheImportReadsIt()
        {
            // Shaped as ConditionBrowser.ExportPlaybook_Click builds it.
            DataTable dt = new DataTable("Conditions");
            // Only the id column is typed long, so 7L and 8L compare through ToString as "7" and
            // "8".
            dt.Columns.Add("Conditions_Id", typeof(long));
            foreach (string c in new[] { "Components_Id", "Conditions_Value", "Conditions_Name", "Conditions_Description", "Conditions_Qty", "Conditions_Unit", "Conditions_ParameterName", "Conditions_ParameterValue", "Conditions_Active", "Conditions_Round", "Conditions_DescSrc", "ScanningOptions_Ids" })
                dt.Columns.Add(c);
            dt.Rows.Add(7L, "3", "Type = Basic Wall", "KM-1", "3/4", "=Area", "SF", "LEVEL", "Level 1", "1", "2", "0", "1|5|");
            // The null is stored as DBNull, whose ToString is empty, so that cell must read back
            // as an empty string.
            dt.Rows.Add(8L, "4", "Material = Brick", "KM-2", null, "Volume", "CY", "", "", "0", "0", "1", null);
            DataSet ds = new DataSet("Playbook");
            ds.Tables.Add(dt);
            string path = Path.Combine(Path.GetTempPath(), "XRAY-Conditions-Playbook-test.xlsx");

            global::Business.Excel.CreateExcelFile.CreateExcelDocument(ds, path);

            // Read back as ConditionBrowser.ImportPlaybook_Click does.
            using (XLWorkbook wb = new XLWorkbook(path))
            {
                IXLWorksheet ws = wb.Worksheet("Conditions");
                IXLRangeRow headers = ws.FirstRowUsed().RowUsed();
                // The table spans from the header row's first cell to the last used cell, so its
                // header texts become the field names that Field looks up below.
                IXLTable table = ws.Range(ws.Row(headers.RowNumber()).FirstCell().Address, ws.LastCellUsed().Address).RangeUsed().AsTable();
                IXLTableRow[] rows = table.DataRange.Rows().ToArray();
                Assert.Equal(dt.Rows.Count, rows.Length);
                for (int r = 0; r < rows.Length; r++)
                    foreach (DataColumn col in dt.Columns)
                        Assert.Equal(dt.Rows[r][col].ToString(), rows[r].Field(col.ColumnName).GetString());
            }
            File.Delete(path);
        }
    }
}
