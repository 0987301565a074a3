/*
 * Maps a database version string to the version that the next upgrade step targets. Repeated calls
 * walk the chain 2015.2 → 2015.3 → 2015.4 → 2017.1 → 2019.3 → 2020.1 → 2020.2 → 2021.2 → 2022.2.
 * PerformUpgrade returns false for any input.
 */
namespace QuaveVex.Revit.XRAY.Helpers
{
    internal static class UpgradeStructFilter
    {
        public static string GetNextUpgrade(string currentVersion)
        {
            // The current version of the database.
            switch (currentVersion)
            {
                case "2015.2":
                    return "2015.3";
                case "2015.3":
                    return "2015.4";
                case "2015.4":
                    return "2017.1";
                case "2017.1":
                    return "2019.3";
                // Versions 2018, 2018.1, 2018.2 and 2019.0 all jump straight to 2019.3 and join
                // the main chain there.
                case "2018":
                    return "2019.3";
                case "2018.1":
                    return "2019.3";
                case "2018.2":
                    return "2019.3";
                case "2019.0":
                    return "2019.3";
                case "2019.3":
                    return "2020.1";
                case "2020.1":
                    return "2020.2";
                case "2020.2":
                    return "2021.2";
                case "2021.2":
                    return "2022.2";
                // Any unlisted version, including 2022.2 at the end of the chain and null, gives
                // "unversioned".
                default:
                    return "unversioned";
            }
        }

        public static bool PerformUpgrade(string version)
        {
            return false;
        }
    }
}
