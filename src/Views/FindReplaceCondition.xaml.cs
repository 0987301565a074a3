/*
 * Offers seven Conditions columns for a find and replace, preselects the first, and exposes the
 * chosen field and both texts as bound properties. OK only closes the dialog with true, so the
 * caller reads the values.
 */
using QuaveVex.Revit.XRAY.Views.Helpers;
using System.Collections.ObjectModel;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Picks the condition field and the texts the browser replaces in the selected conditions.
    /// FieldName is the Conditions column the browser's replace code tests.
    /// </summary>
    public partial class FindReplaceCondition : Window
    {
        public ObservableCollection<SearchField> SearchFields { get; set; }
        public SearchField SelSearchField { get; set; }
        public string FindValue { get; set; } = "";
        public string ReplaceValue { get; set; } = "";

        public FindReplaceCondition()
        {
            InitializeComponent();

            SearchFields = new ObservableCollection<SearchField>();
            // The first argument is the column key the caller matches on; the second is the label
            // the combo box shows through ToString.
            SearchFields.Add(new SearchField("Conditions_Value", "Condition"));
            SearchFields.Add(new SearchField("Conditions_Name", "Key Measure ID"));
            SearchFields.Add(new SearchField("Conditions_Desc", "Description"));
            SearchFields.Add(new SearchField("Conditions_Qty", "Quantity"));
            SearchFields.Add(new SearchField("Conditions_Unit", "Unit"));
            SearchFields.Add(new SearchField("Conditions_ParameterName", "Param Name"));
            SearchFields.Add(new SearchField("Conditions_ParameterValue", "Level Param"));
            // Selecting the first entry here keeps SelSearchField non-null even if the user never
            // touches the combo box.
            SelSearchField = SearchFields[0];

            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
