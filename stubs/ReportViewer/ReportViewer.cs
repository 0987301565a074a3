// Stand-in for Microsoft.Reporting.WinForms.ReportViewer (Microsoft ReportViewer): a Windows Forms
// control holding a LocalReport; RefreshReport shows the report's rows under its fields in a grid.
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : UserControl
    {
        private DataGridView grid;

        public LocalReport LocalReport { get; } = new LocalReport();

        public void RefreshReport()
        {
            ReportTable table = LocalReport.BuildTable();
            if (grid == null)
            {
                grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
                Controls.Add(grid);
            }
            grid.Rows.Clear();
            grid.Columns.Clear();
            foreach (string field in table.Fields)
                grid.Columns.Add(field, field);
            foreach (object[] row in table.Rows)
                grid.Rows.Add(row);
        }
    }
}
