/*
 * Reads, inserts, updates and deletes rows of the ConditionFormulas table by building SQL text and
 * handing it to Tools.EasyData; each method stands alone and no state is kept between calls.
 */
using System.Data;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    class ConditionFormulasManager
    {
        public static DataTable GetAll()
        {
            string sqlComm = "SELECT * FROM ConditionFormulas";
            return Tools.EasyData.FillTable(sqlComm);
        }
        public static DataTable GetFormulaById(int Id)
        {
            // The integer Id is appended to the SQL as is, so an Id with no matching row simply
            // makes the SELECT match nothing.
            string sqlComm = "SELECT * FROM ConditionFormulas WHERE ConditionFormulas_Id = " + Id.ToString();
            DataTable ConditionFormula = Tools.EasyData.FillTable(sqlComm);
            return ConditionFormula;
        }
        public static int InsertFormula(string Formula)
        {
            // The formula goes through Formatting.ReplaceApos before being wrapped in single
            // quotes. The batch ends with SELECT last_insert_rowid(), so SQLite's key for the new
            // row is the statement's last result, and the value returned is whatever
            // InsertPrimaryReturn gives back.
            string sqlComm = "INSERT INTO ConditionFormulas (ConditionFormulas_Formula) VALUES " + "('" + Helpers.Utils.Formatting.ReplaceApos(Formula) + "'); SELECT last_insert_rowid()";
            return Tools.EasyData.InsertPrimaryReturn(sqlComm);
        }
        public static int UpdateFormula(int Id, string Formula)
        {
            // Only the formula text changes; the row is picked by ConditionFormulas_Id.
            string sqlComm = "UPDATE ConditionFormulas SET ConditionFormulas_Formula = " + "'" + Helpers.Utils.Formatting.ReplaceApos(Formula) + "'" + " WHERE ConditionFormulas_Id = " + Id.ToString();
            return Tools.EasyData.Update(sqlComm);
        }
        public static int DeleteFormula(int Id)
        {
            string sqlComm = "DELETE FROM ConditionFormulas WHERE ConditionFormulas_Id = " + Id.ToString();
            return Tools.EasyData.Delete(sqlComm);
        }
    }
}
