/*
 * Backs the Settings window's lists of level aliases, condition groups, range groups with their
 * ranges, condition formulas and Pipeline parameter aliases. Each Refresh method reads a data
 * table, maps its rows to model objects, sorts them and swaps in a new ObservableCollection. Grid
 * selection handlers copy the chosen rows into the Sel* collections. The edit, add and delete
 * methods read those collections, run a modal editor, and on acceptance save and then reload. The
 * Pipeline region stores connection settings, authenticates, checks the version, and writes, reads
 * or removes a link entity on the document's project information element.
 */
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using QuaveVex.Revit.XRAY.PipelineAPI;
using QuaveVex.Revit.XRAY.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xaml;
using Autodesk.Revit.UI;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        /// <summary>
        /// Manually called to update the level alias list
        /// </summary>
        public void RefreshLevelAliases()
        {
            // The table-exists flag is set separately from the load, and GetAll is called whatever
            // the flag says.
            LevelAliasTableExists = EasyData.TableExists("LevelAlias");

            var level_Aliases = new List<LevelAlias>();
            var la_Data_Table = LevelAliasManager.GetAll();

            // Rows map by column name; Convert.ToString turns a DBNull cell into an empty string,
            // but Convert.ToInt32 throws on a DBNull id.
            foreach (DataRow temp_row in la_Data_Table.Rows)
            {
                var la_Alias = new LevelAlias();

                la_Alias.Name = Convert.ToString(temp_row["Name"]);
                la_Alias.Alias = Convert.ToString(temp_row["Alias"]);
                la_Alias.Id = Convert.ToInt32(temp_row["LevelAlias_Id"]);
                level_Aliases.Add(la_Alias);
            }

            // Sorting uses the default string comparer on Name, so "Level 10" sorts before "Level
            // 2".
            var sorted_list = from LevelAlias cmp in level_Aliases
                              orderby cmp.Name
                              select cmp;

            // A fresh collection replaces the old one, so any earlier reference to LevelAliases
            // keeps the stale rows.
            LevelAliases = new ObservableCollection<LevelAlias>(sorted_list.ToList());
            // After each reload the first alias is selected; an empty list leaves the grid's
            // selection as it was.
            if (LevelAliases.Count > 0) dgLevelAliases.SelectedItem = LevelAliases[0];
        }

        /// <summary>
        /// Calls the Level Alias editor for the selected alias
        /// </summary>
        private void EditSelectedLevelAlias()
        {
            // Only the first selected alias is edited, so SelLevelAliases must hold at least one
            // item; the document and the full alias list go to the editor with it.
            var la_Form = new EditLevelAlias(SelLevelAliases[0], doc, LevelAliases);
            bool? result = la_Form.ShowDialog();

            // ShowDialog returns a nullable bool; only an explicit true counts, so a cancelled or
            // closed dialog discards its changes.
            if (result == true)
            {
                LevelAlias la_Container = la_Form.ModifiedLevelAlias;
                // Saving comes before the refresh so the reload reads the changed row back from
                // the table.
                la_Container.Save();
                RefreshLevelAliases();
            }

        }

        private void DgConditionGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection list is rebuilt on every change, so it always mirrors the grid's
            // current SelectedItems.
            SelConditionGroups = new ObservableCollection<ConditionGroup>();
            foreach (ConditionGroup temp in dgConditionGroups.SelectedItems)
            {
                SelConditionGroups.Add(temp);
            }
        }

        private void DgConditionGroups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Without this guard a double click with nothing selected would index an empty list in
            // the editor.
            if (SelConditionGroups.Count > 0) EditSelectedConditionGroup();
        }

        /// <summary>
        /// Manually called to update the condition group list
        /// </summary>
        public void RefreshConditionGroups()
        {
            ConditionGroupsTableExists = EasyData.TableExists("ConditionGroups");

            var conditionGroups = new List<ConditionGroup>();
            var conditionGroups_Table = ConditionGroupsManager.GetAll();

            foreach (DataRow temp_row in conditionGroups_Table.Rows)
            {
                // Each row goes to the ConditionGroup constructor, which does its own column
                // mapping.
                var tempConditionGroup = new ConditionGroup(temp_row);

                conditionGroups.Add(tempConditionGroup);

            }


            var sorted_cd_list = from ConditionGroup cmp in conditionGroups
                                 orderby cmp.Name
                                 select cmp;

            ConditionGroups = new ObservableCollection<ConditionGroup>(sorted_cd_list.ToList());

            
            // The first group, alphabetically, is selected after every reload when the list is not
            // empty.
            if (ConditionGroups.Count > 0) dgConditionGroups.SelectedItem = ConditionGroups[0];
        }

        /// <summary>
        /// Calls the Condition Group editor for the selected group
        /// </summary>
        private void EditSelectedConditionGroup()
        {
            // Only the first selected group is edited, even when several rows are selected.
            var editForm = new EditConditionGroup(SelConditionGroups[0]);
            bool? result = editForm.ShowDialog();

            if (result == true)
            {

                //Check if group is mapped before editing.
                int cond_count = ConditionGroupsManager.GetConditionsCountByConditionGroupId(SelConditionGroups[0].Id);

                // The mapping count is taken only after the editor is accepted; groups with no
                // conditions save without a prompt.
                if (cond_count > 0)
                {
                    // For example, with 3 mapped conditions the prompt reads "( 3 ) Conditions
                    // will be updated."; Cancel returns before Save, so the dialog's edits are
                    // lost.
                    MessageBoxResult reply = MessageBox.Show("( " + cond_count.ToString() + " ) Conditions will be updated.", "X-RAY", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    if (reply == MessageBoxResult.Cancel) return;
                }


                ConditionGroup cd_Container = editForm.ModifiedConditionGroup;
                // The edited group is saved, then the condition browser reloads its conditions,
                // then this list reloads, so both views show the new values.
                cd_Container.Save();

                //Updates Condition Browser Conditions
                App.dpConditionBrowser.RefreshAll();

                RefreshConditionGroups();

            }
        }

        /// <summary>
        /// Deletes the selected conditionGroup from the database
        /// </summary>
        private void DeleteSelectedConditionGroups()
        {
            // The prompt shows how many groups are selected, for example "Delete (3) Condition
            // Groups?".
            if (MessageBox.Show("Delete (" + SelConditionGroups.Count.ToString() + ") Condition Groups?", "X-RAY", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {


                // Each group is checked on its own. A group with mapped conditions is kept and
                // reported, and the rest are deleted. Selecting three groups where one is mapped
                // deletes two and shows one warning.
                foreach (ConditionGroup tempCG in SelConditionGroups)
                {
                    //Check if group is mapped before deleteing.
                    int cond_count = ConditionGroupsManager.GetConditionsCountByConditionGroupId(tempCG.Id);

                    if (cond_count > 0)
                    {
                        MessageBox.Show("( " + cond_count.ToString() + " ) Conditions with " + tempCG.Name + " applied, unable to delete group.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Warning);

                    }
                    else
                        tempCG.Delete();
                }


                // The reload runs once after the loop, whether or not any group was actually
                // deleted.
                RefreshConditionGroups();
                App.dpConditionBrowser.RefreshAll();
            }
        }

        /// <summary>
        /// Manually called to update the Range groups
        /// </summary>
        public void RefreshRangeGroups()
        {
            // The flag tracks whether the RangeGroups table is present.
            RangeGroupsTableExists = EasyData.TableExists("RangeGroups");

            var range_Groups = new List<RangeGroup>();
            var rg_Data_Table = RangeGroupsManager.GetAll();

            foreach (DataRow temp_row in rg_Data_Table.Rows)
            {
                var tempRangeGroup = new RangeGroup(temp_row);
                // Each group's Ranges are loaded right away through RefreshRanges, which costs one
                // extra query per range group.
                tempRangeGroup.Ranges = RefreshRanges(tempRangeGroup);

                range_Groups.Add(tempRangeGroup);
            }

            var sorted_List = from RangeGroup rg in range_Groups
                              orderby rg.Name
                              select rg;

            // Unlike the other refreshes, this one selects nothing; EditSelectedRangeGroup
            // restores the combo box selection itself.
            RangeGroups = new ObservableCollection<RangeGroup>(sorted_List.ToList());

        }

        /// <summary>
        /// Pops up the edit range group form
        /// </summary>
        private void EditSelectedRangeGroup()
        {
            // The editor works on SelRangeGroup, the group chosen in the combo box.
            var editForm = new EditRangeGroup(SelRangeGroup);
            bool? result = editForm.ShowDialog();

            if (result == true)
            {
                RangeGroup editRG = editForm.ModifiedRangeGroup;

                // Save writes the group, and the following reload rebuilds every group with its
                // ranges.
                editRG.Save();
                RefreshRangeGroups();

                //Set selected item
                cbSelRangeGroup.SelectedItem = editRG;
                cbSelRangeGroup.Text = SelRangeGroup.Name;
            }

        }

        /// <summary>
        /// Deletes the selected range group from the database
        /// </summary>
        private void DeleteSelectedRangeGroup()
        {
            // The first prompt names the group; answering No leaves everything untouched and skips
            // the reload.
            if (MessageBox.Show("Delete '" + SelRangeGroup.Name + "' Range Group?", "X-RAY", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {

                // A group still used by conditions needs a second confirmation. Its conditions are
                // unmapped before deletion, so none keep pointing at the removed group's id.
                if (RangeGroupsManager.GetMappedConditionsByRangeGroupId(SelRangeGroup.Id) > 0)
                {
                    if (MessageBox.Show("Range group currently in use by condition(s). Are you sure you wish to delete?", "X-RAY", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        RangeGroupsManager.UnmapConditionsToRangeGroup(SelRangeGroup.Id);
                        SelRangeGroup.Delete();
                    }
                }
                else        //Not used by mapped Cond.
                {
                    SelRangeGroup.Delete();
                }

                // The reload also runs when the second prompt is declined, so the list is rebuilt
                // even though nothing changed.
                RefreshRangeGroups();
               
            }
        }

        private void DgRanges_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection list is rebuilt on every change from the grid's SelectedItems.
            SelRanges = new ObservableCollection<Range>();
            foreach (Range temp in dgRanges.SelectedItems)
            {
                SelRanges.Add(temp);
            }
        }

        /// <summary>
        /// Takes the range that seeds the editor's fields; the Save-and-new chain passes the range
        /// it has just created.
        /// </summary>
        private void AddNewRange(Range rangeAdd)
        {
            // For chained adds the editor starts from the previously created range, so its values
            // carry over.
            var RangeForm = new EditRange(rangeAdd);
            bool? result = RangeForm.ShowDialog();

            if (result == true)
            {

                Range range = RangeForm.ModifiedRange;
                // Create inserts a new row. Reloading SelRangeGroup.Ranges afterwards puts the new
                // range in start-value order.
                range.Create();
                SelRangeGroup.Ranges = RefreshRanges(SelRangeGroup);

                // Save-and-new calls this method again with the range just created, so each
                // chained add nests one more call until the user stops.
                if (RangeForm.SaveAddNew)
                {
                    AddNewRange(range);
                }


            }
        }

        private void EditSelectedRange()
        {
            // Only the first selected range is edited.
            var rangeForm = new EditRange(SelRanges[0]);
            bool? result = rangeForm.ShowDialog();

            if (result == true)
            {
                var range = rangeForm.ModifiedRange;
                // Save updates the existing row, where AddNewRange uses Create to insert one.
                range.Save();

                SelRangeGroup.Ranges = RefreshRanges(SelRangeGroup);

                if (rangeForm.SaveAddNew)
                {
                    // Save-and-new after an edit starts an add chain seeded from the edited range.
                    AddNewRange(range);
                }

            }
        }

        /// <summary>
        /// Deletes the selected ranges from the database
        /// </summary>
        private void DeleteSelectedRanges()
        {
            // The prompt shows the count of selected ranges, for example "Delete (2) Ranges?".
            if (MessageBox.Show("Delete (" + SelRanges.Count.ToString() + ") Ranges?", "X-RAY", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                foreach (Range tempRange in SelRanges)
                {
                    // The range is removed from the group's in-memory list and then deleted from
                    // storage, with no reload. The loop walks SelRanges, a separate collection, so
                    // removing items from Ranges does not disturb the enumeration.
                    SelRangeGroup.Ranges.Remove(tempRange);
                    tempRange.Delete();
                }
            }
        }

        /// <summary>
        /// Loads the ranges of the given range group, sorted by start value
        /// </summary>
        public ObservableCollection<Range> RefreshRanges(RangeGroup selRG)
        {
            // Builds a new collection for the group's id each time; the caller assigns it to the
            // group's Ranges.
            var ranges = new ObservableCollection<Range>();
            var ranges_Table = RangesManager.GetRangesByRangeGroupId(selRG.Id);

            foreach (DataRow tempRow in ranges_Table.Rows)
            {
                var tempRange = new Range(tempRow);
                ranges.Add(tempRange);
            }

            //Return new sorted list.
            var sortedList = ranges.OrderBy(rg => Convert.ToDouble(rg.StartValue));
            var sortedRanges = new ObservableCollection<Range>(sortedList.ToList());

            return sortedRanges;

        }

        private void DgRanges_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The guard keeps a double click on an empty selection from indexing SelRanges.
            if (SelRanges.Count > 0) EditSelectedRange();
        }

        private void DgFormulas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection list is rebuilt on every change from the grid's SelectedItems.
            SelFormulas = new ObservableCollection<Formula>();
            foreach (Formula temp in dgFormulas.SelectedItems)
            {
                SelFormulas.Add(temp);
            }
        }

        private void DgFormulas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SelFormulas.Count > 0) EditSelectedFormula();
        }

        private void AddNewFormula()
        {
            // A new formula starts from an empty Formula and is inserted with Create only when the
            // dialog returns true.
            var formulaForm = new EditConditionFormula(new Formula());
            bool? result = formulaForm.ShowDialog();

            if (result == true)
            {
                var editCF = formulaForm.ModifiedConditionFormula;
                editCF.Create();
                RefreshFormulas();

            }
        }

        private void EditSelectedFormula()
        {
            // Only the first selected formula is edited; Save updates it in place.
            var formulaForm = new EditConditionFormula(SelFormulas[0]);
            bool? result = formulaForm.ShowDialog();

            if (result == true)
            {
                var editCF = formulaForm.ModifiedConditionFormula;
                editCF.Save();
                RefreshFormulas();

            }
        }

        /// <summary>
        /// Deletes the selected formulas from the database
        /// </summary>
        private void DeleteSelectedFormulas()
        {
            // The prompt shows how many formulas are selected; each one is deleted in turn, then
            // the list reloads once.
            if (MessageBox.Show("Delete (" + SelFormulas.Count.ToString() + ") Condition Formulas?", "X-RAY", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                foreach (Formula formula in SelFormulas)
                {
                    formula.Delete();
                }

                RefreshFormulas();
            }
        }

        /// <summary>
        /// Manually called to update the formula list
        /// </summary>
        public void RefreshFormulas()
        {
            // Unlike the other refreshes, this one sets no table-exists flag and selects no item.
            var formulas = new ObservableCollection<Formula>();
            var formulas_Table = ConditionFormulasManager.GetAll();

            foreach (DataRow temp_row in formulas_Table.Rows)
            {
                var tempFormula = new Formula(temp_row);

                formulas.Add(tempFormula);

            }

            // Formulas are ordered by Value, not by a name field.
            var sorted_list = from Formula cmp in formulas
                                 orderby cmp.Value
                                 select cmp;


            Formulas = new ObservableCollection<Formula>(sorted_list.ToList());
        }

        #region "Pipeline Integration"

        /// <summary>
        /// Auths Pipeline API.  If valid, actually logs into Pipeline API
        /// </summary>
        private void BtnSavePipelineSite_Click(object sender, RoutedEventArgs e)
        {
            //Set Credentials
            Properties.Settings.Default.PipelineSitePath = PipelineSitePath;
            // The settings are saved before authentication, so the path, user and password persist
            // even when the connection fails.
            Properties.Settings.Default.PipelineUser = PipelineUser;
            // The SecurePassword from the password box goes through the EncryptString helper
            // before it is stored in settings.
            Properties.Settings.Default.PipelinePass = XRAY.Helpers.Utils.Conversion.EncryptString(PipelinePWBox.SecurePassword);

            // Authentication runs after Save, so the API call sees the values just entered.
            Properties.Settings.Default.Save();



            //Add Credentials to the local Model
            PipelineAuthentication = PipelineAPI.Pipeline.AuthenticatePipeline();



            // The result string is matched exactly. "successful" and "InvalidUser" have their own
            // messages, and any other value is reported as an unreachable site.
            if (PipelineAuthentication == "successful")
            {
                MessageBox.Show("Able to connect to Pipeline.", "X-RAY");
                PipelineVersionNumber = Properties.Settings.Default.CurrentPipelineVersion;

                Version currentVersion = new Version(PipelineVersionNumber);
                Version minVersion = new Version(Properties.Settings.Default.MinimumPipelineVersion);

                // PipelineConnected is set only on success; both failure branches set it false.
                PipelineConnected = true;
            }
            else if (PipelineAuthentication == "InvalidUser")
            {
                MessageBox.Show("Invalid User. Please check Pipeline credentials.", "X-RAY");
                PipelineConnected = false;
            }
            else
            {
                MessageBox.Show("Unable to reach Pipeline site. Please check Pipeline api site path.", "X-RAY");
                PipelineConnected = false;
            }

            //Check if min reqs are met
            PipelineVersionNumber = Properties.Settings.Default.CurrentPipelineVersion;
            // The version check runs whatever the authentication outcome. System.Version throws on
            // a malformed string.
            Version version = new Version(PipelineVersionNumber);
            Version minVers = new Version(Properties.Settings.Default.MinimumPipelineVersion);

            // Version compares its parts as numbers: current 2.10 against minimum 2.9 is met,
            // while 2.1 against 2.3 gives a negative result and the requirement is not met.
            int versionCompare = version.CompareTo(minVers);

            if (versionCompare < 0)
            {
                PipelineMinReqMet = false;
            }
            else
            {
                PipelineMinReqMet = true;
            }
        }

        /// <summary>
        /// Launches the form to Link the Revit Project to a pipeline house/asset
        /// </summary>
        private void BtnLinkPipelineAsset_Click(object sender, RoutedEventArgs e)
        {
            //Call Link Options
            var linkForm = new LinkPipelineAsset(doc);
            // The link form receives the active document; nothing is written unless it returns
            // true.
            bool? result = linkForm.ShowDialog();

            if (result == true)
            {
                string assetType = "";

                // Only the exact string "House" takes the house branch; any other asset type is
                // treated as a job.
                if (linkForm.PipelineAssetType == "House")
                {
                    IsHouseType = true;
                    IsJobType = false;
                    assetType = "House";
                    PipelineAssetID = linkForm.SelPipelineHouse.HouseId;
                    PipelineAssetCode = linkForm.SelPipelineHouse.PlanNo;
                    PipelineAssetName = linkForm.SelPipelineHouse.Name;
                }
                else
                {
                    IsHouseType = false;
                    IsJobType = true;
                    assetType = "Job";
                    PipelineAssetID = linkForm.SelPipelineJob.Id;
                    PipelineAssetCode = linkForm.SelPipelineJob.Number;
                    // For a job, the code is the job number and the name comes from the job's
                    // house.
                    PipelineAssetName = linkForm.SelPipelineJob.House.Name;

                }
                //Write to revit file.
                Schema schema = MySchemas.PipelineAssetSchema();
                // The entity is built from the asset schema, and each Set names a field that must
                // exist in that schema.
                Entity PipelineAssetEntity = new Entity(schema);
                PipelineAssetEntity.Set("PipelineAssetType", assetType);
                PipelineAssetEntity.Set("PipelineAssetID", PipelineAssetID);
                PipelineAssetEntity.Set("PipelineAssetCode", PipelineAssetCode);
                PipelineAssetEntity.Set("PipelineAssetName", PipelineAssetName);

                //Setting vars in the settings Model
                PipelineAssetType = assetType;

                FilteredElementCollector coll = new FilteredElementCollector(doc);
                coll.OfCategory(BuiltInCategory.OST_ProjectInformation);
                // The project information category is queried, and the first element found holds
                // the link entity.
                Element projInfoElement = coll.ToList()[0];

                // Revit only allows element changes inside an open transaction, and SetEntity
                // replaces any entity of the same schema already on the element.
                using (Transaction trans = new Transaction(doc, "Link Pipeline Asset"))
                {
                    trans.Start();
                    projInfoElement.SetEntity(PipelineAssetEntity);
                    trans.Commit();
                    // The change lives in the open document until the user saves the project,
                    // which the message asks them to do.
                    MessageBox.Show("Pipeline asset linked to project. Please save the project.", "X-RAY");
                }

            }
        }

        /// <summary>
        /// Removes entities out of the project info element
        /// </summary>
        private void BtnUnlinkPipelineAsset_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult reply = MessageBox.Show("Unlink Pipeline asset from project?", "X-RAY", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (reply == MessageBoxResult.Yes)
            {
                FilteredElementCollector coll = new FilteredElementCollector(doc);
                coll.OfCategory(BuiltInCategory.OST_ProjectInformation);
                // The same project information element is found the same way it is when the link
                // is written.
                Element projInfoElement = coll.ToList()[0];

                // Any exception from the lookup, the delete or the commit is caught and reported,
                // and the in-memory link fields are then left as they were.
                try
                {
                    using (Transaction trans = new Transaction(doc, "Unlink Pipeline Asset"))
                    {
                        trans.Start();
                        // The schema is looked up by its fixed GUID before its entity is removed
                        // from the element.
                        var schema = Schema.Lookup(new Guid("B3DD2B71-7E09-4D08-A118-552ADB3BDC16"));
                        projInfoElement.DeleteEntity(schema);
                        trans.Commit();

                        IsHouseType = false;
                        IsJobType = false;
                        PipelineAssetType = "";
                        // An asset id of -1, with empty strings for the type, code and name, marks
                        // the project as unlinked.
                        PipelineAssetID = -1;
                        PipelineAssetCode = "";
                        PipelineAssetName = "";
                        MessageBox.Show("Pipeline asset unlinked from project. Please save the project.", "X-RAY");

                    }

                }
                catch (Exception)
                {
                    MessageBox.Show("Unable to unlink Pipeline asset from project.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Houses and Jobs cannot both be selected at the same time - this ensures that both booleans are not flagged
        /// Also resets the code and name attributes if the type changes
        /// </summary>
        private void AssetType_Click(object sender, RoutedEventArgs e)
        {
            // When both flags are set, the house flag wins and the job flag is cleared.
            if (IsHouseType)
            {
                IsJobType = false;
            }
            else
            {
                IsHouseType = false;
            }

            // Placeholders are shown when the chosen type differs from the stored link's type. For
            // example, if the stored link is "House" and Job is picked, the code and name become
            // "Not Set".
            if ((IsHouseType && PipelineAssetType != "House") || (IsJobType && PipelineAssetType != "Job"))
            {
                PipelineAssetCode = "Not Set";
                PipelineAssetName = "Not Set";
            }
            else
            {
                //Repopulate data to the model
                FilteredElementCollector coll = new FilteredElementCollector(doc);
                coll.OfCategory(BuiltInCategory.OST_ProjectInformation);
                // When the type matches the stored link, the stored name and code are read back
                // from the project information element.
                Element projInfoElement = coll.ToList()[0];
                try
                {

                    // Any failure reading the entity or its fields falls to the catch block, which
                    // shows "Not Set" for both values.
                    Entity PipelineAssetEntity = projInfoElement.GetEntity(MySchemas.PipelineAssetSchema());
                    PipelineAssetName = PipelineAssetEntity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
                    PipelineAssetCode = PipelineAssetEntity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
                }
                catch
                {
                    PipelineAssetName = "Not Set";
                    PipelineAssetCode = "Not Set";
                }
            }
        }

        public void RefreshPipelineAliases()
        {
            // The flag tracks whether the PipelineAlias table is present; the load below runs
            // either way.
            PipelineAliasTableExists = EasyData.TableExists("PipelineAlias");

            var pipelineParamAliases = new List<PipelineParameterAlias>();
            var ppa_Data_Table = PipelineAliasManager.GetAll();

            // Each row maps by prefixed column names, and Components_Id becomes the alias's
            // Component.
            foreach (DataRow temp_row in ppa_Data_Table.Rows)
            {
                var tempAlias = new PipelineParameterAlias();

                tempAlias.Type = Convert.ToString(temp_row["PipelineAlias_Type"]);
                tempAlias.Alias = Convert.ToString(temp_row["PipelineAlias_Alias"]);
                tempAlias.DescriptionAlias = Convert.ToString(temp_row["PipelineAlias_DescriptionAlias"]);
                tempAlias.Component = Convert.ToInt32(temp_row["Components_Id"]);
                tempAlias.Id = Convert.ToInt32(temp_row["PipelineAlias_Id"]);
                pipelineParamAliases.Add(tempAlias);
            }

            IEnumerable<PipelineParameterAlias> sorted_list;

            // A selected category with a positive Id limits the list to aliases whose Component
            // equals that Id; a null category or an Id of zero or less shows all aliases. Both
            // cases sort by Type.
            if (SelPipelineCategory != null && SelPipelineCategory.Id > 0)
            {
                //Show only pipeline parameters that are mapped to the selected category.
                sorted_list = from PipelineParameterAlias ppa in pipelineParamAliases
                              where ppa.Component == SelPipelineCategory.Id
                              orderby ppa.Type
                              select ppa;
            }
            else
            {
                sorted_list = from PipelineParameterAlias ppa in pipelineParamAliases
                              orderby ppa.Type
                              select ppa;
            }

            PipelineAliases = new ObservableCollection<PipelineParameterAlias>(sorted_list.ToList());
        }

        private void AddNewPipelineAlias(PipelineParameterAlias ppaAdd)
        {
            // The editor receives the current alias list along with the alias to fill in.
            var PipelineAliasForm = new EditPipelineAlias(ppaAdd, PipelineAliases);
            bool? result = PipelineAliasForm.ShowDialog();

            if (result == true)
            {

                var editPA = PipelineAliasForm.ModifiedPipelineAlias;
                // The new alias is tied to the selected category, so SelPipelineCategory must be
                // non-null here.
                editPA.Component = SelPipelineCategory.Id;
                editPA.Create();

                RefreshPipelineAliases();

                // Save-and-new copies every field except Id into a fresh alias and reopens the
                // editor through a recursive call.
                if (PipelineAliasForm.SaveAndNew)
                {
                    //Build new ppa Model
                    var newPPA = new PipelineParameterAlias
                    {
                        Alias = editPA.Alias,
                        Component = editPA.Component,
                        DescriptionAlias = editPA.DescriptionAlias,
                        Type = editPA.Type,
                    };


                    AddNewPipelineAlias(newPPA);
                }
            }
        }

        private void EditSelectedPipelineAlias()
        {
            // Only the first selected alias is edited, together with the full list.
            var pipelineAliasForm = new EditPipelineAlias(SelPipelineAliases[0], PipelineAliases);
            bool? result = pipelineAliasForm.ShowDialog();

            if (result == true)
            {
                var editPA = pipelineAliasForm.ModifiedPipelineAlias;
                // Save updates the existing alias before the list reloads under the current
                // category filter.
                editPA.Save();

                RefreshPipelineAliases();

                // The copied alias keeps the edited alias's Component, but AddNewPipelineAlias
                // then overwrites it with the selected category's Id.
                if (pipelineAliasForm.SaveAndNew)
                {
                    //Build new ppa Model
                    var newPPA = new PipelineParameterAlias
                    {
                        Alias = editPA.Alias,
                        Component = editPA.Component,
                        DescriptionAlias = editPA.DescriptionAlias,
                        Type = editPA.Type,
                    };
                    
                    
                    AddNewPipelineAlias(newPPA);
                }
            }
        }

        private void DgPipelineAliases_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection list is rebuilt on every change from the grid's SelectedItems.
            SelPipelineAliases = new ObservableCollection<PipelineParameterAlias>();
            foreach (PipelineParameterAlias temp in dgPipelineAliases.SelectedItems)
            {
                SelPipelineAliases.Add(temp);
            }
        }

        private void DgPipelineAliases_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The guard keeps a double click on an empty selection from indexing
            // SelPipelineAliases.
            if (SelPipelineAliases.Count > 0) EditSelectedPipelineAlias();
        }

        private void CbSelPipelineCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Filter Alias Table
            SelPipelineCategory = new Component();
            // The as cast yields null when nothing is selected or the item is not a Component, and
            // the refresh then shows every alias.
            SelPipelineCategory = cbSelPipelineCategory.SelectedItem as Component;
            RefreshPipelineAliases();
        }
        #endregion
    }
}
