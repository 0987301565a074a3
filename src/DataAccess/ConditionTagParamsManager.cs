/*
 * Reads and writes ConditionTagParams rows, each tied to a tag through ConditionTags_Id and
 * holding a parameter string and an order number. Every method builds one SQL statement and passes
 * it to EasyData. ConditionTagsManager.DeleteTag calls GetTagParamsByTagId and then DeleteTagParam
 * to remove a tag's params before the tag itself is deleted.
 */
using System.Data;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    class ConditionTagParamsManager
    {
        public static DataTable GetAll()
        {
            string sqlComm = "SELECT * FROM ConditionTagParams";
            return EasyData.FillTable(sqlComm);
        }
        public static DataTable GetTagParamsByTagId(int ConditionTags_Id)
        {
            // Returns every param row for one tag. The query has no ORDER BY, so rows are not
            // sorted by ConditionTagParams_Order.
            string sqlComm = "SELECT * FROM ConditionTagParams WHERE ConditionTags_Id = " + ConditionTags_Id.ToString();
            DataTable ConditionTag = EasyData.FillTable(sqlComm);
            return ConditionTag;
        }
        public static int InsertTagParam(int ConditionTag_Id, string Param, int Order)
        {
            // Order is stored as given, and nothing here checks for a repeated order within the
            // same tag.
            string sqlComm = "INSERT INTO ConditionTagParams (ConditionTags_Id, ConditionTagParams_Param, ConditionTagParams_Order) VALUES " + "(" + ConditionTag_Id.ToString() + ", '" + Formatting.ReplaceApos(Param) + "', " + Order.ToString() + ")";
            return EasyData.Insert(sqlComm);
        }
        public static int UpdateTagParam(int Id, int ConditionTags_Id, string Param, int Order)
        {
            // All three columns are rewritten, so passing a different ConditionTags_Id moves the
            // row to another tag.
            string sqlComm = "UPDATE ConditionTagParams SET ConditionTags_Id = " + ConditionTags_Id.ToString() + ", ConditionTagParams_Param = " + "'" + Formatting.ReplaceApos(Param) + "', ConditionTagParams_Order = " + Order.ToString() + " WHERE ConditionTagParams_Id = " + Id.ToString();
            return EasyData.Update(sqlComm);
        }
        public static int DeleteTagParam(int Id)
        {
            string sqlComm = "DELETE FROM ConditionTagParams WHERE ConditionTagParams_Id = " + Id.ToString();
            return EasyData.Delete(sqlComm);
        }
    }
}
