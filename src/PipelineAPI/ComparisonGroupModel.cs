/*
 * Copies the five identifying fields of a Pipeline ComparisonGroup entity into settable string
 * properties, and starts an Options list that callers fill with ComparisonGroupOptionModel rows.
 */
using System.Collections.ObjectModel;
using Pipeline.Shared.DataTypes.Entities;

namespace QuaveVex.Revit.XRAY.PipelineAPI
{
    /// <summary>
    /// A house's comparison group as X-RAY holds it: read from Pipeline's ComparisonGroup and
    /// sent back through Pipeline.SetHouseComparisonGroupToPipeline.
    /// </summary>
    public class ComparisonGroupModel
    {
        /// <summary>
        /// A null group throws NullReferenceException at the first field read.
        /// </summary>
        public ComparisonGroupModel(ComparisonGroup group)
        {
            HouseId = group.Houses_Id;
            Id = group.ImportComparisonGroups_Id;
            CompareToId = group.ImportComparisonGroups_CompareTo;
            Condition = group.ImportComparisonGroups_Condition;
            OptionsId = group.Options_Id;
        }

        public string Id { get; set; }
        public string HouseId { get; set; }
        public string CompareToId { get; set; }
        public string Condition { get; set; }
        public string OptionsId { get; set; }
        /// <summary>
        /// Starts empty, never null, so callers can add options and bindings see each addition.
        /// </summary>
        public ObservableCollection<ComparisonGroupOptionModel> Options { get; set; } = new ObservableCollection<ComparisonGroupOptionModel>();
    }
}
