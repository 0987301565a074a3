using ClosedXML.Excel;
using System;
using System.Data;

namespace Business.Excel
{
    /// <summary>
    /// Writes a DataSet to an .xlsx workbook: one worksheet per DataTable, named as the table,
    /// with the column names in the first row and one row per DataRow below.
    /// </summary>
    public static class CreateExcelFile
    {
        public static void CreateExcelDocument(DataSet ds, string excelFilename)
        {
            using (XLWorkbook xlWorkbook = new XLWorkbook())
            {
                foreach (DataTable dt in ds.Tables)
                {
                    IXLWorksheet xlWorksheet = xlWorkbook.Worksheets.Add(dt.TableName);

                    for (int col = 0; col < dt.Columns.Count; col++)
                    {
                        xlWorksheet.Cell(1, col + 1).SetValue(dt.Columns[col].ColumnName);
                    }

                    for (int row = 0; row < dt.Rows.Count; row++)
                    {
                        for (int col = 0; col < dt.Columns.Count; col++)
                        {
                            // DBNull leaves the cell empty. Values keep their own type, so text
                            // such as "3/4" stays text and is not read back as a date.
                            object value = dt.Rows[row][col];
                            if (!Convert.IsDBNull(value))
                            {
                                xlWorksheet.Cell(row + 2, col + 1).SetValue(value);
                            }
                        }
                    }
                }

                xlWorkbook.SaveAs(excelFilename);
            }
        }
    }
}
