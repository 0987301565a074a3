// Stand-in for Microsoft.Reporting.WinForms.ReportDataSource (Microsoft ReportViewer): the named data
// source a LocalReport renders; Name matches a DataSet of the report, Value holds its rows.
namespace Microsoft.Reporting.WinForms
{
    public class ReportDataSource
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }
}
