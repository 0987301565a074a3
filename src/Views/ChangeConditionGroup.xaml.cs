using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Picks the condition groups to add to and to remove from the selected conditions. The
    /// groups' own IsChecked is left alone, since the browser's group filter uses it.
    /// </summary>
    public partial class ChangeConditionGroup : Window
    {
        public ObservableCollection<Business.ConditionGroup> AllConditionGroups { get; set; }
        public IEnumerable<Business.ConditionGroup> AddConditionGroups { get; set; }
        public IEnumerable<Business.ConditionGroup> RemoveConditionGroups { get; set; }

        public ChangeConditionGroup(ObservableCollection<Business.ConditionGroup> allGroups)
        {
            InitializeComponent();
            AllConditionGroups = new ObservableCollection<Business.ConditionGroup>(allGroups.OrderBy(cg => cg.Name));
            AddConditionGroups = new List<Business.ConditionGroup>();
            RemoveConditionGroups = new List<Business.ConditionGroup>();
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            AddConditionGroups = lbAddGroups.SelectedItems.Cast<Business.ConditionGroup>().ToList();
            RemoveConditionGroups = lbRemoveGroups.SelectedItems.Cast<Business.ConditionGroup>().ToList();
            DialogResult = true;
        }
    }
}
