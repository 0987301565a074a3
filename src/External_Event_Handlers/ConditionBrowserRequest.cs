/*
 * Names the requests the condition browser can raise, such as viewing object parameters, selecting
 * or isolating elements, and adding or editing conditions.
 */
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess;
using QuaveVex.Revit.XRAY.Helpers;
using QuaveVex.Revit.XRAY.Properties;
using QuaveVex.Revit.XRAY.ScanningEngine;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using System.Windows;

namespace QuaveVex.Revit.XRAY.External_Event_Handlers
{
    public enum ConditionBrowserRequest
    {
        /// <summary>
        /// Numbering starts at 1 and runs consecutively to EditExistingConditionWithReference at
        /// 14, so the default value 0 matches no request.
        /// </summary>
        ViewObjectParameters = 1,
        FilterBySelection,
        RefreshConditionProducts,
        SelectElements,
        IsolateElements,
        ResetIsolate,
        AddCategories,
        DeleteCategories,
        ConditionsFromModel,
        ConditionFromElement,
        GetObjectParameters,
        AddNewCondition,
        EditExistingCondition,
        EditExistingConditionWithReference,
    };
}
