/*
 * Reads and writes Conditions rows, each joined to its Components row, through EasyData's SQLite
 * helpers, and assembles the active conditions of one component type into an LL_Conditions chain.
 * Reads return DataTables or integers, and writes return row counts or a new row Id, with 0 also
 * standing for a missing database or a failed statement. GetActiveConditions_LL works on a table
 * the caller supplies, such as the one from GetActiveConditions, and for each row consults
 * ConditionGroupsManager and App.thisApp.dtScanningOptions. Deleting conditions also clears their
 * rows in ConditionsToScanningOptions, and DeleteCondition clears ConditionsToConditionGroups too.
 */
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    class ConditionsManager
    {
		#region Conditions		
		/// <summary>
		/// The inner join drops a condition whose Components_Id has no matching Components row, so
		/// such an Id yields an empty table.
		/// </summary>
		internal static DataTable GetCondition(int Conditions_Id)
        {
            string SQL = "SELECT * FROM Conditions INNER JOIN Components ON Conditions.Components_Id = Components.Components_Id WHERE Conditions_Id=" + Conditions_Id.ToString() + " ORDER BY Conditions.Conditions_SortOrder";
            return EasyData.FillTable(SQL);
        }
        /// <summary>
        /// FillInteger turns a missing row into 0, so 0 means no match, no database or an error; a
        /// null name is searched as an empty string.
        /// </summary>
        internal static int GetConditionId(string Conditions_Name)
        {
            string SQL = "SELECT Conditions_Id FROM Conditions WHERE Conditions_Name = @name";
            return EasyData.FillInteger(SQL, new SQLiteParameter("@name", Conditions_Name ?? ""));
        }
        internal static DataTable GetConditions()
        {
            string SQL = "SELECT * FROM Conditions INNER JOIN Components ON Conditions.Components_Id = Components.Components_Id ORDER BY Conditions.Conditions_SortOrder";
            return EasyData.FillTable(SQL);
        }
        /// <summary>
        /// Matches on Components_Type, so every condition of every component of that type is
        /// returned, in sort order.
        /// </summary>
        internal static DataTable GetConditions(string typeName)
        {
            String SQL = "SELECT * FROM Conditions INNER JOIN Components ON Conditions.Components_Id = Components.Components_Id WHERE Components.Components_Type=@typeName ORDER BY Conditions.Conditions_SortOrder";
            return EasyData.FillTable(SQL, new SQLiteParameter("@typeName", typeName ?? ""));
        }
        internal static DataTable GetConditions(int Components_Id)
        {
            String SQL = "SELECT * FROM Conditions INNER JOIN Components ON Conditions.Components_Id = Components.Components_Id ";
            SQL += " WHERE Components.Components_Id=" + Components_Id.ToString() + " ORDER BY Conditions.Conditions_SortOrder";
            return EasyData.FillTable(SQL);
        }

        internal static DataTable GetConditions(List<string> categories_to_collect)
        {
            String Categories = "('PIIKDHOIOIOWEKLJ', ";
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            foreach (string cat in categories_to_collect)
            {
                // Parameter names are numbered by how many have been added so far, keeping each
                // one unique within the statement.
                string paramName = "@cat" + parameters.Count.ToString();
                Categories += paramName + ", ";
                parameters.Add(new SQLiteParameter(paramName, cat ?? ""));
            }
            if (Categories.Contains(","))
            {
                Categories = Categories.Substring(0, Categories.LastIndexOf(','));
            }
            Categories += ")";
            // Only Conditions_Id and Components_Type are selected, ordered by type then Id, and
            // Conditions_Active is compared with the text '1'.
            return EasyData.FillTable("SELECT Conditions_Id, Components.Components_Type FROM Conditions INNER JOIN Components ON Conditions.Components_Id = Components.Components_Id WHERE Components.Components_Type IN " + Categories + " AND Conditions.Conditions_Active = '1' ORDER BY Components.Components_Type, Conditions_Id;", parameters.ToArray());
        }

        internal static DataTable GetActiveConditions()
        {
            // Returns all joined columns, which GetActiveConditions_LL reads by name
            // (Components_Type, Conditions_Id and whatever Condition(dr) needs).
            string SQL = "SELECT * FROM Conditions INNER JOIN Components ON Conditions.Components_Id = Components.Components_Id WHERE Conditions.Conditions_Active = '1' ORDER BY Components.Components_Type, Conditions_Id;";
            DataTable dt = EasyData.FillTable(SQL);
            return dt;

        }
        /// <summary>
        /// Walks the rows of dtConditions whose Components_Type equals type, in ascending
        /// Conditions_Id order, and prepends each qualifying condition. The returned head therefore
        /// holds the highest Id and the links descend from there; null is returned when no row
        /// qualifies. A row qualifies when one of its assigned groups matches, by Id, a group in
        /// activeConditionGroups.
        /// </summary>
        internal static LL_Conditions GetActiveConditions_LL(string type, DataTable dtConditions, List<ConditionGroup> activeConditionGroups = null)
        {
            LL_Conditions ConditionsHead = null;
            var rows = dtConditions.AsEnumerable()
                            .Where(dr => Convert.ToString(dr["Components_Type"]) == type)
                            .OrderBy(dr => Convert.ToInt32(dr["Conditions_Id"]));

            foreach (DataRow dr in rows)
            {
                //Check to see if conditions have Condition Groups
                var assignedGroups = ConditionGroupsManager.GetAssignedConditionGroupsByConditionId(Convert.ToInt32(dr["Conditions_Id"]));
                
                // A condition with no assigned group gets one group from the parameterless
                // constructor. It is then matched by Id against the entry built the same way and
                // appended to activeConditionGroups below.
                if (assignedGroups.Count() == 0)
                {
                    ConditionGroup cg = new ConditionGroup();
                    assignedGroups.Add(cg);
                }
                // When the caller passes no list, it is built once on the first row from every
                // stored group plus one default group. Later rows reuse it because the parameter
                // is no longer null.
                if (activeConditionGroups == null)
                {
                    activeConditionGroups = new List<ConditionGroup>();
                    DataTable cgDT = ConditionGroupsManager.GetAll();
                    foreach (DataRow dr2 in cgDT.Rows)
                    {
                        ConditionGroup cg = new ConditionGroup(dr2);
                        activeConditionGroups.Add(cg);
                    }
                    ConditionGroup defaultCondGroup = new ConditionGroup();
                    activeConditionGroups.Add(defaultCondGroup);
                }

                foreach (ConditionGroup cg in assignedGroups)
                {
                    //Only care about active condition groups
                    IEnumerable<ConditionGroup> activeGroups = activeConditionGroups.Where(tmpCG => tmpCG.Id == cg.Id);
                    
                    if (activeGroups.Count() > 0)
                    {
                        if (ConditionsHead != null)
                        {
                            // Prepending: the new node links to the previous head and becomes the
                            // head.
                            LL_Conditions NewConditionsHead = new LL_Conditions(new Condition(dr)) { link = ConditionsHead };
                            ConditionsHead = NewConditionsHead;
                            
                            // UseGrossArea is set when the app's scanning-option table has a row
                            // for this condition named "Report Gross Area"; otherwise it keeps
                            // whatever value Condition(dr) gave it.
                            List<DataRow> options = App.thisApp.dtScanningOptions.AsEnumerable().Where(drScan => Convert.ToInt32(drScan["Conditions_Id"]) == NewConditionsHead.condition.Id && drScan["ScanningOptions_Name"].ToString() == "Report Gross Area").ToList();
                            if(options.Count > 0)
                            {
                                NewConditionsHead.condition.UseGrossArea = true;
                            }
                        }
                        else
                        {
                            // The first qualifying row starts the chain with no link.
                            ConditionsHead = new LL_Conditions(new Condition(dr));

                            List<DataRow> options = App.thisApp.dtScanningOptions.AsEnumerable().Where(drScan => Convert.ToInt32(drScan["Conditions_Id"]) == ConditionsHead.condition.Id && drScan["ScanningOptions_Name"].ToString() == "Report Gross Area").ToList();
                            if (options.Count > 0)
                            {
                                ConditionsHead.condition.UseGrossArea = true;
                            }
                        }
                        // One active group is enough: the condition goes into the list once.
                        break;
                    }
                }
            }

            return ConditionsHead;
        }
        internal static DataTable GetConditionParameters()
        {
            string SQL = "SELECT * FROM ConditionParameters ORDER BY ConditionParameters_Name";
            return EasyData.FillTable(SQL);
        }
        internal static int InsertCondition(int Components_Id, int Conditions_Active, string Conditions_Value, string Conditions_Name, string Conditions_Desc, int Conditions_DescSrc, string Conditions_Qty, string Conditions_Unit, int Conditions_Round, string Conditions_ParameterName, string Conditions_ParameterValue, int Conditions_SortOrder)
        {
            // String values pass through Formatting.ReplaceApos before being placed in quotes, and
            // numbers are written with ToString. The trailing SELECT last_insert_rowid() makes
            // InsertPrimaryReturn yield the new row Id, or 0 when the database is missing or the
            // statement fails.
            string SQL = "INSERT INTO Conditions (Components_Id, Conditions_Active, Conditions_Value, Conditions_Name, Conditions_Desc, Conditions_DescSrc, Conditions_Qty, Conditions_Unit, Conditions_Round, Conditions_ParameterName, Conditions_ParameterValue, Conditions_SortOrder) VALUES (" + Components_Id.ToString() + ", " + Conditions_Active.ToString() + ", '" + Formatting.ReplaceApos(Conditions_Value) + "', '" + Formatting.ReplaceApos(Conditions_Name) + "', '" + Formatting.ReplaceApos(Conditions_Desc) + "', " + Conditions_DescSrc.ToString() + ", '" + Formatting.ReplaceApos(Conditions_Qty) + "', '" + Formatting.ReplaceApos(Conditions_Unit) + "', " + Conditions_Round.ToString() + ", '" + Formatting.ReplaceApos(Conditions_ParameterName) + "', '" + Formatting.ReplaceApos(Conditions_ParameterValue) + "', " + Conditions_SortOrder.ToString() + ");SELECT last_insert_rowid()";
            return EasyData.InsertPrimaryReturn(SQL);
        }
        internal static int UpdateCondition(int Conditions_Id, int Components_Id, int Conditions_Active, string Conditions_Value, string Conditions_Name, string Conditions_Desc, int Conditions_DescSrc, string Conditions_Qty, string Conditions_Unit, int Conditions_Round, string Conditions_ParameterName, string Conditions_ParameterValue, int Conditions_SortOrder)
        {
            // Every column is overwritten. The result is EasyData.Update's affected-row count,
            // which is 0 when no row has that Id, the database is missing or the statement fails.
            string SQL = "UPDATE Conditions SET Components_Id = " + Components_Id.ToString() + ", Conditions_Active = " + Conditions_Active.ToString() + ", Conditions_Value = '" + Formatting.ReplaceApos(Conditions_Value) + "', Conditions_Name = '" + Formatting.ReplaceApos(Conditions_Name) + "', Conditions_Desc = '" + Formatting.ReplaceApos(Conditions_Desc) + "', Conditions_DescSrc = " + Conditions_DescSrc.ToString() + ", Conditions_Qty = '" + Formatting.ReplaceApos(Conditions_Qty) + "', Conditions_Unit = '" + Formatting.ReplaceApos(Conditions_Unit) + "', Conditions_Round = " + Conditions_Round.ToString() + ", Conditions_ParameterName = '" + Formatting.ReplaceApos(Conditions_ParameterName) + "', Conditions_ParameterValue = '" + Formatting.ReplaceApos(Conditions_ParameterValue) + "', Conditions_SortOrder = " + Conditions_SortOrder.ToString() + " WHERE Conditions_Id = " + Conditions_Id.ToString();
            return EasyData.Update(SQL);
        }
        internal static int DeleteCondition(int Conditions_Id)
        {
            // These are three statements on three separate connections, not one transaction, and a
            // failure in one does not stop the next. The returned count comes only from the last
            // delete, so a condition with no scanning options returns 0 even when its row was
            // removed.
            string SQL = "DELETE FROM Conditions WHERE Conditions_Id = " + Conditions_Id.ToString();
            EasyData.Delete(SQL);

            SQL = "DELETE FROM ConditionsToConditionGroups WHERE Conditions_Id = " + Conditions_Id.ToString();
            EasyData.Delete(SQL);

            SQL = "DELETE FROM ConditionsToScanningOptions WHERE Conditions_Id = " + Conditions_Id.ToString();
            return EasyData.Delete(SQL);
        }
        internal static int DeleteConditions(List<Condition> Conditions)
        {
            // An empty list returns 0 without touching the database.
            if (Conditions.Count < 1) return 0;

            //Build list of Id's to delete
            String IdList = "(";
            // index only decides whether a separator is needed: Ids 4 and 9 give "(4, 9)".
            int index = 1;
            foreach (Condition con in Conditions)
            {
                if (index > 1) IdList += ", ";
                IdList += con.Id.ToString();
                index++;
            }
            IdList += ")";

            string SQL = "DELETE FROM Conditions WHERE Conditions_Id IN " + IdList;
            EasyData.Delete(SQL);

            // The returned count is from this second delete, so it counts mapping rows, not
            // removed conditions.
            SQL = "DELETE FROM ConditionsToScanningOptions WHERE Conditions_Id IN " + IdList;
            return EasyData.Delete(SQL);
        }
        internal static int DeleteAll()
        {
            // Mapping rows are cleared first; the return value counts only the Conditions rows
            // deleted.
            EasyData.Delete("DELETE FROM ConditionsToScanningOptions");
            return EasyData.Delete("DELETE FROM Conditions");

        }
        #endregion Conditions
    }
}
