/*
 * Drives a Revit dockable pane that lists condition records from the local SQLite database and
 * filters them by checked categories, checked condition groups, active state and a text search.
 * From the pane the user can edit, duplicate, delete, regroup and import or export those records.
 * Every list the XAML binds to is a dependency property on the page itself, because the
 * constructor sets DataContext to this. Database reads and writes run directly through the
 * data-access managers, while any action that needs the Revit model sets WaitingForRevit, stores
 * this page and a request code on the shared handler and raises the external event, so Revit runs
 * the work later in its own API context. RefreshCategories and RefreshConditionGroups must run
 * before RefreshConditions, because it filters by the checked items of the lists they build;
 * RefreshAll keeps that order.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Globalization;
using QuaveVex.Revit;
using Form = System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Windows.Controls;
using RevitView = Autodesk.Revit.DB.View;
using QuaveVex.Revit.XRAY.Business;
using Condition = QuaveVex.Revit.XRAY.Business.Condition;
using ClosedXML.Excel;
using QuaveVex.Revit.XRAY.Business.Model;
using QuaveVex.Revit.XRAY.DataAccess;
using Autodesk.Revit.UI;
using QuaveVex.Revit.XRAY.External_Event_Handlers;
using System.Collections.ObjectModel;
using System.Windows.Input;
using QuaveVex.Revit.XRAY.Views.Helpers;
using QuaveVex.Revit.XRAY.DataAccess.Tools;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Interaction logic for ConditionBrowser.xaml
    /// </summary>
    public partial class ConditionBrowser : System.Windows.Controls.Page, Autodesk.Revit.UI.IDockablePaneProvider
    {
        #region Private Fields

        /// <summary>
        /// Gate read by Apply_Click. The bulk check and uncheck handlers set it to false while they
        /// change many IsChecked flags, then back to true before calling RefreshConditions once.
        /// While it is false, Apply_Click does nothing.
        /// </summary>
        private bool IsUserClick = true;

        #endregion

        /// <summary>
        /// Shared external event handler. Every Revit-side request stores this page and a
        /// ConditionBrowserRequest code on it before m_ExEvent is raised. Neither field is set in
        /// the constructor, so both must be assigned by whoever creates the page before any button
        /// that raises a request is used.
        /// </summary>
        public ConditionBrowserHandler m_Handler;
        /// <summary>
        /// Raised to ask Revit to run m_Handler. Raise only queues the work, so the handler runs
        /// later and the clicking method returns at once with WaitingForRevit still true.
        /// </summary>
        public ExternalEvent m_ExEvent;
        /// <summary>
        /// Backing stores for the bindable properties in the Properties region. Each registered
        /// name must match both its CLR wrapper and the binding paths in the XAML. None declares
        /// metadata, so changes raise no callbacks here, value types start at false or 0, and
        /// reference types start at null.
        /// </summary>
        public static readonly DependencyProperty WaitingForRevitProperty = DependencyProperty.Register("WaitingForRevit", typeof(bool), typeof(ConditionBrowser));
        public static readonly DependencyProperty ShowEmptyCategoriesProperty = DependencyProperty.Register("ShowEmptyCategories", typeof(bool), typeof(ConditionBrowser));
        public static readonly DependencyProperty EmptyCategoryCountProperty = DependencyProperty.Register("EmptyCategoryCount", typeof(int), typeof(ConditionBrowser));
        public static readonly DependencyProperty ShowInactiveConditionsProperty = DependencyProperty.Register("ShowInactiveConditions", typeof(bool), typeof(ConditionBrowser));
        public static readonly DependencyProperty InactiveConditionCountProperty = DependencyProperty.Register("InactiveConditionCount", typeof(int), typeof(ConditionBrowser));
        public static readonly DependencyProperty ShowUnusedGroupsProperty = DependencyProperty.Register("ShowUnusedGroups", typeof(bool), typeof(ConditionBrowser));
        public static readonly DependencyProperty UnusedGroupCountProperty = DependencyProperty.Register("UnusedGroupCount", typeof(int), typeof(ConditionBrowser));
        public static readonly DependencyProperty SearchFieldsProperty = DependencyProperty.Register("SearchFields", typeof(ObservableCollection<SearchField>), typeof(ConditionBrowser));
        public static readonly DependencyProperty SelSearchFieldProperty = DependencyProperty.Register("SelSearchField", typeof(SearchField), typeof(ConditionBrowser));
        public static readonly DependencyProperty SearchOperatorsProperty = DependencyProperty.Register("SearchOperators", typeof(ObservableCollection<EnumModel>), typeof(ConditionBrowser));
        public static readonly DependencyProperty SelSearchOperatorProperty = DependencyProperty.Register("SelSearchOperator", typeof(EnumModel), typeof(ConditionBrowser));
        public static readonly DependencyProperty DatabasePathProperty = DependencyProperty.Register("DatabasePath", typeof(string), typeof(ConditionBrowser));
        public static readonly DependencyProperty SearchValueProperty = DependencyProperty.Register("SearchValue", typeof(string), typeof(ConditionBrowser));
        public static readonly DependencyProperty ConditionsProperty = DependencyProperty.Register("Conditions", typeof(ObservableCollection<Condition>), typeof(ConditionBrowser));
        public static readonly DependencyProperty SelConditionsProperty = DependencyProperty.Register("SelConditions", typeof(ObservableCollection<Condition>), typeof(ConditionBrowser));
        public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register("Categories", typeof(ObservableCollection<Component>), typeof(ConditionBrowser));
        public static readonly DependencyProperty SelCategoryProperty = DependencyProperty.Register("SelCategory", typeof(Component), typeof(ConditionBrowser));
        public static readonly DependencyProperty ConditionGroupsProperty = DependencyProperty.Register("ConditionGroups", typeof(ObservableCollection<QuaveVex.Revit.XRAY.Business.ConditionGroup>), typeof(ConditionBrowser));
        public static readonly DependencyProperty SelConditionGroupProperty = DependencyProperty.Register("SelConditionGroup", typeof(Business.ConditionGroup), typeof(ConditionBrowser));
        public static readonly DependencyProperty ProductsProperty = DependencyProperty.Register("Products", typeof(ObservableCollection<Product>), typeof(ConditionBrowser));
        public static readonly DependencyProperty SelProductsProperty = DependencyProperty.Register("SelProducts", typeof(ObservableCollection<Product>), typeof(ConditionBrowser));
        public static readonly DependencyProperty SelElementProperty = DependencyProperty.Register("SelElement", typeof(Element), typeof(ConditionBrowser));
        public IntPtr test;
        /// <summary>
        /// Every stored condition group, including unused ones, rebuilt by RefreshConditionGroups
        /// and handed to the change-group dialog. The Unassigned pseudo-group is never added to it,
        /// so the dialog cannot offer that entry.
        /// </summary>
        public ObservableCollection<QuaveVex.Revit.XRAY.Business.ConditionGroup> AllConditionGroups;

        /// <summary>
        /// Win32 imports used by GetObjectFromModel to move the foreground window after its request
        /// is raised.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Revit calls this when the pane is registered, and the page itself becomes the pane
        /// content. The second DockPosition assignment overwrites the first, so the pane's initial
        /// state is docked on the right.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = Autodesk.Revit.UI.DockPosition.Floating;
            data.InitialState.DockPosition = Autodesk.Revit.UI.DockPosition.Right;

        }

        #region Properties
        /// <summary>
        /// Holds each expander row's own height while that row is collapsed to Auto, indexed by
        /// grid row. The constructor sizes it to the row count but seeds only rows 0 and 2.
        /// </summary>
        private GridLength[] starHeight;

        /// <summary>
        /// Set to true by each method here that raises m_ExEvent and never cleared in this class,
        /// so clearing it is left to whatever completes the request.
        /// </summary>
        public bool WaitingForRevit
        {
            get { return (bool)GetValue(WaitingForRevitProperty); }
            set { SetValue(WaitingForRevitProperty, value); }
        }
        /// <summary>
        /// When false, RefreshCategories leaves out components with no conditions. The value is
        /// loaded from user settings in the constructor and again after the settings dialog.
        /// </summary>
        public bool ShowEmptyCategories
        {
            get { return (bool)GetValue(ShowEmptyCategoriesProperty); }
            set { SetValue(ShowEmptyCategoriesProperty, value); }
        }
        /// <summary>
        /// Number of components with zero conditions, counted by RefreshCategories whether or not
        /// those components are shown.
        /// </summary>
        public int EmptyCategoryCount
        {
            get { return (int)GetValue(EmptyCategoryCountProperty); }
            set { SetValue(EmptyCategoryCountProperty, value); }
        }
        /// <summary>
        /// When false, RefreshConditions drops rows whose Conditions_Active column converts to
        /// false and counts them in InactiveConditionCount.
        /// </summary>
        public bool ShowInactiveConditions
        {
            get { return (bool)GetValue(ShowInactiveConditionsProperty); }
            set { SetValue(ShowInactiveConditionsProperty, value); }
        }
        /// <summary>
        /// Counts only inactive conditions that first passed the category and group filters and
        /// were then hidden. It stays 0 when ShowInactiveConditions is true.
        /// </summary>
        public int InactiveConditionCount
        {
            get { return (int)GetValue(InactiveConditionCountProperty); }
            set { SetValue(InactiveConditionCountProperty, value); }
        }
        /// <summary>
        /// When false, groups with no conditions, including an empty Unassigned entry, are left out
        /// of ConditionGroups but still counted.
        /// </summary>
        public bool ShowUnusedGroups
        {
            get { return (bool)GetValue(ShowUnusedGroupsProperty); }
            set { SetValue(ShowUnusedGroupsProperty, value); }
        }
        /// <summary>
        /// Number of stored groups with no conditions, plus one when no condition is unassigned,
        /// counted whether or not those groups are shown.
        /// </summary>
        public int UnusedGroupCount
        {
            get { return (int)GetValue(UnusedGroupCountProperty); }
            set { SetValue(UnusedGroupCountProperty, value); }
        }
        /// <summary>
        /// Pairs of a Conditions column name and a display label, filled in the constructor.
        /// RefreshConditions uses the column name directly as a DataRow index, so it must match a
        /// column returned by ConditionsManager.GetConditions.
        /// </summary>
        public ObservableCollection<SearchField> SearchFields
        {
            get { return (ObservableCollection<SearchField>)GetValue(SearchFieldsProperty); }
            set { SetValue(SearchFieldsProperty, value); }
        }
        /// <summary>
        /// Field the text search reads. It is set to the first entry at startup, so it is never
        /// null when RefreshConditions evaluates a search.
        /// </summary>
        public SearchField SelSearchField
        {
            get { return (SearchField)GetValue(SelSearchFieldProperty); }
            set { SetValue(SelSearchFieldProperty, value); }
        }
        /// <summary>
        /// One EnumModel per SearchOperator value. Its Value holds the enum's integer, so
        /// RefreshConditions can compare it with the enum cast to Int32.
        /// </summary>
        public ObservableCollection<EnumModel> SearchOperators 
        {
            get { return (ObservableCollection<EnumModel>)GetValue(SearchOperatorsProperty); }
            set { SetValue(SearchOperatorsProperty, value); }
        }
        public EnumModel SelSearchOperator
        {
            get { return (EnumModel)GetValue(SelSearchOperatorProperty); }
            set { SetValue(SelSearchOperatorProperty, value); }
        }
        /// <summary>
        /// Copied from the SQLiteDbDirectory setting each time RefreshAll runs.
        /// </summary>
        public string DatabasePath
        {
            get { return (string)GetValue(DatabasePathProperty); }
            set { SetValue(DatabasePathProperty, value); }
        }
        /// <summary>
        /// Text for the search filter; null or empty turns the search off. ClearFilterCommand
        /// empties it, and FilterBySelection_Click empties it before raising its request.
        /// </summary>
        public string SearchValue
        {
            get { return (string)GetValue(SearchValueProperty); }
            set { SetValue(SearchValueProperty, value); }
        }

        /// <summary>
        /// Rows shown in dgConditions. RefreshConditions replaces the whole collection, while
        /// DuplicateConditionCommand_Execute inserts into the existing one.
        /// </summary>
        public ObservableCollection<Condition> Conditions
        {
            get { return (ObservableCollection<Condition>)GetValue(ConditionsProperty); }
            set { SetValue(ConditionsProperty, value); }
        }
        /// <summary>
        /// Mirror of dgConditions.SelectedItems, rebuilt as a new collection on every selection
        /// change. The command CanExecute checks and the mark, group, delete and find-replace
        /// actions all read it.
        /// </summary>
        public ObservableCollection<Condition> SelConditions
        {
            get { return (ObservableCollection<Condition>)GetValue(SelConditionsProperty); }
            set { SetValue(SelConditionsProperty, value); }
        }
        /// <summary>
        /// Components listed in the category expander. RefreshConditions reads each one's IsChecked
        /// flag to filter conditions by component name.
        /// </summary>
        public ObservableCollection<Component> Categories
        {
            get { return (ObservableCollection<Component>)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }
        /// <summary>
        /// Current item in the category list. CheckOnlyCat_Click compares against it by reference
        /// to pick the single item left checked.
        /// </summary>
        public Component SelCategory
        {
            get { return (Component)GetValue(SelCategoryProperty); }
            set { SetValue(SelCategoryProperty, value); }
        }
        
        /// <summary>
        /// Groups shown in the group list, possibly with an Unassigned pseudo-group. Unlike
        /// AllConditionGroups, it follows ShowUnusedGroups.
        /// </summary>
        public ObservableCollection<QuaveVex.Revit.XRAY.Business.ConditionGroup> ConditionGroups
        {
            get { return (ObservableCollection<QuaveVex.Revit.XRAY.Business.ConditionGroup>)GetValue(ConditionGroupsProperty); }
            set { SetValue(ConditionGroupsProperty, value); }
        }
        /// <summary>
        /// Current item in the group list, used by CheckOnlyGroup_Click in the same way SelCategory
        /// is used for categories.
        /// </summary>
        public QuaveVex.Revit.XRAY.Business.ConditionGroup SelConditionGroup
        {
            get { return (QuaveVex.Revit.XRAY.Business.ConditionGroup)GetValue(SelConditionGroupProperty); }
            set { SetValue(SelConditionGroupProperty, value); }
        }

        /// <summary>
        /// Reset to a new empty collection whenever the condition selection changes; this class
        /// assigns it nothing else.
        /// </summary>
        public ObservableCollection<Product> Products
        {
            get { return (ObservableCollection<Product>)GetValue(ProductsProperty); }
            set { SetValue(ProductsProperty, value); }
        }
        /// <summary>
        /// Mirror of the dgProducts selection. SelectObjectsCommand and IsolateObjectsCommand are
        /// enabled only while it has items.
        /// </summary>
        public ObservableCollection<Product> SelProducts
        {
            get { return (ObservableCollection<Product>)GetValue(SelProductsProperty); }
            set { SetValue(SelProductsProperty, value); }
        }
        public Element SelElement
        {
            get { return (Element)GetValue(SelElementProperty); }
            set { SetValue(SelElementProperty, value); }
        }
        #endregion

        /// <summary>
        /// Order matters here. InitializeComponent creates the grid, expanders and ExpanderGrid
        /// that later steps touch. The show flags are loaded before RefreshAll because the refresh
        /// methods read them. DataContext is set last, once every bound property already has a
        /// value.
        /// </summary>
        public ConditionBrowser()
        {
            InitializeComponent();
            // Applies the saved column settings to the newly created grid columns before any data
            // is loaded.
            RefreshColumnVisibility();

            // Initialize 
            SelConditions = new ObservableCollection<Condition>();
            // Both selections start as empty collections, so the CanExecute checks that read Count
            // do not meet null before the first selection change.
            SelProducts = new ObservableCollection<Product>();

            // Search
            SearchFields = new ObservableCollection<SearchField>();
            // The label is what the user sees, and the column name is what RefreshConditions
            // indexes. Conditions_Value comes first and becomes the default.
            SearchFields.Add(new SearchField("Conditions_Value", "Condition"));
            SearchFields.Add(new SearchField("Conditions_Name", "Key Measure ID"));
            SearchFields.Add(new SearchField("Conditions_Desc", "Description"));
            SearchFields.Add(new SearchField("Conditions_Qty", "Quantity"));
            SearchFields.Add(new SearchField("Conditions_Unit", "Unit"));
            SearchFields.Add(new SearchField("Conditions_ParameterValue", "Level Param"));
            SelSearchField = SearchFields[0];

            SearchOperators = new ObservableCollection<EnumModel>();
            // Builds the operator list from every SearchOperator value in declaration order. The
            // four known operators get readable labels, and any other value falls back to its enum
            // name. RefreshConditions applies no filter at all for such a value.
            foreach(SearchOperator soOperator in Enum.GetValues(typeof(SearchOperator)))
            {
                EnumModel em = new EnumModel();
                em.Value = (Int32)soOperator;
                if (soOperator == SearchOperator.Contains)
                {
                    em.Name = "Contains";
                }
                else if (soOperator == SearchOperator.DoesNotContain)
                {
                    em.Name = "Does not contain";
                }
                else if (soOperator == SearchOperator.EqualTo)
                {
                    em.Name = "Is equal to";
                }
                else if (soOperator == SearchOperator.NotEqualTo)
                {
                    em.Name = "Is not equal to";
                }
                else
                {
                    em.Name = soOperator.ToString();
                }

                SearchOperators.Add(em);
            }
            // The first enum value is preselected, so a search works without the user choosing an
            // operator.
            SelSearchOperator = SearchOperators[0];

            // Refresh settings on page load
            ShowInactiveConditions = Properties.Settings.Default.ShowInactiveConditions;
            ShowEmptyCategories = Properties.Settings.Default.ShowEmptyCategories;
            ShowUnusedGroups = Properties.Settings.Default.ShowUnusedGroups;

            // Expander column size
            starHeight = new GridLength[ExpanderGrid.RowDefinitions.Count];
            // ExpandedOrCollapsed indexes this array by the expander's grid row. An expander
            // placed in any row other than 0 or 2 would therefore restore a default GridLength
            // rather than its XAML height.
            starHeight[0] = ExpanderGrid.RowDefinitions[0].Height;
            starHeight[2] = ExpanderGrid.RowDefinitions[2].Height;
            // Runs once per expander so the rows and the splitter match the initial IsExpanded
            // states before the handlers are attached. A collapsed expander saves its seeded
            // height here and its row becomes Auto.
            ExpandedOrCollapsed(CatExpander);
            ExpandedOrCollapsed(GroupExpander);
            // Both events go to one handler, which reads IsExpanded to tell which case applies.
            CatExpander.Expanded += ExpandedOrCollapsed;
            CatExpander.Collapsed += ExpandedOrCollapsed;
            GroupExpander.Expanded += ExpandedOrCollapsed;
            GroupExpander.Collapsed += ExpandedOrCollapsed;

            // Refresh UI
            RefreshAll();

            // Bindings resolve against the page's own dependency properties from this point on.
            DataContext = this;
        }

        #region UI Events

        /// <summary>
        /// Event adapter. The sender is expected to be one of the two expanders, because the
        /// overload reads its grid row and IsExpanded.
        /// </summary>
        private void ExpandedOrCollapsed(object sender, RoutedEventArgs e)
        {
            ExpandedOrCollapsed(sender as Expander);
        }
        private void ExpandedOrCollapsed(Expander expander)
        {
            // The expander's row in ExpanderGrid picks both the RowDefinition to resize and the
            // slot in starHeight.
            int i = System.Windows.Controls.Grid.GetRow(expander);
            RowDefinition rowDefinition = ExpanderGrid.RowDefinitions[i];
            // Expanding restores the saved height and a 200-pixel minimum. Example: row 0 at 2*
            // collapses, 2* is stored and the row becomes Auto; on expanding it returns to 2* and
            // cannot shrink below 200.
            if (expander.IsExpanded)
            {
                rowDefinition.Height = starHeight[i];
                rowDefinition.MinHeight = 200;
            }
            else
            {
                // The current height is saved before the row turns Auto, so a size the user set by
                // dragging the splitter survives a collapse and expand.
                starHeight[i] = rowDefinition.Height;
                rowDefinition.Height = GridLength.Auto;
                rowDefinition.MinHeight = 0;
            }
            // The splitter is shown only when both expanders are open, since a collapsed row is
            // Auto-sized and has no star height to share.
            bool showSplitter = CatExpander.IsExpanded && GroupExpander.IsExpanded;
            ExpanderSplitter.Visibility = showSplitter ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Acts only when the dialog returns OK. It copies the dialog's column flags and show flags
        /// into user settings, saves them, reloads the three show flags into the bound properties,
        /// and rebuilds columns and lists so the choices apply at once. Cancelling leaves both
        /// settings and view unchanged.
        /// </summary>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            ConditionBrowserSettings cbSettings = new ConditionBrowserSettings();
            if (cbSettings.ShowDialog() == true)
            {
                // Info
                Properties.Settings.Default.cndsShowActive = cbSettings.cndsShowActive;
                // Column flags read later by RefreshColumnVisibility, one per grid column.
                Properties.Settings.Default.cndsShowCategory = cbSettings.cndsShowCategory;
                Properties.Settings.Default.cndsShowCondition = cbSettings.cndsShowCondition;
                Properties.Settings.Default.cndsShowKeyMeasureId = cbSettings.cndsShowKeyMeasureId;
                Properties.Settings.Default.cndsShowDescription = cbSettings.cndsShowDescription;
                Properties.Settings.Default.cndsShowQuantity = cbSettings.cndsShowQuantity;
                Properties.Settings.Default.cndsShowUnit = cbSettings.cndsShowUnit;
                Properties.Settings.Default.cndsShowParamValue = cbSettings.cndsShowParamValue;
                Properties.Settings.Default.cndsShowGroup = cbSettings.cndsShowGroup;
                Properties.Settings.Default.cndsShowUseRangeGroup = cbSettings.cndsShowUseRangeGroup;

                // Refresh
                Properties.Settings.Default.ShowInactiveConditions = cbSettings.ShowInactiveConditions;
                // Show flags that the refresh methods read through the dependency properties set
                // just below.
                Properties.Settings.Default.ShowEmptyCategories = cbSettings.ShowEmptyCategories;
                Properties.Settings.Default.ShowUnusedGroups = cbSettings.ShowUnusedGroups;

                // The settings are saved before being read back, so the properties take the stored
                // values.
                Properties.Settings.Default.Save();
                ShowInactiveConditions = Properties.Settings.Default.ShowInactiveConditions;
                ShowEmptyCategories = Properties.Settings.Default.ShowEmptyCategories;
                ShowUnusedGroups = Properties.Settings.Default.ShowUnusedGroups;
                RefreshColumnVisibility();
                RefreshAll();
            }
        }

        /// <summary>
        /// Queues the GetObjectParameters request, then shifts the foreground window three times:
        /// to Revit's main window, then to the window held in test, then back to the window that
        /// was in front before. Focus therefore ends where it started. The Revit window is taken
        /// from the first process named Revit.
        /// </summary>
        private void GetObjectFromModel()
        {
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.GetObjectParameters;
            m_ExEvent.Raise();

            // Bring the host window forward, then return focus
            IntPtr currentWindow = GetForegroundWindow();
            // Only the first matching process is used if several are running.
            Process revitProcess = Process.GetProcessesByName("Revit").FirstOrDefault();
            IntPtr revitWindow = revitProcess.MainWindowHandle;
            SetForegroundWindow(revitWindow);
            SetForegroundWindow(test);
            SetForegroundWindow(currentWindow);
        }

        /// <summary>
        /// Shares the request pattern of the other Revit actions: mark waiting, give the handler
        /// this page and a request code, raise the event. The methods differ only in the request
        /// code they store.
        /// </summary>
        private void ViewObjectParams_Click(object sender, RoutedEventArgs e)
        {
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.ViewObjectParameters;
            m_ExEvent.Raise();
        }
        /// <summary>
        /// Raises the AddCategories request; the category list here is not refreshed by this
        /// method.
        /// </summary>
        private void AddCategories_Click(object sender, RoutedEventArgs e)
        {
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.AddCategories;
            m_ExEvent.Raise();
        }
        /// <summary>
        /// Raises the DeleteCategories request; no confirmation is asked on this side.
        /// </summary>
        private void DeleteCategories_Click(object sender, RoutedEventArgs e)
        {

            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.DeleteCategories;
            m_ExEvent.Raise();

        }

        /// <summary>
        /// Reloads the database path and rebuilds all three lists in dependency order.
        /// </summary>
        private void RefreshAll_Click(object sender, RoutedEventArgs e)
        {
            RefreshAll();
        }

        /// <summary>
        /// The search text is cleared first, so a later RefreshConditions does not combine the old
        /// text search with the selection filter.
        /// </summary>
        private void FilterBySelection_Click(object sender, RoutedEventArgs e)
        {
            SearchValue = "";
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.FilterBySelection;
            m_ExEvent.Raise();
        }
        /// <summary>
        /// Rebuilds only the category list; the condition grid keeps its rows until the next
        /// condition refresh.
        /// </summary>
        private void ShowEmptyCategories_Click(object sender, RoutedEventArgs e)
        {
            RefreshCategories();
        }

        /// <summary>
        /// Skipped while a bulk check or uncheck loop is running, so that loop ends with one
        /// refresh instead of one per item.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (IsUserClick)
                RefreshConditions();
        }

        #endregion

        /// <summary>
        /// Matches grid columns by header text against the saved flags, so renaming a header in the
        /// XAML detaches it from its setting. Headers not listed keep their XAML visibility.
        /// </summary>
        public void RefreshColumnVisibility()
        {
            foreach (DataGridColumn dgc in dgConditions.Columns)
            {
                if (dgc.Header.ToString() == "Active")
                {
                    if (Properties.Settings.Default.cndsShowActive)
                    {
                        dgc.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dgc.Visibility = Visibility.Collapsed;
                    }
                }
                else if (dgc.Header.ToString() == "Category")
                {
                    if (Properties.Settings.Default.cndsShowCategory)
                    {
                        dgc.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dgc.Visibility = Visibility.Collapsed;
                    }
                }
                else if (dgc.Header.ToString() == "Group")
                {
                    if (Properties.Settings.Default.cndsShowGroup)
                    {
                        dgc.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dgc.Visibility = Visibility.Collapsed;
                    }
                }
                else if (dgc.Header.ToString() == "Condition")
                {
                    if (Properties.Settings.Default.cndsShowCondition)
                    {
                        dgc.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dgc.Visibility = Visibility.Collapsed;
                    }
                }
                else if (dgc.Header.ToString() == "Key Measure ID")
                {
                    if (Properties.Settings.Default.cndsShowKeyMeasureId)
                    {
                        dgc.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dgc.Visibility = Visibility.Collapsed;
                    }
                }
                else if (dgc.Header.ToString() == "Description")
                {
                    if (Properties.Settings.Default.cndsShowDescription)
                    {
                        dgc.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dgc.Visibility = Visibility.Collapsed;
                    }
                }
                else if (dgc.Header.ToString() == "Quantity")
                {
                    if (Properties.Settings.Default.cndsShowQuantity)
                    {
                        dgc.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dgc.Visibility = Visibility.Collapsed;
                    }
                }
                else if (dgc.Header.ToString() == "Unit")
                {
                    if (Properties.Settings.Default.cndsShowUnit)
                    {
                        dgc.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dgc.Visibility = Visibility.Collapsed;
                    }
                }
                else if (dgc.Header.ToString() == "Range Group")
                {
                    if (Properties.Settings.Default.cndsShowUseRangeGroup)
                    {
                        dgc.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dgc.Visibility = Visibility.Collapsed;
                    }
                }
                else if (dgc.Header.ToString() == "Param Name")
                {
                    // Param Name has no setting and is always hidden.
                    dgc.Visibility = Visibility.Collapsed;
                }
                else if (dgc.Header.ToString() == "Level Param")
                {
                    // The Level Param column follows the cndsShowParamValue flag; the same label
                    // names the Conditions_ParameterValue search field.
                    if (Properties.Settings.Default.cndsShowParamValue)
                    {
                        dgc.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dgc.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        /// <summary>
        /// Order is required: RefreshConditions reads the checked items of Categories and
        /// ConditionGroups, so both lists must be rebuilt first.
        /// </summary>
        public void RefreshAll()
        {
            // Refresh settings
            DatabasePath = QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory;

            // Refresh info
            RefreshCategories();
            // Must follow RefreshCategories only for the refresh order above; the group list
            // itself does not depend on categories.
            RefreshConditionGroups();
            RefreshConditions();
        }
        /// <summary>
        /// Loads every condition, counts them per component Id, and keeps a component if it has
        /// conditions or ShowEmptyCategories is on. Example: component A has 3 conditions and B has
        /// none, with the flag off; only A is listed and EmptyCategoryCount becomes 1. The result
        /// is sorted by Name.
        /// </summary>
        public void RefreshCategories()
        {
            List<Condition> lstAllConditions = new List<Condition>();

            // Conditions
            EmptyCategoryCount = 0;
            // Each condition row also carries its component's columns, so one row builds both the
            // Condition and its Component.
            foreach (DataRow dataRow in QuaveVex.Revit.XRAY.DataAccess.ConditionsManager.GetConditions().Rows)
            {
                Condition condition = new Condition(dataRow);
                condition.Component = new Component(dataRow);
                lstAllConditions.Add(condition);
            }

            // Categories
            var categories = new List<Component>();
            foreach (DataRow dataRow in ComponentsManager.GetComponents().Rows)
            {
                var cmp = new Component(dataRow);
                // The scan runs once per component, so cost grows with components times
                // conditions.
                var conditions = lstAllConditions.Where(tmpCond => tmpCond.Component.Id == cmp.Id);
                cmp.ConditionCount = conditions.Count();
                if (cmp.ConditionCount > 0 || ShowEmptyCategories)
                    categories.Add(cmp);

                if (cmp.ConditionCount == 0)
                    EmptyCategoryCount++;
            }

            // The OrderBy query is deferred; it is enumerated both by the loop below and by
            // ToList, and both see the same Component objects from the categories list.
            var newList = categories.OrderBy(cmp => cmp.Name);
            // Check state is carried over by Id from the previous list before it is replaced, so a
            // refresh keeps the user's choices. On the first call Categories is null and this step
            // is skipped, leaving each component with its constructor's IsChecked.
            if (Categories != null && Categories.Count > 0)
            {
                foreach (Component cmp in newList)
                {
                    var originalCategories = Categories.Where(component => component.Id == cmp.Id);
                    if (originalCategories.Count() > 0)
                    {
                        cmp.IsChecked = originalCategories.ToList()[0].IsChecked;
                    }
                }
            }

            // A new collection, rather than edits to the old one, makes the dependency property
            // change and rebind the list.
            Categories = new ObservableCollection<Component>(newList.ToList());
        }
        /// <summary>
        /// Rebuilds AllConditionGroups with every stored group and ConditionGroups with the shown
        /// subset, each group counted by a database query. An extra Unassigned entry, created fresh
        /// on every call, counts conditions whose ConditionGroupAssignment is exactly the empty
        /// string. That entry goes into ConditionGroups only.
        /// </summary>
        public void RefreshConditionGroups()
        {
            List<Condition> lstAllConditions = new List<Condition>();

            // ConditionGroups
            AllConditionGroups = new ObservableCollection<Business.ConditionGroup>();

            // Conditions
            UnusedGroupCount = 0;
            // Conditions are loaded here only to count the unassigned ones; the stored groups get
            // their counts from the database instead.
            foreach (DataRow dataRow in QuaveVex.Revit.XRAY.DataAccess.ConditionsManager.GetConditions().Rows)
            {
                Condition condition = new Condition(dataRow);
                condition.Component = new Component(dataRow);
                lstAllConditions.Add(condition);
            }

            // ConditionGroups
            var conditionGroups = new List<Business.ConditionGroup>();
            foreach (DataRow dataRow in QuaveVex.Revit.XRAY.DataAccess.ConditionGroupsManager.GetAll().Rows)
            {
                var cmp = new Business.ConditionGroup(dataRow);
                AllConditionGroups.Add(cmp);
                // One count query runs per stored group.
                cmp.ConditionCount = QuaveVex.Revit.XRAY.DataAccess.ConditionGroupsManager.GetConditionsCountByConditionGroupId(cmp.Id);
               if (cmp.ConditionCount > 0 || ShowUnusedGroups)
                    conditionGroups.Add(cmp);

                if (cmp.ConditionCount == 0)
                    UnusedGroupCount++;
            }
            // The Unassigned entry gets only AlternateName and a count. Its Id and Name stay as
            // the parameterless constructor leaves them, and it is sorted and matched for check
            // state like the other entries.
            var unassignedCG = new Business.ConditionGroup();
            unassignedCG.AlternateName = "Unassigned";
            var useUnassignedConditions = lstAllConditions.Where(tmpCond => tmpCond.ConditionGroupAssignment == "");
            unassignedCG.ConditionCount = useUnassignedConditions.Count();
            if (unassignedCG.ConditionCount > 0 || ShowUnusedGroups)
                conditionGroups.Add(unassignedCG);

            // It counts as unused when every condition has an assignment, and is then hidden
            // unless ShowUnusedGroups is on.
            if (unassignedCG.ConditionCount == 0)
                UnusedGroupCount++;

            var newList = conditionGroups.OrderBy(cg => cg.Name);
            // Carries each group's IsChecked over from the previous list by Id, just as
            // RefreshCategories does for components.
            if (ConditionGroups != null && ConditionGroups.Count > 0)
            {
                foreach (Business.ConditionGroup cg in newList)
                {
                    var originalConditionGroups = ConditionGroups.Where(conditionGroup => conditionGroup.Id == cg.Id);
                    if (originalConditionGroups.Count() > 0)
                    {
                        cg.IsChecked = originalConditionGroups.ToList()[0].IsChecked;
                    }
                }
            }

            // Replaced as a whole so the bound group list picks up the new collection.
            ConditionGroups = new ObservableCollection<Business.ConditionGroup>(newList.ToList());
        }
        /// <summary>
        /// Requires Categories and ConditionGroups to exist already. It reloads every condition and
        /// keeps one only if its component name matches a checked category, at least one of its
        /// groups has the Id of a checked group, it is active or ShowInactiveConditions is on, and
        /// it passes the text search. Kept rows are sorted and replace Conditions.
        /// </summary>
        public void RefreshConditions()
        {
            // Update list of categories
            var chkCategories = Categories.Where(tmpCat => tmpCat.IsChecked == true).ToList();
            // The checked lists are taken once, before the loop, so every row is tested against
            // the same selection.
            var chkConditionGroups = ConditionGroups.Where(tmpCG => tmpCG.IsChecked == true).ToList();

            // Get all conditions
            var tmpConditions = new List<Condition>();
            // Reset per refresh and incremented only inside the loop below.
            InactiveConditionCount = 0;
            foreach (DataRow dataRow in QuaveVex.Revit.XRAY.DataAccess.ConditionsManager.GetConditions().Rows)
            {
                var cnd = new Condition(dataRow);
                // Category membership is tested by component Name, not Id, so a condition passes
                // if any checked category has the same name. Group membership uses a join on Id,
                // and one matching group is enough; a condition with an empty group collection
                // never passes.
                cnd.Component = new Component(dataRow);

                // Check if component category is checked
                if (chkCategories.Where(tmpCat => tmpCat.Name == cnd.Component.Name).Count() > 0)
                {
                    // Check if in a checked group
                    var checkedGroups = cnd.ConditionGroups.Join(chkConditionGroups, tmpCG => tmpCG.Id, acg => acg.Id, (tmpCG, acg) => tmpCG);
                    if (checkedGroups.Count() > 0)
                    {
                        // Check Active
                        if (!ShowInactiveConditions && !Convert.ToBoolean(dataRow["Conditions_Active"]))
                        {
                            // Inactive rows are counted only if they reached this point, that is,
                            // after passing the category and group checks.
                            InactiveConditionCount++;
                            continue;
                        }

                        // Check search
                        if (!string.IsNullOrEmpty(SearchValue))
                        {
                            // The search compares trimmed, lower-cased text from the column named
                            // by SelSearchField. Example: SearchValue " Wall " with Contains keeps
                            // a value of "Exterior wall"; with Is equal to it keeps "WALL" but not
                            // "Wall type". A DBNull cell becomes an empty string, so for visible
                            // search text Contains never keeps it and Does not contain always
                            // does.
                            if (SelSearchOperator.Value == (Int32)SearchOperator.Contains)
                            {
                                if (!Convert.ToString(dataRow[SelSearchField.FieldName]).Trim().ToLower().Contains(SearchValue.Trim().ToLower()))
                                {
                                    continue;
                                }
                            }
                            else if (SelSearchOperator.Value == (Int32)SearchOperator.DoesNotContain)
                            {
                                if (Convert.ToString(dataRow[SelSearchField.FieldName]).Trim().ToLower().Contains(SearchValue.Trim().ToLower()))
                                {
                                    continue;
                                }
                            }
                            else if (SelSearchOperator.Value == (Int32)SearchOperator.EqualTo)
                            {
                                if (Convert.ToString(dataRow[SelSearchField.FieldName]).Trim().ToLower() != SearchValue.Trim().ToLower())
                                {
                                    continue;
                                }
                            }
                            else if (SelSearchOperator.Value == (Int32)SearchOperator.NotEqualTo)
                            {
                                if (Convert.ToString(dataRow[SelSearchField.FieldName]).Trim().ToLower() == SearchValue.Trim().ToLower())
                                {
                                    continue;
                                }
                            }
                        }

                        // Finally add the condition
                        tmpConditions.Add(cnd);
                    }
                }
            }

            // Sorted by component name, then by Value within each component.
            var newList = tmpConditions.OrderBy(cnd => cnd.Component.Name).ThenBy(cnd => cnd.Value);
            Conditions = new ObservableCollection<Condition>(newList.ToList());

            dgConditions.Focus();

        }
        /// <summary>
        /// Leaves only SelCategory checked, compared by reference; with no current item every
        /// category ends unchecked and the grid empties. IsUserClick is lowered around the loop so
        /// Apply_Click ignores the changes, then one refresh runs.
        /// </summary>
        private void CheckOnlyCat_Click(object sender, RoutedEventArgs e)
        {
            IsUserClick = false;
            foreach (Component cmp in Categories)
            {
                if (cmp == SelCategory)
                {
                    cmp.IsChecked = true;
                }
                else
                {
                    cmp.IsChecked = false;
                }
            }
            IsUserClick = true;
            RefreshConditions();
        }
        /// <summary>
        /// Checks every listed category, then refreshes once. Categories hidden by
        /// ShowEmptyCategories are not in the list, so they are not affected.
        /// </summary>
        private void CheckAllCats_Click(object sender, RoutedEventArgs e)
        {
            IsUserClick = false;
            foreach (Component cmp in Categories)
            {
                cmp.IsChecked = true;
            }
            IsUserClick = true;
            RefreshConditions();
        }
        /// <summary>
        /// Unchecks every category; the following refresh leaves the grid empty, since no condition
        /// can then match a category.
        /// </summary>
        private void UncheckAllCats_Click(object sender, RoutedEventArgs e)
        {
            IsUserClick = false;
            foreach (Component cmp in Categories)
            {
                cmp.IsChecked = false;
            }
            IsUserClick = true;
            RefreshConditions();
        }

        /// <summary>
        /// SelConditions is rebuilt from the grid's selected items as a new collection. The product
        /// lists are reset to new empty ones, so products found for the previous selection are no
        /// longer shown.
        /// </summary>
        private void dgConditions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelConditions = new ObservableCollection<Condition>();
            foreach (Condition cnd in dgConditions.SelectedItems)
            {
                SelConditions.Add(cnd);
            }

            Products = new ObservableCollection<Product>();
            SelProducts = new ObservableCollection<Product>();
        }

        /// <summary>
        /// A double-click sends the edit request regardless of how many rows are selected, unlike
        /// EditConditionCommand, which needs exactly one.
        /// </summary>
        private void dgConditions_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EditSelectedCondition();
        }

        /// <summary>
        /// Raises the EditExistingCondition request.
        /// </summary>
        private void EditSelectedCondition()
        {
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.EditExistingCondition;
            m_ExEvent.Raise();
        }
        /// <summary>
        /// Raises the EditExistingConditionWithReference request.
        /// </summary>
        private void EditSelectedConditionWithReference()
        {
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.EditExistingConditionWithReference;
            m_ExEvent.Raise();
        }

        /// <summary>
        /// SelectionChanged is a routed event that bubbles, so selectors inside the grid's cells
        /// would also reach this handler. Only events raised by dgProducts itself rebuild
        /// SelProducts.
        /// </summary>
        private void dgProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Check if this event raised from correct sender. Other events will be raised other than selection change of the dgProducts
            if (e.OriginalSource == sender)
            {
                List<Product> prds = new List<Product>();
                foreach (Product prd in dgProducts.SelectedItems)
                {
                    prds.Add(prd);
                }
                SelProducts = new ObservableCollection<Product>(prds);
            }

        }
        /// <summary>
        /// SelectAll raises dgProducts' own SelectionChanged, which refills SelProducts.
        /// </summary>
        private void SelectAllResults_Click(object sender, RoutedEventArgs e)
        {
            dgProducts.SelectAll();
        }
        /// <summary>
        /// Raises the ResetIsolate request; it does not depend on SelProducts.
        /// </summary>
        private void ResetIsolate_Click(object sender, RoutedEventArgs e)
        {
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.ResetIsolate;
            m_ExEvent.Raise();
        }

        /// <summary>
        /// Selecting every row runs dgConditions_SelectionChanged, which rebuilds SelConditions and
        /// clears the product lists.
        /// </summary>
        private void SelectAllConditions_Click(object sender, RoutedEventArgs e)
        {
            dgConditions.SelectAll();
        }
        /// <summary>
        /// Each selected condition is saved on its own. The grid is not refreshed afterwards, so
        /// the rows keep their place until the next refresh.
        /// </summary>
        private void MarkAllActive_Click(object sender, RoutedEventArgs e)
        {
            foreach (Condition cnd in SelConditions)
            {
                cnd.Active = 1;
                cnd.Save();
            }
        }
        /// <summary>
        /// Same as MarkAllActive_Click with Active set to 0. With ShowInactiveConditions off, the
        /// rows disappear only on the next refresh.
        /// </summary>
        private void MarkAllInactive_Click(object sender, RoutedEventArgs e)
        {
            foreach (Condition cnd in SelConditions)
            {
                cnd.Active = 0;
                cnd.Save();
            }
        }

        /// <summary>
        /// Leaves only SelConditionGroup checked, compared by reference, then runs a single
        /// refresh.
        /// </summary>
        private void CheckOnlyGroup_Click(object sender, RoutedEventArgs e)
        {
            IsUserClick = false;
            foreach (Business.ConditionGroup cg in ConditionGroups)
            {
                if (cg == SelConditionGroup)
                {
                    cg.IsChecked = true;
                }
                else
                {
                    cg.IsChecked = false;
                }
            }
            IsUserClick = true;
            RefreshConditions();
        }
        /// <summary>
        /// Checks every shown group, including an Unassigned entry if present, then refreshes once.
        /// </summary>
        private void CheckAllGroups_Click(object sender, RoutedEventArgs e)
        {
            IsUserClick = false;
            foreach (Business.ConditionGroup cg in ConditionGroups)
            {
                cg.IsChecked = true;
            }
            IsUserClick = true;
            RefreshConditions();
        }
        /// <summary>
        /// Unchecking every group makes the following refresh return no conditions, since each kept
        /// row needs a checked group.
        /// </summary>
        private void UncheckAllGroups_Click(object sender, RoutedEventArgs e)
        {
            IsUserClick = false;
            foreach (Business.ConditionGroup cg in ConditionGroups)
            {
                cg.IsChecked = false;
            }
            IsUserClick = true;
            RefreshConditions();
        }

        /// <summary>
        /// Rebuilds only the group list and its counts; the condition grid is left as it is.
        /// </summary>
        private void ShowEmptyGroups_Click(object sender, RoutedEventArgs e)
        {
            RefreshConditionGroups();
        }

        /// <summary>
        /// Needs at least one selected condition. The dialog receives every stored group. After OK,
        /// each selected condition gains the dialog's AddConditionGroups it lacks and loses the
        /// RemoveConditionGroups it has, with each change written to the mapping table at once. Its
        /// assignment string is then rebuilt, and both lists refresh so counts and filters follow.
        /// </summary>
        private void ChangeGroups_Click(object sender, RoutedEventArgs e)
        {
            if (SelConditions.Count == 0)
            {
                // Stops before the dialog opens, so nothing is written when the selection is
                // empty.
                MessageBox.Show("Please select at least one condition statement.", "X-RAY", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return;
            }

            ChangeConditionGroup cgController = new ChangeConditionGroup(AllConditionGroups);
            if (cgController.ShowDialog() == true)
            {
                // Group mappings are written per condition and per group, each as its own call.
                foreach (Condition cnd in SelConditions)
                {
                    // Ensure ConditionGroups is instantiated
                    if (string.IsNullOrWhiteSpace(cnd.ConditionGroupAssignment))
                    {
                        // An empty or whitespace ConditionGroupAssignment is taken to mean no
                        // groups, so a fresh empty collection replaces whatever the condition
                        // held.
                        cnd.ConditionGroups = new ObservableCollection<Business.ConditionGroup>();
                    }

                    // Add new group mappings
                    foreach (Business.ConditionGroup acg in cgController.AddConditionGroups)
                    {
                        // The Id check keeps a group from being mapped twice to the same
                        // condition.
                        var sameGroups = cnd.ConditionGroups.Where(tmpcg => tmpcg.Id == acg.Id);
                        if (sameGroups.Count() == 0)
                        {
                            cnd.ConditionGroups.Add(acg);
                            QuaveVex.Revit.XRAY.DataAccess.ConditionGroupsManager.MapConditionToConditionGroup(cnd.Id, acg.Id);
                        }
                    }

                    // Remove unwanted mappings
                    foreach (Business.ConditionGroup grm in cgController.RemoveConditionGroups)
                    {
                        // The break is needed: removing from the collection being enumerated makes
                        // the next step of the foreach throw, and one removal per group Id is
                        // enough.
                        foreach (Business.ConditionGroup cnm in cnd.ConditionGroups)
                        {
                            if (cnm.Id == grm.Id)
                            {
                                cnd.ConditionGroups.Remove(cnm);
                                QuaveVex.Revit.XRAY.DataAccess.ConditionGroupsManager.UnmapConditionToConditionGroup(cnd.Id, grm.Id);
                                break;
                            }
                        }
                    }

                    // Update conditionGroup string
                    cnd.UpdateConditionGroupAssignment();
                }

                // Groups refresh first for their counts, then conditions, since the new membership
                // may keep or drop rows.
                RefreshConditionGroups();
                RefreshConditions();
            }
        }

        /// <summary>
        /// Raises the ConditionFromElement request.
        /// </summary>
        private void ConditionFromElement_Click(object sender, RoutedEventArgs e)
        {
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.ConditionFromElement;
            m_ExEvent.Raise();
        }
        /// <summary>
        /// Raises the ConditionsFromModel request.
        /// </summary>
        private void ConditionsFromModel_Click(object sender, RoutedEventArgs e)
        {
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.ConditionsFromModel;
            m_ExEvent.Raise();
        }

        /// <summary>
        /// Replaces the whole Conditions table with the rows of the workbook's Conditions sheet.
        /// Cells are read by header text, so the sheet needs the column names used in the INSERT
        /// below, with Conditions_Description feeding Conditions_Desc, plus ScanningOptions_Ids.
        /// These are the headers ExportPlaybook_Click writes. RefreshConditions runs at the end
        /// whether or not a file was chosen.
        /// </summary>
        private void ImportPlaybook_Click(object sender, EventArgs e)
        {
            Form.OpenFileDialog fop = new Form.OpenFileDialog();
            fop.Filter = "XML files (*.xls, *.xlsx)|*.xls; *.xlsx";
            if (fop.ShowDialog() == Form.DialogResult.OK)
            {
                // Verify the selected file extension
                if (!string.Equals(Path.GetExtension(fop.FileName), ".xls", StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(Path.GetExtension(fop.FileName), ".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    // A typed file name can bypass the dialog filter, so the extension is checked
                    // again, ignoring case.
                    string errMsg = "The type of the selected file is not supported by this application. You must select an Excel file.";
                    MessageBox.Show(errMsg, "Invalid File Type", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                try
                {
                    string filePath = fop.FileName;

                    // The workbook is read from a read-only stream and both are disposed when the
                    // block ends.
                    using (FileStream stream = File.OpenRead(filePath))
                    {
                        using (XLWorkbook xlWorkbook = new XLWorkbook(stream))
                        {
                            // Store conditions Worksheet
                            IXLWorksheet xlConditions = xlWorkbook.Worksheet("Conditions");
                            // The header is the first used row, not necessarily row 1. The range
                            // runs from its first cell to the last used cell in the sheet, and
                            // AsTable turns the header cells into the field names that Field looks
                            // up.
                            IXLRow xlHeader = xlConditions.FirstRowUsed();
                            IXLRangeRow xlHeaders = xlHeader.RowUsed();
                            IXLRange xlCells = xlConditions.Range(xlConditions.Row(xlHeaders.RowNumber()).FirstCell().Address, xlConditions.LastCellUsed().Address).RangeUsed();
                            IXLTable xlTableConditions = xlCells.AsTable();
                            {
                                // An empty table deletes nothing, so rowsAffected is forced to 1
                                // to let the import go on. If a non-empty table's DeleteAll
                                // returns 0, the import stops with the permissions message.
                                // Example: 40 existing rows deleted gives 40 and the import runs.
                                int rowsAffected = 0;

                                if (ConditionsManager.GetConditions().Rows.Count > 0)
                                {
                                    rowsAffected = ConditionsManager.DeleteAll();
                                }
                                else
                                {
                                    rowsAffected = 1;
                                }

                                var lstInsertedConds = new List<Tuple<int, string>>();

                                if (rowsAffected > 0)
                                {
                                    // Each data row becomes one INSERT built as SQL text. Numbers
                                    // pass through ToSqlNumber and text goes inside quotes through
                                    // ReplaceApos, so a value such as it's appears in the literal
                                    // as it''s.
                                    foreach (IXLTableRow dataRow in xlTableConditions.DataRange.Rows())
                                    {
                                        // Create condition
                                        string strCondition = "INSERT INTO Conditions "
                                                            + "(Components_Id, Conditions_Value, Conditions_Name, Conditions_Desc, Conditions_Qty, Conditions_Unit, Conditions_ParameterName, Conditions_ParameterValue, Conditions_Active, Conditions_Round, Conditions_DescSrc) ";
                                        // A blank numeric cell becomes '' from ToSqlNumber and is
                                        // stored as empty text rather than a number.
                                        strCondition += "VALUES ("
                                                                + ToSqlNumber(dataRow.Field("Components_Id").GetString()) + ", '"
                                                                + ReplaceApos(dataRow.Field("Conditions_Value").GetString()) + "', '"
                                                                + ReplaceApos(dataRow.Field("Conditions_Name").GetString()) + "', '"
                                                                + ReplaceApos(dataRow.Field("Conditions_Description").GetString()) + "', '"
                                                                + ReplaceApos(dataRow.Field("Conditions_Qty").GetString()) + "', '"
                                                                + ReplaceApos(dataRow.Field("Conditions_Unit").GetString()) + "', '"
                                                                + ReplaceApos(dataRow.Field("Conditions_ParameterName").GetString()) + "', '"
                                                                + ReplaceApos(dataRow.Field("Conditions_ParameterValue").GetString()) + "',"
                                                                + ToSqlNumber(dataRow.Field("Conditions_Active").GetString()) + ", "
                                                                + ToSqlNumber(dataRow.Field("Conditions_Round").GetString()) + ", "
                                                                + ToSqlNumber(dataRow.Field("Conditions_DescSrc").GetString())
                                                                + "); SELECT last_insert_rowid()";

                                        // Return this inserted Id
                                        int condId = EasyData.InsertPrimaryReturn(strCondition);
                                        // The appended SELECT last_insert_rowid() makes the
                                        // statement return the new row's id, which links the
                                        // scanning options. Every id is kept so results of 0 or
                                        // less can be reported after the loop.
                                        lstInsertedConds.Add(new Tuple<int, string>(condId, strCondition));

                                        // Add Conditions_ScanningOptions
                                        foreach (string so in dataRow.Field("ScanningOptions_Ids").GetString().Split('|'))
                                        {
                                            // ScanningOptions_Ids is pipe-separated, and empty
                                            // parts and single spaces are skipped. Example: "3|7|"
                                            // splits into "3", "7" and "", which gives two mapping
                                            // rows for this condition.
                                            if (!String.IsNullOrEmpty(so) && so != " ")
                                            {
                                                string strCondSO = "INSERT INTO ConditionsToScanningOptions "
                                                                 + "(ScanningOptions_Id, Conditions_Id) VALUES ("
                                                                 + ToSqlNumber(so) + ", "
                                                                 + condId.ToString()
                                                                 + ")";

                                                EasyData.InsertPrimaryReturn(strCondSO);
                                            }
                                        }
                                    }

                                    // Failed rows are reported once for the whole file, and the
                                    // completion message follows either way.
                                    if (lstInsertedConds.Any(x => x.Item1 <= 0))
                                    {
                                        MessageBox.Show("Some conditions did not repopulate successfully to the X-Ray database. Please review Excel rows for correct format and missing information.", "Error");
                                    }

                                    MessageBox.Show("Import complete.", "X-RAY");
                                }
                                else
                                {
                                    // Reached only when a non-empty table reported no deleted
                                    // rows; nothing is inserted.
                                    MessageBox.Show("The Conditions table could not be cleared, in order to allow condition to be repopulated. Ensure the X-Ray database has the appropriate Windows file permissions assigned.", "Error");
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Every exception from opening, parsing or inserting ends here with one
                    // generic message, including a missing sheet or header.
                    MessageBox.Show("Unable to import playbook file. Be sure the file has been opened and saved.", "Error Importing X-RAY Playbook", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }

            // Runs even when the file dialog was cancelled, reloading the grid from the database.
            RefreshConditions();
        }
        /// <summary>
        /// Writes every condition, with its scanning option ids, to a timestamped .xlsx in a folder
        /// the user picks, using the layout ImportPlaybook_Click reads back. The timestamp is taken
        /// before the folder dialog opens, so it records when the button was pressed.
        /// </summary>
        private void ExportPlaybook_Click(object sender, EventArgs e)
        {
            DateTime dateTime = DateTime.Now;

            // Both tables are read in full before the folder dialog, so cancelling still costs the
            // two queries.
            DataTable dtConds = EasyData.FillTable("SELECT * FROM Conditions");
            DataTable tblCondScanOpts = EasyData.FillTable("SELECT * FROM ConditionsToScanningOptions");

            // A fixed order puts the id columns first; any other column of the table keeps its
            // relative order after the named ones and the appended ScanningOptions_Ids.
            dtConds.Columns["Conditions_Id"].SetOrdinal(0);
            dtConds.Columns["Components_Id"].SetOrdinal(1);
            dtConds.Columns["Conditions_Value"].SetOrdinal(2);
            dtConds.Columns["Conditions_Name"].SetOrdinal(3);
            dtConds.Columns["Conditions_Desc"].SetOrdinal(4);
            dtConds.Columns["Conditions_Qty"].SetOrdinal(5);
            dtConds.Columns["Conditions_Unit"].SetOrdinal(6);
            dtConds.Columns["Conditions_ParameterName"].SetOrdinal(7);
            dtConds.Columns["Conditions_ParameterValue"].SetOrdinal(8);
            dtConds.Columns["Conditions_Active"].SetOrdinal(9);
            dtConds.Columns["Conditions_Round"].SetOrdinal(10);
            dtConds.Columns["Conditions_DescSrc"].SetOrdinal(11);
            // Named to match the worksheet name that ImportPlaybook_Click looks up.
            dtConds.TableName = "Conditions";

            // Renamed to the header the import maps onto Conditions_Desc.
            dtConds.Columns["Conditions_Desc"].ColumnName = "Conditions_Description";
            dtConds.Columns.Add(new DataColumn("ScanningOptions_Ids"));
            dtConds.Columns["ScanningOptions_Ids"].SetOrdinal(12);


            // Appends each mapped id followed by a pipe, so a condition mapped to options 3 and 7
            // gets "3|7|" and one with no mapping keeps an empty cell. The import skips the empty
            // piece after the last pipe. Every condition row is compared with every mapping row.
            foreach (DataRow drCond in dtConds.Rows)
            {
                foreach (DataRow drCondScanOpt in tblCondScanOpts.Rows)
                {
                    if (drCond["Conditions_Id"].ToString() == drCondScanOpt["Conditions_Id"].ToString())
                    {
                        drCond["ScanningOptions_Ids"] = drCond["ScanningOptions_Ids"].ToString() + drCondScanOpt["ScanningOptions_Id"].ToString() + "|";
                    }
                }
            }

            // The DataSet wraps the single table because the Excel writer takes a whole DataSet.
            DataSet dataSet = new DataSet("Playbook");
            dataSet.Tables.Add(dtConds);

            string fileName = "";
            Form.FolderBrowserDialog fbd = new Form.FolderBrowserDialog();
            // Cancelling returns before any file is written.
            if (Form.DialogResult.Cancel == fbd.ShowDialog())
                return;
            // The name ends in a yyyy-MM-dd_H-mm-ss timestamp with an unpadded hour, so exports
            // made in different seconds get different files.
            fileName = fbd.SelectedPath;
            fileName += "\\XRAY-Conditions-Playbook-";
            fileName += dateTime.ToString("yyyy-MM-dd_H-mm-ss");
            fileName += ".xlsx";
            //Export the DataTable to a .xlsx file
            try
            {
                // Only InvalidCastException is handled below; any other exception from the writer
                // propagates to the caller.
                global::Business.Excel.CreateExcelFile.CreateExcelDocument(dataSet, fileName);

                string popupMessage = string.Format($"Playbook Created!\n\nIn order to import it into another database, you must open the file and edit it or save.\n\nDo you want to open it in Excel?");
                // Yes opens the new file at once; No leaves it on disk.
                if (MessageBox.Show(popupMessage, "XRAY Excel Export", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                    LaunchInDefaultXLSXApp(fileName);
            }
            catch (InvalidCastException SEx)
            {
                // An InvalidCastException whose Data is null is rethrown; any other is shown as a
                // message.
                if (SEx.Data == null)
                    throw;
                MessageBox.Show(SEx.Message, "Error");
            }
        }

        #region Convert Methods

        /// <summary>
        /// Doubles every apostrophe so the value can sit inside a single-quoted SQL literal. Null,
        /// DBNull and empty text all give an empty string. Example: it's becomes it''s.
        /// </summary>
        internal static string ReplaceApos(object value)
        {
            if (!Convert.IsDBNull(value) && value != null && value.ToString() != String.Empty)
            {
                return value.ToString().Replace("'", "''");
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Adds one extra apostrophe in front of text that already starts with one, so 'abc becomes
        /// ''abc. Other text is returned as is, and null, DBNull or empty give an empty string.
        /// </summary>
        internal static string CheckForFirstApos(object value)
        {
            if (!Convert.IsDBNull(value) && value != null && value.ToString() != String.Empty)
            {
                if (value.ToString().StartsWith("'"))
                    return "'" + value.ToString();
                else
                    return value.ToString();
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Turns a cell string into an SQL value. Text that parses as an invariant-culture number
        /// is returned trimmed and unquoted ("3.5" stays 3.5), true or false in any case becomes 1
        /// or 0, and anything else is quoted with apostrophes doubled ("abc" gives 'abc'). Null or
        /// blank gives '', an empty string literal.
        /// </summary>
        internal static string ToSqlNumber(string value)
        {
            string trimmed = value == null ? "" : value.Trim();
            double number;
            if (double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return trimmed;
            bool flag;
            if (bool.TryParse(trimmed, out flag))
                return flag ? "1" : "0";
            return "'" + ReplaceApos(trimmed) + "'";
        }

        #endregion

        /// <summary>
        /// With a file path, Process.Start opens the file with the program associated with its
        /// extension. Any failure, such as no associated program, is shown in a message instead of
        /// thrown.
        /// </summary>
        private void LaunchInDefaultXLSXApp(string fileName)
        {
            try
            {
                Process.Start(fileName);
            }
            catch (Exception SEx)
            {
                MessageBox.Show(SEx.Message, "Error");
            }
        }

        #region Command Framework
        /// <summary>
        /// Each read builds a new RelayCommand over the same two methods. CanExecute re-reads
        /// SearchValue, so clearing is offered only while there is search text.
        /// </summary>
        public ICommand ClearFilterCommand
        {
            get
            {
                return new RelayCommand(this.ClearFilterCommand_Execute, this.ClearFilterCommand_CanExecute);
            }
        }

        private bool ClearFilterCommand_CanExecute(object obj)
        {
            if (string.IsNullOrEmpty(SearchValue))
            {
                return false;
            }
            return true;
        }

        private void ClearFilterCommand_Execute(object obj)
        {
            // Clearing the text only turns the search off; the grid keeps its rows until the next
            // refresh.
            SearchValue = "";
        }
        #endregion

        #region Command Framework
        /// <summary>
        /// Always enabled; raises the AddNewCondition request.
        /// </summary>
        public ICommand AddConditionCommand
        {
            get
            {
                return new RelayCommand(this.AddConditionCommand_Execute, this.AddConditionCommand_CanExecute);
            }
        }

        private bool AddConditionCommand_CanExecute(object obj)
        {
            return true;
        }

        private void AddConditionCommand_Execute(object obj)
        {
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.AddNewCondition;
            m_ExEvent.Raise();
        }
        #endregion

        #region Command Framework
        public ICommand EditConditionCommand
        {
            get
            {
                return new RelayCommand(this.EditConditionCommand_Execute, this.EditConditionCommand_CanExecute);
            }
        }

        /// <summary>
        /// Enabled only with exactly one selected condition; SelConditions is never null because
        /// the constructor creates it.
        /// </summary>
        private bool EditConditionCommand_CanExecute(object obj)
        {
            if (SelConditions.Count == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shares EditSelectedCondition with the double-click handler.
        /// </summary>
        private void EditConditionCommand_Execute(object obj)
        {
            EditSelectedCondition();
        }
        #endregion

        #region Command Framework
        public ICommand EditConditionWithReferenceCommand
        {
            get
            {
                return new RelayCommand(this.EditConditionWithReferenceCommand_Execute, this.EditConditionWithReferenceCommand_CanExecute);
            }
        }

        /// <summary>
        /// Same single-selection rule as the edit command.
        /// </summary>
        private bool EditConditionWithReferenceCommand_CanExecute(object obj)
        {
            if (SelConditions.Count == 1)
            {
                return true;
            }
            return false;
        }

        private void EditConditionWithReferenceCommand_Execute(object obj)
        {
            EditSelectedConditionWithReference();
        }
        #endregion

        #region Command Framework
        /// <summary>
        /// Enabled while at least one condition is selected.
        /// </summary>
        public ICommand DeleteConditionCommand
        {
            get
            {
                return new RelayCommand(this.DeleteConditionCommand_Execute, this.DeleteConditionCommand_CanExecute);
            }
        }

        private bool DeleteConditionCommand_CanExecute(object obj)
        {
            if (SelConditions.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks for confirmation showing the count. For each selected condition it then removes the
        /// group mappings and, when UseRangeGroup is set, the range group mapping, before deleting
        /// all selected rows in one call. The group list refreshes so its counts drop.
        /// </summary>
        private void DeleteConditionCommand_Execute(object obj)
        {
            string popupMessage = string.Format("Delete (" + SelConditions.Count + ") Conditions?");
            if (MessageBox.Show(popupMessage, "X-RAY", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
                // Remove Mapped ConditionGroups
                foreach (Condition cnd in SelConditions)
                {
                    // Walks the condition's own ConditionGroups collection, so only groups loaded
                    // on the object are unmapped.
                    foreach(QuaveVex.Revit.XRAY.Business.ConditionGroup cg in cnd.ConditionGroups)
                    {
                        ConditionGroupsManager.UnmapConditionToConditionGroup(cnd.Id, cg.Id);
                    }

                    // Remove mapped RangeGroup
                    if (cnd.UseRangeGroup)
                        RangeGroupsManager.UnmapConditionToRangeGroup(cnd.Id);
                }

                // Remove Conditions
                QuaveVex.Revit.XRAY.DataAccess.ConditionsManager.DeleteConditions(SelConditions.ToList());

                // Refresh UI
                RefreshConditionGroups();
                // Conditions refresh after groups so removed rows leave the grid.
                RefreshConditions();
            }
        }
        #endregion

        #region Command Framework
        public ICommand DuplicateConditionCommand
        {
            get
            {
                return new RelayCommand(this.DuplicateConditionCommand_Execute, this.DuplicateConditionCommand_CanExecute);
            }
        }

        /// <summary>
        /// Enabled while at least one condition is selected.
        /// </summary>
        private bool DuplicateConditionCommand_CanExecute(object obj)
        {
            if (SelConditions.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each selected condition: copy it with " (Duplicate)" appended to Value, set
        /// UseGrossArea by whether the source has a scanning option named Report Gross Area, store
        /// the copy with Create, then add the mappings that need its new Id. The copies go into
        /// Conditions without a refresh and then become the grid selection.
        /// </summary>
        private void DuplicateConditionCommand_Execute(object obj)
        {
            List<Condition> lstNewConds = new List<Condition>();
            // Duplicate Conditions
            foreach (Condition cnd in SelConditions)
            {
                // Create copy of condition
                Condition newCnd = new Condition(cnd);
                // Only Value is changed; every other field comes from the copy constructor.
                newCnd.Value = cnd.Value + " (Duplicate)";

                DataTable dtScanningOptions = ScanningOptionsManager.GetAllScanningOptionsForCondition(cnd.Id);
                if (dtScanningOptions.Rows.Count > 0)
                {
                    // The match is on the option's name, compared exactly.
                    var results = dtScanningOptions.AsEnumerable().Where(row => row["ScanningOptions_Name"].ToString() == "Report Gross Area");
                    // CopyToDataTable throws on an empty sequence, which is why the empty case
                    // becomes null first.
                    DataTable dtFiltered = results.Count() == 0 ? null : results.CopyToDataTable();

                    if (dtFiltered != null && dtFiltered.Rows.Count > 0)
                    {
                        newCnd.UseGrossArea = true;
                    }
                    else
                    {
                        newCnd.UseGrossArea = false;
                    }
                }
                else
                {
                    newCnd.UseGrossArea = false;
                }

                // Create returns the new row's Id, and every mapping below depends on it.
                newCnd.Id = newCnd.Create();
               
                // Create new Mapping if GA is Checked
                if (newCnd.UseGrossArea)
                {
                    // Maps the copy to scanning option 1 and reports a failure when the call
                    // returns 0 or less; the copy is kept either way.
                    if (!(ScanningOptionsManager.MapConditionToScanningOption(1, newCnd.Id) > 0))
                    {
                        MessageBox.Show("The scanning parameter could not be changed for this condition.", "Error");
                    }
                }

                // Copy group mappings
                foreach (QuaveVex.Revit.XRAY.Business.ConditionGroup cg in newCnd.ConditionGroups)
                {
                    // Group mappings are read from the copy's ConditionGroups, which came from the
                    // source through the copy constructor.
                    ConditionGroupsManager.MapConditionToConditionGroup(newCnd.Id, cg.Id);
                }
                // The copy goes in at the grid's current SelectedIndex, or at the top when nothing
                // is selected.
                if (dgConditions.SelectedIndex > -1)
                    Conditions.Insert(dgConditions.SelectedIndex, newCnd);
                else
                    Conditions.Insert(0, newCnd);

                // Map to the Range Group
                if (cnd.UseRangeGroup)
                {
                    newCnd.UseRangeGroup = true;
                    int tmpRangeGroupId = RangeGroupsManager.GetMappedRangeGroupByConditionId(cnd.Id);
                    // A range group id of 0 is treated as none, so nothing is mapped.
                    if (tmpRangeGroupId != 0)
                        RangeGroupsManager.MapConditionToRangeGroup(newCnd.Id, tmpRangeGroupId);
                }
                lstNewConds.Add(newCnd);
            }
            // Replacing the selection triggers dgConditions_SelectionChanged, which rebuilds
            // SelConditions from the copies and clears the product lists.
            dgConditions.SelectedItems.Clear();
            foreach (Condition condition in lstNewConds)
            {
                dgConditions.SelectedItems.Add(condition);
            }
            dgConditions.Focus();
        }
        #endregion

        #region Command Framework
        public ICommand FindReplaceConditionCommand
        {
            get
            {
                return new RelayCommand(this.FindReplaceConditionCommand_Execute, this.FindReplaceConditionCommand_CanExecute);
            }
        }

        /// <summary>
        /// Enabled while at least one condition is selected.
        /// </summary>
        private bool FindReplaceConditionCommand_CanExecute(object obj)
        {
            if (SelConditions.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Applies the dialog's find and replace to the chosen field of every selected condition,
        /// then saves each one. String.Replace is ordinal and case-sensitive and replaces every
        /// occurrence: find "Wall", replace "Partition" turns "Wall - Wall" into "Partition -
        /// Partition" but leaves "wall". A field name not listed changes nothing, and the grid is
        /// not refreshed.
        /// </summary>
        private void FindReplaceConditionCommand_Execute(object obj)
        {
            FindReplaceCondition vFindReplace = new FindReplaceCondition();
            if (vFindReplace.ShowDialog() == true)
            {
                foreach (Condition cnd in SelConditions)
                {
                    // The field is compared by its Conditions column name, the same names
                    // SearchFields uses.
                    if (vFindReplace.SelSearchField.FieldName == "Conditions_Value")
                    {
                        cnd.Value = cnd.Value.Replace(vFindReplace.FindValue, vFindReplace.ReplaceValue);
                        cnd.Save();
                    }
                    else if (vFindReplace.SelSearchField.FieldName == "Conditions_Name")
                    {
                        cnd.Name = cnd.Name.Replace(vFindReplace.FindValue, vFindReplace.ReplaceValue);
                        cnd.Save();
                    }
                    else if (vFindReplace.SelSearchField.FieldName == "Conditions_Desc")
                    {
                        cnd.Desc = cnd.Desc.Replace(vFindReplace.FindValue, vFindReplace.ReplaceValue);
                        cnd.Save();
                    }
                    else if (vFindReplace.SelSearchField.FieldName == "Conditions_Qty")
                    {
                        cnd.Quantity = cnd.Quantity.Replace(vFindReplace.FindValue, vFindReplace.ReplaceValue);
                        cnd.Save();
                    }
                    else if (vFindReplace.SelSearchField.FieldName == "Conditions_Unit")
                    {
                        cnd.Unit = cnd.Unit.Replace(vFindReplace.FindValue, vFindReplace.ReplaceValue);
                        cnd.Save();
                    }
                    else if (vFindReplace.SelSearchField.FieldName == "Conditions_ParameterName")
                    {
                        cnd.ParameterName = cnd.ParameterName.Replace(vFindReplace.FindValue, vFindReplace.ReplaceValue);
                        cnd.Save();
                    }
                    else if (vFindReplace.SelSearchField.FieldName == "Conditions_ParameterValue")
                    {
                        cnd.ParameterValue = cnd.ParameterValue.Replace(vFindReplace.FindValue, vFindReplace.ReplaceValue);
                        cnd.Save();
                    }
                }
            }
        }
        #endregion

        #region Command Framework

        public ICommand PreviewConditionCommand
        {
            get
            {
                return new RelayCommand(this.PreviewConditionCommand_Execute, this.PreviewConditionCommand_CanExecute);
            }
        }

        /// <summary>
        /// Always enabled, whatever the current selection.
        /// </summary>
        private bool PreviewConditionCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Raises the RefreshConditionProducts request.
        /// </summary>
        private void PreviewConditionCommand_Execute(object obj)
        {
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.RefreshConditionProducts;
            m_ExEvent.Raise();
        }

        #endregion

        #region Command Framework

        public ICommand SelectObjectsCommand
        {
            get
            {
                return new RelayCommand(this.SelectObjectsCommand_Execute, this.SelectObjectsCommand_CanExecute);
            }
        }

        /// <summary>
        /// Enabled only while some products are selected in dgProducts.
        /// </summary>
        private bool SelectObjectsCommand_CanExecute(object obj)
        {
            if (SelProducts.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raises the SelectElements request.
        /// </summary>
        private void SelectObjectsCommand_Execute(object obj)
        {
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.SelectElements;
            m_ExEvent.Raise();
        }

        #endregion

        #region Command Framework

        public ICommand IsolateObjectsCommand
        {
            get
            {
                return new RelayCommand(this.IsolateObjectsCommand_Execute, this.IsolateObjectsCommand_CanExecute);
            }
        }

        /// <summary>
        /// Same rule as the select command: at least one selected product.
        /// </summary>
        private bool IsolateObjectsCommand_CanExecute(object obj)
        {
            if (SelProducts.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raises the IsolateElements request; ResetIsolate_Click sends the request that resets it.
        /// </summary>
        private void IsolateObjectsCommand_Execute(object obj)
        {
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = ConditionBrowserRequest.IsolateElements;
            m_ExEvent.Raise();
        }

        #endregion
    }
}
