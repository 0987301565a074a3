using System;
using System.Data;
using QuaveVex.Revit.XRAY.DataAccess;

namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// A named group of conditions (table ConditionGroups). Every ConditionGroup() shares the Id -1,
    /// which stands for "no group" (the "Unassigned" entry).
    /// </summary>
    public class ConditionGroup : ObjectBase
    {
        //Private Members
        private int _id = -1;
        private string _name = "";
        private string _alternateName = "";
        private bool _isChecked = true;
        private int _conditionCount = 0;

        #region Getters & Setters
        public int Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        /// <summary>The stored name, or AlternateName when there is none.</summary>
        public string Name { get { return string.IsNullOrEmpty(_name) ? _alternateName : _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        public string AlternateName { get { return _alternateName; } set { _alternateName = value; RaisePropertyChanged("AlternateName"); RaisePropertyChanged("Name"); } }
        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; RaisePropertyChanged("IsChecked"); } }
        public int ConditionCount { get { return _conditionCount; } set { _conditionCount = value; RaisePropertyChanged("ConditionCount"); } }
        #endregion Getters & Setters

        #region Constructors
        public ConditionGroup() { }
        public ConditionGroup(DataRow dr)
        {
            _id = Convert.ToInt32(dr["ConditionGroups_Id"]);
            _name = Convert.ToString(dr["ConditionGroups_Name"]);
        }
        #endregion Constructors

        #region Save, Create, Delete
        public bool Save() { return ConditionGroupsManager.UpdateConditionGroup(_id, _name) > 0; }
        /// <summary>Returns the number of rows inserted; Id stays as it is.</summary>
        public int Create() { return ConditionGroupsManager.InsertConditionGroup(_name); }
        public bool Delete() { return ConditionGroupsManager.DeleteConditionGroup(_id) > 0; }
        #endregion Save, Create, Delete
    }
}
