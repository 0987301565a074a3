using Autodesk.Revit.DB;

namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// An element (or material) of the model offered for bulk conditions, with what the user
    /// fills in for the condition made from it.
    /// </summary>
    public class ElementModel
    {
        public Element Elem { get; set; }
        public Component Component { get; set; }
        public bool IsTypeChecked { get; set; }
        public bool IsMaterialChecked { get; set; }
        public string KeyMeasureID { get; set; }
        public string Quantity { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// The condition's description source: 1 takes the description from the family type.
        /// </summary>
        public int UseItemDescription { get; set; }
        public string Description { get; set; }
        public string LevelParam { get; set; }
    }
}
