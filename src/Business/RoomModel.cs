using Autodesk.Revit.DB;

namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// A room of the model listed for bulk room abbreviations.
    /// </summary>
    public class RoomModel
    {
        public Element Elem { get; set; }
        public string RoomName { get; set; }
    }
}
