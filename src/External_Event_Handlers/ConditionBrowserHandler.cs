/*
 * The pane stores a request value and a reference to itself in this handler, then raises the
 * event. Revit then calls Execute, which reads the request and runs a single branch on the active
 * document. That branch writes its results back to the pane's Conditions, Products or SelElement,
 * or reloads the pane. A failure in a branch is caught and shown as a message. WaitingForRevit is
 * then cleared in every case.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess;
using QuaveVex.Revit.XRAY.Helpers;
using QuaveVex.Revit.XRAY.ScanningEngine;
using QuaveVex.Revit.XRAY.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace QuaveVex.Revit.XRAY.External_Event_Handlers
{
    /// <summary>
    /// Runs the Condition Browser's requests on the Revit API thread through an external event.
    /// </summary>
    public class ConditionBrowserHandler : IExternalEventHandler
    {
        /// <summary>
        /// The pane that requests come from and results go to; it must be set before the event is
        /// first raised, because Execute reads it on every run.
        /// </summary>
        public ConditionBrowser vConditionBrowser;

        /// <summary>
        /// Set by the pane just before it raises the event; a value that matches no case does
        /// nothing except clear WaitingForRevit.
        /// </summary>
        public ConditionBrowserRequest request;

        public void Execute(UIApplication app)
        {
            try
            {
                UIDocument uiDoc = app.ActiveUIDocument;
                Document dbDoc = uiDoc.Document;

                switch (request)
                {
                    case ConditionBrowserRequest.ViewObjectParameters:
                        Utils.ViewObjectParameters(uiDoc);
                        break;
                    case ConditionBrowserRequest.FilterBySelection:
                        {
                            // Scans only the selected elements with conditions applied, then
                            // collects the ids of the conditions that the resulting products
                            // matched, each id once; products without a condition are ignored.
                            ElementCollector elemCollector = new ElementCollector() { CollectConditionedData = true };
                            elemCollector.CollectTheConditionedData(Utils.Conversion.SelElementsSetToIList(uiDoc), dbDoc);
                            List<int> ids = elemCollector.Products.Where(p => p.ProductCondition != null).Select(p => p.ProductCondition.Id).Distinct().ToList();
                            // Reloads every condition row and keeps those whose Conditions_Id is
                            // among the matched ids, each built with a Component from the same
                            // row; if nothing matched, the pane's list ends up empty.
                            vConditionBrowser.Conditions = new ObservableCollection<Business.Condition>(ConditionsManager.GetConditions().AsEnumerable()
                                .Where(dr => ids.Contains(Convert.ToInt32(dr["Conditions_Id"])))
                                .Select(dr => new Business.Condition(dr) { Component = new Component(dr) }));
                        }
                        break;
                    case ConditionBrowserRequest.RefreshConditionProducts:
                        {
                            // One collector is shared by all selected conditions, so its Products
                            // gather the previews of every condition before they are summed.
                            ElementCollector elemCollector = new ElementCollector() { CollectConditionedData = true };
                            foreach (Business.Condition cnd in vConditionBrowser.SelConditions)
                            {
                                // As the export does, a condition with "Report Gross Area" scans gross areas.
                                cnd.UseGrossArea = ScanningOptionsManager.GetAllScanningOptionsForCondition(cnd.Id).Rows.Cast<DataRow>()
                                    .Any(dr => Convert.ToString(dr["ScanningOptions_Name"]) == "Report Gross Area");
                                // The collector's Condition is set before each CollectPreview, so
                                // each pass scans under the condition being looped.
                                elemCollector.Condition = cnd;
                                elemCollector.CollectPreview(cnd.Component, dbDoc);
                            }
                            // Summing runs once, after every selected condition has been
                            // previewed, so it sees all their products together; afterwards a
                            // UniqueId may hold several ids joined by ";", which
                            // SelectedProductElementIds splits again.
                            elemCollector.SumProducts(ref dbDoc);
                            vConditionBrowser.Products = new ObservableCollection<Product>(elemCollector.Products);
                        }
                        break;
                    case ConditionBrowserRequest.SelectElements:
                        // Replaces the current selection with the elements of the selected
                        // products; ids that no longer exist are left out.
                        uiDoc.Selection.SetElementIds(SelectedProductElementIds(dbDoc));
                        break;
                    case ConditionBrowserRequest.IsolateElements:
                        using (Transaction t = new Transaction(dbDoc, "Isolate Key Measure Elements"))
                        {
                            t.Start();
                            // Any earlier temporary hide or isolate is turned off first, so only
                            // the new isolation remains in force.
                            dbDoc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                            dbDoc.ActiveView.IsolateElementsTemporary(SelectedProductElementIds(dbDoc));
                            t.Commit();
                        }
                        break;
                    case ConditionBrowserRequest.ResetIsolate:
                        using (Transaction t = new Transaction(dbDoc, "Reset Temporary Isolate"))
                        {
                            t.Start();
                            dbDoc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                            t.Commit();
                        }
                        break;
                    case ConditionBrowserRequest.AddCategories:
                        {
                            // Names of the categories already stored as components; categories
                            // with these names are not offered again.
                            List<string> existing = ComponentsManager.GetComponents().AsEnumerable().Select(dr => Convert.ToString(dr["Components_Type"])).ToList();
                            // Offers each category of the model's non-type elements once, sorted
                            // by name, and all start unchecked. For example, three walls and one
                            // door give the two entries "Doors" and "Walls". The stored category
                            // comes from the first element of each group, with its id cast to
                            // BuiltInCategory.
                            List<Component> modelCategories = new FilteredElementCollector(dbDoc).WhereElementIsNotElementType().ToElements()
                                .Where(e => e.Category != null && !existing.Contains(e.Category.Name))
                                .GroupBy(e => e.Category.Name).OrderBy(g => g.Key)
                                .Select(g => new Component { Name = g.Key, BuiltInCategory = ((BuiltInCategory)g.First().Category.Id.IntegerValue).ToString(), IsChecked = false }).ToList();
                            SelectCategories selectCats = new SelectCategories(modelCategories, "X-RAY Add Categories");
                            // Nothing is written unless the dialog returns true; then each checked
                            // entry becomes a component and the pane reloads.
                            if (selectCats.ShowDialog() == true)
                            {
                                foreach (Component cat in selectCats.Categories.Where(c => c.IsChecked))
                                    ComponentsManager.CreateComponent(cat.Name, cat.BuiltInCategory);
                                vConditionBrowser.RefreshAll();
                            }
                        }
                        break;
                    case ConditionBrowserRequest.DeleteCategories:
                        {
                            // Lists every stored component unchecked; on OK, each checked one is
                            // deleted by its Id.
                            List<Component> components = ComponentsManager.GetComponents().AsEnumerable().Select(dr => new Component(dr) { IsChecked = false }).ToList();
                            SelectCategories selectCats = new SelectCategories(components, "X-RAY Delete Categories");
                            if (selectCats.ShowDialog() == true)
                            {
                                foreach (Component cat in selectCats.Categories.Where(c => c.IsChecked))
                                    ComponentsManager.DeleteComponent(cat.Id);
                                vConditionBrowser.RefreshAll();
                            }
                        }
                        break;
                    case ConditionBrowserRequest.ConditionsFromModel:
                        Utils.ConditionsFromModel(dbDoc);
                        break;
                    case ConditionBrowserRequest.ConditionFromElement:
                        Utils.ConditionFromElement(dbDoc);
                        break;
                    case ConditionBrowserRequest.GetObjectParameters:
                        vConditionBrowser.SelElement = Utils.SelectElementFromModel(dbDoc);
                        break;
                    case ConditionBrowserRequest.AddNewCondition:
                        // A blank condition with no reference element; isNew makes EditCondition
                        // insert it rather than update it.
                        EditCondition(new Business.Condition(), null, dbDoc, true);
                        break;
                    case ConditionBrowserRequest.EditExistingCondition:
                        // Only the first selected condition is edited, even when several are
                        // selected.
                        EditCondition(vConditionBrowser.SelConditions[0], null, dbDoc, false);
                        break;
                    case ConditionBrowserRequest.EditExistingConditionWithReference:
                        Element refElement = Utils.SelectElementFromModel(dbDoc);
                        // If the pick returns null, no editor opens.
                        if (refElement != null)
                            EditCondition(vConditionBrowser.SelConditions[0], refElement, dbDoc, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failed request is reported here instead of escaping into Revit; a transaction
                // left uncommitted is rolled back when its using block disposes it.
                System.Windows.Forms.MessageBox.Show(ex.Message, "X-RAY");
            }

            // Runs after every request, including a failed one, so the pane never stays waiting
            // for Revit.
            vConditionBrowser.WaitingForRevit = false;
        }

        /// <summary>
        /// A product's UniqueId is an element id, or after summing the ids joined with ";". Ids
        /// missing from this document are skipped.
        /// </summary>
        private ICollection<ElementId> SelectedProductElementIds(Document dbDoc)
        {
            ICollection<ElementId> ids = new List<ElementId>();
            foreach (Product p in vConditionBrowser.SelProducts)
            {
                // Splits the id list and drops empty pieces: "123;456;" gives "123" and "456". A
                // null UniqueId gives nothing, and pieces that aren't integers fail TryParse and
                // are skipped.
                foreach (string id in (p.UniqueId ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int intId;
                    if (int.TryParse(id, out intId) && dbDoc.GetElement(new ElementId(intId)) != null)
                        ids.Add(new ElementId(intId));
                }
            }
            return ids;
        }

        /// <summary>
        /// Opens the condition editor modally. With a reference element, the editor first gets that
        /// element's type and its materials.
        /// </summary>
        private void EditCondition(Business.Condition cnd, Element refElement, Document dbDoc, bool isNew)
        {
            EditCondition ec = new EditCondition(cnd, refElement);
            if (refElement != null)
            {
                ec.SelElementType = dbDoc.GetElement(refElement.GetTypeId()) as ElementType;
                // Passing false leaves out paint materials; an id that doesn't resolve to a
                // Material becomes a null entry.
                ec.SelElementMaterials = new ObservableCollection<Material>(refElement.GetMaterialIds(false).Select(id => dbDoc.GetElement(id) as Material));
            }
            ec.doc = dbDoc;
            // Cancelling writes nothing. On OK, a new condition is inserted and takes the returned
            // Id, or an existing one is updated, and then the pane reloads.
            if (ec.ShowDialog() == true)
            {
                if (isNew)
                    ec.ModifiedCondition.Id = ec.ModifiedCondition.Create();
                else
                    ec.ModifiedCondition.Save();
                vConditionBrowser.RefreshAll();
            }
        }

        /// <summary>
        /// Required by IExternalEventHandler; this handler supplies no name.
        /// </summary>
        public string GetName()
        {
            return null;
        }
    }
}
