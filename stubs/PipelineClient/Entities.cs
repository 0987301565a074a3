// Stand-in for the Pipeline client library's shared data types (Pipeline.Shared.DataTypes.Entities):
// the plain JSON entities the Pipeline web service sends and receives, with the members src uses.
using System.Collections.Generic;

namespace Pipeline.Shared.DataTypes.Entities
{
    public class House
    {
        public int HouseId { get; set; }
        public string PlanNo { get; set; }
        public string Name { get; set; }
    }

    public class Job
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public House House { get; set; }
    }

    public class BIMImport
    {
        public string AssetType { get; set; }
        public string AssetName { get; set; }
        public string AssetNumber { get; set; }
        public string ImportSourceType { get; set; }
        public string SourceName { get; set; }
        public string ImportType { get; set; }
        public List<BIMImportConfig> Configs { get; set; }
        public List<BIMImportOption> Options { get; set; }
        public List<BIMImportProduct> Products { get; set; }
    }

    public class BIMImportConfig
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public List<BIMImportOption> Options { get; set; }
    }

    public class BIMImportOption
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Abbreviation { get; set; }
        public string Condition { get; set; }
    }

    public class BIMImportProduct
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Level { get; set; }
        public string SKU { get; set; }
        public string Unit { get; set; }
        public decimal Quantity { get; set; }
        public string Use { get; set; }
        public string Phase { get; set; }
        public string Style { get; set; }
        public string Manufacturer { get; set; }
        public List<BIMImportProductElementIds> ElementIds { get; set; }
        public BIMImportConfig Config { get; set; }
        public BIMImportOption Option { get; set; }
        public List<BIMImportParameter> Parameters { get; set; }
    }

    public class BIMImportProductElementIds
    {
        public string Value { get; set; }
    }

    public class BIMImportParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class BIMImportFile
    {
        public string FileName { get; set; }
        public string SourceName { get; set; }
        public BIMImport BIMImport { get; set; }
    }

    // The next three are only passed through whole: src reads none of their members.
    public class BIMImportPreview
    {
    }

    public class BIMImportCalculateComparisonData
    {
    }

    public class StructuralHouseOption
    {
    }

    public class ComparisonGroup
    {
        public string Houses_Id { get; set; }
        public string ImportComparisonGroups_Id { get; set; }
        public string ImportComparisonGroups_CompareTo { get; set; }
        public string ImportComparisonGroups_Condition { get; set; }
        public string Options_Id { get; set; }
        public List<ComparisonGroupOption> Options { get; set; }
    }

    public class ComparisonGroupOption
    {
        public int Id { get; set; }
        public string Condition { get; set; }
        public string Group { get; set; }
        public string Code { get; set; }
    }
}
