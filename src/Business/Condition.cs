/*
 * Business object for one condition: it is loaded from a joined Conditions row or copied from
 * another Condition, and it is written back through ConditionsManager. Loading from a row also
 * queries ConditionGroupsManager and RangeGroupsManager with the condition's Id, so building a
 * list of conditions costs two extra lookups per row. Component is never read from the row, yet
 * Save and Create read Component.Id, so the caller must set Component before either call or it
 * throws. Neither Save nor Create writes the groups, UseGrossArea or UseRangeGroup.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using QuaveVex.Revit.XRAY.DataAccess;

namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// One scanning rule with its key measure, description and quantity (table Conditions).
    /// Loaded from a Conditions row joined to Components; the Component itself is set by the caller.
    /// </summary>
    public class Condition : ObjectBase
    {
        //Private Members
        private int _id = -1;
        /// <summary>
        /// Null until a caller assigns it; the copy constructor shares the same Component object
        /// rather than cloning it.
        /// </summary>
        private Component _component;
        private int _active = 0;
        private string _value = "";
        private string _name = "";
        private string _desc = "";
        /// <summary>
        /// Holds a ConditionalDescriptionParameters value as an int: 0 KeyMap, 1 TypeParameter, 2
        /// TypeComment.
        /// </summary>
        private int _descSrc = 0;
        private string _quantity = "";
        private string _unit = "";
        private int _round = 0;
        private string _parameterName = "";
        private string _parameterValue = "";
        private int _sortOrder = 0;
        private bool _useGrossArea = false;
        /// <summary>
        /// Worked out on load from RangeGroupsManager and never saved, so changing it does not
        /// change the stored range group mapping.
        /// </summary>
        private bool _useRangeGroup = false;
        private ObservableCollection<ConditionGroup> _conditionGroups = new ObservableCollection<ConditionGroup>();
        private string _conditionGroupAssignment = "";

        #region Getters & Setters
        public int Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        public Component Component { get { return _component; } set { _component = value; RaisePropertyChanged("Component"); } }
        /// <summary>1 active, 0 inactive.</summary>
        public int Active { get { return _active; } set { _active = value; RaisePropertyChanged("Active"); } }
        /// <summary>The rule text, e.g. "Type = Basic Wall".</summary>
        public string Value { get { return _value; } set { _value = value; RaisePropertyChanged("Value"); } }
        /// <summary>The key measure id.</summary>
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        public string Desc { get { return _desc; } set { _desc = value; RaisePropertyChanged("Desc"); } }
        public int DescSrc { get { return _descSrc; } set { _descSrc = value; RaisePropertyChanged("DescSrc"); } }
        public string Quantity { get { return _quantity; } set { _quantity = value; RaisePropertyChanged("Quantity"); } }
        public string Unit { get { return _unit; } set { _unit = value; RaisePropertyChanged("Unit"); } }
        public int Round { get { return _round; } set { _round = value; RaisePropertyChanged("Round"); } }
        public string ParameterName { get { return _parameterName; } set { _parameterName = value; RaisePropertyChanged("ParameterName"); } }
        public string ParameterValue { get { return _parameterValue; } set { _parameterValue = value; RaisePropertyChanged("ParameterValue"); } }
        public int SortOrder { get { return _sortOrder; } set { _sortOrder = value; RaisePropertyChanged("SortOrder"); } }
        /// <summary>Set by the callers from the "Report Gross Area" scanning option.</summary>
        public bool UseGrossArea { get { return _useGrossArea; } set { _useGrossArea = value; RaisePropertyChanged("UseGrossArea"); } }
        public bool UseRangeGroup { get { return _useRangeGroup; } set { _useRangeGroup = value; RaisePropertyChanged("UseRangeGroup"); } }
        public ObservableCollection<ConditionGroup> ConditionGroups { get { return _conditionGroups; } set { _conditionGroups = value; RaisePropertyChanged("ConditionGroups"); } }
        /// <summary>The names of the condition's groups, "" when it has none.</summary>
        public string ConditionGroupAssignment { get { return _conditionGroupAssignment; } set { _conditionGroupAssignment = value; RaisePropertyChanged("ConditionGroupAssignment"); } }
        #endregion Getters & Setters

        #region Constructors
        public Condition() { }
        public Condition(Condition cnd) { _setData(cnd); }
        public Condition(DataRow dr) { _setData(dr); }
        #endregion Constructors

        #region Save, Create
        /// <summary>
        /// Updates by Id and returns true only when at least one row was reported changed; it
        /// throws if Component was never set.
        /// </summary>
        public bool Save()
        {
            return ConditionsManager.UpdateCondition(_id, _component.Id, _active, _value, _name, _desc, _descSrc, _quantity, _unit, _round, _parameterName, _parameterValue, _sortOrder) > 0;
        }
        /// <summary>
        /// Inserts the condition and returns its new Id (0 on failure).
        /// </summary>
        public int Create()
        {
            // Sets the field directly, so no Id change notification is raised; if the insert
            // fails, Id becomes 0 and is no longer the -1 of an unsaved condition.
            _id = ConditionsManager.InsertCondition(_component.Id, _active, _value, _name, _desc, _descSrc, _quantity, _unit, _round, _parameterName, _parameterValue, _sortOrder);
            return _id;
        }
        #endregion Save, Create

        #region Methods
        /// <summary>
        /// Rebuilds ConditionGroupAssignment from the stored groups in ConditionGroups.
        /// </summary>
        public void UpdateConditionGroupAssignment()
        {
            // Only groups with a positive Id are named, which leaves out the placeholder with Id
            // -1. For example, groups 3 "Framing" and 5 "Roof" together with the placeholder give
            // "Framing, Roof".
            ConditionGroupAssignment = string.Join(", ", _conditionGroups.Where(cg => cg.Id > 0).Select(cg => cg.Name));
        }
        /// <summary>
        /// Also loads the condition's groups and whether it is mapped to a range group. A condition
        /// with no group gets one group from ConditionGroup(), the one the "Unassigned" entries share.
        /// </summary>
        private void _setData(DataRow dr)
        {
            _id = Convert.ToInt32(dr["Conditions_Id"]);
            _active = Convert.ToInt32(dr["Conditions_Active"]);
            _value = Convert.ToString(dr["Conditions_Value"]);
            _name = Convert.ToString(dr["Conditions_Name"]);
            _desc = Convert.ToString(dr["Conditions_Desc"]);
            _descSrc = Convert.ToInt32(dr["Conditions_DescSrc"]);
            _quantity = Convert.ToString(dr["Conditions_Qty"]);
            _unit = Convert.ToString(dr["Conditions_Unit"]);
            _round = Convert.ToInt32(dr["Conditions_Round"]);
            _parameterName = Convert.ToString(dr["Conditions_ParameterName"]);
            _parameterValue = Convert.ToString(dr["Conditions_ParameterValue"]);
            _sortOrder = Convert.ToInt32(dr["Conditions_SortOrder"]);

            // Runs inside the DataRow constructor, so a failure in this lookup or in the range
            // group lookup below makes constructing the Condition throw.
            _conditionGroups = ConditionGroupsManager.GetAssignedConditionGroupsByConditionId(_id);
            // Built before the placeholder is added; an ungrouped condition gets "" here, and the
            // placeholder would be filtered out by its Id in any case.
            UpdateConditionGroupAssignment();
            // After this, Count is 1 for an ungrouped condition, so code that needs to know
            // whether a condition has stored groups must test for Id > 0 and not rely on Count.
            if (_conditionGroups.Count == 0) _conditionGroups.Add(new ConditionGroup());
            // Any mapped range group id above 0 marks the condition as using a range group; the id
            // itself is not kept.
            _useRangeGroup = RangeGroupsManager.GetMappedRangeGroupByConditionId(_id) > 0;
        }
        private void _setData(Condition cnd)
        {
            _id = cnd.Id;
            _component = cnd.Component;
            _active = cnd.Active;
            _value = cnd.Value;
            _name = cnd.Name;
            _desc = cnd.Desc;
            _descSrc = cnd.DescSrc;
            _quantity = cnd.Quantity;
            _unit = cnd.Unit;
            _round = cnd.Round;
            _parameterName = cnd.ParameterName;
            _parameterValue = cnd.ParameterValue;
            _sortOrder = cnd.SortOrder;
            _useGrossArea = cnd.UseGrossArea;
            _useRangeGroup = cnd.UseRangeGroup;
            // A new collection over the same ConditionGroup objects: adding or removing groups on
            // the copy leaves the source alone, but an edit to a group object shows in both.
            _conditionGroups = new ObservableCollection<ConditionGroup>(cnd.ConditionGroups);
            _conditionGroupAssignment = cnd.ConditionGroupAssignment;
        }
        #endregion Methods
    }
}
