using System.Collections.Generic;

namespace QuaveVex.Revit.XRAY.Helpers
{
    /// <summary>
    /// The units file (Units.xml beside the add-in assembly) as XmlSerializer reads and writes it:
    /// a list of unit entries, each a Format ("imperial" or "metric") and a Value (e.g. "SF").
    /// </summary>
    public class Unitcollection
    {
        public List<Unit> units = new List<Unit>();
    }

    /// <summary>
    /// One entry of the units file.
    /// </summary>
    public class Unit
    {
        public string Format;
        public string Value;
    }
}
