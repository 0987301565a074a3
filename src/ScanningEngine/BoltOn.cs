/*
 * Declares the single operation each BoltOn implementation supplies, acting on scan state passed
 * to it by reference.
 */
using QuaveVex.Revit.XRAY.Helpers;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess;
using QuaveVex.Revit.XRAY.DataAccess.Tools;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Mechanical;

namespace QuaveVex.Revit.XRAY.ScanningEngine
{
    internal interface BoltOn
    {
        /// <summary>
        /// Every list and the flag are passed by ref, so an implementation may replace them and the
        /// caller sees the new objects; the result is returned as a string.
        /// </summary>
        string Execute(ref LL_Parameters Parameters, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard, Autodesk.Revit.DB.Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_Elements Elements, ref bool ParameterFoundInInstanceParameters);
    }
}
