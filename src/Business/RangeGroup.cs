using System;
using System.Collections.ObjectModel;
using System.Data;
using QuaveVex.Revit.XRAY.DataAccess;

namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// A named set of ranges tested against one element parameter (table RangeGroups).
    /// </summary>
    public class RangeGroup : ObjectBase
    {
        //Private Members
        private int _id = -1;
        private string _name = "";
        private string _targetParam = "";
        private ObservableCollection<Range> _ranges = new ObservableCollection<Range>();
        private bool _isChecked = false;

        #region Getters & Setters
        public int Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        /// <summary>The element parameter the ranges are tested against.</summary>
        public string TargetParam { get { return _targetParam; } set { _targetParam = value; RaisePropertyChanged("TargetParam"); } }
        public ObservableCollection<Range> Ranges { get { return _ranges; } set { _ranges = value; RaisePropertyChanged("Ranges"); } }
        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; RaisePropertyChanged("IsChecked"); } }
        #endregion Getters & Setters

        /// <summary>
        /// Two groups with the same Id are the same group, so a list rebuilt from the database still
        /// holds the one selected before.
        /// </summary>
        public override bool Equals(object obj) { return obj is RangeGroup rg && rg.Id == _id; }
        public override int GetHashCode() { return _id; }

        #region Constructors
        public RangeGroup() { }
        public RangeGroup(DataRow dr)
        {
            _id = Convert.ToInt32(dr["RangeGroups_Id"]);
            _name = Convert.ToString(dr["RangeGroups_Name"]);
            _targetParam = Convert.ToString(dr["RangeGroups_TargetParameter"]);
        }
        #endregion Constructors

        #region Save, Create, Delete
        public bool Save() { return RangeGroupsManager.UpdateRangeGroup(_id, _name, _targetParam) > 0; }
        /// <summary>Inserts the group and sets Id to the new row's id (0 on failure).</summary>
        public int Create()
        {
            Id = RangeGroupsManager.InsertRangeGroup(_name, _targetParam);
            return _id;
        }
        /// <summary>Deletes the group and its ranges.</summary>
        public bool Delete() { return RangeGroupsManager.DeleteRangeGroup(_id) > 0; }
        #endregion Save, Create, Delete
    }

    /// <summary>
    /// One range of a range group (table Ranges). An EndValue of 0 means no upper bound, a
    /// StartValue of 0 no lower bound; the include flags are 1 for an inclusive bound.
    /// </summary>
    public class Range : ObjectBase
    {
        //Private Members
        private int _id = -1;
        private int _rangeGroupId = -1;
        private int _active = 1;
        private string _startValue = "";
        private string _endValue = "";
        private int _startInclude = 0;
        private int _endInclude = 0;
        private string _kmDisplayValue = "";
        private string _descriptionDisplayValue = "";

        #region Getters & Setters
        public int Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        public int RangeGroupId { get { return _rangeGroupId; } set { _rangeGroupId = value; RaisePropertyChanged("RangeGroupId"); } }
        public int Active { get { return _active; } set { _active = value; RaisePropertyChanged("Active"); } }
        public string StartValue { get { return _startValue; } set { _startValue = value; RaisePropertyChanged("StartValue"); } }
        public string EndValue { get { return _endValue; } set { _endValue = value; RaisePropertyChanged("EndValue"); } }
        public int StartInclude { get { return _startInclude; } set { _startInclude = value; RaisePropertyChanged("StartInclude"); } }
        public int EndInclude { get { return _endInclude; } set { _endInclude = value; RaisePropertyChanged("EndInclude"); } }
        /// <summary>Replaces "{RG}" in the key measure id when the range matches.</summary>
        public string KMDisplayValue { get { return _kmDisplayValue; } set { _kmDisplayValue = value; RaisePropertyChanged("KMDisplayValue"); } }
        /// <summary>Replaces "{RG}" in the description when the range matches.</summary>
        public string DescriptionDisplayValue { get { return _descriptionDisplayValue; } set { _descriptionDisplayValue = value; RaisePropertyChanged("DescriptionDisplayValue"); } }
        #endregion Getters & Setters

        #region Constructors
        public Range() { }
        public Range(Range r) { _setData(r); }
        public Range(DataRow dr) { _setData(dr); }
        #endregion Constructors

        #region Save, Create, Delete
        public bool Save() { return RangesManager.UpdateRange(_id, _active, _startValue, _endValue, _startInclude, _endInclude, _kmDisplayValue, _descriptionDisplayValue) > 0; }
        /// <summary>Inserts the range into its RangeGroupId and sets Id to the new row's id.</summary>
        public int Create()
        {
            Id = RangesManager.InsertRange(_rangeGroupId, _active, _startValue, _endValue, _startInclude, _endInclude, _kmDisplayValue, _descriptionDisplayValue);
            return _id;
        }
        public bool Delete() { return RangesManager.DeleteRange(_id) > 0; }
        #endregion Save, Create, Delete

        #region Methods
        private void _setData(DataRow dr)
        {
            _id = Convert.ToInt32(dr["Ranges_Id"]);
            _rangeGroupId = Convert.ToInt32(dr["RangeGroups_Id"]);
            _active = Convert.ToInt32(dr["Ranges_Active"]);
            _startValue = Convert.ToString(dr["Ranges_StartValue"]);
            _endValue = Convert.ToString(dr["Ranges_EndValue"]);
            _startInclude = Convert.ToInt32(dr["Ranges_StartInclude"]);
            _endInclude = Convert.ToInt32(dr["Ranges_EndInclude"]);
            _kmDisplayValue = Convert.ToString(dr["Ranges_KMDisplayValue"]);
            _descriptionDisplayValue = Convert.ToString(dr["Ranges_DescriptionDisplayValue"]);
        }
        private void _setData(Range r)
        {
            _id = r.Id;
            _rangeGroupId = r.RangeGroupId;
            _active = r.Active;
            _startValue = r.StartValue;
            _endValue = r.EndValue;
            _startInclude = r.StartInclude;
            _endInclude = r.EndInclude;
            _kmDisplayValue = r.KMDisplayValue;
            _descriptionDisplayValue = r.DescriptionDisplayValue;
        }
        #endregion Methods
    }
}
