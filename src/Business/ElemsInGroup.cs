/*
 * Pairs a group name with the ids of the elements it contains.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace QuaveVex.Revit.XRAY.Business
{
    public class ElemsInGroup
    {
        public string groupName;
        public IEnumerable<ElementId> elementIdsInGroup;
    }
}
