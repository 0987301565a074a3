/*
 * Reads and writes ConditionTags rows, each a tag text with a format string, by building SQL and
 * passing it to EasyData. Tags can be looked up by id or by tag text. DeleteTag first removes the
 * tag's rows in ConditionTagParams through ConditionTagParamsManager and only then deletes the
 * tag.
 */
using System.Data;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    class ConditionTagsManager
    {
        public static DataTable GetAll()
        {
            string sqlComm = "SELECT * FROM ConditionTags";
            return EasyData.FillTable(sqlComm);
        }
        public static DataTable GetTagById(int Id)
        {
            string sqlComm = "SELECT * FROM ConditionTags WHERE ConditionTags_Id = " + Id.ToString();
            DataTable ConditionTag = EasyData.FillTable(sqlComm);
            return ConditionTag;
        }
        public static DataTable GetTagByName(string Tag)
        {
            // Returns every row with that tag text, so a repeated name gives several rows and an
            // unknown name gives none.
            string sqlComm = "SELECT * FROM ConditionTags Where ConditionTags_Tag = '" + Formatting.ReplaceApos(Tag)+ "'";
            return EasyData.FillTable(sqlComm);
        }
        public static int InsertTag(string Tag, string Format)
        {
            // Unlike InsertFormula, this insert does not ask for last_insert_rowid, so the result
            // is whatever EasyData.Insert returns.
            string sqlComm = "INSERT INTO ConditionTags (ConditionTags_Tag, ConditionTags_Format) VALUES " + "('" + Formatting.ReplaceApos(Tag) + "', '" + Formatting.ReplaceApos(Format) + "')";
            return EasyData.Insert(sqlComm);
        }
        public static int UpdateTag(int Id, string Tag, string Format)
        {
            string sqlComm = "UPDATE ConditionTags SET ConditionTags_Tag = " + "'" + Formatting.ReplaceApos(Tag) + "'" + ", ConditionTags_Format = '" + Formatting.ReplaceApos(Format) + "' WHERE ConditionTags_Id = " + Id.ToString();
            return EasyData.Update(sqlComm);
        }
        public static int DeleteTag(int Id)
        {
            // Child params are deleted one at a time by their own ids before the tag is deleted.
            // If a delete throws partway through, the params already removed stay gone and the tag
            // row remains.
            foreach (DataRow drParam in ConditionTagParamsManager.GetTagParamsByTagId(Id).Rows)
            {
                ConditionTagParamsManager.DeleteTagParam(System.Convert.ToInt32(drParam["ConditionTagParams_Id"]));
            }
            string sqlComm = "DELETE FROM ConditionTags WHERE ConditionTags_Id = " + Id.ToString();
            // The returned value comes from the tag delete alone, not from the param deletes
            // above.
            return EasyData.Delete(sqlComm);
        }
    }
}
