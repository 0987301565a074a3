/*
 * Reads one ConfigSettings value by key through EasyData; single quotes in the key are doubled, so
 * "it's" is queried as 'it''s'.
 */
using QuaveVex.Revit.XRAY.DataAccess.Tools;
namespace QuaveVex.Revit.XRAY.Helpers
{
    internal static class MyApplication
    {
        internal static string getSetting(string setting)
        {
            string query = "SELECT ConfigSettings_Value FROM ConfigSettings WHERE ConfigSettings_Key = '" + (setting ?? "").Replace("'", "''") + "'";

            return EasyData.FillString(query).Item1;
        }
    }
}
