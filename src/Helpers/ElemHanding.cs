/*
 * Pairs an element id with two boolean flags, all public and set once by the constructor.
 */
using Autodesk.Revit.DB;

namespace QuaveVex.Revit.XRAY.Helpers
{
    public class ElemHanding
    {
        public ElementId Item1;

        public bool Item2;

        public bool mirrored;

        public ElemHanding(ElementId Item1, bool Item2, bool mirrored)
        {
            this.Item1 = Item1;
            this.Item2 = Item2;
            this.mirrored = mirrored;
        }
    }
}
