/*
 * Manages range groups, each with a name and a target parameter, and the ConditionsToRangeGroups
 * table that attaches conditions to them. Deleting a group first deletes its ranges through
 * RangesManager, then the group row. Mapping, counting and unmapping act on the link table by
 * condition, by group, or by the pair.
 */
using System;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using System.Data;
using QuaveVex.Revit.XRAY.Business;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    class RangeGroupsManager
    {

        public static DataTable GetAll()
        {
            string sql = "SELECT * FROM RangeGroups";
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        /// <summary>
        /// Assumes the id exists: on an empty result, Rows[0] throws IndexOutOfRangeException.
        /// </summary>
        public static DataRow GetRangeGroupById(int RangeGroups_Id)
        {
            string sql = "SELECT * FROM RangeGroups WHERE RangeGroups_Id = " + RangeGroups_Id;
            DataTable dt = EasyData.FillTable(sql);
            DataRow dr = dt.Rows[0];
            return dr;
        }

        /// <summary>
        /// Reads a single group id for the condition through FillInteger, so here a condition is
        /// treated as linked to one range group.
        /// </summary>
        public static int GetMappedRangeGroupByConditionId(int ConditionId)
        {
            string sql = "SELECT RangeGroups_Id FROM ConditionsToRangeGroups WHERE Conditions_Id = " + ConditionId;
            return EasyData.FillInteger(sql);
        }
            
        /// <summary>
        /// Returns the number of link rows for the group, not the conditions themselves.
        /// </summary>
        public static int GetMappedConditionsByRangeGroupId(int RangeGroup_Id)
        {
            string sql = "SELECT * FROM ConditionsToRangeGroups WHERE RangeGroups_Id = " + RangeGroup_Id;
            return EasyData.FillTable(sql).Rows.Count;
        }



        /// <summary>
        /// Returns the new RangeGroups_Id from last_insert_rowid(), which MapConditionToRangeGroup
        /// and RangesManager.InsertRange take as input.
        /// </summary>
        public static int InsertRangeGroup(string Name, string TargetParameter)
        {
            string sql = "INSERT INTO RangeGroups (RangeGroups_Name, RangeGroups_TargetParameter) VALUES ('" + ReplaceSingleQuote(Name) + "', '" +  ReplaceSingleQuote(TargetParameter) + "'); SELECT last_insert_rowid()";
            return EasyData.InsertPrimaryReturn(sql);
        }

        internal static int MapConditionToRangeGroup(int Conditions_Id, int RangeGroups_Id)
        {
            string sql = "INSERT INTO ConditionsToRangeGroups (Conditions_Id, RangeGroups_Id) VALUES (" + Conditions_Id + ", " + RangeGroups_Id + " ); SELECT last_insert_rowid()";
            return EasyData.InsertPrimaryReturn(sql);
        }
    

        /// <summary>
        /// Escapes the text through Formatting.ReplaceApos rather than the local ReplaceSingleQuote
        /// used by the insert.
        /// </summary>
        public static int UpdateRangeGroup(int Id, string Name, string TargetParameter)
        {
            string sql = "UPDATE RangeGroups SET RangeGroups_Name = '" + Formatting.ReplaceApos(Name) + "', RangeGroups_TargetParameter = '" + Formatting.ReplaceApos(TargetParameter) + "' WHERE RangeGroups_Id = " + Id;
            return EasyData.Update(sql);
        }


        /// <summary>
        /// Deletes the ranges first so that none are left pointing at a removed group. Links in
        /// ConditionsToRangeGroups are left for UnmapConditionsToRangeGroup. The returned value
        /// comes only from the group delete.
        /// </summary>
        public static int DeleteRangeGroup(int Id)
        {
            DataTable ranges = RangesManager.GetRangesByRangeGroupId(Id);
            foreach (DataRow r in ranges.Rows)
            {
                RangesManager.DeleteRange(Convert.ToInt32(r["Ranges_Id"]));
            }

            string sql = "DELETE FROM RangeGroups WHERE RangeGroups_Id = " + Id;
            return EasyData.Delete(sql);
        }

        public static int UnmapConditionToRangeGroup(int Conditions_Id, int RangeGroups_Id)
        {

            string sql = "DELETE FROM ConditionsToRangeGroups WHERE Conditions_Id = " + Conditions_Id + " AND RangeGroups_Id = " + RangeGroups_Id;
            return EasyData.Delete(sql);
        }

        /// <summary>
        /// Overload that drops every range group link of one condition.
        /// </summary>
        public static int UnmapConditionToRangeGroup(int Conditions_Id)
        {

            string sql = "DELETE FROM ConditionsToRangeGroups WHERE Conditions_Id = " + Conditions_Id;
            return EasyData.Delete(sql);
        }

        /// <summary>
        /// Drops every condition link of one range group, the counterpart of the single-condition
        /// overload.
        /// </summary>
        public static int UnmapConditionsToRangeGroup(int RangeGroups_Id)
        {

            string sql = "DELETE FROM ConditionsToRangeGroups WHERE RangeGroups_Id = " + RangeGroups_Id;
            return EasyData.Delete(sql);
        }

        static string ReplaceSingleQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }




    }
}
