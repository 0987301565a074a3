/*
 * Maintains RoomAbbreviations, pairs of a room name and its abbreviation keyed by
 * RoomAbbreviations_Id. Rows can be read all at once, by id, by exact name or by exact
 * abbreviation. Writes go through insert, update and delete calls that run as SQL strings through
 * EasyData.
 */
using System.Data;
using QuaveVex.Revit.XRAY.DataAccess.Tools;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    public static class RoomAbbreviationsManager
    {
        public static DataTable GetAll()
        {
            var sql = "SELECT * FROM RoomAbbreviations";
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        public static DataTable GetRoomAbbreviationsByRoomAbbreviationID(int RAId)
        {
            var sql = "SELECT * FROM RoomAbbreviations WHERE RoomAbbreviations_Id = " + RAId;
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        /// <summary>
        /// Matches the name by equality as the database compares text. A null name is searched as
        /// empty text.
        /// </summary>
        public static DataTable GetRoomAbbreviationsByRoomName(string name)
        {
            name = ReplaceSingleQuote(name ?? string.Empty);

            var sql = "SELECT * FROM RoomAbbreviations WHERE RoomAbbreviations_Name = '" + name + "'";
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        /// <summary>
        /// Same exact-match rule as the name lookup, applied to the abbreviation column; null
        /// becomes empty text.
        /// </summary>
        public static DataTable GetRoomAbbreviationsByRoomAbbreviation(string abbreviation)
        {
            abbreviation = ReplaceSingleQuote(abbreviation ?? string.Empty);

            var sql = "SELECT * FROM RoomAbbreviations WHERE RoomAbbreviations_Abbreviation = '" + abbreviation + "'";
            DataTable dt = EasyData.FillTable(sql);
            return dt;
        }

        /// <summary>
        /// Runs the same query as GetRoomAbbreviationsByRoomName but returns an int that
        /// EasyData.FillInteger produces from the all-column result.
        /// </summary>
        public static int GetRoomAbbreviationIDByname(string name)
        {
            name = ReplaceSingleQuote(name ?? string.Empty);

            var sql = "SELECT * FROM RoomAbbreviations WHERE RoomAbbreviations_Name = '" + name + "'";
            return EasyData.FillInteger(sql);
        }

        /// <summary>
        /// Returns what EasyData.Insert reports, not the new id. No check here prevents two rows
        /// with the same name.
        /// </summary>
        public static int InsertRoom(string name, string abbreviation)
        {
            name = ReplaceSingleQuote(name);
            abbreviation = ReplaceSingleQuote(abbreviation);

            return EasyData.Insert("INSERT INTO RoomAbbreviations " + "(RoomAbbreviations_Name, " +
                                   "RoomAbbreviations_Abbreviation) " + "VALUES " + "('" + name + "', " + "'" +
                                   abbreviation + "')");
        }

        /// <summary>
        /// Overwrites both the name and the abbreviation of the row with the given id.
        /// </summary>
        public static int UpdateRoom(int id, string name, string abbreviation)
        {
            name = ReplaceSingleQuote(name);
            abbreviation = ReplaceSingleQuote(abbreviation);

            string sql = " UPDATE RoomAbbreviations SET";
            sql += " RoomAbbreviations_Name = '" + name + "',";
            sql += " RoomAbbreviations_Abbreviation = '" + abbreviation + "'";
            sql += " WHERE RoomAbbreviations_Id = " + id;
            return EasyData.Update(sql);
        }

        public static int DeleteRoom(int id)
        {
            return EasyData.Delete("DELETE FROM RoomAbbreviations WHERE RoomAbbreviations_Id = " + id);
        }

        /// <summary>
        /// Doubles apostrophes. The lookups replace null with empty text before calling it, while
        /// the writers pass values as given.
        /// </summary>
        static string ReplaceSingleQuote(string value)
        {
            return value.Replace("'", "''");
        }
    }
}
