using Autodesk.Revit.DB;
using QuaveVex.Revit.XRAY.Business.Model;
using QuaveVex.Revit.XRAY.DataAccess;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits a copy of a condition, ModifiedCondition; the caller stores it (Create or Save) when
    /// the dialog returns true. The range group and the "Report Gross Area" option are mappings
    /// of the condition's Id, so the dialog writes them itself: on OK for a stored condition, and
    /// for a new one as soon as the caller gives it the Id that Create returned.
    /// </summary>
    public partial class EditCondition : Window
    {
        private const string GrossAreaOption = "Report Gross Area";

        private Element refElement;

        public Business.Condition ModifiedCondition { get; set; }
        public ElementType SelElementType { get; set; }
        public ObservableCollection<Material> SelElementMaterials { get; set; }
        public Document doc;

        public ObservableCollection<Business.Component> Components { get; set; }
        public Business.Component SelComponent { get; set; }
        public ObservableCollection<string> Formulas { get; set; }
        public ObservableCollection<string> Units { get; set; }
        public ObservableCollection<Business.RangeGroup> RangeGroups { get; set; }
        public Business.RangeGroup SelRangeGroup { get; set; }
        public ObservableCollection<EnumModel> RoundingValues { get; set; }

        public bool IsActive
        {
            get { return ModifiedCondition.Active == 1; }
            set { ModifiedCondition.Active = value ? 1 : 0; }
        }

        public EditCondition(Business.Condition condition, Element elem)
        {
            InitializeComponent();

            ModifiedCondition = new Business.Condition(condition);
            refElement = elem;

            // Categories
            Components = new ObservableCollection<Business.Component>(ComponentsManager.GetComponents().Rows.Cast<DataRow>()
                .Select(dr => new Business.Component(dr)).OrderBy(cmp => cmp.Name));
            if (ModifiedCondition.Component != null)
                SelComponent = Components.FirstOrDefault(cmp => cmp.Id == ModifiedCondition.Component.Id);

            // Quantity formulas
            Formulas = new ObservableCollection<string>(ConditionFormulasManager.GetAll().Rows.Cast<DataRow>()
                .Select(dr => new Business.Formula(dr).Value).OrderBy(f => f));

            // Units, from the units file; without one the unit is typed in.
            Units = new ObservableCollection<string>();
            try
            {
                Units = new ObservableCollection<string>(Business.Unit.Read().units.Select(u => u.Value).Distinct().OrderBy(u => u));
            }
            catch (Exception) { }

            // Rounding: 0 leaves it to the category; 1 rounds up to a whole number, N rounds to
            // N-1 decimals (ElementCollector.SumProducts).
            RoundingValues = new ObservableCollection<EnumModel>();
            RoundingValues.Add(new EnumModel("No Condition Rounding", 0));
            RoundingValues.Add(new EnumModel("1", 1));
            RoundingValues.Add(new EnumModel(".1", 2));
            RoundingValues.Add(new EnumModel(".01", 3));
            RoundingValues.Add(new EnumModel(".001", 4));

            // Range groups and the gross area option of a stored condition
            RangeGroups = new ObservableCollection<Business.RangeGroup>(RangeGroupsManager.GetAll().Rows.Cast<DataRow>()
                .Select(dr => new Business.RangeGroup(dr)).OrderBy(rg => rg.Name));
            if (ModifiedCondition.Id > 0)
            {
                int rangeGroupId = RangeGroupsManager.GetMappedRangeGroupByConditionId(ModifiedCondition.Id);
                SelRangeGroup = RangeGroups.FirstOrDefault(rg => rg.Id == rangeGroupId);
                ModifiedCondition.UseGrossArea = ScanningOptionsManager.GetAllScanningOptionsForCondition(ModifiedCondition.Id).Rows.Cast<DataRow>()
                    .Any(dr => Convert.ToString(dr["ScanningOptions_Name"]) == GrossAreaOption);
            }

            DataContext = this;
        }

        /// <summary>
        /// The reference element's type and materials are set after the constructor, so the
        /// conditions they offer are listed once the window loads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> references = new List<string>();
            if (SelElementType != null)
                references.Add("Type = " + SelElementType.Name);
            else if (refElement != null)
                references.Add("Type = " + refElement.Name);
            if (SelElementMaterials != null)
                references.AddRange(SelElementMaterials.Where(mat => mat != null).Select(mat => "Material = " + mat.Name));
            cbReference.ItemsSource = references;
            cbReference.IsEnabled = references.Count > 0;
        }

        private void Reference_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbReference.SelectedItem != null)
                ModifiedCondition.Value = cbReference.SelectedItem.ToString();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (SelComponent == null)
            {
                MessageBox.Show("Please select a category.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (ModifiedCondition.UseRangeGroup && SelRangeGroup == null)
            {
                MessageBox.Show("Please select a range group.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            ModifiedCondition.Component = SelComponent;

            if (ModifiedCondition.Id > 0)
                SaveMappings();
            else
                ModifiedCondition.PropertyChanged += ModifiedCondition_PropertyChanged;

            DialogResult = true;
        }

        /// <summary>
        /// Callers store a new condition with "Id = Create()"; the mappings follow once that Id is
        /// set. A failed Create gives 0 and writes none.
        /// </summary>
        private void ModifiedCondition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Id" && ModifiedCondition.Id > 0)
            {
                ModifiedCondition.PropertyChanged -= ModifiedCondition_PropertyChanged;
                SaveMappings();
            }
        }

        private void SaveMappings()
        {
            RangeGroupsManager.UnmapConditionToRangeGroup(ModifiedCondition.Id);
            if (ModifiedCondition.UseRangeGroup)
                RangeGroupsManager.MapConditionToRangeGroup(ModifiedCondition.Id, SelRangeGroup.Id);

            int grossAreaId = ScanningOptionsManager.GetScanningOptionsId(GrossAreaOption);
            ScanningOptionsManager.UnmapConditionToScanningOption(grossAreaId, ModifiedCondition.Id);
            if (ModifiedCondition.UseGrossArea)
                ScanningOptionsManager.MapConditionToScanningOption(grossAreaId, ModifiedCondition.Id);
        }
    }
}
