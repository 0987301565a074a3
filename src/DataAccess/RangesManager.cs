/*
 * Holds the individual ranges of a range group in the Ranges table. Start and end values are kept
 * as text, with integer flags for the active state and for whether each bound is included, plus
 * two display texts. Ranges are listed per group, inserted with the new id returned, updated as a
 * whole row, and deleted one at a time. RangeGroupsManager relies on that single delete when it
 * removes a group.
 */
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using System.Data;
using QuaveVex.Revit.XRAY.Business;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    class RangesManager
    {

        public static DataTable GetAll()
        {
            string sql = "SELECT * FROM Ranges";
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }


        public static DataTable GetRangesByRangeGroupId(int RangeGroups_Id)
        {
            string sql = "SELECT * FROM Ranges WHERE RangeGroups_Id = " + RangeGroups_Id;
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }




        /// <summary>
        /// Active, StartInclude and EndInclude are embedded as bare integers. The bounds and
        /// display texts pass through Formatting.ReplaceApos and are stored quoted. The trailing
        /// last_insert_rowid() returns the new Ranges_Id.
        /// </summary>
        public static int InsertRange(int RangeGroup_Id, int Active, string StartValue, string EndValue, int StartInclude,int EndInclude, string KMDisplayValue, string DescriptionDisplayValue)
        {
            string sql = "INSERT INTO Ranges (RangeGroups_Id, Ranges_Active, Ranges_StartValue, Ranges_EndValue, Ranges_StartInclude, Ranges_EndInclude, Ranges_KMDisplayValue, Ranges_DescriptionDisplayValue) VALUES (" + RangeGroup_Id + ", " + Active + ", '" + Formatting.ReplaceApos(StartValue) + "', '" + Formatting.ReplaceApos(EndValue) + "', " + StartInclude + ", " + EndInclude + ", '" + Formatting.ReplaceApos(KMDisplayValue) + "', '" + Formatting.ReplaceApos(DescriptionDisplayValue) + "');SELECT last_insert_rowid()";
            return EasyData.InsertPrimaryReturn(sql);
        }

        /// <summary>
        /// Replaces all seven editable columns at once but never RangeGroups_Id, so this call
        /// cannot move a range to another group.
        /// </summary>
        public static int UpdateRange(int Id, int Active, string StartValue, string EndValue, int StartInclude, int EndInclude, string KMDisplayValue, string DescriptionDisplayValue)
        {
            string sql = "UPDATE Ranges SET Ranges_Active = " + Active + ", Ranges_StartValue = '" + Formatting.ReplaceApos(StartValue) + "', Ranges_EndValue = '" + Formatting.ReplaceApos(EndValue) + "', Ranges_StartInclude = " + StartInclude + ", Ranges_EndInclude = " + EndInclude + ", Ranges_KMDisplayValue = '" + Formatting.ReplaceApos(KMDisplayValue) + "', Ranges_DescriptionDisplayValue = '" + Formatting.ReplaceApos(DescriptionDisplayValue) + "' WHERE Ranges_Id = " + Id;
            return EasyData.Update(sql);
        }


        public static int DeleteRange(int Id)
        {
            string sql = "DELETE FROM Ranges WHERE Ranges_Id = " + Id;
            return EasyData.Delete(sql);
        }
    }
}
