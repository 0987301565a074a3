// Stand-in for Microsoft.Reporting.WinForms.Warning (Microsoft ReportViewer): a rendering warning.
// This renderer raises none, so Render hands back an empty array of them.
namespace Microsoft.Reporting.WinForms
{
    public sealed class Warning
    {
    }
}
