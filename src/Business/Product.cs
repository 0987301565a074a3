using System.Collections.Generic;

namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// One quantity line of a scan: an element (or one of its materials) that passed a condition.
    /// Its public properties are the report's fields. UniqueId holds the element id as text, and
    /// after SumProducts the ids of the summed rows joined by ";" (also listed in UniqueIds).
    /// </summary>
    public class Product
    {
        public string Name { get; set; } = "";
        public string Desc { get; set; } = "";
        public string Quantity { get; set; }
        public string Unit { get; set; }
        public string Category { get; set; }
        public string UniqueId { get; set; }
        public List<string> UniqueIds { get; set; } = new List<string>();
        public string OptionName { get; set; } = "";
        public string OptionGroup { get; set; } = "";
        public string ParameterName { get; set; }
        public string ParameterValue { get; set; }
        public string Phase { get; set; }
        public string SKU { get; set; }
        public string Use { get; set; }
        public string Style { get; set; }
        public Condition ProductCondition { get; set; }
        public ProductToScanResult.ScanResult Source { get; set; }
        public IEnumerable<string> VREZGroups { get; set; }

        internal Product Clone() => (Product)MemberwiseClone();
    }
}
