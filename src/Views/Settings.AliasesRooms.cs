/*
 * Maintains four lists in the settings window: pipeline aliases, type aliases, parameter aliases
 * and room abbreviations. Each Refresh method reads every row from a manager's GetAll table into a
 * new ObservableCollection, sorted by source name and filtered by the selected category's Id where
 * one is chosen. Category combo boxes set the selected category and trigger a refresh, grid
 * selection handlers rebuild the selected-item lists, and double-click opens the edit dialog on
 * the first selected item. The bulk methods gather the Revit document's instance elements of the
 * selected category, keep one per name, and pass them to a bulk dialog; on OK they save or create
 * every entry with a non-blank alias, then refresh. Add and edit dialogs chain through SaveAndNew
 * by calling the add method again, and two radio handlers persist the pipeline auto-upload choice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Linq;
using QuaveVex.Revit.XRAY.DataAccess;
using QuaveVex.Revit.XRAY.Business;
using System.Collections.ObjectModel;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.DB.Architecture;
using System.IO;
using Forms = System.Windows.Forms;
using System.Windows.Interop;
using QuaveVex.Revit.XRAY.Properties;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Class to control the behavior of the settings dialog.
    /// </summary>
    public partial class Settings : Window
    {
        /// <summary>
        /// Looks up via a Revit filter, the Pipeline Family Types that exist in the project that match the selected family type category.
        /// </summary>
        private void GetAllTypesForPipelineAlias()
        {
            List<Element> l = new List<Element>();
            // WhereElementIsNotElementType limits the scan to instances, so every placed element
            // in the document is visited once per call.
            FilteredElementCollector fec = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            foreach (Element e in fec)
            {
                // The null check skips elements without a category. The name comparison lowercases
                // both sides, so "Pipes" matches "pipes". SelPipelineCategory must be set before
                // this runs, because its Name is read for each element.
                if (e.Category != null && e.Category.Name.ToLower() == SelPipelineCategory.Name.ToLower())
                    l.Add(e);
            }
            
            // GroupBy keeps groups in order of first appearance, and FirstOrDefault takes that
            // first element. For example, three instances named "Type A" and one named "Type B"
            // reduce to two elements.
            List<Element> distinctElements = l
                .GroupBy(n => n.Name)
                .Select(g => g.FirstOrDefault())
                .ToList();
            
            // The dialog receives the reduced element list together with the currently loaded
            // aliases. Nothing is written to the database unless it returns true.
            CreateBulkPipelineAlias cba = new CreateBulkPipelineAlias(distinctElements, PipelineAliases);
            bool? dr = cba.ShowDialog();
            if (dr == true)
            {
                // Entries whose Alias is null, empty or whitespace are skipped rather than
                // written.
                var aliases = cba.Aliases.Where((PipelineParameterAlias ppa) => !string.IsNullOrWhiteSpace(ppa.Alias));
                //save the aliases to the database
                foreach (PipelineParameterAlias ppa in aliases.ToList())
                {
                    // An Id above zero marks a row that already exists in the database and is
                    // updated in place. Zero or less means the row has not been stored yet.
                    if (ppa.Id > 0) //pre-existing
                    {
                        ppa.Save();
                    }
                    else //new
                    {
                        // Only new rows take the selected category's Id. Existing rows keep the
                        // Component they were stored with.
                        ppa.Component = SelPipelineCategory.Id;
                        ppa.Create();
                    }
                }
                // Runs once after all writes, so the list reflects every saved and created row
                // together.
                RefreshPipelineAliases();
            }
        }
        /// <summary>
        /// Checks the new type to see if the Family Type of the Pipeline Type has an alias for another type.  DANGER WILL ROBINSON, RECURSION!!!!
        /// </summary>
        /// <param name="ppa">The pipeline type to check</param>
        private void CheckForDuplicatePipelineAlias(PipelineParameterAlias ppa)
        {
            // Matches on an exact, case-sensitive Type string against every alias currently
            // loaded.
            var matchingAliases = PipelineAliases.Where((PipelineParameterAlias eppa) => eppa.Type == ppa.Type);
            if (matchingAliases.Count() > 0)
            {
                // Appends a suffix and checks again. If "Pipe" exists it becomes "Pipe
                // (Duplicate)", and if that also exists it becomes "Pipe (Duplicate) (Duplicate)".
                // Recursion stops once no loaded alias has the same Type.
                ppa.Type = ppa.Type + " (Duplicate)";
                CheckForDuplicatePipelineAlias(ppa);
            }
        }
        /// <summary>
        /// Clears and refreshes the Type Alias collection.
        /// </summary>
        public void RefreshTypeAliases()
        {
            List<TypeAlias> list = new List<TypeAlias>();
            // Convert.ToString turns a DBNull column into an empty string, but Convert.ToInt32
            // throws on DBNull, so the Id and component columns must hold values in every row.
            foreach (DataRow r in TypeAliasManager.GetAll().Rows)
            {
                TypeAlias ta = new TypeAlias();
                ta.Type = Convert.ToString(r["TypeAlias_SourceType"]);
                ta.Alias = Convert.ToString(r["TypeAlias_Alias"]);
                ta.Component = Convert.ToInt32(r["Components_Id"]);
                ta.Id = Convert.ToInt32(r["TypeAlias_Id"]);
                list.Add(ta);
            }

            IOrderedEnumerable<TypeAlias> sortedList;

            // With a category selected whose Id is positive, only that component's aliases are
            // kept. Otherwise aliases of all components are listed together, sorted by Type.
            if (SelTypeCategory != null && SelTypeCategory.Id > 0)
            {
                sortedList = list.Where((TypeAlias ta) => ta.Component == SelTypeCategory.Id).OrderBy((TypeAlias ta) => ta.Type);
            }
            else
            {
                sortedList = list.OrderBy((TypeAlias ta) => ta.Type);
            }
          
            // A new collection instance is assigned on each refresh rather than clearing the
            // existing one.
            TypeAliases = new ObservableCollection<TypeAlias>(sortedList.ToList());
        }

        private void AddNewTypeAlias(TypeAlias taAdd)
        {
            // The dialog gets the alias to fill in plus the current list, which is replaced by the
            // refresh that follows a save.
            EditTypeAlias editTypeAliasDialog = new EditTypeAlias(taAdd, TypeAliases);
            bool? dr = editTypeAliasDialog.ShowDialog();
            if (dr == true)
            {
                TypeAlias newTA = editTypeAliasDialog.ModifiedTypeAlias;
                // The component comes from the selected type category, so SelTypeCategory must be
                // non-null when an add is confirmed.
                newTA.Component = SelTypeCategory.Id;
                newTA.Create();
                RefreshTypeAliases();
                // SaveAndNew reopens this method with a copy of the saved Alias, Component and
                // Type but no Id, so the next confirmation creates another row. Each chained entry
                // adds a call frame until a dialog is cancelled or closed without SaveAndNew.
                if (editTypeAliasDialog.SaveAndNew)
                {
                    TypeAlias nextTA = new TypeAlias()
                    {
                        Alias = newTA.Alias,
                        Component = newTA.Component,
                        Type = newTA.Type
                    };

                    AddNewTypeAlias(nextTA);
                }
            }
        }

        private void EditSelectedTypeAlias()
        {
            // Only the first selected row is edited, even when several rows are selected.
            EditTypeAlias dialog = new EditTypeAlias(SelTypeAliases[0], TypeAliases);
            bool? dr = dialog.ShowDialog();
            if (dr == true)
            {
                TypeAlias newTA = dialog.ModifiedTypeAlias;
                // Save updates the existing row and leaves its Component as loaded, unlike the add
                // path, which sets it from the combo box.
                newTA.Save();
                RefreshTypeAliases();

                if (dialog.SaveAndNew)
                {
                    TypeAlias nextTA = new TypeAlias()
                    {
                        Alias = newTA.Alias,
                        Component = newTA.Component,
                        Type = newTA.Type
                    };

                    // After an edit, SaveAndNew switches into add mode with an Id-less copy of the
                    // edited values.
                    AddNewTypeAlias(nextTA);
                }
            }
        }

        private void DgTypeAliases_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection list is rebuilt from SelectedItems on every change, so it is empty
            // when nothing is selected.
            SelTypeAliases = new ObservableCollection<TypeAlias>();
            foreach (TypeAlias ta in dgTypeAliases.SelectedItems)
            {
                SelTypeAliases.Add(ta);
            }
        }

        private void DgTypeAliases_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The count check keeps the SelTypeAliases[0] access in EditSelectedTypeAlias in
            // range.
            if (SelTypeAliases.Count > 0) EditSelectedTypeAlias();
        }

        private void CbSelTypeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelTypeCategory = new Component();
            // The as cast yields null when no item is selected or the item is not a Component. In
            // that case the list is not refreshed and keeps its previous contents.
            SelTypeCategory = cbSelTypeCategory.SelectedItem as Component;
            if (SelTypeCategory != null)
            {
                RefreshTypeAliases();
            }
        }

        /// <summary>
        /// Looks up via a Revit filter, the Family Types that exist in the project that match the selected family type category.
        /// </summary>
        private void GetAllTypesForTypeAlias()
        {
            List<Element> l = new List<Element>();
            FilteredElementCollector fec = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            foreach (Element e in fec)
            {
                // Same case-insensitive category-name match as the pipeline scan, against
                // SelTypeCategory, which must be set.
                if (e.Category != null && e.Category.Name.ToLower() == SelTypeCategory.Name.ToLower())
                    l.Add(e);
            }

            //Filter out the family duplicates, only one per family type is ok.
            List<Element> distinctElements = l
                .GroupBy(n => n.Name)
                .Select(g => g.FirstOrDefault())
                .ToList();

            // The type bulk dialog receives one element per distinct Name along with the loaded
            // type aliases.
            CreateBulkTypeAlias cba = new CreateBulkTypeAlias(distinctElements, TypeAliases);
            bool? dr = cba.ShowDialog();
            if (dr == true)
            {
                // As in the pipeline path, blank aliases are ignored. Id decides between Save and
                // Create, and new rows take the selected type category.
                var aliases = cba.Aliases.Where((TypeAlias ta) => !string.IsNullOrWhiteSpace(ta.Alias));
                //save the aliases to the database
                foreach (TypeAlias ta in aliases.ToList())
                {
                    if (ta.Id > 0) //pre-existing
                    {
                        ta.Save();
                    }
                    else //new
                    {
                        ta.Component = SelTypeCategory.Id;
                        ta.Create();
                    }
                }
                RefreshTypeAliases();
            }
        }
        /// <summary>
        /// Checks the new type to see if the Family Type of the Revit Type has an alias for another type.  DANGER WILL ROBINSON, RECURSION!!!!
        /// </summary>
        /// <param name="ta">The Type Alias to check</param>
        private void CheckForDuplicateTypeAlias(TypeAlias ta)
        {
            // The duplicate test compares Type strings exactly. Each clash adds another "
            // (Duplicate)" suffix until the name is unique among TypeAliases.
            var matchingAliases = TypeAliases.Where((TypeAlias eta) => eta.Type == ta.Type);
            if (matchingAliases.Count() > 0)
            {
                ta.Type = ta.Type + " (Duplicate)";
                CheckForDuplicateTypeAlias(ta);
            }
        }
        /// <summary>
        /// Clears and refreshes the parameter alias collection.
        /// </summary>
        public void RefreshParameterAliases()
        {
            List<ParameterAlias> list = new List<ParameterAlias>();
            // Same row mapping as the type aliases, using the ParameterAlias columns. Each row
            // needs non-null Id and Components_Id values for Convert.ToInt32 to succeed.
            foreach (DataRow r in ParameterAliasManager.GetAll().Rows)
            {
                ParameterAlias pa = new ParameterAlias();
                pa.Parameter = Convert.ToString(r["ParameterAlias_Parameter"]);
                pa.Alias = Convert.ToString(r["ParameterAlias_Alias"]);
                pa.Component = Convert.ToInt32(r["Components_Id"]);
                pa.Id = Convert.ToInt32(r["ParameterAlias_Id"]);
                list.Add(pa);
            }

            IOrderedEnumerable<ParameterAlias> sortedList;

            // Filtering and sorting follow the type-alias rule, but the sort key is the Parameter
            // name.
            if (SelParameterCategory != null && SelParameterCategory.Id > 0)
            {
                sortedList = list.Where(pa => pa.Component == SelParameterCategory.Id).OrderBy((ParameterAlias pa) => pa.Parameter);
            }
            else
            {
                sortedList = list.OrderBy((ParameterAlias pa) => pa.Parameter);
            }

            ParameterAliases = new ObservableCollection<ParameterAlias>(sortedList.ToList());
        }

        private void AddNewParameterAlias(ParameterAlias paAdd)
        {
            // Unlike the type dialog, this one also receives uidoc by reference and this window.
            EditParameterAlias editParameterAliasDialog = new EditParameterAlias(paAdd, ref uidoc, this, ParameterAliases);
            bool? dr = editParameterAliasDialog.ShowDialog();
            if (dr == true)
            {
                ParameterAlias newPA = editParameterAliasDialog.ModifiedParameterAlias;
                newPA.Component = SelParameterCategory.Id;
                // Create runs only on a confirmed dialog, and SelParameterCategory must be
                // non-null for the component assignment.
                newPA.Create();
                RefreshParameterAliases();
                if (editParameterAliasDialog.SaveAndNew)
                {
                    ParameterAlias nextPA = new ParameterAlias()
                    {
                        Alias = newPA.Alias,
                        Component = newPA.Component,
                        Parameter = newPA.Parameter
                    };

                    AddNewParameterAlias(nextPA);
                }
                // This runs after any chained SaveAndNew calls have returned. If the settings
                // window is hidden at that point, it is shown again modally.
                if (this.Visibility == Visibility.Hidden)
                {
                    this.ShowDialog();
                }
            }
            else
            {
                // The same re-show happens on cancel, so the window returns whether or not an
                // alias was created.
                if (this.Visibility == Visibility.Hidden)
                {
                    this.ShowDialog();
                }
            }
        }

        private void EditSelectedParameterAlias()
        {
            // Edits the first selected parameter alias only. The same re-show logic follows in
            // both outcomes.
            EditParameterAlias dialog = new EditParameterAlias(SelParameterAliases[0], ref uidoc, this, ParameterAliases);
            bool? dr = dialog.ShowDialog();
            if (dr == true)
            {
                ParameterAlias newPA = dialog.ModifiedParameterAlias;
                newPA.Save();
                RefreshParameterAliases();

                if (dialog.SaveAndNew)
                {
                    ParameterAlias nextPA = new ParameterAlias()
                    {
                        Alias = newPA.Alias,
                        Component = newPA.Component,
                        Parameter = newPA.Parameter
                    };

                    // SaveAndNew after an edit goes into the add path, which does its own re-show
                    // check before this method does.
                    AddNewParameterAlias(nextPA);
                }

                if (this.Visibility == Visibility.Hidden)
                {
                    this.ShowDialog();
                }
            }
            else
            {
                if (this.Visibility == Visibility.Hidden)
                {
                    this.ShowDialog();
                }
            }
        }

        private void DgParameterAliases_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilt on each grid selection change, and empty when nothing is selected.
            SelParameterAliases = new ObservableCollection<ParameterAlias>();
            foreach (ParameterAlias pa in dgParameterAliases.SelectedItems)
            {
                SelParameterAliases.Add(pa);
            }
        }

        private void DgParameterAliases_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Guards the SelParameterAliases[0] access inside EditSelectedParameterAlias.
            if (SelParameterAliases.Count > 0) EditSelectedParameterAlias();
        }

        private void CbSelParameterCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelParameterCategory = new Component();
            // A null selection skips the refresh, leaving the previously loaded parameter aliases
            // in place.
            SelParameterCategory = cbSelParameterCategory.SelectedItem as Component;
            if (SelParameterCategory != null)
            {
                RefreshParameterAliases();
            }
        }

        /// <summary>
        /// Looks up via a Revit filter, the Instance Parameters that exist in the project that match the selected family type category.
        /// </summary>
        private void GetAllTypesForParameterAlias()
        {
            List<Element> l = new List<Element>();
            FilteredElementCollector fec = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            foreach (Element e in fec)
            {
                // Instances of the selected parameter category are gathered by lowercase name
                // comparison, as in the other bulk scans.
                if (e.Category != null && e.Category.Name.ToLower() == SelParameterCategory.Name.ToLower())
                    l.Add(e);
            }

            //Filter out the family duplicates, only one per instance parameter type is ok.
            List<Element> distinctElements = l
                .GroupBy(n => n.Name)
                .Select(g => g.FirstOrDefault())
                .ToList();

            // This bulk dialog also takes doc by reference, in addition to the elements and the
            // loaded aliases.
            CreateBulkParameterAlias cba = new CreateBulkParameterAlias(distinctElements, ref doc, ParameterAliases);
            bool? dr = cba.ShowDialog();
            if (dr == true)
            {
                // Non-blank aliases are saved or created by Id. New ones take
                // SelParameterCategory's Id.
                var aliases = cba.Aliases.Where((ParameterAlias pa) => !string.IsNullOrWhiteSpace(pa.Alias));
                //save the aliases to the database
                foreach (ParameterAlias pa in aliases.ToList())
                {
                    if (pa.Id > 0) //pre-existing
                    {
                        pa.Save();
                    }
                    else //new
                    {
                        pa.Component = SelParameterCategory.Id;
                        pa.Create();
                    }
                }
                RefreshParameterAliases();
            }
        }
        /// <summary>
        /// Checks the new parameter to see if it already has a parameter alias.  DANGER WILL ROBINSON, RECURSION!!!!
        /// </summary>
        /// <param name="pa">The Parameter Alias to check</param>
        private void CheckForDuplicateParameterAlias(ParameterAlias pa)
        {
            // Duplicates are detected by an exact match on Parameter, and the suffix is added
            // repeatedly until the name is unique in ParameterAliases.
            var matchingAliases = ParameterAliases.Where((ParameterAlias epa) => epa.Parameter == pa.Parameter);
            if (matchingAliases.Count() > 0)
            {
                pa.Parameter = pa.Parameter + " (Duplicate)";
                CheckForDuplicateParameterAlias(pa);
            }
        }

        /// <summary>
        /// Clears and refreshes the Room Abbreviation collection.
        /// </summary>
        public void RefreshRoomAbbreviations()
        {
            List<RoomAbbreviation> list = new List<RoomAbbreviation>();
            // Room abbreviation rows carry no component column, so there is no category filter.
            // The whole table is loaded and sorted by Name.
            foreach (DataRow r in RoomAbbreviationsManager.GetAll().Rows)
            {
                RoomAbbreviation ra = new RoomAbbreviation();
                ra.Name = Convert.ToString(r["RoomAbbreviations_Name"]);
                ra.Abbreviation = Convert.ToString(r["RoomAbbreviations_Abbreviation"]);
                ra.Id = Convert.ToInt32(r["RoomAbbreviations_Id"]);
                list.Add(ra);
            }

            IOrderedEnumerable<RoomAbbreviation> sortedList;

            sortedList = list.OrderBy((RoomAbbreviation ra) => ra.Name);

            RoomAbbreviations = new ObservableCollection<RoomAbbreviation>(sortedList.ToList());
        }
        /// <summary>
        /// Adds a new RoomAbbreviation to the database.
        /// </summary>
        /// <param name="raAdd">Initial RoomAbbreviation to add.</param>
        private void AddNewRoomAbbreviation(RoomAbbreviation raAdd)
        {
            // No component is assigned on this path, because room abbreviations are not tied to a
            // category.
            EditRoomAbbreviation editRoomAbbreviationDialog = new EditRoomAbbreviation(raAdd, RoomAbbreviations);
            bool? dr = editRoomAbbreviationDialog.ShowDialog();
            if (dr == true)
            {
                RoomAbbreviation newRA = editRoomAbbreviationDialog.ModifiedRoomAbbreviation;
                newRA.Create();
                RefreshRoomAbbreviations();
                if (editRoomAbbreviationDialog.SaveAndNew)
                {
                    // The SaveAndNew copy carries Name and Abbreviation only. Without an Id, the
                    // next confirmation creates a new row.
                    RoomAbbreviation nextRA = new RoomAbbreviation()
                    {
                        Name = newRA.Name,
                        Abbreviation = newRA.Abbreviation
                    };

                    AddNewRoomAbbreviation(nextRA);
                }
            }
        }
        /// <summary>
        /// Edits the RoomAbbreviation selected in the datagrid.
        /// </summary>
        private void EditSelectedRoomAbbreviation()
        {
            // Opens the first selected abbreviation for editing. A confirmed edit saves it,
            // refreshes the list and can chain into an add.
            EditRoomAbbreviation dialog = new EditRoomAbbreviation(SelRoomAbbreviations[0], RoomAbbreviations);
            bool? dr = dialog.ShowDialog();
            if (dr == true)
            {
                RoomAbbreviation newRA = dialog.ModifiedRoomAbbreviation;
                newRA.Save();
                RefreshRoomAbbreviations();

                if (dialog.SaveAndNew)
                {
                    RoomAbbreviation nextRA = new RoomAbbreviation()
                    {
                        Name = newRA.Name,
                        Abbreviation = newRA.Abbreviation
                    };

                    AddNewRoomAbbreviation(nextRA);
                }
            }
        }
        /// <summary>
        /// Updates what row or rows is/are selected in the datagrid.
        /// </summary>
        private void DgRoomAbbreviations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelRoomAbbreviations = new ObservableCollection<RoomAbbreviation>();
            foreach (RoomAbbreviation ra in dgRoomAbbreviations.SelectedItems)
            {
                SelRoomAbbreviations.Add(ra);
            }
        }
        /// <summary>
        /// Edits the selected RoomAbbreviation if user double clicks.
        /// </summary>
        private void DgRoomAbbreviations_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (SelRoomAbbreviations.Count > 0) EditSelectedRoomAbbreviation();
        }
        /// <summary>
        /// Looks up Revit Rooms inside of the project, one per room name.
        /// </summary>
        private void GetAllRooms()
        {
            List<RoomModel> l = new List<RoomModel>();
            FilteredElementCollector fec = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            foreach (Element e in fec)
            {
                // Rooms are picked by category name rather than by a built-in category, so only
                // categories whose name lowercases to "rooms" are collected.
                if (e.Category != null && e.Category.Name.ToLower() == "rooms")
                {
                    // Each room's display name is read from its "Name" parameter, and this name
                    // becomes the grouping key below.
                    Parameter p = e.LookupParameter("Name");
                    String roomName = p.AsString();
                    RoomModel rm = new RoomModel() { Elem = e, RoomName = roomName };
                    l.Add(rm);
                }  
            }

            // Keeps one RoomModel per room name. For example, two rooms named "Office" give a
            // single entry holding the first of those elements.
            List<RoomModel> distinctElements = l
                .GroupBy(n => n.RoomName)
                .Select(g => g.FirstOrDefault())
                .ToList();

            CreateBulkRoomAbbreviation cba = new CreateBulkRoomAbbreviation(distinctElements, RoomAbbreviations);
            bool? dr = cba.ShowDialog();
            if (dr == true)
            {
                // Only entries with a non-blank Abbreviation are persisted. Blank rows from the
                // dialog are skipped.
                var roomabrs = cba.RoomAbbreviations.Where((RoomAbbreviation ra) => !string.IsNullOrWhiteSpace(ra.Abbreviation));
                foreach (RoomAbbreviation ra in roomabrs.ToList())
                {
                    // An Id above zero updates the stored row. Otherwise a new row is created,
                    // with no component to assign.
                    if (ra.Id > 0)
                    {
                        ra.Save();
                    }
                    else
                    {
                        ra.Create();
                    }
                }
                RefreshRoomAbbreviations();
            }
        }
        /// <summary>
        /// Checks the new name to see if a Room Abbreviation of it already exists.  DANGER WILL ROBINSON, RECURSION!!!!
        /// </summary>
        /// <param name="ra">The Room Abbreviation to check</param>
        private void CheckForDuplicateRoomAbbreviation(RoomAbbreviation ra)
        {
            // Matches on an exact Name, and the suffix is appended repeatedly until no loaded
            // abbreviation shares the name.
            var matchingAliases = RoomAbbreviations.Where((RoomAbbreviation era) => era.Name == ra.Name);
            if (matchingAliases.Count() > 0)
            {
                ra.Name = ra.Name + " (Duplicate)";
                CheckForDuplicateRoomAbbreviation(ra);
            }
        }

        private void AutoUploadPLYes_Checked(object sender, RoutedEventArgs e)
        {
            // The two radio handlers set opposite values on both flags so they never agree. The
            // choice is written to the application settings and saved at once, so it persists
            // beyond this window.
            AutoUploadPLYes = true;
            AutoUploadPLNo = false;
            Properties.Settings.Default.AutoUploadPipeline = true;
            Properties.Settings.Default.Save();
        }

        private void AutoUploadPLNo_Checked(object sender, RoutedEventArgs e)
        {
            AutoUploadPLYes = false;
            AutoUploadPLNo = true;
            Properties.Settings.Default.AutoUploadPipeline = false;
            Properties.Settings.Default.Save();
        }
    }
}
