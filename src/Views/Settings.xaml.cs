/*
 * Backs a Revit add-in's settings window. Dependency properties hold the lists, selections and
 * flags that the XAML binds to. ICommand properties pair each action with an Execute handler and a
 * CanExecute predicate. The constructor stores the UIDocument and its Document, calls RefreshAll,
 * and only then sets the window as its own DataContext. Many predicates read the Sel-prefixed
 * collections or the selected categories, so those must be assigned before the predicates are
 * queried. Items change through their own Create, Save or Delete, and then the affected list is
 * reloaded. BtnSave_Click instead stores general options and per-category rounding, then closes
 * the window.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.Views.Helpers;
using MessageBox = System.Windows.MessageBox;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Resources;
using System.Security.Cryptography;
using Microsoft.VisualBasic.Devices;
using Newtonsoft.Json;
using Forms = System.Windows.Forms;


namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        /// <summary>
        /// Revit document taken from uidoc.Document in the constructor and kept beside the
        /// UIDocument, so window members can reach the model without going back through uidoc.
        /// </summary>
        private Autodesk.Revit.DB.Document doc;
        private Autodesk.Revit.UI.UIDocument uidoc;
        /// <summary>
        /// The units file, beside the add-in assembly.
        /// </summary>
        private string xmlpath;

        /// <summary>
        /// Every registration below uses default metadata, so until something assigns them the
        /// collections and single objects read as null, bools as false, ints as 0 and strings as
        /// null. A predicate that reads Count or Id on one of them needs that property assigned
        /// first.
        /// </summary>
        public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register("Categories", typeof(ObservableCollection<Business.Component>), typeof(Settings));
        public static readonly DependencyProperty AliasCategoriesProperty = DependencyProperty.Register("AliasCategories", typeof(ObservableCollection<Business.Component>), typeof(Settings));
        public static readonly DependencyProperty SwingAliasProperty = DependencyProperty.Register("SwingAlias", typeof(ObservableCollection<Business.SwingAlias>), typeof(Settings));
        /// <summary>
        /// SelHandings has the same element type as SwingAlias, so it can hold items taken from
        /// that list. Like the other Sel-prefixed collections, it is separate from the full list it
        /// sits beside.
        /// </summary>
        public static readonly DependencyProperty SelHandingsProperty = DependencyProperty.Register("SelHandings", typeof(ObservableCollection<Business.SwingAlias>), typeof(Settings));
        public static readonly DependencyProperty UnitsListProperty = DependencyProperty.Register("UnitsList", typeof(ObservableCollection<Business.Unit>), typeof(Settings));
        public static readonly DependencyProperty SelUnitsProperty = DependencyProperty.Register("SelUnits", typeof(ObservableCollection<Business.Unit>), typeof(Settings));
        public static readonly DependencyProperty LevelAliasesProperty = DependencyProperty.Register("LevelAliases", typeof(ObservableCollection<LevelAlias>), typeof(Settings));
        public static readonly DependencyProperty SelLevelAliasesProperty = DependencyProperty.Register("SelLevelAliases", typeof(ObservableCollection<LevelAlias>), typeof(Settings));
        public static readonly DependencyProperty ConditionGroupsProperty = DependencyProperty.Register("ConditionGroups", typeof(ObservableCollection<ConditionGroup>), typeof(Settings));
        public static readonly DependencyProperty SelConditionGroupsProperty = DependencyProperty.Register("SelConditionGroups", typeof(ObservableCollection<ConditionGroup>), typeof(Settings));
        public static readonly DependencyProperty RangeGroupsProperty = DependencyProperty.Register("RangeGroups", typeof(ObservableCollection<RangeGroup>), typeof(Settings));
        /// <summary>
        /// SelRangeGroup holds a single RangeGroup rather than a collection. The range-group
        /// commands test it for null and for an Id above 0, and the range commands replace its
        /// Ranges after copying or replacing.
        /// </summary>
        public static readonly DependencyProperty SelRangeGroupProperty = DependencyProperty.Register("SelRangeGroup", typeof(RangeGroup), typeof(Settings));
        /// <summary>
        /// SelRanges drives most range commands. A Count of exactly 1 enables edit, and a Count
        /// above 0 enables delete, find and replace, and both copy commands.
        /// </summary>
        public static readonly DependencyProperty SelRangesProperty = DependencyProperty.Register("SelRanges", typeof(ObservableCollection<Range>), typeof(Settings));
        public static readonly DependencyProperty FormulasProperty = DependencyProperty.Register("Formulas", typeof(ObservableCollection<Formula>), typeof(Settings));
        public static readonly DependencyProperty SelFormulasProperty = DependencyProperty.Register("SelFormulas", typeof(ObservableCollection<Formula>), typeof(Settings));
        public static readonly DependencyProperty PipelineAliasesProperty = DependencyProperty.Register("PipelineAliases", typeof(ObservableCollection<PipelineParameterAlias>), typeof(Settings));
        public static readonly DependencyProperty SelPipelineAliasesProperty = DependencyProperty.Register("SelPipelineAliases", typeof(ObservableCollection<PipelineParameterAlias>), typeof(Settings));
        public static readonly DependencyProperty TypeAliasesProperty = DependencyProperty.Register("TypeAliases", typeof(ObservableCollection<Business.TypeAlias>), typeof(Settings));
        public static readonly DependencyProperty SelTypeAliasesProperty = DependencyProperty.Register("SelTypeAliases", typeof(ObservableCollection<Business.TypeAlias>), typeof(Settings));
        public static readonly DependencyProperty ParameterAliasesProperty = DependencyProperty.Register("ParameterAliases", typeof(ObservableCollection<ParameterAlias>), typeof(Settings));
        public static readonly DependencyProperty SelParameterAliasesProperty = DependencyProperty.Register("SelParameterAliases", typeof(ObservableCollection<ParameterAlias>), typeof(Settings));
        public static readonly DependencyProperty RoomAbbreviationsProperty = DependencyProperty.Register("RoomAbbreviations", typeof(ObservableCollection<RoomAbbreviation>), typeof(Settings));
        public static readonly DependencyProperty SelRoomAbbreviationsProperty = DependencyProperty.Register("SelRoomAbbreviations", typeof(ObservableCollection<RoomAbbreviation>), typeof(Settings));
        /// <summary>
        /// The three category selections gate the pipeline, type and parameter alias commands for
        /// add and get-all through their Id, which must be above 0 for those commands to be
        /// enabled.
        /// </summary>
        public static readonly DependencyProperty SelPipelineCategoryProperty = DependencyProperty.Register("SelPipelineCategory", typeof(Business.Component), typeof(Settings));
        public static readonly DependencyProperty SelTypeCategoryProperty = DependencyProperty.Register("SelTypeCategory", typeof(Business.Component), typeof(Settings));
        public static readonly DependencyProperty SelParameterCategoryProperty = DependencyProperty.Register("SelParameterCategory", typeof(Business.Component), typeof(Settings));
        public static readonly DependencyProperty RoundingUnitProperty = DependencyProperty.Register("RoundingUnit", typeof(ObservableCollection<Business.Model.EnumModel>), typeof(Settings));
        public static readonly DependencyProperty SelRoundingUnitProperty = DependencyProperty.Register("SelRoundingUnit", typeof(Business.Model.EnumModel), typeof(Settings));
        /// <summary>
        /// GlobalRoundingUnit is an int with a default of 0. BtnSave_Click copies it into the
        /// GlobalRoundingValue application setting.
        /// </summary>
        public static readonly DependencyProperty GlobalRoundingUnitProperty = DependencyProperty.Register("GlobalRoundingUnit", typeof(int), typeof(Settings));
        public static readonly DependencyProperty DatabasePathProperty = DependencyProperty.Register("DatabasePath", typeof(string), typeof(Settings));
        public static readonly DependencyProperty NeedDatabaseProperty = DependencyProperty.Register("NeedDatabase", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty NeedUpgradeProperty = DependencyProperty.Register("NeedUpgrade", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty VersionNumberProperty = DependencyProperty.Register("VersionNumber", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineSitePathProperty = DependencyProperty.Register("PipelineSitePath", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineUserProperty = DependencyProperty.Register("PipelineUser", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineAuthenticationProperty = DependencyProperty.Register("PipelineAuthentication", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineVersionNumberProperty = DependencyProperty.Register("PipelineVersionNumber", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineConnectedProperty = DependencyProperty.Register("PipelineConnected", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty PipelineMinReqMetProperty = DependencyProperty.Register("PipelineMinReqMet", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty PipelineAssetTypeProperty = DependencyProperty.Register("PipelineAssetType", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineAssetIDProperty = DependencyProperty.Register("PipelineAssetID", typeof(int), typeof(Settings));
        public static readonly DependencyProperty PipelineAssetCodeProperty = DependencyProperty.Register("PipelineAssetCode", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineAssetNameProperty = DependencyProperty.Register("PipelineAssetName", typeof(string), typeof(Settings));
        public static readonly DependencyProperty IsHouseTypeProperty = DependencyProperty.Register("IsHouseType", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty IsJobTypeProperty = DependencyProperty.Register("IsJobType", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty LotSpecIsCheckedProperty = DependencyProperty.Register("LotSpecIsChecked", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty RDOIsCheckedProperty = DependencyProperty.Register("RDOIsChecked", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(Settings));
        /// <summary>
        /// UnitFormat is copied unchanged into Properties.Settings.Default.UnitFormat when the
        /// window is saved. A null value is stored as null.
        /// </summary>
        public static readonly DependencyProperty UnitFormatProperty = DependencyProperty.Register("UnitFormat", typeof(string), typeof(Settings));
        public static readonly DependencyProperty IsImperialProperty = DependencyProperty.Register("IsImperial", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty IsMetricProperty = DependencyProperty.Register("IsMetric", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty AutoUploadPLYesProperty = DependencyProperty.Register("AutoUploadPLYes", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty AutoUploadPLNoProperty = DependencyProperty.Register("AutoUploadPLNo", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty UseAliasAsPhaseCodeProperty = DependencyProperty.Register("UseAliasAsPhaseCode", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty LevelAliasTableExistsProperty = DependencyProperty.Register("LevelAliasTableExists", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty ConditionGroupsTableExistsProperty = DependencyProperty.Register("ConditionGroupsTableExists", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty RangeGroupsTableExistsProperty = DependencyProperty.Register("RangeGroupsTableExists", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty PipelineAliasTableExistsProperty = DependencyProperty.Register("PipelineAliasTableExists", typeof(bool), typeof(Settings));

        #region Properties
        /// <summary>
        /// CLR wrapper over CategoriesProperty. The getter casts whatever SetValue last stored, so
        /// it returns null until the collection is assigned. BtnSave_Click loops over this
        /// collection, so it must be assigned by then.
        /// </summary>
        public ObservableCollection<Business.Component> Categories
        {
            get { return (ObservableCollection<Business.Component>)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }
        public ObservableCollection<Business.Component> AliasCategories
        {
            get { return (ObservableCollection<Business.Component>)GetValue(AliasCategoriesProperty); }
            set { SetValue(AliasCategoriesProperty, value); }
        }
        public ObservableCollection<Business.SwingAlias> SwingAlias
        {
            get { return (ObservableCollection<Business.SwingAlias>)GetValue(SwingAliasProperty); }
            set { SetValue(SwingAliasProperty, value); }
        }
        public ObservableCollection<Business.SwingAlias> SelHandings
        {
            get { return (ObservableCollection<Business.SwingAlias>)GetValue(SelHandingsProperty); }
            set { SetValue(SelHandingsProperty, value); }
        }
        public ObservableCollection<Business.Unit> UnitsList
        {
            get { return (ObservableCollection<Business.Unit>)GetValue(UnitsListProperty); }
            set { SetValue(UnitsListProperty, value); }
        }
        public ObservableCollection<Business.Unit> SelUnits
        {
            get { return (ObservableCollection<Business.Unit>)GetValue(SelUnitsProperty); }
            set { SetValue(SelUnitsProperty, value); }
        }
        public ObservableCollection<LevelAlias> LevelAliases
        {
            get { return (ObservableCollection<LevelAlias>)GetValue(LevelAliasesProperty); }
            set { SetValue(LevelAliasesProperty, value); }
        }
        public ObservableCollection<LevelAlias> SelLevelAliases
        {
            get { return (ObservableCollection<LevelAlias>)GetValue(SelLevelAliasesProperty); }
            set { SetValue(SelLevelAliasesProperty, value); }
        }
        public ObservableCollection<ConditionGroup> ConditionGroups
        {
            get { return (ObservableCollection<ConditionGroup>)GetValue(ConditionGroupsProperty); }
            set { SetValue(ConditionGroupsProperty, value); }
        }
        public ObservableCollection<ConditionGroup> SelConditionGroups
        {
            get { return (ObservableCollection<ConditionGroup>)GetValue(SelConditionGroupsProperty); }
            set { SetValue(SelConditionGroupsProperty, value); }
        }
        public ObservableCollection<RangeGroup> RangeGroups
        {
            get { return (ObservableCollection<RangeGroup>)GetValue(RangeGroupsProperty); }
            set { SetValue(RangeGroupsProperty, value); }
        }
        /// <summary>
        /// Assigning through this wrapper goes through SetValue, so bindings on SelRangeGroup see
        /// the new group. Later code reads SelRangeGroup.Name and SelRangeGroup.Id directly from
        /// whatever object it holds.
        /// </summary>
        public RangeGroup SelRangeGroup
        {
            get { return (RangeGroup)GetValue(SelRangeGroupProperty); }
            set { SetValue(SelRangeGroupProperty, value); }
        }
        public ObservableCollection<Range> SelRanges
        {
            get { return (ObservableCollection<Range>)GetValue(SelRangesProperty); }
            set { SetValue(SelRangesProperty, value); }
        }
        public ObservableCollection<Formula> Formulas
        {
            get { return (ObservableCollection<Formula>)GetValue(FormulasProperty); }
            set { SetValue(FormulasProperty, value); }
        }
        public ObservableCollection<Formula> SelFormulas
        {
            get { return (ObservableCollection<Formula>)GetValue(SelFormulasProperty); }
            set { SetValue(SelFormulasProperty, value); }
        }
        public ObservableCollection<PipelineParameterAlias> PipelineAliases
        {
            get { return (ObservableCollection<PipelineParameterAlias>)GetValue(PipelineAliasesProperty); }
            set { SetValue(PipelineAliasesProperty, value); }
        }
        public ObservableCollection<PipelineParameterAlias> SelPipelineAliases
        {
            get { return (ObservableCollection<PipelineParameterAlias>)GetValue(SelPipelineAliasesProperty); }
            set { SetValue(SelPipelineAliasesProperty, value); }
        }
        public ObservableCollection<Business.TypeAlias> TypeAliases
        {
            get { return (ObservableCollection<Business.TypeAlias>)GetValue(TypeAliasesProperty); }
            set { SetValue(TypeAliasesProperty, value); }
        }
        public ObservableCollection<Business.TypeAlias> SelTypeAliases
        {
            get { return (ObservableCollection<Business.TypeAlias>)GetValue(SelTypeAliasesProperty); }
            set { SetValue(SelTypeAliasesProperty, value); }
        }
        public ObservableCollection<ParameterAlias> ParameterAliases
        {
            get { return (ObservableCollection<ParameterAlias>)GetValue(ParameterAliasesProperty); }
            set { SetValue(ParameterAliasesProperty, value); }
        }
        public ObservableCollection<ParameterAlias> SelParameterAliases
        {
            get { return (ObservableCollection<ParameterAlias>)GetValue(SelParameterAliasesProperty); }
            set { SetValue(SelParameterAliasesProperty, value); }
        }
        public ObservableCollection<RoomAbbreviation> RoomAbbreviations
        {
            get { return (ObservableCollection<RoomAbbreviation>)GetValue(RoomAbbreviationsProperty); }
            set { SetValue(RoomAbbreviationsProperty, value); }
        }
        public ObservableCollection<RoomAbbreviation> SelRoomAbbreviations
        {
            get { return (ObservableCollection<RoomAbbreviation>)GetValue(SelRoomAbbreviationsProperty); }
            set { SetValue(SelRoomAbbreviationsProperty, value); }
        }
        public Business.Component SelPipelineCategory
        {
            get { return (Business.Component)GetValue(SelPipelineCategoryProperty); }
            set { SetValue(SelPipelineCategoryProperty, value); }
        }
        public Business.Component SelTypeCategory
        {
            get { return (Business.Component)GetValue(SelTypeCategoryProperty); }
            set { SetValue(SelTypeCategoryProperty, value); }
        }
        public Business.Component SelParameterCategory
        {
            get { return (Business.Component)GetValue(SelParameterCategoryProperty); }
            set { SetValue(SelParameterCategoryProperty, value); }
        }
        public ObservableCollection<Business.Model.EnumModel> RoundingUnit
        {
            get { return (ObservableCollection<Business.Model.EnumModel>)GetValue(RoundingUnitProperty); }
            set { SetValue(RoundingUnitProperty, value); }
        }
        /// <summary>
        /// SelRoundingUnit is one EnumModel chosen from the RoundingUnit list. BtnSave_Click calls
        /// RoundingUnitUpdate before copying any value into settings.
        /// </summary>
        public Business.Model.EnumModel SelRoundingUnit
        {
            get { return (Business.Model.EnumModel)GetValue(SelRoundingUnitProperty); }
            set { SetValue(SelRoundingUnitProperty, value); }
        }
        public int GlobalRoundingUnit
        {
            get { return (int)GetValue(GlobalRoundingUnitProperty); }
            set { SetValue(GlobalRoundingUnitProperty, value); }
        }
        /// <summary>
        /// When not null or empty, DatabasePath is parsed with FileInfo by ExportJSONFile, which
        /// opens the save dialog in that path's directory.
        /// </summary>
        public string DatabasePath
        {
            get { return (string)GetValue(DatabasePathProperty); }
            set { SetValue(DatabasePathProperty, value); }
        }
        public bool NeedDatabase
        {
            get { return (bool)GetValue(NeedDatabaseProperty); }
            set { SetValue(NeedDatabaseProperty, value); }
        }
        public bool NeedUpgrade
        {
            get { return (bool)GetValue(NeedUpgradeProperty); }
            set { SetValue(NeedUpgradeProperty, value); }
        }
        public string VersionNumber
        {
            get { return (string)GetValue(VersionNumberProperty); }
            set { SetValue(VersionNumberProperty, value); }
        }
        public string PipelineSitePath
        {
            get { return (string)GetValue(PipelineSitePathProperty); }
            set { SetValue(PipelineSitePathProperty, value); }
        }
        public string PipelineUser
        {
            get { return (string)GetValue(PipelineUserProperty); }
            set { SetValue(PipelineUserProperty, value); }
        }
        public string PipelineAuthentication
        {
            get { return (string)GetValue(PipelineAuthenticationProperty); }
            set { SetValue(PipelineAuthenticationProperty, value); }
        }
        public string PipelineVersionNumber
        {
            get { return (string)GetValue(PipelineVersionNumberProperty); }
            set { SetValue(PipelineVersionNumberProperty, value); }
        }
        public bool PipelineConnected
        {
            get { return (bool)GetValue(PipelineConnectedProperty); }
            set { SetValue(PipelineConnectedProperty, value); }
        }
        public bool PipelineMinReqMet
        {
            get { return (bool)GetValue(PipelineMinReqMetProperty); }
            set { SetValue(PipelineMinReqMetProperty, value); }
        }
        public string PipelineAssetType
        {
            get { return (string)GetValue(PipelineAssetTypeProperty); }
            set { SetValue(PipelineAssetTypeProperty, value); }
        }
        public int PipelineAssetID
        {
            get { return (int)GetValue(PipelineAssetIDProperty); }
            set { SetValue(PipelineAssetIDProperty, value); }
        }
        public string PipelineAssetCode
        {
            get { return (string)GetValue(PipelineAssetCodeProperty); }
            set { SetValue(PipelineAssetCodeProperty, value); }
        }
        public string PipelineAssetName
        {
            get { return (string)GetValue(PipelineAssetNameProperty); }
            set { SetValue(PipelineAssetNameProperty, value); }
        }
        public bool IsHouseType
        {
            get { return (bool)GetValue(IsHouseTypeProperty); }
            set { SetValue(IsHouseTypeProperty, value); }
        }
        public bool IsJobType
        {
            get { return (bool)GetValue(IsJobTypeProperty); }
            set { SetValue(IsJobTypeProperty, value); }
        }
        public bool LotSpecIsChecked
        {
            get { return (bool)GetValue(LotSpecIsCheckedProperty); }
            set { SetValue(LotSpecIsCheckedProperty, value); }
        }
        public bool RDOIsChecked
        {
            get { return (bool)GetValue(RDOIsCheckedProperty); }
            set { SetValue(RDOIsCheckedProperty, value); }
        }
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
        public string UnitFormat
        {
            get { return (string)GetValue(UnitFormatProperty); }
            set { SetValue(UnitFormatProperty, value); }
        }
        public bool IsImperial
        {
            get { return (bool)GetValue(IsImperialProperty); }
            set { SetValue(IsImperialProperty, value); }
        }
        public bool IsMetric
        {
            get { return (bool)GetValue(IsMetricProperty); }
            set { SetValue(IsMetricProperty, value); }
        }
        public bool AutoUploadPLYes
        {
            get { return (bool)GetValue(AutoUploadPLYesProperty); }
            set { SetValue(AutoUploadPLYesProperty, value); }
        }
        public bool AutoUploadPLNo
        {
            get { return (bool)GetValue(AutoUploadPLNoProperty); }
            set { SetValue(AutoUploadPLNoProperty, value); }
        }
        /// <summary>
        /// UseAliasAsPhaseCode is saved under the setting name UseLevelAsPhase rather than under
        /// its own name. A search for the setting must use that other name.
        /// </summary>
        public bool UseAliasAsPhaseCode
        {
            get { return (bool)GetValue(UseAliasAsPhaseCodeProperty); }
            set { SetValue(UseAliasAsPhaseCodeProperty, value); }
        }
        public bool LevelAliasTableExists
        {
            get { return (bool)GetValue(LevelAliasTableExistsProperty); }
            set { SetValue(LevelAliasTableExistsProperty, value); }
        }
        public bool ConditionGroupsTableExists
        {
            get { return (bool)GetValue(ConditionGroupsTableExistsProperty); }
            set { SetValue(ConditionGroupsTableExistsProperty, value); }
        }
        public bool RangeGroupsTableExists
        {
            get { return (bool)GetValue(RangeGroupsTableExistsProperty); }
            set { SetValue(RangeGroupsTableExistsProperty, value); }
        }
        public bool PipelineAliasTableExists
        {
            get { return (bool)GetValue(PipelineAliasTableExistsProperty); }
            set { SetValue(PipelineAliasTableExistsProperty, value); }
        }
        #endregion

        /// <summary>
        /// Needs a non-null UIDocument, because its Document is read immediately.
        /// InitializeComponent runs first, so the controls declared in XAML exist before any other
        /// statement in the constructor.
        /// </summary>
        public Settings(Autodesk.Revit.UI.UIDocument uidoc)
        {
            InitializeComponent();

            this.uidoc = uidoc;
            doc = uidoc.Document;
            // Copies the static Business.Unit.XmlPath once. A later reassignment of that static
            // value does not change this field.
            xmlpath = Business.Unit.XmlPath;

            // Refresh UI
            RefreshAll();

            // Set after RefreshAll, so the first binding pass reads lists that are already loaded.
            // The window is its own data source, which is why the bound properties and commands
            // are declared on it.
            DataContext = this;
        }

        /// <summary>
        /// Writes the list of the given type to a user-picked JSON file, in the form ImportJSONFile
        /// reads back (the same type keys).
        /// </summary>
        private void ExportJSONFile(string type)
        {
            // Picks one of the bound collections by exact, case-sensitive key. For example,
            // "Handing" selects the SwingAlias list. An unrecognized key leaves list null, and
            // JsonConvert then writes the literal null to the file.
            object list = null;
            if (type == "Unit") list = UnitsList;
            else if (type == "Handing") list = SwingAlias;
            else if (type == "LevelAlias") list = LevelAliases;
            else if (type == "ConditionGroups") list = ConditionGroups;
            else if (type == "RangeGroups") list = RangeGroups;
            else if (type == "QuantityFormulas") list = Formulas;
            else if (type == "PipelineAlias") list = PipelineAliases;
            else if (type == "TypeAlias") list = TypeAliases;
            else if (type == "ParameterAlias") list = ParameterAliases;
            else if (type == "RoomAbbreviation") list = RoomAbbreviations;

            // Uses the Windows Forms save dialog through the Forms alias. The filter lists only
            // .json files, and the proposed name is the key plus an extension: "LevelAlias"
            // suggests LevelAlias.json.
            Forms.SaveFileDialog dialog = new Forms.SaveFileDialog();
            dialog.Title = "Save X-RAY Reference File";
            dialog.Filter = "JSON files (*.json)|*.json";
            dialog.FileName = type + ".json";
            // Opens the dialog next to the database file. For a DatabasePath of C:\Data\xray.db,
            // the initial directory becomes C:\Data.
            if (!string.IsNullOrEmpty(DatabasePath))
            {
                FileInfo fi = new FileInfo(DatabasePath);
                dialog.InitialDirectory = fi.Directory.FullName;
            }

            // Nothing is written unless the user confirms with OK. Cancelling returns without a
            // message.
            if (dialog.ShowDialog() == Forms.DialogResult.OK)
            {
                try
                {
                    // Serializes the whole collection with indentation and overwrites any file
                    // already at the chosen path. Any exception from serializing or writing is
                    // reduced to one generic error box, and nothing else about it is reported.
                    File.WriteAllText(dialog.FileName, JsonConvert.SerializeObject(list, Formatting.Indented));
                }
                catch
                {
                    MessageBox.Show("Unable to export data.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Stores the general settings shown on the window (unit format, global and category
        /// rounding, level alias as phase) and closes it.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // RoundingUnitUpdate runs before the values are copied, so anything it changes on the
            // window's properties is included in what is stored below.
            RoundingUnitUpdate();
            Properties.Settings.Default.UnitFormat = UnitFormat;
            Properties.Settings.Default.GlobalRoundingValue = GlobalRoundingUnit;
            Properties.Settings.Default.UseLevelAsPhase = UseAliasAsPhaseCode;
            // Save writes the three assigned values to the settings store. Without it, the
            // assignments would last only while the add-in stays loaded.
            Properties.Settings.Default.Save();

            // A component is written only when a value is selected and it differs from the stored
            // Rounding. For example, Rounding 2 with SelRoundingValue 2 is skipped, while 3 calls
            // UpdateComponentRound(cmp.Id, 3). Components left unselected keep their stored
            // rounding.
            foreach (Business.Component cmp in Categories)
            {
                if (cmp.SelRoundingValue != null && cmp.SelRoundingValue.Value != cmp.Rounding)
                    DataAccess.ComponentsManager.UpdateComponentRound(cmp.Id, cmp.SelRoundingValue.Value);
            }

            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true. Both the settings and the rounding updates are done before this line.
            DialogResult = true;
        }

        #region Condition Group commands
        /// <summary>
        /// Nothing is cached here: each read of a command property builds a new RelayCommand from
        /// its Execute handler and its CanExecute predicate. The same pattern repeats for every
        /// command in this class.
        /// </summary>
        public ICommand EditConditionGroupCommand
        {
            get
            {
                return new RelayCommand(
                    EditConditionGroupCommand_Execute,
                    new Predicate<object>(EditConditionGroupCommand_CanExecute));
            }
        }
        /// <summary>
        /// Reads SelConditionGroups.Count, so that collection must be assigned before the UI asks
        /// whether editing is allowed.
        /// </summary>
        private bool EditConditionGroupCommand_CanExecute(object obj)
        {
            // Only a single condition group can be edited at a time.
            if (SelConditionGroups.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void EditConditionGroupCommand_Execute(object obj)
        {
            EditSelectedConditionGroup();
        }

        public ICommand DeleteConditionGroupCommand
        {
            get
            {
                return new RelayCommand(
                    DeleteConditionGroupCommand_Execute,
                    new Predicate<object>(DeleteConditionGroupCommand_CanExecute));
            }
        }
        /// <summary>
        /// Enabled for one or more selected condition groups. Deletion therefore works on a
        /// multi-selection, while editing does not.
        /// </summary>
        private bool DeleteConditionGroupCommand_CanExecute(object obj)
        {
            if (SelConditionGroups.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DeleteConditionGroupCommand_Execute(object obj)
        {
            DeleteSelectedConditionGroups();
        }
        #endregion

        #region Range Groups Commands

        public ICommand AddRangeGroupCommand
        {
            get
            {
                return new RelayCommand(
                    AddRangeGroupCommand_Execute,
                    new Predicate<object>(AddRangeGroupCommand_CanExecute));
            }
        }
        private bool AddRangeGroupCommand_CanExecute(object obj)
        {
            return true;
        }
        /// <summary>
        /// Edits a fresh RangeGroup in the EditRangeGroup dialog. Only a true result creates
        /// anything, and the object stored is the dialog's ModifiedRangeGroup, not necessarily the
        /// one passed in.
        /// </summary>
        private void AddRangeGroupCommand_Execute(object obj)
        {
            RangeGroup newRangeGroup = new RangeGroup();
            EditRangeGroup edit = new EditRangeGroup(newRangeGroup);

            bool? result = edit.ShowDialog();
            if (result == true)
            {
                RangeGroup xNewRangeGroup = edit.ModifiedRangeGroup;
                // Create is called before RefreshRangeGroups, so the reloaded RangeGroups list can
                // contain the new group when it is selected below.
                xNewRangeGroup.Create();

                RefreshRangeGroups();

                // The combo box matches SelectedItem against its items by object equality. Text is
                // then set from SelRangeGroup.Name, so it reflects whatever SelRangeGroup holds
                // after that selection change.
                cbSelRangeGroup.SelectedItem = xNewRangeGroup;
                cbSelRangeGroup.Text = SelRangeGroup.Name;
            }
        }

        public ICommand EditRangeGroupCommand
        {
            get
            {
                return new RelayCommand(
                    EditRangeGroupCommand_Execute,
                    new Predicate<object>(EditRangeGroupCommand_CanExecute));
            }
        }
        /// <summary>
        /// A group qualifies only when one is selected and its Id is above 0. A selected group with
        /// Id 0 leaves edit and delete disabled.
        /// </summary>
        private bool EditRangeGroupCommand_CanExecute(object obj)
        {
            if (SelRangeGroup != null && SelRangeGroup.Id > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void EditRangeGroupCommand_Execute(object obj)
        {
            EditSelectedRangeGroup();
        }

        public ICommand DeleteRangeGroupCommand
        {
            get
            {
                return new RelayCommand(
                    DeleteRangeGroupCommand_Execute,
                    new Predicate<object>(DeleteRangeGroupCommand_CanExecute));
            }
        }
        private bool DeleteRangeGroupCommand_CanExecute(object obj)
        {
            // Uses the same test as editing, so a group can be deleted exactly when it can be
            // edited.
            if (SelRangeGroup != null && SelRangeGroup.Id > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DeleteRangeGroupCommand_Execute(object obj)
        {
            DeleteSelectedRangeGroup();
        }
        #endregion

        #region Range Commands
        public ICommand AddRangeCommand
        {
            get
            {
                return new RelayCommand(
                    AddRangeCommand_Execute,
                    new Predicate<object>(AddRangeCommand_CanExecute));
            }
        }
        /// <summary>
        /// Adding a range requires only that some group is selected. It does not apply the Id above
        /// 0 test that edit and delete use.
        /// </summary>
        private bool AddRangeCommand_CanExecute(object obj)
        {
            if (SelRangeGroup != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void AddRangeCommand_Execute(object obj)
        {
            // The new range is tied to the selected group through RangeGroupId before AddNewRange
            // receives it. Whatever Id that group has at this moment is copied.
            Range newRange = new Range()
            {
                RangeGroupId = SelRangeGroup.Id
            };
            AddNewRange(newRange);
        }

        public ICommand EditRangeCommand
        {
            get
            {
                return new RelayCommand(
                    EditRangeCommand_Execute,
                    new Predicate<object>(EditRangeCommand_CanExecute));
            }
        }
        private bool EditRangeCommand_CanExecute(object obj)
        {
            // Editing needs exactly one selected range. With none, or with two or more, the
            // command stays disabled.
            if (SelRanges.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void EditRangeCommand_Execute(object obj)
        {
            EditSelectedRange();
        }

        public ICommand DeleteRangeCommand
        {
            get
            {
                return new RelayCommand(
                     DeleteRangeCommand_Execute,
                     new Predicate<object>(DeleteRangeCommand_CanExecute));
            }
        }
        private bool DeleteRangeCommand_CanExecute(object obj)
        {
            if (SelRanges.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DeleteRangeCommand_Execute(object obj)
        {
            DeleteSelectedRanges();
        }
        public ICommand FindReplaceRangeCommand
        {
            get
            {
                return new RelayCommand(

                               FindReplaceRangeCommand_Execute,
                               new Predicate<object>(FindReplaceRangeCommand_CanExecute));
            }
        }
        private bool FindReplaceRangeCommand_CanExecute(object obj)
        {
            if (SelRanges.Count > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Opens the FindReplaceRange dialog and applies its find and replace pairs to every
        /// selected range. Afterwards it reloads the selected group's ranges.
        /// </summary>
        private void FindReplaceRangeCommand_Execute(object obj)
        {
            FindReplaceRange window = new FindReplaceRange();
            var result = window.ShowDialog();

            if (result == true)
            {
                // Each field is handled on its own. Whitespace or empty find text skips that
                // field, and string.Replace changes every case-sensitive ordinal match: find "10"
                // with replace "12" turns "10-A-10" into "12-A-12".
                foreach (var x in SelRanges)
                {
                    if (!string.IsNullOrWhiteSpace(window.FindKMValue) && x.KMDisplayValue.Contains(window.FindKMValue)) x.KMDisplayValue = x.KMDisplayValue.Replace(window.FindKMValue, window.ReplaceKMValue);
                    if (!string.IsNullOrWhiteSpace(window.FindDescValue) && x.DescriptionDisplayValue.Contains(window.FindDescValue)) x.DescriptionDisplayValue = x.DescriptionDisplayValue.Replace(window.FindDescValue, window.ReplaceDescValue);
                    // Save runs for each selected range, whether or not either field changed.
                    x.Save();
                }
            }
            // Runs after the dialog closes even when it was cancelled, so SelRangeGroup.Ranges is
            // always replaced with the result of RefreshRanges.
            SelRangeGroup.Ranges = RefreshRanges(SelRangeGroup);
        }


        public ICommand CopyRangeSameGroupCommand
        {
            get
            {
                return new RelayCommand(
                    CopyRangeSameGroupCommand_Execute,
                    new Predicate<object>(CopyRangeSameGroupCommand_CanExecute));
            }
        }
        private bool CopyRangeSameGroupCommand_CanExecute(object obj)
        {
            if (SelRanges.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void CopyRangeSameGroupCommand_Execute(object obj)
        {
            // Each copy comes from the Range copy constructor and is stored by Create. The
            // selected group's ranges are reloaded once after the loop, not once per copy.
            foreach (var x in SelRanges)
            {
                Range newRange = new Range(x);
                newRange.Create();
            }
            SelRangeGroup.Ranges = RefreshRanges(SelRangeGroup);
        }

        public ICommand CopyRangeDifferentGroupCommand
        {
            get
            {
                return new RelayCommand(
                    CopyRangeDifferentGroupCommand_Execute,
                    new Predicate<object>(CopyRangeDifferentGroupCommand_CanExecute));
            }
        }
        private bool CopyRangeDifferentGroupCommand_CanExecute(object obj)
        {
            if (SelRanges.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void CopyRangeDifferentGroupCommand_Execute(object obj)
        {
            // SelectRangeGroups receives a new List built from RangeGroups. The collection itself
            // is not handed over, though the list holds the same group objects.
            SelectRangeGroups SelectRG = new SelectRangeGroups(RangeGroups.ToList());
            var dialogResult = SelectRG.ShowDialog();

            if (dialogResult == true)
            {
                // The same collection as SelRanges, so changes to the selection during the loop
                // are seen here.
                ObservableCollection<Range> selRanges = SelRanges;

                // Every selected range is copied into every checked group. Three selected ranges
                // and two checked groups give six Create calls, and each target's Ranges is
                // reloaded right after its own copies.
                foreach (var x in SelectRG.RangeGroups)
                {
                    if (x.IsChecked == true)
                    {
                        foreach (var y in selRanges)
                        {
                            // RangeGroupId is assigned after the copy constructor runs, so the
                            // copy points at the target group and not at the group of the range it
                            // came from.
                            Range newRange = new Range(y)
                            {
                                RangeGroupId = x.Id
                            };
                            newRange.Create();
                        }

                        x.Ranges = RefreshRanges(x);
                    }
                }
            }
        }

        #endregion

        #region Condition Formula commands
        public ICommand AddConditionFormulaCommand
        {
            get
            {
                return new RelayCommand(
                    AddConditionFormulaCommand_Execute,
                    new Predicate<object>(AddConditionFormulaCommand_CanExecute));
            }
        }
        private bool AddConditionFormulaCommand_CanExecute(object obj)
        {
            // Always enabled: AddNewFormula is called without needing any selection.
            return true;
        }
        private void AddConditionFormulaCommand_Execute(object obj)
        {
            AddNewFormula();
        }

        public ICommand EditConditionFormulaCommand
        {
            get
            {
                return new RelayCommand(
                    EditConditionFormulaCommand_Execute,
                    new Predicate<object>(EditConditionFormulaCommand_CanExecute));
            }
        }
        private bool EditConditionFormulaCommand_CanExecute(object obj)
        {
            // Count() is the LINQ extension here. On an ObservableCollection it returns the same
            // number as the Count property, and exactly 1 enables editing.
            if (SelFormulas.Count() == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void EditConditionFormulaCommand_Execute(object obj)
        {
            EditSelectedFormula();
        }

        public ICommand DeleteConditionFormulaCommand
        {
            get
            {
                return new RelayCommand(
                    DeleteConditionFormulaCommand_Execute,
                    new Predicate<object>(DeleteConditionFormulaCommand_CanExecute));
            }
        }
        private bool DeleteConditionFormulaCommand_CanExecute(object obj)
        {
            // Any positive number of selected formulas enables deletion.
            if (SelFormulas.Count() > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DeleteConditionFormulaCommand_Execute(object obj)
        {
            DeleteSelectedFormulas();
        }
        #endregion

        #region Pipeline Alias Commands

        public ICommand AddPipelineAliasCommand
        {
            get
            {
                return new RelayCommand(
                    AddPipelineAliasCommand_Execute,
                    new Predicate<object>(AddPipelineAliasCommand_CanExecute));
            }
        }
        private bool AddPipelineAliasCommand_CanExecute(object obj)
        {
            // Reads SelPipelineCategory.Id directly, so SelPipelineCategory must hold a Component
            // before this predicate is queried. An Id of 0 or below disables adding.
            if (SelPipelineCategory.Id > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void AddPipelineAliasCommand_Execute(object obj)
        {
            PipelineParameterAlias newPipelineAlias = new PipelineParameterAlias();
            AddNewPipelineAlias(newPipelineAlias);
        }


        public ICommand EditPipelineAliasCommand
        {
            get
            {
                return new RelayCommand(
                    EditPipelineAliasCommand_Execute,
                    new Predicate<object>(EditPipelineAliasCommand_CanExecute));
            }
        }
        private bool EditPipelineAliasCommand_CanExecute(object obj)
        {
            if (SelPipelineAliases.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void EditPipelineAliasCommand_Execute(object obj)
        {

            EditSelectedPipelineAlias();

        }

        public ICommand DeletePipelineAliasCommand
        {
            get
            {
                return new RelayCommand(
                    DeletePipelineAliasCommand_Execute,
                    new Predicate<object>(DeletePipelineAliasCommand_CanExecute));
            }
        }
        private bool DeletePipelineAliasCommand_CanExecute(object obj)
        {
            if (SelPipelineAliases.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DeletePipelineAliasCommand_Execute(object obj)
        {
            // The prompt shows how many items are selected; three gives "Delete (3) Pipeline
            // Values?". Only Yes deletes anything.
            MessageBoxResult result = System.Windows.MessageBox.Show(string.Format("Delete ({0}) Pipeline Values?", SelPipelineAliases.Count), "X-RAY", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

            if (result == System.Windows.MessageBoxResult.Yes)
            {
                // Each selected alias is removed through its own Delete. PipelineAliases is then
                // reloaded once, through RefreshPipelineAliases, after all deletes have run.
                foreach (var x in SelPipelineAliases)
                {
                    x.Delete();
                }
                RefreshPipelineAliases();
            }
        }

        public ICommand DuplicatePipelineAliasCommand
        {
            get
            {
                return new RelayCommand(
                    DuplicatePipelineAliasCommand_Execute,
                    new Predicate<object>(DuplicatePipelineAliasCommand_CanExecute));
            }
        }
        private bool DuplicatePipelineAliasCommand_CanExecute(object obj)
        {
            if (SelPipelineAliases.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DuplicatePipelineAliasCommand_Execute(object obj)
        {
            // Makes one copy per selected alias. Only Alias, Component, DescriptionAlias and Type
            // are carried over, and every other member keeps the value a new
            // PipelineParameterAlias starts with.
            foreach (var x in SelPipelineAliases)
            {
                PipelineParameterAlias newPipelineAlias = new PipelineParameterAlias()
                {
                    Alias = x.Alias,
                    Component = x.Component,
                    DescriptionAlias = x.DescriptionAlias,
                    Type = x.Type
                };

                // The duplicate check runs before Create, so any change it makes to the copy is
                // already in place when the record is stored.
                CheckForDuplicatePipelineAlias(newPipelineAlias);
                newPipelineAlias.Create();
                // The copy is added to PipelineAliases immediately. The list is reloaded again
                // after the loop, so its final contents come from RefreshPipelineAliases.
                PipelineAliases.Add(newPipelineAlias);
            }
            RefreshPipelineAliases();
        }

        public ICommand GetAllTypesForPipelineAliasCommand
        {
            get
            {
                return new RelayCommand(
                    GetAllTypesForPipelineAliasCommand_Execute,
                    new Predicate<object>(GetAllTypesForPipelineAliasCommand_CanExecute));
            }
        }
        private bool GetAllTypesForPipelineAliasCommand_CanExecute(object obj)
        {
            // Uses the same category test as adding: fetching all types needs a selected category
            // whose Id is above 0.
            if (SelPipelineCategory.Id > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void GetAllTypesForPipelineAliasCommand_Execute(object obj)
        {
            GetAllTypesForPipelineAlias();
        }

        #endregion

        #region Type Alias Commands
        public ICommand AddTypeAliasCommand
        {
            get
            {
                return new RelayCommand(
                    AddTypeAliasCommand_Execute,
                    new Predicate<object>(AddTypeAliasCommand_CanExecute));
            }
        }
        private bool AddTypeAliasCommand_CanExecute(object obj)
        {
            // Type aliases are gated on SelTypeCategory, which must be assigned and have an Id
            // above 0 before AddNewTypeAlias can run.
            if (SelTypeCategory.Id > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void AddTypeAliasCommand_Execute(object obj)
        {
            Business.TypeAlias newTypeAlias = new Business.TypeAlias();
            AddNewTypeAlias(newTypeAlias);
        }


        public ICommand EditTypeAliasCommand
        {
            get
            {
                return new RelayCommand(
                    EditTypeAliasCommand_Execute,
                    new Predicate<object>(EditTypeAliasCommand_CanExecute));
            }
        }
        private bool EditTypeAliasCommand_CanExecute(object obj)
        {
            // Only one type alias at a time can be opened for editing.
            if (SelTypeAliases.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void EditTypeAliasCommand_Execute(object obj)
        {
            
            EditSelectedTypeAlias();
            
        }

        public ICommand DeleteTypeAliasCommand
        {
            get
            {
                return new RelayCommand(
                    DeleteTypeAliasCommand_Execute,
                    new Predicate<object>(DeleteTypeAliasCommand_CanExecute));
            }
        }
        private bool DeleteTypeAliasCommand_CanExecute(object obj)
        {
            if (SelTypeAliases.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DeleteTypeAliasCommand_Execute(object obj)
        {
            // The prompt counts the selected type aliases, and nothing is deleted unless the
            // answer is Yes. After the loop, RefreshTypeAliases reloads the list once.
            MessageBoxResult result = System.Windows.MessageBox.Show(string.Format("Delete ({0}) Type Aliases?", SelTypeAliases.Count), "X-RAY", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

            if (result == System.Windows.MessageBoxResult.Yes)
            {
                foreach (var x in SelTypeAliases)
                {
                    x.Delete();
                }
                RefreshTypeAliases();
            }
        }

        public ICommand DuplicateTypeAliasCommand
        {
            get
            {
                return new RelayCommand(
                    DuplicateTypeAliasCommand_Execute,
                    new Predicate<object>(DuplicateTypeAliasCommand_CanExecute));
            }
        }
        private bool DuplicateTypeAliasCommand_CanExecute(object obj)
        {
            if (SelTypeAliases.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DuplicateTypeAliasCommand_Execute(object obj)
        {
            foreach (var x in SelTypeAliases)
            {
                // A type alias copy carries Alias, Type and Component. Members not listed keep the
                // values a new TypeAlias starts with.
                Business.TypeAlias newTypeAlias = new Business.TypeAlias()
                {
                    Alias = x.Alias,
                    Type = x.Type,
                    Component = x.Component                    
                };

                // The check runs on the copy before Create, in the same order as the pipeline and
                // parameter duplicates.
                CheckForDuplicateTypeAlias(newTypeAlias);
                newTypeAlias.Create();

                // Added to TypeAliases at once. RefreshTypeAliases then reloads the whole list
                // after every copy is stored.
                TypeAliases.Add(newTypeAlias);
            }
            RefreshTypeAliases();
        }

        public ICommand GetAllTypesForTypeAliasCommand
        {
            get
            {
                return new RelayCommand(
                    GetAllTypesForTypeAliasCommand_Execute,
                    new Predicate<object>(GetAllTypesForTypeAliasCommand_CanExecute));
            }
        }
        private bool GetAllTypesForTypeAliasCommand_CanExecute(object obj)
        {
            if (SelTypeCategory.Id > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void GetAllTypesForTypeAliasCommand_Execute(object obj)
        {
            GetAllTypesForTypeAlias();
        }
        #endregion

        #region Parameter Alias Commands

        public ICommand AddParameterAliasCommand
        {
            get
            {
                return new RelayCommand(
                    AddParameterAliasCommand_Execute,
                    new Predicate<object>(AddParameterAliasCommand_CanExecute));
            }
        }
        private bool AddParameterAliasCommand_CanExecute(object obj)
        {
            // Parameter alias add and get-all both depend on SelParameterCategory having an Id
            // above 0.
            if (SelParameterCategory.Id > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void AddParameterAliasCommand_Execute(object obj)
        {
            ParameterAlias newParameterAlias = new ParameterAlias();
            AddNewParameterAlias(newParameterAlias);
        }


        public ICommand EditParameterAliasCommand
        {
            get
            {
                return new RelayCommand(
                    EditParameterAliasCommand_Execute,
                    new Predicate<object>(EditParameterAliasCommand_CanExecute));
            }
        }
        private bool EditParameterAliasCommand_CanExecute(object obj)
        {
            if (SelParameterAliases.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void EditParameterAliasCommand_Execute(object obj)
        {
            EditSelectedParameterAlias();
        }

        public ICommand DeleteParameterAliasCommand
        {
            get
            {
                return new RelayCommand(
                    DeleteParameterAliasCommand_Execute,
                    new Predicate<object>(DeleteParameterAliasCommand_CanExecute));
            }
        }
        private bool DeleteParameterAliasCommand_CanExecute(object obj)
        {
            if (SelParameterAliases.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DeleteParameterAliasCommand_Execute(object obj)
        {
            // Confirms with a count of the selected parameter aliases. With Yes, each one is
            // deleted and then the list is reloaded once.
            MessageBoxResult result = System.Windows.MessageBox.Show(string.Format("Delete ({0}) Parameter Aliases?", SelParameterAliases.Count), "X-RAY", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

            if (result == System.Windows.MessageBoxResult.Yes)
            {
                foreach (var x in SelParameterAliases)
                {
                    x.Delete();
                }
                RefreshParameterAliases();
            }
        }

        public ICommand DuplicateParameterAliasCommand
        {
            get
            {
                return new RelayCommand(
                    DuplicateParameterAliasCommand_Execute,
                    new Predicate<object>(DuplicateParameterAliasCommand_CanExecute));
            }
        }
        private bool DuplicateParameterAliasCommand_CanExecute(object obj)
        {
            if (SelParameterAliases.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DuplicateParameterAliasCommand_Execute(object obj)
        {
            foreach (var x in SelParameterAliases)
            {
                // A parameter alias copy carries Alias, Parameter and Component. The duplicate
                // check and Create then run on it in that order.
                ParameterAlias newParameterAlias = new ParameterAlias()
                {
                    Alias = x.Alias,
                    Parameter = x.Parameter,
                    Component = x.Component
                };

                CheckForDuplicateParameterAlias(newParameterAlias);
                newParameterAlias.Create();
                // The list is appended to here and reloaded after the loop by
                // RefreshParameterAliases.
                ParameterAliases.Add(newParameterAlias);
            }
            RefreshParameterAliases();
        }

        public ICommand GetAllTypesForParameterAliasCommand
        {
            get
            {
                return new RelayCommand(
                    GetAllTypesForParameterAliasCommand_Execute,
                    new Predicate<object>(GetAllTypesForParameterAliasCommand_CanExecute));
            }
        }
        private bool GetAllTypesForParameterAliasCommand_CanExecute(object obj)
        {
            if (SelParameterCategory.Id > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void GetAllTypesForParameterAliasCommand_Execute(object obj)
        {
            GetAllTypesForParameterAlias();
        }
        //Room Abbreviations
        public ICommand AddRoomAbbreviationCommand
        {
            get
            {
                return new RelayCommand(
                    AddRoomAbbreviationCommand_Execute,
                    new Predicate<object>(AddRoomAbbreviationCommand_CanExecute));
            }
        }
        private bool AddRoomAbbreviationCommand_CanExecute(object obj)
        {
            // Room abbreviations have no category selection to check, unlike the alias lists, so
            // adding is always enabled.
            return true;
        }
        private void AddRoomAbbreviationCommand_Execute(object obj)
        {
            RoomAbbreviation newRoomAbbreviation = new RoomAbbreviation();
            AddNewRoomAbbreviation(newRoomAbbreviation);
        }


        public ICommand EditRoomAbbreviationCommand
        {
            get
            {
                return new RelayCommand(
                    EditRoomAbbreviationCommand_Execute,
                    new Predicate<object>(EditRoomAbbreviationCommand_CanExecute));
            }
        }
        private bool EditRoomAbbreviationCommand_CanExecute(object obj)
        {
            // Editing needs exactly one selected room abbreviation.
            if (SelRoomAbbreviations.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void EditRoomAbbreviationCommand_Execute(object obj)
        {
            EditSelectedRoomAbbreviation();
        }

        public ICommand DeleteRoomAbbreviationCommand
        {
            get
            {
                return new RelayCommand(
                    DeleteRoomAbbreviationCommand_Execute,
                    new Predicate<object>(DeleteRoomAbbreviationCommand_CanExecute));
            }
        }
        private bool DeleteRoomAbbreviationCommand_CanExecute(object obj)
        {
            if (SelRoomAbbreviations.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DeleteRoomAbbreviationCommand_Execute(object obj)
        {
            // Builds the prompt with an interpolated string rather than string.Format; two
            // selected rooms give "Delete (2) Rooms?". Only Yes deletes.
            MessageBoxResult result = System.Windows.MessageBox.Show($"Delete ({SelRoomAbbreviations.Count}) Rooms?", "X-RAY", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

            if (result == System.Windows.MessageBoxResult.Yes)
            {
                foreach (var x in SelRoomAbbreviations)
                {
                    x.Delete();
                }
                RefreshRoomAbbreviations();
            }
        }

        public ICommand DuplicateRoomAbbreviationCommand
        {
            get
            {
                return new RelayCommand(
                    DuplicateRoomAbbreviationCommand_Execute,
                    new Predicate<object>(DuplicateRoomAbbreviationCommand_CanExecute));
            }
        }
        private bool DuplicateRoomAbbreviationCommand_CanExecute(object obj)
        {
            if (SelRoomAbbreviations.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DuplicateRoomAbbreviationCommand_Execute(object obj)
        {
            foreach (var x in SelRoomAbbreviations)
            {
                // Only Name and Abbreviation are copied. The duplicate check and Create follow,
                // and then the copy is added to RoomAbbreviations.
                RoomAbbreviation newRoomAbbreviation = new RoomAbbreviation()
                {
                    Name = x.Name,
                    Abbreviation = x.Abbreviation,
                };

                CheckForDuplicateRoomAbbreviation(newRoomAbbreviation);
                newRoomAbbreviation.Create();
                RoomAbbreviations.Add(newRoomAbbreviation);
            }
            RefreshRoomAbbreviations();
        }

        public ICommand GetAllRoomsCommand
        {
            get
            {
                return new RelayCommand(
                    GetAllRoomsCommand_Execute,
                    new Predicate<object>(GetAllRoomsCommand_CanExecute));
            }
        }
        private bool GetAllRoomsCommand_CanExecute(object obj)
        {
                // Always enabled: GetAllRooms runs without any selection.
                return true;
        }
        private void GetAllRoomsCommand_Execute(object obj)
        {
            GetAllRooms();
        }
        #region Unit
        public ICommand ImportUnitCommand
        {
            get
            {
                return new RelayCommand(
                    ImportUnitCommand_Execute,
                    new Predicate<object>(ImportUnitCommand_CanExecute));
            }
        }
        private bool ImportUnitCommand_CanExecute(object obj)
        {
            // Every import command is always enabled, even when the target list is empty. The
            // matching export commands need at least one item.
            return true;
        }
        private void ImportUnitCommand_Execute(object obj)
        {
            // ExportJSONFile compares these key strings with ==, so they are case-sensitive:
            // "unit" would match no branch there.
            ImportJSONFile("Unit");
        }
        public ICommand ExportUnitCommand
        {
            get
            {
                return new RelayCommand(
                    ExportUnitCommand_Execute,
                    new Predicate<object>(ExportUnitCommand_CanExecute));
            }
        }
        private bool ExportUnitCommand_CanExecute(object obj)
        {
            // Export is disabled while UnitsList is empty, so an exported unit file holds at least
            // one unit when it is written.
            if (UnitsList.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void ExportUnitCommand_Execute(object obj)
        {
            ExportJSONFile("Unit");
        }
        #endregion
        #region Handing
        public ICommand ImportHandingCommand
        {
            get
            {
                return new RelayCommand(
                    ImportHandingCommand_Execute,
                    new Predicate<object>(ImportHandingCommand_CanExecute));
            }
        }
        private bool ImportHandingCommand_CanExecute(object obj)
        {
            return true;
        }
        private void ImportHandingCommand_Execute(object obj)
        {
            ImportJSONFile("Handing");
        }
        public ICommand ExportHandingCommand
        {
            get
            {
                return new RelayCommand(
                    ExportHandingCommand_Execute,
                    new Predicate<object>(ExportHandingCommand_CanExecute));
            }
        }
        private bool ExportHandingCommand_CanExecute(object obj)
        {
            // The "Handing" key corresponds to the SwingAlias collection, so the key and the list
            // name differ here.
            if (SwingAlias.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void ExportHandingCommand_Execute(object obj)
        {
            ExportJSONFile("Handing");
        }
        #endregion
        #region Level Alias
        public ICommand ImportLevelAliasCommand
        {
            get
            {
                return new RelayCommand(
                    ImportLevelAliasCommand_Execute,
                    new Predicate<object>(ImportLevelAliasCommand_CanExecute));
            }
        }
        private bool ImportLevelAliasCommand_CanExecute(object obj)
        {
            return true;
        }
        private void ImportLevelAliasCommand_Execute(object obj)
        {
            ImportJSONFile("LevelAlias");
        }

        public ICommand ExportLevelAliasCommand
        {
            get
            {
                return new RelayCommand(
                    ExportLevelAliasCommand_Execute,
                    new Predicate<object>(ExportLevelAliasCommand_CanExecute));
            }
        }
        private bool ExportLevelAliasCommand_CanExecute(object obj)
        {
            // Level aliases can be exported only while LevelAliases has items.
            if (LevelAliases.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void ExportLevelAliasCommand_Execute(object obj)
        {
            ExportJSONFile("LevelAlias");
        }
        #endregion

        #region Condition Groups
        public ICommand ImportConditionGroupsCommand
        {
            get
            {
                return new RelayCommand(
                    ImportConditionGroupsCommand_Execute,
                    new Predicate<object>(ImportConditionGroupsCommand_CanExecute));
            }
        }
        private bool ImportConditionGroupsCommand_CanExecute(object obj)
        {
            return true;
        }
        private void ImportConditionGroupsCommand_Execute(object obj)
        {
            // The plural key "ConditionGroups" matches ExportJSONFile's branch exactly; a singular
            // form would not.
            ImportJSONFile("ConditionGroups");
        }
        public ICommand ExportConditionGroupsCommand
        {
            get
            {
                return new RelayCommand(
                    ExportConditionGroupsCommand_Execute,
                    new Predicate<object>(ExportConditionGroupsCommand_CanExecute));
            }
        }
        private bool ExportConditionGroupsCommand_CanExecute(object obj)
        {
            // Export needs at least one condition group in the loaded list.
            if (ConditionGroups.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void ExportConditionGroupsCommand_Execute(object obj)
        {
            ExportJSONFile("ConditionGroups");
        }
        #endregion

        #region Range Groups
        public ICommand ImportRangeGroupsCommand
        {
            get
            {
                return new RelayCommand(
                    ImportRangeGroupsCommand_Execute,
                    new Predicate<object>(ImportRangeGroupsCommand_CanExecute));
            }
        }
        private bool ImportRangeGroupsCommand_CanExecute(object obj)
        {
            return true;
        }
        /// <summary>
        /// Imports under the "RangeGroups" key, the same key ExportJSONFile maps to the RangeGroups
        /// collection.
        /// </summary>
        private void ImportRangeGroupsCommand_Execute(object obj)
        {
            // The matching ExportRangeGroupsCommand is declared in another part of this class.
            ImportJSONFile("RangeGroups");
        }
        #endregion

        #endregion
    }
}
