/*
 * Copies each stored setting into a bool property of the same name, then makes the window its own
 * DataContext so the XAML binds to those properties. Edits stay in the properties, and OK only
 * closes the dialog with a true result.
 */
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits the Condition Browser's column and list settings. The values are loaded from
    /// Properties.Settings; the browser reads them back and saves them when the dialog returns true.
    /// </summary>
    public partial class ConditionBrowserSettings : Window
    {
        // Columns
        public bool cndsShowActive { get; set; }
        public bool cndsShowCategory { get; set; }
        public bool cndsShowCondition { get; set; }
        public bool cndsShowKeyMeasureId { get; set; }
        public bool cndsShowDescription { get; set; }
        public bool cndsShowQuantity { get; set; }
        public bool cndsShowUnit { get; set; }
        public bool cndsShowParamValue { get; set; }
        public bool cndsShowGroup { get; set; }
        public bool cndsShowUseRangeGroup { get; set; }

        // Lists
        public bool ShowInactiveConditions { get; set; }
        public bool ShowEmptyCategories { get; set; }
        public bool ShowUnusedGroups { get; set; }

        public ConditionBrowserSettings()
        {
            InitializeComponent();

            // A new column or list option needs three things: a property, a copy here and a
            // setting of the same name.
            cndsShowActive = Properties.Settings.Default.cndsShowActive;
            cndsShowCategory = Properties.Settings.Default.cndsShowCategory;
            cndsShowCondition = Properties.Settings.Default.cndsShowCondition;
            cndsShowKeyMeasureId = Properties.Settings.Default.cndsShowKeyMeasureId;
            cndsShowDescription = Properties.Settings.Default.cndsShowDescription;
            cndsShowQuantity = Properties.Settings.Default.cndsShowQuantity;
            cndsShowUnit = Properties.Settings.Default.cndsShowUnit;
            cndsShowParamValue = Properties.Settings.Default.cndsShowParamValue;
            cndsShowGroup = Properties.Settings.Default.cndsShowGroup;
            cndsShowUseRangeGroup = Properties.Settings.Default.cndsShowUseRangeGroup;

            ShowInactiveConditions = Properties.Settings.Default.ShowInactiveConditions;
            ShowEmptyCategories = Properties.Settings.Default.ShowEmptyCategories;
            ShowUnusedGroups = Properties.Settings.Default.ShowUnusedGroups;

            // Set last because the properties raise no change notification, so bindings read their
            // values only when DataContext is set, and a value copied after this line would not
            // show.
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window opened with ShowDialog and makes that call
            // return true; nothing is written to Properties.Settings here.
            DialogResult = true;
        }
    }
}
