/*
 * Stores per-component parameter aliases in ParameterAlias; each row is keyed by Components_Id and
 * maps a parameter name (ParameterAlias_Parameter) to an alias. Rows are listed for all
 * components, by component id, or by component name. A name is first resolved to an id through
 * ComponentsManager.GetComponentId, then the same query runs. Inserts, updates and deletes work on
 * ParameterAlias_Id.
 */
using System.Data;
using QuaveVex.Revit.XRAY.DataAccess.Tools;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    public static class ParameterAliasManager
    {
        public static DataTable GetAll()
        {
            var sql = "SELECT * FROM ParameterAlias";
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        public static DataTable GetParameterAliasesByComponentID(int compId)
        {
            var sql = "SELECT * FROM ParameterAlias WHERE Components_Id = " + compId;
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        /// <summary>
        /// Runs two queries: the name lookup in Components, then the alias query with whatever id
        /// that lookup returned.
        /// </summary>
        public static DataTable GetParameterAliasesByComponentName(string compName)
        {
            int compId = ComponentsManager.GetComponentId(compName);
            var sql = "SELECT * FROM ParameterAlias WHERE Components_Id = " + compId;
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        /// <summary>
        /// A null parameter is searched as empty text. The query selects all columns, and
        /// EasyData.FillInteger turns the result into the returned int.
        /// </summary>
        public static int GetAliasIDByCompAndType(int comp, string parameter)
        {
            parameter = ReplaceSingleQuote(parameter ?? string.Empty);

            var sql = "SELECT * FROM ParameterAlias WHERE Components_Id = " + comp +
                      " AND ParameterAlias_Parameter = '" + parameter + "'";
            return EasyData.FillInteger(sql);
        }

        /// <summary>
        /// compId is written inside quotes, so it reaches the database as a text literal like the
        /// other two values.
        /// </summary>
        public static int InsertAlias(int compId, string parameter, string alias)
        {
            parameter = ReplaceSingleQuote(parameter);
            alias = ReplaceSingleQuote(alias);

            return EasyData.Insert("INSERT INTO ParameterAlias " + "(Components_Id, " +
                                   "ParameterAlias_Parameter, " + "ParameterAlias_Alias) " + "VALUES " + "('" +
                                   compId + "', " + "'" + parameter + "', " + "'" + alias + "')");
        }

        /// <summary>
        /// Overwrites both the parameter name and the alias of the row with the given id.
        /// </summary>
        public static int UpdateAlias(int id, string parameter, string alias)
        {
            parameter = ReplaceSingleQuote(parameter);
            alias = ReplaceSingleQuote(alias);

            string sql = " UPDATE ParameterAlias SET";
            sql += " ParameterAlias_Parameter = '" + parameter + "',";
            sql += " ParameterAlias_Alias = '" + alias + "'";
            sql += " WHERE ParameterAlias_Id = " + id;
            return EasyData.Update(sql);
        }

        public static int DeleteAlias(int id)
        {
            return EasyData.Delete("DELETE FROM ParameterAlias WHERE ParameterAlias_Id = " + id);
        }

        /// <summary>
        /// Has no null branch. The lookup method substitutes empty text for null before calling it,
        /// but the insert and update calls pass values as given.
        /// </summary>
        static string ReplaceSingleQuote(string value)
        {
            return value.Replace("'", "''");
        }
    }
}
