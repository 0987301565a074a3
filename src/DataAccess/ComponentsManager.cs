/*
 * Reads and edits the Components table, which ties each component type name (Components_Type) to
 * an OST key (Components_OST), a rounding setting (Components_Round) and an id. Other managers
 * resolve names to ids here. That id is the suffix of the Collection_ tables and the Components_Id
 * key in the alias and condition tables. Queries are built as SQL strings and run through
 * EasyData, with apostrophes in text arguments doubled first.
 */
using System;
using System.Collections.Generic;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using System.Data;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    class ComponentsManager
    {

        /// <summary>
        /// Copies the Components_Type column of every row from GetAll into a list, in the order the
        /// query returns them.
        /// </summary>
        internal static List<string> GetAllAsStrings()
        {
            List<string> categories = new List<string>();
            foreach (DataRow r in GetAll().Rows)
                categories.Add(r["Components_Type"].ToString());
            return categories;
        }

        internal static DataTable GetAll()
        {
            string sql = "SELECT * FROM Components";
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        /// <summary>
        /// Returns EasyData's pair as it is, so the caller gets both the found text and the
        /// Exception element.
        /// </summary>
        internal static Tuple<string, Exception> GetComponentsType(string bic)
        {
            string sql = "SELECT Components_Type FROM Components WHERE Components_OST = '" + ReplaceSingleQuote(bic) + "'";
            return EasyData.FillString(sql);
        }

        internal static int GetComponentId(string Name)
        {
            string sql = "SELECT Components_Id FROM Components WHERE Components_Type = '" + ReplaceSingleQuote(Name) + "'";
            return EasyData.FillInteger(sql);
        }

        internal static int GetComponentIdByOST(string OST)
        {
            string sql = "SELECT Components_Id FROM Components WHERE Components_OST = '" + ReplaceSingleQuote(OST) + "'";
            return EasyData.FillInteger(sql);
        }

        internal static int GetComponentRoundingValue(int Id)
        {
            string sql = "SELECT Components_Round FROM Components WHERE Components_Id = '" + Id + "'";
            return EasyData.FillInteger(sql);
        }

        /// <summary>
        /// Keeps only Item1 of the pair from EasyData.FillString, so the Exception element is not
        /// passed on from here.
        /// </summary>
        internal static string GetCategory(int Id)
        {
            string sql = "SELECT Components_Type FROM Components WHERE Components_Id = " + Id;
            return EasyData.FillString(sql).Item1;
        }

        internal static string GetComponentOST(string type)
        {
            string sql = "SELECT Components_OST FROM Components WHERE Components_Type = '" + ReplaceSingleQuote(type) + "'";
            return EasyData.FillString(sql).Item1;
        }

        internal static DataTable GetComponents()
        {
            string sql =
                "SELECT * FROM Components ORDER BY Components_Type ASC";
            return EasyData.FillTable(sql);
        }

        /// <summary>
        /// The clause is appended verbatim after the table name, so callers supply complete SQL
        /// text such as a WHERE or ORDER BY part.
        /// </summary>
        internal static DataTable GetOnlyValidComponents(string clause)
        {
            string sql =
                "SELECT * FROM Components " + clause;
            return EasyData.FillTable(sql);
        }

        internal static int UpdateComponentRound(int Components_Id, int Components_Round)
        {
            string sql = "UPDATE Components SET Components_Round = " + Components_Round + " WHERE Components_Id = " + Components_Id;
            return EasyData.Update(sql);
        }

        /// <summary>
        /// New components start with Components_Round set to 0. The trailing last_insert_rowid()
        /// makes the call return the new Components_Id.
        /// </summary>
        internal static int CreateComponent(string _name, string _bic)
        {
            string sql = "INSERT INTO Components (Components_Type, Components_OST, Components_Round) VALUES ('" + ReplaceSingleQuote(_name) +
                         "', '" + ReplaceSingleQuote(_bic) + "', '0'); SELECT last_insert_rowid()";
            return EasyData.InsertPrimaryReturn(sql);
        }

        /// <summary>
        /// Removes the component, then its rows in PipelineAlias, TypeAlias, ParameterAlias and
        /// Conditions, so no alias or condition still points at the removed id. Only the result of
        /// the last delete, on Conditions, is returned. The Collection_ table for the id is not
        /// dropped here.
        /// </summary>
        internal static int DeleteComponent(int Component_Id)
        {
            string sql = "DELETE FROM Components WHERE Components_Id = " + Component_Id;
            EasyData.Delete(sql);

            sql = "DELETE FROM PipelineAlias WHERE Components_Id = " + Component_Id;
            EasyData.Delete(sql);

            sql = "DELETE FROM TypeAlias WHERE Components_Id = " + Component_Id;
            EasyData.Delete(sql);

            sql = "DELETE FROM ParameterAlias WHERE Components_Id = " + Component_Id;
            EasyData.Delete(sql);

            sql = "DELETE FROM Conditions WHERE Components_Id = " + Component_Id;
            return EasyData.Delete(sql);
        }

        /// <summary>
        /// Doubles apostrophes for SQL literals and passes null through.
        /// </summary>
        static string ReplaceSingleQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
