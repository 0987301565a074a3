/*
 * Stores swing aliases: rows tied to a component that hold a Name with L and R values, read and
 * changed through EasyData. Reads join Components so that each row also carries its component's
 * columns. The single-value getters return Item1 of FillString and drop any exception it caught.
 * Text values are bound as parameters, with null turned into an empty string.
 */
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using System;
using System.Data;
using System.Data.SQLite;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    public static class SwingAliasManager
    {
        #region SwingAlias
        public static DataTable GetAll()
        {
            return EasyData.FillTable("SELECT * FROM SwingAlias INNER JOIN Components ON SwingAlias.Components_Id = Components.Components_Id");
        }
        /// <summary>
        /// The inner join means an alias whose component row is missing is not returned.
        /// </summary>
        public static DataTable GetAll(int Components_Id)
        {
            return EasyData.FillTable("SELECT * FROM SwingAlias INNER JOIN Components ON SwingAlias.Components_Id = Components.Components_Id WHERE SwingAlias.Components_Id = " + Components_Id.ToString());
        }
        /// <summary>
        /// Runs the same query as the parameterless GetAll.
        /// </summary>
        public static DataTable GetAllSwingAliasComponents()
        {
            return EasyData.FillTable("SELECT * FROM SwingAlias INNER JOIN Components ON SwingAlias.Components_Id = Components.Components_Id");
        }
        /// <summary>
        /// Gives an empty string when the database is missing or the query fails. It gives null
        /// when no row has that Id or the value is not text, because FillString casts with as.
        /// </summary>
        public static string GetSwingName(int SwingAlias_Id)
        {
            return EasyData.FillString("SELECT Name FROM SwingAlias WHERE SwingAlias_Id = " + SwingAlias_Id.ToString()).Item1;
        }
        public static string GetSwingLValue(int SwingAlias_Id)
        {
            return EasyData.FillString("SELECT L FROM SwingAlias WHERE SwingAlias_Id = " + SwingAlias_Id.ToString()).Item1;
        }
        public static string GetSwingRValue(int SwingAlias_Id)
        {
            return EasyData.FillString("SELECT R FROM SwingAlias WHERE SwingAlias_Id = " + SwingAlias_Id.ToString()).Item1;
        }
        /// <summary>
        /// Returns the affected-row count from EasyData.Insert, not the new row Id; 0 means nothing
        /// was inserted.
        /// </summary>
        public static int InsertAlias(int Components_Id, string swing, string l, string r)
        {
            return EasyData.Insert("INSERT INTO SwingAlias (Components_Id, Name, L, R) VALUES (" + Components_Id.ToString() + ", @swing, @l, @r)",
                new SQLiteParameter("@swing", swing ?? ""), new SQLiteParameter("@l", l ?? ""), new SQLiteParameter("@r", r ?? ""));
        }
        public static int DeleteAlias(int SwingAlias_Id)
        {
            return EasyData.Delete("DELETE FROM SwingAlias WHERE SwingAlias_Id = " + SwingAlias_Id.ToString());
        }
        /// <summary>
        /// Overwrites every column, including Components_Id, and returns the updated row count.
        /// </summary>
        public static int UpdateAlias(int SwingAlias_Id, int Components_Id, string swing, string l, string r)
        {
            String SQL = "UPDATE SwingAlias SET Components_Id = " + Components_Id.ToString();
            SQL += ", Name = @swing";
            SQL += ", L = @l";
            SQL += ", R = @r";
            SQL += " WHERE SwingAlias_Id = " + SwingAlias_Id.ToString();
            return EasyData.Update(SQL, new SQLiteParameter("@swing", swing ?? ""), new SQLiteParameter("@l", l ?? ""), new SQLiteParameter("@r", r ?? ""));
        }
        #endregion
    }
}
