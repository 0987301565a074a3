/*
 * View model for a category row, built either from a database row or as a copy of another
 * Component. The DataRow path fills only id, name, built-in category and rounding. It leaves the
 * rounding choices, the selected choice, the check state and the condition count at their
 * defaults, for callers to fill. The constructors write the fields directly, so building an object
 * raises no change notifications; only the setters do.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using QuaveVex.Revit.XRAY.Business.Model;

namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// A Revit category the conditions apply to (table Components). The row may be a plain
    /// Components row or one joined to Conditions or SwingAlias.
    /// </summary>
    public class Component : ObjectBase
    {
        //Private Members
        private int _id = -1;
        private string _name = "";
        private string _builtInCategory = "";
        private int _rounding = 0;
        /// <summary>
        /// Starts empty and nothing in this class fills it, so after a DataRow load the list is
        /// empty until a caller supplies the choices.
        /// </summary>
        private ObservableCollection<EnumModel> _roundingValues = new ObservableCollection<EnumModel>();
        private EnumModel _selRoundingValue;
        private bool _isChecked = true;
        /// <summary>
        /// Set only by callers; a DataRow load leaves it at 0, even when the row came from a join
        /// with Conditions.
        /// </summary>
        private int _conditionCount = 0;

        #region Getters & Setters
        public int Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        /// <summary>The category name (Components_Type), e.g. "Walls".</summary>
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        /// <summary>The BuiltInCategory name (Components_OST), e.g. "OST_Walls".</summary>
        public string BuiltInCategory { get { return _builtInCategory; } set { _builtInCategory = value; RaisePropertyChanged("BuiltInCategory"); } }
        public int Rounding { get { return _rounding; } set { _rounding = value; RaisePropertyChanged("Rounding"); } }
        public ObservableCollection<EnumModel> RoundingValues { get { return _roundingValues; } set { _roundingValues = value; RaisePropertyChanged("RoundingValues"); } }
        public EnumModel SelRoundingValue { get { return _selRoundingValue; } set { _selRoundingValue = value; RaisePropertyChanged("SelRoundingValue"); } }
        /// <summary>Checked by default, so a first list shows every category.</summary>
        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; RaisePropertyChanged("IsChecked"); } }
        public int ConditionCount { get { return _conditionCount; } set { _conditionCount = value; RaisePropertyChanged("ConditionCount"); } }
        #endregion Getters & Setters

        #region Constructors
        public Component() { }
        public Component(Component cmp) { _setData(cmp); }
        public Component(DataRow dr) { _setData(dr); }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Needs all four Components_ columns, whatever table the row was joined with. A missing
        /// column throws, a DBNull in Components_Id or Components_Round throws in Convert.ToInt32,
        /// and a DBNull in a text column becomes an empty string.
        /// </summary>
        private void _setData(DataRow dr)
        {
            _id = Convert.ToInt32(dr["Components_Id"]);
            _name = Convert.ToString(dr["Components_Type"]);
            _builtInCategory = Convert.ToString(dr["Components_OST"]);
            _rounding = Convert.ToInt32(dr["Components_Round"]);
        }
        private void _setData(Component cmp)
        {
            _id = cmp.Id;
            _name = cmp.Name;
            _builtInCategory = cmp.BuiltInCategory;
            _rounding = cmp.Rounding;
            // The copy gets a new collection, so adding a choice to it leaves the source's list
            // alone; the EnumModel items and the selected item are still the same objects in both.
            _roundingValues = new ObservableCollection<EnumModel>(cmp.RoundingValues);
            _selRoundingValue = cmp.SelRoundingValue;
            _isChecked = cmp.IsChecked;
            _conditionCount = cmp.ConditionCount;
        }
        #endregion Methods
    }
}
