/*
 * Looks up, creates and links scanning options, which are named entries attached to conditions
 * through the ConditionsToScanningOptions table. Each method runs one SQL statement through
 * EasyData, so a missing database or a failed statement shows up as 0 or an empty table rather
 * than an exception. Names are bound as SQLite parameters with null replaced by an empty string,
 * while Ids are written into the SQL text.
 */
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using System;
using System.Data;
using System.Data.SQLite;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    public static class ScanningOptionsManager
    {
        #region ScanningOptions
        /// <summary>
        /// 0 means there is no option of that name, no database, or an error.
        /// </summary>
        public static int GetScanningOptionsId(string ScanningOptions_Name)
        {
            String SQL = "SELECT ScanningOptions_Id FROM ScanningOptions WHERE ScanningOptions_Name = @name";
            return EasyData.FillInteger(SQL, new SQLiteParameter("@name", ScanningOptions_Name ?? ""));
        }

        /// <summary>
        /// Returns only the names, one row per option mapped to the condition.
        /// </summary>
        public static DataTable GetAllScanningOptionsForCondition(int Conditions_Id)
        {
            String SQL = "SELECT ScanningOptions_Name FROM ConditionsToScanningOptions INNER JOIN ScanningOptions ON ScanningOptions.ScanningOptions_Id = ConditionsToScanningOptions.ScanningOptions_Id WHERE Conditions_Id = " + Conditions_Id.ToString();
            return EasyData.FillTable(SQL);
        }

        /// <summary>
        /// Each row pairs a Conditions_Id with a ScanningOptions_Name mapped to it, so a condition
        /// appears once for each of its options.
        /// </summary>
        public static DataTable GetAllScanningOptions()
        {
            String SQL = "SELECT * FROM ConditionsToScanningOptions INNER JOIN ScanningOptions ON ConditionsToScanningOptions.ScanningOptions_Id = ScanningOptions.ScanningOptions_Id";
            return EasyData.FillTable(SQL);
        }

        internal static int InsertScanningOption(string ScanningOptions_Name)
        {
            String SQL = "INSERT INTO ScanningOptions (ScanningOptions_Name) VALUES (@name);SELECT last_insert_rowid()";
            return EasyData.InsertPrimaryReturn(SQL, new SQLiteParameter("@name", ScanningOptions_Name ?? ""));
        }

        /// <summary>
        /// Returns the new mapping row's Id; nothing here checks for an identical pair already
        /// stored.
        /// </summary>
        internal static int MapConditionToScanningOption(int ScanningOptions_Id, int Conditions_Id)
        {
            String SQL = "INSERT INTO ConditionsToScanningOptions (ScanningOptions_Id, Conditions_Id) VALUES (" + ScanningOptions_Id.ToString() + ", " + Conditions_Id.ToString() + " );SELECT last_insert_rowid()";
            return EasyData.InsertPrimaryReturn(SQL);
        }

        /// <summary>
        /// Removes one mapping row by its own Id; the overload below removes every row matching an
        /// option and condition pair. Both return the deleted count.
        /// </summary>
        internal static int UnmapConditionToScanningOption(int ConditionsToScanningOptions_Id)
        {
            String SQL = "DELETE FROM ConditionsToScanningOptions WHERE ConditionsToScanningOptions_Id = " + ConditionsToScanningOptions_Id.ToString();
            return EasyData.Delete(SQL);
        }

        internal static int UnmapConditionToScanningOption(int ScanningOptions_Id, int Conditions_Id)
        {
            String SQL = "DELETE FROM ConditionsToScanningOptions WHERE ScanningOptions_Id = " + ScanningOptions_Id.ToString() + " AND Conditions_Id = " + Conditions_Id.ToString();
            return EasyData.Delete(SQL);
        }
        #endregion ScanningOptions
    }
}
