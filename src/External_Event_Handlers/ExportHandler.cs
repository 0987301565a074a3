/*
 * Runs export work inside Revit's API context when an external event fires, picking the job from
 * the request field set on the handler beforehand. RefreshAll fills the view's category and
 * condition-group lists from the model and the database tables. The preview path collects and sums
 * quantities into an ElementCollector, binds them to the report viewer and stores the collector on
 * the view. The XML and Pipeline paths reuse that stored collector instead of scanning again.
 * After every request the view is told Revit is free and re-evaluates its commands.
 */
using Autodesk.Revit.UI;
using QuaveVex.Revit.XRAY.ScanningEngine;
using Microsoft.Reporting.WinForms;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using System;
using System.Windows.Controls;
using QuaveVex.Revit.XRAY.Helpers;
using Settings = QuaveVex.Revit.XRAY.Properties.Settings;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using System.Windows.Forms;
using QuaveVex.Revit.XRAY.Views;
using System.Collections.ObjectModel;
using System.Linq;
using QuaveVex.Revit.XRAY.Business;
using System.Data;
using Microsoft.Win32;
using System.Diagnostics;
using QuaveVex.Revit.XRAY.DataAccess;
using System.Collections.Generic;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Collections;
using QuaveVex.Revit.XRAY.API.Models;
using QuaveVex.Revit.XRAY.PipelineAPI;
namespace QuaveVex.Revit.XRAY.External_Event_Handlers
{
    //http://help.autodesk.com/view/RVT/2016/ENU/?guid=Revit_API_Revit_API_Developers_Guide_Introduction_Advanced_Topics_External_Event_Executing_External_Commands_html
    public class SelObjectOptionFilter : ISelectionFilter
    {
        /// <summary>
        /// This selection filter accepts every element and, below, every reference, so a pick that
        /// uses it is not narrowed at all.
        /// </summary>
        public bool AllowElement(Element elem)
        {
            return true;
        }
        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }
    }
    public class ExportHandler : IExternalEventHandler
    {
        /// <summary>
        /// Called by Revit when the external event is raised, so request and vExport must be set
        /// before raising it. Any exception is shown in a message box instead of being thrown back
        /// to Revit, and the reset after the catch then runs on both success and failure.
        /// </summary>
        public void Execute(UIApplication app)
        {
            {
                try
                {
                    UIDocument uidoc = app.ActiveUIDocument;
                    Document doc = uidoc.Document;
                    if (request == ExportRequest.RefreshAll)
                    {
                        RefreshAll(doc);
                    }
                    else if (request == ExportRequest.PreviewQtyReport)
                    {
                        // Each request that collects or exports calls Utils.UpdateHanding on the
                        // document before its export step.
                        Utils.UpdateHanding(doc);
                        DoExport(doc);
                    }
                    else if (request == ExportRequest.GenerateQtyReport)
                    {
                        Helpers.FolderSelectDialog fsd = new FolderSelectDialog();
                        fsd.Title = "Select Folder";
                        fsd.InitialDirectory = Properties.Settings.Default.DefaultExportPath;

                        // IntPtr.Zero passes no owner window. Cancelling the dialog skips the
                        // whole export and leaves the saved default path unchanged.
                        if (fsd.ShowDialog(IntPtr.Zero))
                        {
                            // The chosen folder is saved, so the next dialog opens there.
                            Properties.Settings.Default.DefaultExportPath = fsd.FileName;
                            Properties.Settings.Default.Save();

                            Utils.UpdateHanding(doc);

                            string path = "", fileName = "";
                            // This overload writes XML from vExport.ElemCollector, which only the
                            // preview overload assigns, so the file holds the data from the last
                            // preview.
                            DoExport(fsd, out path, out fileName, doc);
                            // If no report option matched, fileName stays empty and filePath ends
                            // in a backslash.
                            string filePath = path + @"\" + fileName;
                            string vMsg = $"The XML file has been saved to {filePath}.\nDo you want to open it?";
                            // Yes is the default button.
                            TaskDialogResult TDResult = TaskDialog.Show("BOM Generated", vMsg, TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No, TaskDialogResult.Yes);
                            if (TDResult == TaskDialogResult.Yes)
                            {
                                try
                                {
                                    // Opens the file with the program the system associates with
                                    // it; a failure is reported and the handler carries on.
                                    Process.Start(filePath);
                                }
                                catch (Exception ex)
                                {
                                    TaskDialog.Show("Error", "Sorry the file could not be opened automatically.\n" + ex.Message);
                                }
                            }
                        }
                    }
                    else if (request == ExportRequest.SendQtyReportToPipeline)
                    {
                        Utils.UpdateHanding(doc);
                        // The extra integer argument selects the overload that sends the stored
                        // collector to Pipeline.
                        DoExport(doc, 1);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
                // Runs after every request, including ones that threw, so the view does not stay
                // in its waiting state.
                vExport.WaitingForRevit = false;
                vExport.EvalCommands();
            }
        }

        /// <summary>
        /// The export window this handler reads options from and writes results to. It is
        /// dereferenced on every request, so it must be set before the event is raised.
        /// </summary>
        public Views.Export vExport;

        /// <summary>
        /// Selects which job Execute runs; a value matching none of the four branches does nothing
        /// but the final reset.
        /// </summary>
        public ExportRequest request;

        public string GetName()
        {
            return null;
        }
        #region Private Functions

        /// <summary>
        /// Builds a case-insensitive set of category names found on non-type elements. It then
        /// keeps only the database components whose names appear in that set, and lists the
        /// condition groups used by active conditions.
        /// </summary>
        private void RefreshAll(Document doc)
        {
            FilteredElementCollector elements = new FilteredElementCollector(doc);
            elements = elements.WhereElementIsNotElementType();
            // Keys and values hold the same name. The OrdinalIgnoreCase comparer makes "Walls" and
            // "walls" count as one key, so the TryGetValue check stops Add from seeing a
            // duplicate.
            var visibleCategories = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);




            foreach (Element element in elements)
            {
                Category cat = element.Category;

                if (cat != null)
                {
                    string componentName = cat.Name;

                    string val;
                    if (!visibleCategories.TryGetValue(componentName, out val))
                    {
                        val = componentName;
                        visibleCategories.Add(val, val);
                    }

                    if (element.GetTypeId() != ElementId.InvalidElementId)
                    {
                        Element typeElement = doc.GetElement(element.GetTypeId());
                        if (typeElement != null)
                        {
                            componentName = cat.Name;

                            if (!visibleCategories.TryGetValue(componentName, out val))
                            {
                                val = componentName;
                                visibleCategories.Add(val, val);
                            }
                        }
                    }
                    else
                    {
                        // Elements with no type are checked by class name. The model curve classes
                        // add a "Model Lines" entry, so a component with that name can match;
                        // their own category was already added above.
                        switch (element.GetType().Name)
                        {
                            case "ModelLine":
                            case "ModelArc":
                            case "ModelEllipse":
                            case "ModelHermiteSpline":
                            case "ModelNurbSpline":
                                componentName = "Model Lines";
                                val = null;
                                if (!visibleCategories.TryGetValue(componentName, out val))
                                {
                                    val = componentName;
                                    visibleCategories.Add(val, val);
                                }
                                break;

                            default:
                                break;
                        }

                    }
                }
            }





            // Nothing below runs when the directory setting is empty, so the view's lists stay as
            // they were.
            string dbPath = Settings.Default.SQLiteDbDirectory;
            if (dbPath != "")
            {

                //Collecting Categories
                DataTable categories = ComponentsManager.GetComponents();
                // With no component rows, vExport.Categories is not replaced and keeps its
                // previous contents.
                if (categories.Rows.Count > 0)
                {
                    List<Component> foundCategories = new List<Component>();
                    List<Component> missingCategories = new List<Component>();
                    string[] categoryNames = new string[categories.Rows.Count];
                    int categoryIndex = 0;

                    foreach (DataRow dr in categories.Rows)
                    {
                        Component cat = new Component(dr);
                        Boolean foundcat = false;
                        // A component named "roof" in any case is renamed "Roofs" before matching.
                        // For example, a row "Roof" then matches a model category "Roofs", and the
                        // new name is also what the view shows.
                        if (cat.Name.ToLower() == "roof")
                        {
                            cat.Name = "Roofs";
                        }
                        foreach (KeyValuePair<string, string> kv in visibleCategories)
                        {
                            string val = kv.Value;
                            // Case-insensitive comparison, so "DOORS" in the table matches "Doors"
                            // in the model.
                            if (val.ToLower() == cat.Name.ToLower())
                            {
                                foundcat = true;
                                break;
                            }
                        }
                        if (foundcat)
                        {
                            foundCategories.Add(cat);
                        }
                        else
                        {
                            missingCategories.Add(cat);
                        }

                        categoryNames[categoryIndex] = cat.Name;
                        categoryIndex++;
                    }

                    // The found components are copied into new Component objects before sorting,
                    // so the view gets separate instances from the ones built out of the rows.
                    List<Component> categoryCopies = new List<Component>();
                    foreach (Component sc in foundCategories)
                    {
                        categoryCopies.Add(new Component(sc));
                    }
                    // Ordered by Name, so the list appears alphabetically, using the renamed name
                    // where one was set.
                    IEnumerable<Component> sortedCategories = from cmp in categoryCopies orderby cmp.Name select cmp;
                    vExport.Categories = new ObservableCollection<Component>(sortedCategories);

                }
                //Collecting Conditions
                DataTable conditions = ConditionsManager.GetActiveConditions();
                // If there are no active conditions, vExport.ConditionGroups keeps whatever it
                // held before.
                if (conditions.Rows.Count > 0)
                {

                    List<ConditionGroup> usedGroups = new List<ConditionGroup>();
                    List<ConditionGroup> allGroups = new List<ConditionGroup>();

                    foreach (DataRow dr in ConditionGroupsManager.GetAll().Rows)
                    {
                        ConditionGroup cg = new ConditionGroup(dr);
                        allGroups.Add(cg);
                    }


                    // A group named Unassigned with no Id set joins the candidates. It is only
                    // listed if some condition's groups carry the same Id as this default.
                    ConditionGroup ucg = new ConditionGroup()
                    {
                        AlternateName = "Unassigned"
                    };
                    allGroups.Add(ucg);

                    foreach (DataRow dr in conditions.Rows)
                    {
                        Condition condition = new Condition(dr);
                        ConditionGroup cg = new ConditionGroup();
                        bool inGroup = false;
                        // Each group whose Id appears among the condition's groups becomes cg.
                        // Because inGroup is not reset inside this loop, the latest matched group
                        // is checked again on later passes, and the Id test on usedGroups keeps
                        // each group listed once. Example: a condition in groups 3 and 7 adds
                        // group 3 when it is reached and group 7 when it is reached.
                        foreach (ConditionGroup tempcg in allGroups)
                        {
                            if ((from ConditionGroup tmpCG in condition.ConditionGroups.Cast<ConditionGroup>()
                                where tempcg.Id == tmpCG.Id
                                select tmpCG).Count() > 0)
                            { inGroup = true;
                                cg = tempcg;
                            }


                            if (inGroup && (from ConditionGroup tmpCG in usedGroups
                                      where tmpCG.Id == cg.Id
                                      select tmpCG).Count() == 0)
                                     {
                                         usedGroups.Add(cg);
                                     }
                        }
                    }

                    // Sorted by Name, not by AlternateName.
                    IEnumerable<ConditionGroup> sortedGroups = from cg in usedGroups
                                                           orderby cg.Name
                                                           select cg;

                    vExport.ConditionGroups = new ObservableCollection<ConditionGroup>(sortedGroups);
                }
            }
        }

        /// <summary>
        /// Collects conditioned quantities for the chosen scope and sums them. It then binds the
        /// products to the report viewer and stores the collector on the view for the later XML and
        /// Pipeline steps.
        /// </summary>
        private void DoExport(Document doc)
        {
            UIDocument uidoc = new UIDocument(doc);
            ElementCollector elemCollector = new ElementCollector();
            elemCollector.CollectConditionedData = true;
            // Any of the job or base radio options turns on the collector's Job mode;
            // IsBaseLSChecked alone does not.
            if (vExport.IsJobRDOChecked == true || vExport.IsJobLSChecked == true || vExport.IsBaseRDOChecked == true)
            {
                elemCollector.Job = true;
            }

            if (vExport.ExportByCategory)
            {
                // Linked models are scanned only in category mode, and only those whose link type
                // reports Loaded; unloaded links are skipped.
                if (vExport.ExportLinkedModels)
                {
                    var collector = new FilteredElementCollector(doc);

                    var RevitLinkInstances = collector.OfCategory(BuiltInCategory.OST_RvtLinks).OfClass(typeof(RevitLinkInstance)).ToElements();


                    List<Document> lstDocs = new List<Document>();

                    foreach (Element li in RevitLinkInstances)
                    {
                        var linkInstance = li as RevitLinkInstance;
                        var linkType = doc.GetElement(linkInstance.GetTypeId()) as RevitLinkType;
                        if (linkType.GetLinkedFileStatus() == LinkedFileStatus.Loaded)
                            lstDocs.Add(linkInstance.GetLinkDocument());
                    }

                    List<Component> lstCategories = new List<Component>();
                    // All components are read straight from the Components table. A component is
                    // used for a link only if vExport.Categories has a checked entry with the same
                    // Id, and matching by Id is needed because these objects are separate from the
                    // view's.
                    DataTable categories = EasyData.FillTable("SELECT * FROM Components");
                    foreach (DataRow dr in categories.Rows)
                        lstCategories.Add(new Component(dr));

                    foreach (Document d in lstDocs)
                    {
                        foreach (Component c in lstCategories)
                        {
                            // Only the "Revit" setting collects anything. With any other
                            // OptionsSupport value no case matches and no category data is
                            // gathered, both for links here and for the host document below.
                            switch (Settings.Default.OptionsSupport)
                            {
                                case "Revit":
                                    if (vExport.Categories.Any(x => x.IsChecked && x.Id == c.Id)) elemCollector.CollectTheConditionedData(c, d, vExport.ConditionGroups.Where(cg => cg.IsChecked).ToList());
                                    break;
                            }
                        }
                    }
                }
                // The host document is collected after the links, using the view's own Component
                // objects and the groups checked at that moment.
                foreach (Component c in vExport.Categories)
                {
                    IEnumerable<ConditionGroup> checkedGroups = from cg in vExport.ConditionGroups
                                                      where cg.IsChecked == true
                                                      select cg;
                    switch (Settings.Default.OptionsSupport)
                    {
                        case "Revit":
                            if (c.IsChecked) elemCollector.CollectTheConditionedData(c, doc, checkedGroups.ToList<ConditionGroup>());
                            break;
                    }
                }
            }
            else if (vExport.ExportBySelectedObjects)
            {
                // Uses the elements currently selected in the active document.
                var query = from Element item in Utils.Conversion.SelElementsSetToIList(uidoc) select item;
                elemCollector.CollectTheConditionedData(query.ToArray<Element>(), doc);
            }
            else if (vExport.ExportByView)
            {
                var collector = new FilteredElementCollector(doc, doc.ActiveView.Id);
                // Takes elements visible in the active view that have a category. The two message
                // boxes around the collection show the count and then a fixed text.
                var query = from Element item in collector where item.Category != null select item;
                MessageBox.Show(query.Count().ToString());
                elemCollector.CollectTheConditionedData(query.ToArray<Element>(), doc);
                MessageBox.Show("Test text");
            }

            // SumProducts runs after all collection calls, whichever scope was chosen.
            elemCollector.SumProducts(ref doc);
            // Each report option clears and rebinds the same viewer, so if several are true, the
            // last matching block decides which report shows; the job and base blocks both use
            // LotSpecific.rdlc. The data source name DataSet1 must match the dataset name inside
            // the .rdlc.
            if (vExport.IsHouseRDOChecked)
            {
                ((System.ComponentModel.ISupportInitialize)vExport.bs).BeginInit();
                // BeginInit and EndInit around the DataSource change group the binding-source
                // update into one step.
                vExport.bs.DataSource = elemCollector.Products;
                ((System.ComponentModel.ISupportInitialize)vExport.bs).EndInit();

                Microsoft.Reporting.WinForms.ReportDataSource source = new Microsoft.Reporting.WinForms.ReportDataSource
                {
                    Name = "DataSet1",
                    Value = vExport.bs,
                };
                vExport.rv.LocalReport.DataSources.Clear();
                vExport.rv.LocalReport.DataSources.Add(source);
                vExport.rv.LocalReport.ReportEmbeddedResource = "QuaveVex.Revit.XRAY.Reports.Master.rdlc";
                vExport.rv.RefreshReport();
            }
            if (vExport.IsJobRDOChecked || vExport.IsJobLSChecked)
            {
                ((System.ComponentModel.ISupportInitialize)vExport.bs).BeginInit();
                vExport.bs.DataSource = elemCollector.Products;
                ((System.ComponentModel.ISupportInitialize)vExport.bs).EndInit();


                Microsoft.Reporting.WinForms.ReportDataSource source = new Microsoft.Reporting.WinForms.ReportDataSource
                {
                    Name = "DataSet1",
                    Value = vExport.bs,
                };
                vExport.rv.LocalReport.DataSources.Clear();
                vExport.rv.LocalReport.DataSources.Add(source);
                vExport.rv.LocalReport.ReportEmbeddedResource = "QuaveVex.Revit.XRAY.Reports.LotSpecific.rdlc";
                vExport.rv.RefreshReport();
            }
            if (vExport.IsBaseRDOChecked || vExport.IsBaseLSChecked)
            {
                ((System.ComponentModel.ISupportInitialize)vExport.bs).BeginInit();
                vExport.bs.DataSource = elemCollector.Products;
                ((System.ComponentModel.ISupportInitialize)vExport.bs).EndInit();

                Microsoft.Reporting.WinForms.ReportDataSource source = new Microsoft.Reporting.WinForms.ReportDataSource
                {
                    Name = "DataSet1",
                    Value = vExport.bs,
                };
                vExport.rv.LocalReport.DataSources.Clear();
                vExport.rv.LocalReport.DataSources.Add(source);
                vExport.rv.LocalReport.ReportEmbeddedResource = "QuaveVex.Revit.XRAY.Reports.LotSpecific.rdlc";
                vExport.rv.RefreshReport();
            }


            // This is the only place the handler stores the collector; the XML and Pipeline
            // overloads read it back from here.
            vExport.ElemCollector = elemCollector;
        }

        /// <summary>
        /// Writes one XML file into the dialog's folder for each matching option. Each call
        /// overwrites fileName, so the name reported is from the last branch that ran, and it stays
        /// empty if none ran.
        /// </summary>
        private void DoExport(FolderSelectDialog fsd, out string path, out string fileName, Document _doc)
        {
            string dirName = "";
            fileName = "";
            dirName = fsd.FileName;

            // Relies on the collector from the last preview; if no preview has run, it is whatever
            // vExport held.
            ElementCollector el = vExport.ElemCollector;

            if (vExport.IsHouseRDOChecked)
            {
                // houses
                el.ToXML(dirName, Properties.Settings.Default.MainModelKeyword, out fileName, ref _doc);
            }

            if (vExport.IsJobRDOChecked || vExport.IsJobLSChecked)
            {
                //ls
                el.JobToXML(dirName, out fileName, ref _doc);
            }

            if (vExport.IsBaseRDOChecked || vExport.IsBaseLSChecked)
            {
                // is base
                el.BaseToXML(dirName, Properties.Settings.Default.MainModelKeyword, out fileName, ref _doc);
            }

            path = dirName;


        }

        /// <summary>
        /// Sends the stored collector to Pipeline with the asset details from the view and an empty
        /// options list.
        /// </summary>
        private void DoExport(Document _doc, int AssetId)
        {
            ElementCollector el = vExport.ElemCollector;
            Configuration configuration = new Configuration();
            configuration.options = new List<OptionInformation>();
            string QtyType = "";
            // QtyType is "" by default, "No Modifications" for the base options and "PlusMinus"
            // for the house option. If both are checked, the house value wins because it is
            // assigned second.
            if (vExport.IsBaseRDOChecked || vExport.IsBaseLSChecked)
            {
                QtyType = "No Modifications";
            }

            if (vExport.IsHouseRDOChecked)
            {
                QtyType = "PlusMinus";
            }
            // Only the returned flag is checked, and the outcome is reported in a message box.
            bool success = PipelineAPI.Pipeline.CreateBIMImportToPipeline(el, vExport.AssetType, vExport.AssetName, vExport.AssetCode, vExport.AssetId, configuration, QtyType);
            if (success)
            {
                MessageBox.Show("Materials successfully sent to Pipeline", "X-RAY", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Materials unsuccessfully sent to Pipeline", "X-RAY", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }




        }

        #endregion
    }
}
