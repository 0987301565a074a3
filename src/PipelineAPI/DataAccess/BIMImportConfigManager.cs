/*
 * Reads and writes rows of the BIMImportConfig table through EasyDataPL. Each SQL command is built
 * as text: integers go in directly, and strings pass through Formatting.ReplaceApos first. A row
 * belongs to a parent import through BIMImport_Id, and BIMImportManager.DeleteBIMImport finds such
 * rows with GetBIMImportConfigByImportId before deleting them.
 */
using System.Data;
using QuaveVex.Revit.XRAY.PipelineAPI.DataAccess.Tools;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;


namespace QuaveVex.Revit.XRAY.PipelineAPI.DataAccess
{
	internal class BIMImportConfigManager
	{
		public static DataTable GetAll()
		{
			return EasyDataPL.FillTable("SELECT * FROM BIMImportConfig");
		}

		public static DataRow GetBIMImportConfigById(int BIMImportConfig_Id)
		{
			string sqlCmd = "SELECT * FROM BIMImportConfig WHERE BIMImportConfig_Id = " + BIMImportConfig_Id;
			DataTable dt = EasyDataPL.FillTable(sqlCmd);
			// An id with no matching row leaves the table empty, and Rows[0] then throws
			// IndexOutOfRangeException instead of returning null.
			DataRow row = dt.Rows[0];
			return row;
		}

		public static DataTable GetBIMImportConfigByImportId(int BIMImport_Id)
		{
			string sqlCmd = "SELECT * FROM BIMImportConfig WHERE BIMImport_Id = " + BIMImport_Id;
			return EasyDataPL.FillTable(sqlCmd);
		}

		public static int InsertBIMImportConfig(int BIMImportId, string Name, string Code, string Description)
		{
			// Integers are placed inside quotes, so a BIMImportId of 7 is written as '7'. The
			// trailing SELECT last_insert_rowid() makes the batch yield the rowid of the new row.
			string sqlCmd = "INSERT INTO BIMImportConfig (BIMImport_Id, BIMImportConfig_Name, BIMImportConfig_Code, BIMImportConfig_Description) "
				+ "VALUES "
				+ "('" + BIMImportId + "', '" + Formatting.ReplaceApos(Name) + "', '" + Formatting.ReplaceApos(Code) + "', '" + Formatting.ReplaceApos(Description) + "'); SELECT last_insert_rowid()";

			// returns last identity value if table has identity field
			return EasyDataPL.InsertPrimaryReturn(sqlCmd);
		}

		public static int UpdateBIMImportConfig(int Id, int BIMImportId, string Name, string Code, string Description)
		{
			string sqlCmd = "UPDATE BIMImportConfig SET "
				+ "BIMImport_Id = '" + BIMImportId
				+ "', BIMImportConfig_Name = '" + Formatting.ReplaceApos(Name)
				+ "', BIMImportConfig_Code = '" + Formatting.ReplaceApos(Code)
				+ "', BIMImportConfig_Description = '" + Formatting.ReplaceApos(Description)
				+ "' WHERE BIMImportConfig_Id = " + Id;

			return EasyDataPL.Update(sqlCmd);
		}

		public static int DeleteBIMImportConfig(int Id)
		{
			return EasyDataPL.Delete("DELETE FROM BIMImportConfig WHERE BIMImportConfig_Id = " + Id);
		}
	}
}
