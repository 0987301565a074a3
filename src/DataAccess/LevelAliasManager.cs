/*
 * Keeps the LevelAlias table, a list of Name to Alias pairs addressed by LevelAlias_Id. It offers
 * read-all, insert, update and delete calls through EasyData, with apostrophes in text doubled
 * before being embedded.
 */
using System.Data;
using QuaveVex.Revit.XRAY.DataAccess.Tools;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    public static class LevelAliasManager
    {
        public static DataTable GetAll()
        {
            string sql = "SELECT * FROM LevelAlias";
            var dt = EasyData.FillTable(sql);
            return dt;
        }

        public static int InsertAlias(string name, string alias)
        {
            name = ReplaceSingleQuote(name);
            alias = ReplaceSingleQuote(alias);

            var sql = "INSERT INTO LevelAlias " + "(Name, " + "Alias) " + "VALUES " + "('" + name + "', " + "'" + alias + "')";

            return EasyData.Insert(sql);
        }

        public static int DeleteAlias(int id)
        {
            var sql = "DELETE FROM LevelAlias WHERE LevelAlias_Id = " + id;
            return EasyData.Delete(sql);
        }

        /// <summary>
        /// Rewrites both columns of the row with the given id, so pass the current value for any
        /// field that is meant to stay.
        /// </summary>
        public static int UpdateAlias(int id, string name, string alias)
        {
            name = ReplaceSingleQuote(name);
            alias = ReplaceSingleQuote(alias);

            var sql = " UPDATE LevelAlias SET";
            sql += " Name = '" + name + "',";
            sql += " Alias = '" + alias + "'";
            sql += " WHERE LevelAlias_Id = " + id;
            return EasyData.Update(sql);
        }

        /// <summary>
        /// Has no null branch, so callers pass non-null text.
        /// </summary>
        static string ReplaceSingleQuote(string value)
        {
            return value.Replace("'", "''");
        }
    }
}
