/*
 * Holds the Settings window's import/export commands and the handlers for its database, handing,
 * unit and level-alias grids, all working on properties of the same partial class. Each alias or
 * lookup list has an import command that is always enabled and an export command that is enabled
 * only while its collection has items, both handing a fixed key to the shared JSON import/export
 * helpers. RefreshAll is the central reload: it clears every selection, reads the pipeline,
 * project-information, database, unit and rounding settings, and then rebuilds each list in a
 * fixed order. The database browse and upgrade handlers call it after a successful change. The
 * grid handlers keep a Sel… collection in step with each grid's selection, and a double-click
 * opens an edit dialog on its first item and reloads that list after the dialog is confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using Microsoft.Win32;

using QuaveVex.Revit.XRAY.Helpers;
using QuaveVex.Revit.XRAY.DataAccess;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using QuaveVex.Revit.XRAY.PipelineAPI;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.ExtensibleStorage;

using QuaveVex.Revit.XRAY.Views.Helpers;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window {
        /// <summary>
        /// The expression body builds a new RelayCommand on every read of the property, pairing the
        /// export action with a check that keeps it disabled while RangeGroups is empty.
        /// </summary>
        public ICommand ExportRangeGroupsCommand => new RelayCommand(ExportRangeGroupsCommand_Execute, ExportRangeGroupsCommand_CanExecute); 
        private bool ExportRangeGroupsCommand_CanExecute(object obj) {
            if (RangeGroups.Count > 0) return true;
            else return false;
        }
        private void ExportRangeGroupsCommand_Execute(object obj) {
            this.ExportJSONFile("RangeGroups");
        }

        /// <summary>
        /// Import is always enabled, since loading a file does not depend on what the list already
        /// holds; the key string selects which kind of data the shared helper reads.
        /// </summary>
        public ICommand ImportQuantityFormulasCommand => new RelayCommand(ImportQuantityFormulasCommand_Execute, ImportQuantityFormulasCommand_CanExecute); 
        private bool ImportQuantityFormulasCommand_CanExecute(object obj) {
            return true;
        }
        private void ImportQuantityFormulasCommand_Execute(object obj) {
            this.ImportJSONFile("QuantityFormulas");
        }

        /// <summary>
        /// Export is enabled only while Formulas has at least one entry; the same key as the import
        /// command is passed, so both sides refer to one file kind.
        /// </summary>
        public ICommand ExportQuantityFormulasCommand => new RelayCommand(ExportQuantityFormulasCommand_Execute, ExportQuantityFormulasCommand_CanExecute);
        private bool ExportQuantityFormulasCommand_CanExecute(object obj) {
            if (Formulas.Count > 0) return true;
            else return false;
        }
        private void ExportQuantityFormulasCommand_Execute(object obj) {
            this.ExportJSONFile("QuantityFormulas");
        }

        /// <summary>
        /// Same always-enabled import pattern, keyed to pipeline aliases.
        /// </summary>
        public ICommand ImportPipelineAliasCommand => new RelayCommand(ImportPipelineAliasCommand_Execute, ImportPipelineAliasCommand_CanExecute); 
        private bool ImportPipelineAliasCommand_CanExecute(object obj) {
            return true;
        }
        private void ImportPipelineAliasCommand_Execute(object obj) {
            this.ImportJSONFile("PipelineAlias");
        }

        /// <summary>
        /// Enabled only while PipelineAliases is non-empty.
        /// </summary>
        public ICommand ExportPipelineAliasCommand => new RelayCommand(ExportPipelineAliasCommand_Execute, ExportPipelineAliasCommand_CanExecute);
        private bool ExportPipelineAliasCommand_CanExecute(object obj) {
            if (PipelineAliases.Count > 0) return true;
            else return false;
        }
        private void ExportPipelineAliasCommand_Execute(object obj) {
            this.ExportJSONFile("PipelineAlias");
        }

        /// <summary>
        /// Same always-enabled import pattern, keyed to type aliases.
        /// </summary>
        public ICommand ImportTypeAliasCommand => new RelayCommand(ImportTypeAliasCommand_Execute, ImportTypeAliasCommand_CanExecute);
        private bool ImportTypeAliasCommand_CanExecute(object obj) {
            return true;
        }
        private void ImportTypeAliasCommand_Execute(object obj) {
            this.ImportJSONFile("TypeAlias");
        }

        /// <summary>
        /// Enabled only while TypeAliases is non-empty.
        /// </summary>
        public ICommand ExportTypeAliasCommand => new RelayCommand(ExportTypeAliasCommand_Execute, ExportTypeAliasCommand_CanExecute);
        private bool ExportTypeAliasCommand_CanExecute(object obj) {
            if (TypeAliases.Count > 0) return true;
            else return false;
        }
        private void ExportTypeAliasCommand_Execute(object obj) {
            this.ExportJSONFile("TypeAlias");
        }

        /// <summary>
        /// Same always-enabled import pattern, keyed to parameter aliases.
        /// </summary>
        public ICommand ImportParameterAliasCommand => new RelayCommand(ImportParameterAliasCommand_Execute, ImportParameterAliasCommand_CanExecute); 
        private bool ImportParameterAliasCommand_CanExecute(object obj) {
            return true;
        }
        private void ImportParameterAliasCommand_Execute(object obj) {
            this.ImportJSONFile("ParameterAlias");
        }

        /// <summary>
        /// Enabled only while ParameterAliases is non-empty.
        /// </summary>
        public ICommand ExportParameterAliasCommand => new RelayCommand(ExportParameterAliasCommand_Execute, ExportParameterAliasCommand_CanExecute);
        private bool ExportParameterAliasCommand_CanExecute(object obj) {
            if (ParameterAliases.Count > 0) return true;
            else return false;
        }
        private void ExportParameterAliasCommand_Execute(object obj) {
            this.ExportJSONFile("ParameterAlias");
        }

        /// <summary>
        /// The key here is the singular "RoomAbbreviation", and the export command below passes the
        /// same string.
        /// </summary>
        public ICommand ImportRoomAbbreviationsCommand => new RelayCommand(ImportRoomAbbreviationsCommand_Execute, ImportRoomAbbreviationsCommand_CanExecute);
        private bool ImportRoomAbbreviationsCommand_CanExecute(object obj) {
            return true;
        }
        private void ImportRoomAbbreviationsCommand_Execute(object obj) {
            this.ImportJSONFile("RoomAbbreviation");
        }

        /// <summary>
        /// Enabled only while RoomAbbreviations is non-empty.
        /// </summary>
        public ICommand ExportRoomAbbreviationsCommand => new RelayCommand(ExportRoomAbbreviationsCommand_Execute, ExportRoomAbbreviationsCommand_CanExecute);
        private bool ExportRoomAbbreviationsCommand_CanExecute(object obj) {
            if (RoomAbbreviations.Count > 0) return true;
            else return false;
        }
        private void ExportRoomAbbreviationsCommand_Execute(object obj) {
            this.ExportJSONFile("RoomAbbreviation");
        }

        /// <summary>
        /// Lets the user choose an .s3db file, then points the stored setting and the data layer's
        /// connection string at it before reloading everything.
        /// </summary>
        private void BtnBrowseDB_Click(object sender, RoutedEventArgs e) {

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Browse for X-RAY Database";
            openFileDialog.Filter = "S3DB files (*.s3db)|*.s3db";
            // With no current path the dialog opens in its default folder; otherwise it starts in
            // the folder holding the current database.
            if (!String.IsNullOrEmpty(this.DatabasePath)) {
                FileInfo fi = new FileInfo(this.DatabasePath);
                openFileDialog.InitialDirectory = fi.Directory.FullName;
            }
            if (openFileDialog.ShowDialog() == true) {
                this.DatabasePath = openFileDialog.FileName;
                // The choice is saved at once, so it is kept even if the later refresh fails.
                Properties.Settings.Default.SQLiteDbDirectory = this.DatabasePath;
                Properties.Settings.Default.Save();
                // The connection string is built from the saved setting, so EasyData uses the new
                // file for all queries that follow, including those in RefreshAll.
                EasyData.StrConnection = "Data Source=" + Properties.Settings.Default.SQLiteDbDirectory;
                this.NeedDatabase = false;
                RefreshAll();
            }

        }

        /// <summary>
        /// Runs a bundled SQL upgrade script against the current database after backing it up, then
        /// refreshes this window and the Condition Browser.
        /// </summary>
        private void BtnUpgradeDB_Click(object sender, RoutedEventArgs e) {

            // Set only after a successful upgrade and cleared again by the outer catch, so the
            // Condition Browser refresh at the end runs only on success.
            bool refreshConditionBrowser = false;

            // Browse for Upgrade File
            try {
                // Upgrade scripts are looked up in a data folder beside the add-in assembly.
                DirectoryInfo di = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).Directory;
                // The filter pattern names the one script for the next upgrade step after the
                // current add-in version, so the dialog only lists a file named
                // upgrade_<next>.sql.
                OpenFileDialog ofd = new OpenFileDialog() {
                    InitialDirectory = di.FullName + @"\data",
                    Filter = "SQL files (*.sql)|upgrade_" + UpgradeStructFilter.GetNextUpgrade(MyApplication.getSetting("addin_version")) + ".sql",
                    FilterIndex = 2,
                    RestoreDirectory = false
                };

                if (ofd.ShowDialog() == true) {

                    int result;
                    try {
                        // The backup name adds "_before_" and the same next-upgrade label to the
                        // database path; an existing backup with that name is kept and not
                        // overwritten.
                        string backuppath = this.DatabasePath + "_before_" + UpgradeStructFilter.GetNextUpgrade(MyApplication.getSetting("addin_version")) + ".bak";
                        if (!File.Exists(backuppath)) File.Copy(this.DatabasePath, backuppath);
                    }
                    catch (Exception e3) {
                        // The upgrade is skipped whenever the backup copy fails, so a script is
                        // never run without a backup in place.
                        MessageBox.Show("Your database could not be backed up, so it was not upgraded" + Environment.NewLine + Environment.NewLine + e3.Message,
                                        "X-RAY");
                        return;
                    }

                    using (StreamReader sr = new StreamReader(ofd.FileName)) {
                        string sql = sr.ReadToEnd();
                        sr.Close();

                        // Update Database
                        result = EasyData.Update(sql);
                    }

                    // A result below 1 from EasyData.Update is reported as a failed upgrade; any
                    // other value counts as success.
                    if (result < 1) MessageBox.Show("The QuickStart database experienced an error while upgrading to version " + MyApplication.getSetting("addin_version") + ". If this problem continues, please contact X-RAY Support.",
                                                    "X-RAY");
                    else {
                        // After success the version is read again from the add-in setting and
                        // compared with the stored database version to decide whether the upgrade
                        // prompt still shows.
                        this.VersionNumber = MyApplication.getSetting("addin_version");
                        if (this.VersionNumber != Properties.Settings.Default.CurrentDatabaseVersion) { this.NeedUpgrade = true; } else { this.NeedUpgrade = false; }
                        MessageBox.Show("Your database has been upgraded. The Condition Browser will now be refreshed.",
                                        "Upgrade successful");
                        // RefreshAll reloads every list from the upgraded database before the
                        // Condition Browser is told to refresh.
                        RefreshAll();
                        refreshConditionBrowser = true;
                    }
                }
            }

            catch (Exception e2) {
                // Any exception from the dialog, file reading or update ends up here, and the
                // Condition Browser is then left as it is.
                MessageBox.Show("Your database could not be upgraded" + Environment.NewLine + Environment.NewLine + e2.Message,
                                "X-RAY");
                refreshConditionBrowser = false;
            }

            // Refresh Condition Browser
            if (refreshConditionBrowser) {
                App.dpConditionBrowser.RefreshAll();
                MessageBox.Show("Condition Browser refreshed.", "X-RAY");
            }

        }

        /// <summary>
        /// Rebuilds the category lists from the components table, giving each component its
        /// rounding choices and preselecting the one stored on it.
        /// </summary>
        public void RefreshCategories() {

            List<Business.Component> components = new List<Business.Component>();

            DataTable dt = ComponentsManager.GetComponents();

            foreach (DataRow dr in dt.Rows) {
                Business.Component cmp = new Business.Component(dr);
                // Category rounding values run 0 to 4, where 0 means no rounding and 2 is ".1";
                // these differ from the global rounding list in RefreshAll, where 0 is "1".
                cmp.RoundingValues.Add(new Business.Model.EnumModel("No Category Rounding", 0));
                cmp.RoundingValues.Add(new Business.Model.EnumModel("1", 1));
                cmp.RoundingValues.Add(new Business.Model.EnumModel(".1", 2));
                cmp.RoundingValues.Add(new Business.Model.EnumModel(".01", 3));
                cmp.RoundingValues.Add(new Business.Model.EnumModel(".001", 4));
                // The stored Rounding is converted to an int and matched on Value, so a stored 3
                // selects ".01"; with no match SelRoundingValue is left unset.
                var storedRounding = from Business.Model.EnumModel em in cmp.RoundingValues where em.Value == Convert.ToInt32(cmp.Rounding) select em;
                if (storedRounding.Count() > 0)
                    cmp.SelRoundingValue = storedRounding.ToList()[0];
                components.Add(cmp);
            }

            // The name-sorted query is deferred, so it is run over the same components list both
            // for Categories and for the alias list below.
            var c = from Business.Component cmp in components orderby cmp.Name select cmp;

            this.Categories = new ObservableCollection<Business.Component>(c.ToList());

            List<Business.Component> categories = new List<Business.Component>(c);
            // A placeholder component named "All Categories" is put at index 0 of the alias list
            // only, and RefreshAll selects that entry for the three alias category pickers.
            Business.Component bc = new Business.Component();
            bc.Name = "All Categories";
            categories.Insert(0, bc);
            this.AliasCategories = new ObservableCollection<Business.Component>(categories.ToList());

        }

        /// <summary>
        /// Loads every swing alias row into a SwingAlias object, sorts by name and selects the
        /// first one so the grid starts with a current row.
        /// </summary>
        public void RefreshHandingCategories() {

            List<Business.SwingAlias> handings = new List<Business.SwingAlias>();

            DataTable dt = SwingAliasManager.GetAll();

            foreach (DataRow dr in dt.Rows) {
                Business.SwingAlias swingAlias = new Business.SwingAlias();
                swingAlias.Id = Convert.ToInt32(dr["SwingAlias_Id"]);
                swingAlias.L = Convert.ToString(dr["L"]);
                swingAlias.R = Convert.ToString(dr["R"]);
                swingAlias.Name = Convert.ToString(dr["Name"]);
                // The category is built from the same data row, so the swing alias query result is
                // expected to carry the component columns as well.
                swingAlias.Category = new Business.Component(dr);

                handings.Add(swingAlias);
            }

            var c = from Business.SwingAlias cmp in handings orderby cmp.Name select cmp;

            this.SwingAlias = new ObservableCollection<Business.SwingAlias>(c.ToList());
            // With no handings nothing is selected, but the grid still receives focus.
            if (SwingAlias.Count > 0) dgHandings.SelectedItem = SwingAlias[0];
            dgHandings.Focus();
        }

        /// <summary>
        /// Copies the chosen global rounding option's Value into GlobalRoundingUnit; if reading the
        /// selection throws, such as when nothing is selected, the previous value is kept.
        /// </summary>
        public void RoundingUnitUpdate() {
            try {
                GlobalRoundingUnit = SelRoundingUnit.Value;
            }
            catch (Exception) {           
            }
        }

        /// <summary>
        /// Reads the unit list from the XML file at xmlpath and publishes it as UnitsList; on any
        /// error it shows the message and publishes whatever units were mapped before the failure.
        /// </summary>
        public void LoadUnits() {
            List<Business.Unit> units = new List<Business.Unit>();

            try {

                // The parsed document is discarded; loading it first means malformed XML throws
                // here, before the stream is deserialized.
                XDocument.Load(xmlpath);

                var serializer = new XmlSerializer(typeof(Unitcollection));
                Unitcollection unitCollection;
                using (var reader = new FileStream(xmlpath, FileMode.Open)) {
                    unitCollection = serializer.Deserialize(reader) as Unitcollection;
                }
                // Sorts by Format, then by Value within equal formats; the later name ordering is
                // stable, so this order survives only among units sharing a name.
                unitCollection.units.Sort(delegate (Unit x, Unit y) {
                    return x.Format == y.Format ? String.Compare(x.Value, y.Value) : String.Compare(x.Format, y.Format);
                });


                foreach (Unit unit in unitCollection.units) {
                    Business.Unit unit2 = new Business.Unit();
                    unit2.Format = unit.Format;
                    // The XML Value becomes the unit's Name, which is the key used for the final
                    // ordering.
                    unit2.Name = unit.Value;

                    units.Add(unit2);
                }

            }
            catch (Exception er) {
                MessageBox.Show(er.Message, "X-RAY");
            }

            var u = from Business.Unit un in units orderby un.Name select un;

            this.UnitsList = new ObservableCollection<Business.Unit>(u.ToList());

        }

        /// <summary>
        /// Opens the edit dialog on the first selected handing and, only when it is confirmed,
        /// saves the edited copy and reloads the handing list from the database.
        /// </summary>
        private void EditSelectedHanding() {

            // The caller ensures SelHandings has at least one item; with a multi-row selection
            // only the first is edited.
            EditHanding editHanding = new EditHanding(this.SelHandings[0]);

            // Refresh List
            if (editHanding.ShowDialog() == true) {

                Business.SwingAlias modifiedHanding = editHanding.ModifiedHanding;

                modifiedHanding.Save();

                RefreshHandingCategories();

            }
        }

        /// <summary>
        /// Replaces SelHandings with a new collection holding the grid's current selection instead
        /// of changing the existing one.
        /// </summary>
        private void dgHandings_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            this.SelHandings = new ObservableCollection<Business.SwingAlias>();
            foreach (Business.SwingAlias c in dgHandings.SelectedItems) {
                this.SelHandings.Add(c);
            }

        }

        /// <summary>
        /// The count check keeps EditSelectedHanding from indexing an empty selection.
        /// </summary>
        private void dgHandings_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (this.SelHandings.Count > 0) this.EditSelectedHanding();
        }

        /// <summary>
        /// IsImperial decides the result: when it is set, metric is cleared and "imperial" stored,
        /// otherwise "metric" is stored; the unit list is then reloaded.
        /// </summary>
        private void UnitFormat_Click(object sender, RoutedEventArgs e) {
            if (this.IsImperial) { this.IsMetric = false; this.UnitFormat = "imperial"; } else { this.IsImperial = false; this.UnitFormat = "metric"; }
            LoadUnits();
        }

        /// <summary>
        /// Like EditSelectedHanding, this edits only the first selected unit and reloads the list
        /// only after the dialog is confirmed.
        /// </summary>
        private void EditSelectedUnit() {

            EditUnit editUnit = new EditUnit(this.SelUnits[0]);

            // Refresh List
            if (editUnit.ShowDialog() == true) {

                // Save receives both the edited copy and the untouched original taken from the
                // dialog.
                Business.Unit modifiedUnit = editUnit.ModifiedUnit;
                Business.Unit originalUnit = editUnit.OriginalUnit;

                // Save unit changes
                modifiedUnit.Save(modifiedUnit, originalUnit);

                LoadUnits();

            }
        }

        /// <summary>
        /// Same pattern as the handings grid: a new SelUnits collection is built from the grid's
        /// selection.
        /// </summary>
        private void dgUnits_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            this.SelUnits = new ObservableCollection<Business.Unit>();
            foreach (Business.Unit c in dgUnits.SelectedItems) {
                this.SelUnits.Add(c);
            }

        }

        /// <summary>
        /// The count check keeps EditSelectedUnit from indexing an empty selection.
        /// </summary>
        private void dgUnits_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (this.SelUnits.Count > 0) this.EditSelectedUnit();
        }

        /// <summary>
        /// Clears every selection, reloads all settings and lists, and finally points the alias
        /// category pickers at the "All Categories" entry.
        /// </summary>
        private void RefreshAll() {

            // Selections are reset first so no item from an earlier load stays selected after its
            // list is rebuilt.
            this.SelHandings = new ObservableCollection<Business.SwingAlias>();
            this.SelUnits = new ObservableCollection<Business.Unit>();
            this.SelLevelAliases = new ObservableCollection<Business.LevelAlias>();
            this.SelConditionGroups = new ObservableCollection<Business.ConditionGroup>();
            this.SelRangeGroup = new Business.RangeGroup();
            this.SelRanges = new ObservableCollection<Business.Range>();
            this.SelFormulas = new ObservableCollection<Business.Formula>();
            this.SelPipelineAliases = new ObservableCollection<Business.PipelineParameterAlias>();
            this.SelTypeAliases = new ObservableCollection<Business.TypeAlias>();
            this.SelParameterAliases = new ObservableCollection<Business.ParameterAlias>();
            this.SelRoomAbbreviations = new ObservableCollection<Business.RoomAbbreviation>();

            this.SelPipelineCategory = new Business.Component();
            this.SelTypeCategory = new Business.Component();
            this.SelParameterCategory = new Business.Component();

            this.PipelineSitePath = Properties.Settings.Default.PipelineSitePath;
            this.PipelineUser = Properties.Settings.Default.PipelineUser;
            // The stored password is decrypted and written straight into the password box, since a
            // PasswordBox value is set through code and not through binding.
            this.PipelinePWBox.Password = Utils.Conversion.ToInsecureString(Utils.Conversion.DecryptString(Properties.Settings.Default.PipelinePass));

            this.PipelineAuthentication = PipelineAPI.Pipeline.AuthenticatePipeline();
            // Only the exact status string "successful" marks the pipeline as connected; any other
            // status leaves it disconnected.
            if (PipelineAuthentication == "successful") { this.PipelineConnected = true; } else { this.PipelineConnected = false; }

            this.PipelineVersionNumber = Properties.Settings.Default.CurrentPipelineVersion;
            // System.Version compares each part as a number, so a current "2.3" against a minimum
            // "2.10" gives a negative result and the minimum counts as not met.
            Version pipelineVersion = new Version(this.PipelineVersionNumber);
            Version minimumVersion = new Version(Properties.Settings.Default.MinimumPipelineVersion);
            int versionCompare = pipelineVersion.CompareTo(minimumVersion);
            if (versionCompare < 0) { this.PipelineMinReqMet = false; }
            else { this.PipelineMinReqMet = true; }

            FilteredElementCollector collectorProjInfo = new FilteredElementCollector(doc);
            collectorProjInfo.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // Pipeline asset details are stored on the project information element through
            // extensible storage.
            Element eProjInfo = collectorProjInfo.ToList()[0];

            try {
                Entity eIPPA = eProjInfo.GetEntity(MySchemas.PipelineAssetSchema());
                this.PipelineAssetType = eIPPA.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType"));
                // Only the value "House" gives the house type; any other stored value is treated
                // as a job.
                if (this.PipelineAssetType == "House") { this.IsHouseType = true; this.IsJobType = false; }
                else { this.IsHouseType = false; this.IsJobType = true; }
                this.PipelineAssetID = eIPPA.Get<Int32>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetID"));
                this.PipelineAssetName = eIPPA.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
                this.PipelineAssetCode = eIPPA.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
            }
            catch (Exception) {
                // If reading the asset entity throws, neither type is marked and the name and code
                // show "Not Set".
                this.IsHouseType = false; this.IsJobType = false; this.PipelineAssetType = ""; this.PipelineAssetID = 0; this.PipelineAssetName = "Not Set"; this.PipelineAssetCode = "Not Set";
            }


            //Get LotSpec & RDO setttings from Project Info Entity
            FilteredElementCollector collectorProjInfo2 = new FilteredElementCollector(doc);
            collectorProjInfo2.OfCategory(BuiltInCategory.OST_ProjectInformation);
            Element eProjInfo2 = collectorProjInfo2.ToList()[0];

            try {
                Entity projectOptionMethodsEntity = eProjInfo2.GetEntity(MySchemas.ProjectOptionMethodsSchema());
                // A valid option-methods entity is read item by item: "LotSpec" and "RDO" set
                // their flags, and entries with any other name are ignored.
                if (projectOptionMethodsEntity.IsValid()) {
                    IList<Entity> projectOptionMethodEntityList = projectOptionMethodsEntity.Get<IList<Entity>>("Methods");
                    foreach (Entity projectOptionMethodEntity in projectOptionMethodEntityList) {
                        if (projectOptionMethodEntity.Get<string>(MySchemas.ProjectOptionMethodSchema().GetField("OptionMethodName")) == "LotSpec") {
                            this.LotSpecIsChecked = projectOptionMethodEntity.Get<bool>(MySchemas.ProjectOptionMethodSchema().GetField("IsChecked"));
                        }
                        else if (projectOptionMethodEntity.Get<string>(MySchemas.ProjectOptionMethodSchema().GetField("OptionMethodName")) == "RDO") {
                            this.RDOIsChecked = projectOptionMethodEntity.Get<bool>(MySchemas.ProjectOptionMethodSchema().GetField("IsChecked"));
                        }
                        else { }
                    }
                }
                else {
                    // Get Xml & RDO from Revit Doc - Support old files
                    string path = doc.PathName;
                    // Files without the entity fall back to older checks; an unsaved document has
                    // an empty PathName, which makes FileInfo throw and ends the block through the
                    // empty catch.
                    FileInfo fi = new FileInfo(path);
                    FileInfo xmlpath = new FileInfo(fi.DirectoryName + @"\lotspec.xml");
                    // A lotspec.xml beside the project file turns LotSpec on; neither fallback
                    // check ever sets a flag to false.
                    if (xmlpath.Exists) this.LotSpecIsChecked = true;

                    ElementCategoryFilter xrfFilter = new ElementCategoryFilter(BuiltInCategory.OST_RvtLinks);
                    FilteredElementCollector linkCollector = new FilteredElementCollector(doc);
                    IList<Element> linkInstances = linkCollector.WherePasses(xrfFilter).WhereElementIsNotElementType().ToElements();
                    // RDO is turned on only when the document holds two or more Revit link
                    // instances.
                    if (linkInstances.Count() > 1) this.RDOIsChecked = true;
                }
            }
            catch (Exception) { }

            // Get SQLite Database 
            this.DatabasePath = Properties.Settings.Default.SQLiteDbDirectory;
            // When the configured database file cannot be found, NeedDatabase is set, which also
            // stops the upgrade prompt below.
            if (EasyData.DatabaseExists(this.DatabasePath)) { this.NeedDatabase = false; }
            else this.NeedDatabase = true;

            // Load QtySrc
            this.Source = QuaveVex.Revit.XRAY.Properties.Settings.Default.QtySrc;

            // Load UnitFormat
            this.UnitFormat = QuaveVex.Revit.XRAY.Properties.Settings.Default.UnitFormat;
            // Both checks ignore case; a stored value other than imperial or metric leaves both
            // flags false.
            if (this.UnitFormat.ToLower() == "imperial") { this.IsImperial = true; } else { this.IsImperial = false; }
            if (this.UnitFormat.ToLower() == "metric") { this.IsMetric = true; } else { this.IsMetric = false; }

            this.GlobalRoundingUnit = 0;
            this.GlobalRoundingUnit = QuaveVex.Revit.XRAY.Properties.Settings.Default.GlobalRoundingValue;
            this.RoundingUnit = new ObservableCollection<Business.Model.EnumModel>();
            this.RoundingUnit.Add(new Business.Model.EnumModel("1", 0));
            this.RoundingUnit.Add(new Business.Model.EnumModel(".1", 1));
            this.RoundingUnit.Add(new Business.Model.EnumModel(".01", 2));
            this.RoundingUnit.Add(new Business.Model.EnumModel(".001", 3));
            // The stored rounding value is used as an index into the four options 0 to 3, so a
            // stored 2 selects ".01".
            this.SelRoundingUnit = this.RoundingUnit[this.GlobalRoundingUnit];

            // Check for addin-db needing to be updated
            this.VersionNumber = MyApplication.getSetting("addin_version");
            // An upgrade is offered only when a database exists and its stored version differs
            // from the add-in version.
            if (this.VersionNumber != QuaveVex.Revit.XRAY.Properties.Settings.Default.CurrentDatabaseVersion && !NeedDatabase) { this.NeedUpgrade = true; } else { this.NeedUpgrade = false; }

            //Load Pipeline Auto-Upload Settings
            bool autouploadpipeline = QuaveVex.Revit.XRAY.Properties.Settings.Default.AutoUploadPipeline;
            // The single stored flag drives a pair of opposite properties, one for the Yes choice
            // and one for the No choice.
            if (autouploadpipeline) {
                this.AutoUploadPLYes = true;
                this.AutoUploadPLNo = false;
            }
            else {
                this.AutoUploadPLYes = false;
                this.AutoUploadPLNo = true;
            }

            //Load Alias or Level Option
            this.UseAliasAsPhaseCode = QuaveVex.Revit.XRAY.Properties.Settings.Default.UseLevelAsPhase;

            // RefreshCategories has to run before the assignments at the end, because they read
            // AliasCategories, which it rebuilds.
            RefreshCategories();
            LoadUnits();
            RefreshHandingCategories();
            RefreshLevelAliases();
            RefreshConditionGroups();
            RefreshRangeGroups();
            RefreshFormulas();
            RefreshPipelineAliases();
            RefreshTypeAliases();
            RefreshParameterAliases();
            RefreshRoomAbbreviations();

            // Index 0 is the "All Categories" placeholder added in RefreshCategories.
            this.SelPipelineCategory = this.AliasCategories[0];
            this.SelTypeCategory = this.AliasCategories[0];
            this.SelParameterCategory = this.AliasCategories[0];

        }

        /// <summary>
        /// Same selection-copy pattern as the other grids, for level aliases.
        /// </summary>
        private void DgLevelAliases_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            this.SelLevelAliases = new ObservableCollection<Business.LevelAlias>();
            foreach (Business.LevelAlias c in dgLevelAliases.SelectedItems) {
                this.SelLevelAliases.Add(c);
            }

        }

        /// <summary>
        /// The count check guards EditSelectedLevelAlias against an empty selection.
        /// </summary>
        private void DgLevelAliases_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (this.SelLevelAliases.Count > 0) this.EditSelectedLevelAlias();
        }
    }
}
