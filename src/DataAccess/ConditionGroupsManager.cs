/*
 * Maintains condition groups and the link table ConditionsToConditionGroups, which assigns
 * conditions to groups many-to-many. Groups are created, renamed and deleted by id, and links are
 * added and removed per condition and group pair. The groups assigned to one condition are read
 * back as ConditionGroup objects built from joined rows.
 */
using System;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using System.Data;
using System.Collections.ObjectModel;
using QuaveVex.Revit.XRAY.Business;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    class ConditionGroupsManager
    {

        public static DataTable GetAll()
        {
            string sql = "SELECT * FROM ConditionGroups";
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        /// <summary>
        /// Joins the link table to ConditionGroups so each row carries the group id and name, then
        /// wraps each row in a ConditionGroup. A condition with no links gives an empty collection.
        /// </summary>
        public static ObservableCollection<ConditionGroup> GetAssignedConditionGroupsByConditionId(int Conditions_Id)
        {
            ObservableCollection<ConditionGroup> conditionGroups = new ObservableCollection<ConditionGroup>();

            string sql = "SELECT ConditionGroups.ConditionGroups_Id, ConditionGroups.ConditionGroups_Name";
            sql += " FROM ConditionsToConditionGroups INNER JOIN ConditionGroups";
            sql += " ON ConditionGroups.ConditionGroups_Id = ConditionsToConditionGroups.ConditionGroups_Id";
            sql += " WHERE Conditions_Id = " + Conditions_Id;
            DataTable dt = EasyData.FillTable(sql);

            foreach (DataRow dr in dt.Rows)
            {
                ConditionGroup cg = new ConditionGroup(dr);
                conditionGroups.Add(cg);
            }

            return conditionGroups;
        }

        /// <summary>
        /// Counts link rows, so a group linked twice to the same condition counts twice.
        /// </summary>
        public static int GetConditionsCountByConditionGroupId(int ConditionGroups_Id)
        {
            string sql = "SELECT Conditions_Id FROM ConditionsToConditionGroups WHERE ConditionGroups_Id = " + ConditionGroups_Id;
            DataTable dt = EasyData.FillTable(sql);
            return dt.Rows.Count;
        }



        /// <summary>
        /// Unlike MapConditionToConditionGroup, this has no last_insert_rowid(), so the new group
        /// id is not what comes back; the result is whatever EasyData.Insert reports.
        /// </summary>
        public static int InsertConditionGroup(string group)
        {
            string sql = "INSERT INTO ConditionGroups (ConditionGroups_Name) VALUES (";
            sql += "'" + ReplaceSingleQuote(group) + "'";
            sql += ")";

            return EasyData.Insert(sql);
        }

        /// <summary>
        /// Returns the id of the new link row via last_insert_rowid(). Nothing here stops the same
        /// pair from being linked twice.
        /// </summary>
        internal static int MapConditionToConditionGroup(int Conditions_Id, int ConditionGroups_Id)
        {
            string sql = "INSERT INTO ConditionsToConditionGroups (Conditions_Id, ConditionGroups_Id) VALUES (" + Conditions_Id + ", " + ConditionGroups_Id + " ); SELECT last_insert_rowid()";
            return EasyData.InsertPrimaryReturn(sql);
        }
    

        public static int UpdateConditionGroup(int id, string name)
        {
            string sql = " UPDATE ConditionGroups SET";
            sql += " ConditionGroups_Name = '" + ReplaceSingleQuote(name) + "'";
            sql += " WHERE ConditionGroups_Id = " + id;
            return EasyData.Update(sql);
        }


        /// <summary>
        /// Deletes only the group row. Links in ConditionsToConditionGroups for this id stay until
        /// UnmapConditionToConditionGroup removes them.
        /// </summary>
        public static int DeleteConditionGroup(int id)
        {
            return EasyData.Delete("DELETE FROM ConditionGroups WHERE ConditionGroups_Id = " + id);
        }

        /// <summary>
        /// Removes only the link for this exact pair; the condition and the group themselves
        /// remain.
        /// </summary>
        public static int UnmapConditionToConditionGroup(int Conditions_Id, int ConditionGroups_Id)
        {

            string sql = "DELETE FROM ConditionsToConditionGroups WHERE Conditions_Id = " + Conditions_Id + " AND ConditionGroups_Id = " + ConditionGroups_Id;
            return EasyData.Delete(sql);
        }

        static string ReplaceSingleQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }




    }
}
