/*
 * Carries out select, isolate and reset-isolate requests for the Pipeline house material file view
 * inside Revit's API context. The view sets request and raises the external event, and Revit then
 * calls Execute. Execute maps the selected product's stored element ids onto elements of the
 * active document. The elements it finds are then either selected or temporarily isolated in the
 * active view, while ResetIsolate only clears any temporary hide/isolate. Every path, including a
 * reported error, ends by clearing the view's WaitingForRevit flag and calling EvalCommands on it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using QuaveVex.Revit.XRAY.Properties;
using QuaveVex.Revit.XRAY.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaveVex.Revit.XRAY.External_Event_Handlers
{
    public class PipelineHouseMatFileHandler : IExternalEventHandler
    {
        /// <summary>
        /// The view whose SelDisplayProduct supplies the ids and whose message and waiting flag are
        /// updated; it is dereferenced on every path, so it must be set before the event is raised.
        /// </summary>
        public PipelineHouseMaterialFileManagement vPipelineHouseMaterialFileManagement;

        /// <summary>
        /// Chooses what the next Execute does; a value matching none of the three branches changes
        /// nothing in the document but still resets the view's waiting state.
        /// </summary>
        public PipelineHouseMatFileRequest request;

        public void Execute(UIApplication app)
        {
            try
            {

                UIDocument uiDoc = app.ActiveUIDocument;
                Document dbDoc = uiDoc.Document;

                if (request == PipelineHouseMatFileRequest.SelectElements)
                {
                    ICollection<ElementId> ids = new List<ElementId>();
                    foreach (Pipeline.Shared.DataTypes.Entities.BIMImportProductElementIds elemID in vPipelineHouseMaterialFileManagement.SelDisplayProduct.ElementIds)
                    {
                        try
                        {
                            // Each stored value is converted to an int id; a value that fails
                            // conversion, or names no element (GetElement then returns null, so
                            // IsValidObject throws), is skipped by the empty catch, so one bad id
                            // never stops the loop.
                            ElementId selectedElementId = new ElementId(Convert.ToInt32(elemID.Value));
                            Element ele = dbDoc.GetElement(selectedElementId);
                            if (ele.IsValidObject)
                                ids.Add(ele.Id);
                           
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if(ids.Count() > 0)
                    {
                        // Reports found ids against stored ones, e.g. 3 of 5 ids resolving gives
                        // "3 Elements located out of : 5".
                        vPipelineHouseMaterialFileManagement.ElementCountMessage = ids.Count().ToString() + " Elements located out of : " + vPipelineHouseMaterialFileManagement.SelDisplayProduct.ElementIds.Count().ToString();
                        uiDoc.Selection.SetElementIds(ids);

                        
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Unable to locate elements. Please ensure the correct Pipeline house is linked to the project.", "X-RAY", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    }
                }
                else if (request == PipelineHouseMatFileRequest.IsolateElements)
                {
                    ICollection<ElementId> ids = new List<ElementId>();
                    foreach (Pipeline.Shared.DataTypes.Entities.BIMImportProductElementIds elemID in vPipelineHouseMaterialFileManagement.SelDisplayProduct.ElementIds)
                    {
                        try
                        {
                            ElementId selectedElementId = new ElementId(Convert.ToInt32(elemID.Value));
                            Element ele = dbDoc.GetElement(selectedElementId);
                            if (ele.IsValidObject)
                                ids.Add(ele.Id);

                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (ids.Count() > 0)
                    {
                        vPipelineHouseMaterialFileManagement.ElementCountMessage = ids.Count().ToString() + " Elements located out of : " + vPipelineHouseMaterialFileManagement.SelDisplayProduct.ElementIds.Count().ToString();
                        using (Transaction t = new Transaction(dbDoc, "Isolate Key Measure Elements"))
                        {
                            t.Start();

                            // Any current temporary hide/isolate is cleared first, so the view
                            // shows only the newly found elements; both view changes sit inside
                            // the transaction because they modify the document.
                            dbDoc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                            dbDoc.ActiveView.IsolateElementsTemporary(ids);


                            t.Commit();
                        }

                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Unable to locate elements. Please ensure the correct Pipeline house is linked to the project.", "X-RAY", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    }
                }
                else if (request == PipelineHouseMatFileRequest.ResetIsolate)
                {
                   
                    // Nothing from the selected product is read here; only the active view's
                    // temporary hide/isolate is cleared.
                    using (Transaction t = new Transaction(dbDoc, "Reset Temporary Isolate"))
                    {
                        t.Start();
                        dbDoc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                        t.Commit();
                    }

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "X-RAY", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

            // Placed after the try/catch so it runs on success, after a reported error and for any
            // request value.
            vPipelineHouseMaterialFileManagement.WaitingForRevit = false;
            vPipelineHouseMaterialFileManagement.EvalCommands();
        }
        public string GetName()
        {
            return null;
        }
    }
}
