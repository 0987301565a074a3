/*
 * Holds one ConditionTagParam row (its own Id, the owning condition tag's Id, a parameter text and
 * an order number) and raises a property-changed notification whenever a property setter runs. An
 * instance is filled from a DataRow, copied from another instance or set through its properties.
 * It is then written back through ConditionTagParamsManager: Create inserts it and keeps the
 * returned Id, while Save and Delete act on the stored Id. Save and Delete report success when the
 * manager returns a count above zero.
 */
using System;
using System.Data;
using QuaveVex.Revit.XRAY.DataAccess;
namespace QuaveVex.Revit.XRAY.Business
{
    public class ConditionTagParam : ObjectBase
    {
        //Private Members"
        private int _id = -1;
        private int _conditiontagid = -1;
        private string _param = "";
        private int _order = -1;

        #region Getters & Setters
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }
        public int ConditionTagId
        {
            get { return _conditiontagid; }
            set
            {
                _conditiontagid = value;
                RaisePropertyChanged("ConditionTagId");
            }
        }
        public string Param
        {
            get { return _param; }
            set
            {
                _param = value;
                RaisePropertyChanged("Param");
            }
        }
        public int Order
        {
            get { return _order; }
            set
            {
                _order = value;
                RaisePropertyChanged("Order");
            }
        }
        #endregion Getters & Setters

        #region Constructors
        public ConditionTagParam() { }
        public ConditionTagParam(ConditionTagParam ctp) { _setData(ctp); }
        public ConditionTagParam(DataRow dr) { _setData(dr); }
        #endregion Constructors

        #region Save, Delete
        /// <summary>
        /// Sends the current Id, so calling it before Create or loading from a row passes -1.
        /// </summary>
        public bool Save()
        {
            if (ConditionTagParamsManager.UpdateTagParam(_id, _conditiontagid, _param, _order) > 0)
            { return true; }
            else { return false; }
        }
        public int Create()
        {
            // The field is written directly rather than through the Id property, so no
            // PropertyChanged event for Id is raised here.
            _id = ConditionTagParamsManager.InsertTagParam(_conditiontagid, _param, _order);
            return _id;
        }
        public bool Delete()
        {
            if (ConditionTagParamsManager.DeleteTagParam(_id) > 0)
            { return true; }
            else { return false; }
        }
        #endregion Save, Delete

        #region Methods
        private void _setData(DataRow dr)
        {
            // Expects these four column names in the row; a DBNull in an integer column makes
            // Convert.ToInt32 throw InvalidCastException, while a DBNull in the text column
            // becomes an empty string.
            _id = Convert.ToInt32(dr["ConditionTagParams_Id"]);
            _conditiontagid = Convert.ToInt32(dr["ConditionTags_Id"]);
            _param = Convert.ToString(dr["ConditionTagParams_Param"]);
            _order = Convert.ToInt32(dr["ConditionTagParams_Order"]);
        }
        private void _setData(ConditionTagParam ctp)
        {
            // Copies the four values field by field, so building a copy raises no PropertyChanged
            // events.
            _id = ctp.Id;
            _conditiontagid = ctp.ConditionTagId;
            _param = ctp.Param;
            _order = ctp.Order;
        }

        #endregion Methods
    }


}
