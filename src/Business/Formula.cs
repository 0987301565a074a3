/*
 * Business object for a stored quantity formula, loaded from a ConditionFormulas row and written
 * back through ConditionFormulasManager.
 */
using System;
using System.Data;
using QuaveVex.Revit.XRAY.DataAccess;

namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// A stored quantity formula offered when editing conditions (table ConditionFormulas).
    /// </summary>
    public class Formula : ObjectBase
    {
        //Private Members
        private int _id = -1;
        private string _value = "";

        #region Getters & Setters
        public int Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        public string Value { get { return _value; } set { _value = value; RaisePropertyChanged("Value"); } }
        #endregion Getters & Setters

        #region Constructors
        public Formula() { }
        public Formula(DataRow dr)
        {
            // Both columns must exist in the row; a DBNull id throws in Convert.ToInt32, and a
            // DBNull formula becomes an empty string.
            _id = Convert.ToInt32(dr["ConditionFormulas_Id"]);
            _value = Convert.ToString(dr["ConditionFormulas_Formula"]);
        }
        #endregion Constructors

        #region Save, Create, Delete
        public bool Save() { return ConditionFormulasManager.UpdateFormula(_id, _value) > 0; }
        /// <summary>Inserts the formula and sets Id to the new row's id.</summary>
        public int Create()
        {
            // Assigned through the Id property, so a change notification is raised here, unlike
            // Condition.Create, which sets its field silently; the same value is then returned.
            Id = ConditionFormulasManager.InsertFormula(_value);
            return _id;
        }
        /// <summary>
        /// Deletes by Id, so a formula that was never created or loaded still has Id -1.
        /// </summary>
        public bool Delete() { return ConditionFormulasManager.DeleteFormula(_id) > 0; }
        #endregion Save, Create, Delete
    }
}
