/*
 * Stores pipeline aliases per component in PipelineAlias; each row keys Components_Id and a source
 * type (PipelineAlias_Type) to an alias and a description alias. It provides lookups by component
 * id, by component name (resolved via ComponentsManager.GetComponentId), and by component and type
 * together. Insert, update and delete work by PipelineAlias_Id. All calls run as SQL strings
 * through EasyData, with apostrophes doubled.
 */
using System.Data;
using QuaveVex.Revit.XRAY.DataAccess.Tools;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    public static class PipelineAliasManager
    {
        public static DataTable GetAll()
        {
            var sql = "SELECT * FROM PipelineAlias";
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        public static DataTable GetPipelineAliasesByComponentID(int compId)
        {
            var sql = "SELECT * FROM PipelineAlias WHERE Components_Id = " + compId;
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        /// <summary>
        /// Resolves the name to a Components_Id first, then runs the same query as
        /// GetPipelineAliasesByComponentID.
        /// </summary>
        public static DataTable GetPipelineAliasesByComponentName(string compName)
        {
            int compId = ComponentsManager.GetComponentId(compName);
            var sql = "SELECT * FROM PipelineAlias WHERE Components_Id = " + compId;
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        /// <summary>
        /// A null type becomes empty text before escaping, so the lookup searches for an empty
        /// PipelineAlias_Type rather than failing. FillInteger converts the all-column result to
        /// the returned int.
        /// </summary>
        public static int GetAliasIDByCompAndType(int comp, string type)
        {
            type = ReplaceSingleQuote(type ?? string.Empty);

            var sql = "SELECT * FROM PipelineAlias WHERE Components_Id = " + comp + " AND PipelineAlias_Type = '" + type +
                      "'";
            return EasyData.FillInteger(sql);
        }

        /// <summary>
        /// All three text fields are escaped before concatenation, and each must be non-null
        /// because ReplaceSingleQuote has no null branch. compId is embedded as a quoted literal.
        /// </summary>
        public static int InsertAlias(int compId, string type, string alias, string descAlias)
        {
            type = ReplaceSingleQuote(type);
            alias = ReplaceSingleQuote(alias);
            descAlias = ReplaceSingleQuote(descAlias);

            return EasyData.Insert(
                "INSERT INTO PipelineAlias " + "(Components_Id, " + "PipelineAlias_Type, " + "PipelineAlias_Alias, " +
                "PipelineAlias_DescriptionAlias) " + "VALUES " + "('" + compId + "', " + "'" + type + "', " + "'" + alias +
                "', " + "'" + descAlias + "')");
        }

        /// <summary>
        /// Overwrites the type, alias and description alias together for one row id.
        /// </summary>
        public static int UpdateAlias(int id, string type, string alias, string descAlias)
        {
            type = ReplaceSingleQuote(type);
            alias = ReplaceSingleQuote(alias);
            descAlias = ReplaceSingleQuote(descAlias);

            string sql = " UPDATE PipelineAlias SET";
            sql += " PipelineAlias_Type = '" + type + "',";
            sql += " PipelineAlias_Alias = '" + alias + "',";
            sql += " PipelineAlias_DescriptionAlias = '" + descAlias + "'";
            sql += " WHERE PipelineAlias_Id = " + id;
            return EasyData.Update(sql);
        }

        public static int DeleteAlias(int id)
        {
            return EasyData.Delete("DELETE FROM PipelineAlias WHERE PipelineAlias_Id = " + id);
        }

        static string ReplaceSingleQuote(string value)
        {
            return value.Replace("'", "''");
        }
    }
}
