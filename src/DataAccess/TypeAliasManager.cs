/*
 * Maps, per component, a source type name (TypeAlias_SourceType) to an alias in the TypeAlias
 * table. Rows are read for all components, by component id, or by component name resolved through
 * ComponentsManager.GetComponentId. A single row can also be looked up by component and source
 * type. Inserts, updates and deletes address TypeAlias_Id.
 */
using System.Data;
using QuaveVex.Revit.XRAY.DataAccess.Tools;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    public static class TypeAliasManager
    {
        public static DataTable GetAll()
        {
            var sql = "SELECT * FROM TypeAlias";
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        public static DataTable GetTypeAliasesByComponentID(int compId)
        {
            var sql = "SELECT * FROM TypeAlias WHERE Components_Id = " + compId;
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        /// <summary>
        /// Looks up the component id first, then runs the same query as
        /// GetTypeAliasesByComponentID.
        /// </summary>
        public static DataTable GetTypeAliasesByComponentName(string compName)
        {
            int compId = ComponentsManager.GetComponentId(compName);
            var sql = "SELECT * FROM TypeAlias WHERE Components_Id = " + compId;
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        /// <summary>
        /// A null source type is searched as empty text. FillInteger converts the all-column result
        /// into the returned int.
        /// </summary>
        public static int GetAliasIDByCompAndType(int comp, string type)
        {
            type = ReplaceSingleQuote(type ?? string.Empty);

            var sql = "SELECT * FROM TypeAlias WHERE Components_Id = " + comp + " AND TypeAlias_SourceType = '" + type +
                      "'";
            return EasyData.FillInteger(sql);
        }

        /// <summary>
        /// compId is embedded as a quoted literal like the text fields. Type and alias must be
        /// non-null because ReplaceSingleQuote has no null branch.
        /// </summary>
        public static int InsertAlias(int compId, string type, string alias)
        {
            type = ReplaceSingleQuote(type);
            alias = ReplaceSingleQuote(alias);

            return EasyData.Insert("INSERT INTO TypeAlias " + "(Components_Id, " + "TypeAlias_SourceType, " +
                                   "TypeAlias_Alias) " + "VALUES " + "('" + compId + "', " + "'" + type + "', " + "'" +
                                   alias + "')");
        }

        /// <summary>
        /// Replaces both the source type and the alias of the row with the given id.
        /// </summary>
        public static int UpdateAlias(int id, string type, string alias)
        {
            type = ReplaceSingleQuote(type);
            alias = ReplaceSingleQuote(alias);

            string sql = " UPDATE TypeAlias SET";
            sql += " TypeAlias_SourceType = '" + type + "',";
            sql += " TypeAlias_Alias = '" + alias + "'";
            sql += " WHERE TypeAlias_Id = " + id;
            return EasyData.Update(sql);
        }

        public static int DeleteAlias(int id)
        {
            return EasyData.Delete("DELETE FROM TypeAlias WHERE TypeAlias_Id = " + id);
        }

        static string ReplaceSingleQuote(string value)
        {
            return value.Replace("'", "''");
        }
    }
}
