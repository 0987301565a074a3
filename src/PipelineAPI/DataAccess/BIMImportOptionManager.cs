/*
 * Reads and writes BIMImportOption rows through EasyDataPL, with SQL assembled as text. Each
 * option belongs to an import through BIMImport_Id and also holds a BIMImportConfig_Id.
 * BIMImportManager.DeleteBIMImport finds options by import id and deletes them one by one with
 * DeleteBIMImportOption.
 */
using System.Data;
using QuaveVex.Revit.XRAY.PipelineAPI.DataAccess.Tools;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;

namespace QuaveVex.Revit.XRAY.PipelineAPI.DataAccess
{
	internal class BIMImportOptionManager
	{
		public static DataTable GetAll()
		{
			return EasyDataPL.FillTable("SELECT * FROM BIMImportOption");
		}

		public static DataRow GetBIMImportOptionById(int BIMImportOption_Id)
		{
			string sqlCmd = "SELECT * FROM BIMImportOption WHERE BIMImportOption_Id = " + BIMImportOption_Id;
			DataTable dt = EasyDataPL.FillTable(sqlCmd);
			// With no row for the id the table is empty, and Rows[0] throws
			// IndexOutOfRangeException.
			DataRow row = dt.Rows[0];
			return row;
		}

		public static DataTable GetBIMImportOptionByImportId(int BIMImport_Id)
		{
			// Filters only on BIMImport_Id. An import with no options yields an empty table, which
			// leaves the loop in DeleteBIMImport with nothing to do.
			string sqlCmd = "SELECT * FROM BIMImportOption WHERE BIMImport_Id = " + BIMImport_Id;
			return EasyDataPL.FillTable(sqlCmd);
		}

		public static int InsertBIMImportOption(int BIMImportId, string Name, string Abbreviation, string Code, string Condition, int BIMImportConfigId, string IsImported, string Description)
		{
			// IsImported is a string here and passes through ReplaceApos like the other text
			// columns. Both ints, BIMImportId and BIMImportConfigId, are quoted, so 3 becomes '3'.
			// SELECT last_insert_rowid() yields the new row's rowid.
			string sqlCmd = "INSERT INTO BIMImportOption (BIMImport_Id, BIMImportOption_Name, BIMImportOption_Abbreviation, BIMImportOption_Code, BIMImportOption_Condition, BIMImportConfig_Id, BIMImportOption_IsImported, BIMImportOption_Description) "
				+ "VALUES "
				+ "('" + BIMImportId + "', '" + Formatting.ReplaceApos(Name) + "', '" + Formatting.ReplaceApos(Abbreviation) + "', '" + Formatting.ReplaceApos(Code) + "', '" + Formatting.ReplaceApos(Condition) + "', '" + BIMImportConfigId + "', '" + Formatting.ReplaceApos(IsImported) + "', '" + Formatting.ReplaceApos(Description) + "'); SELECT last_insert_rowid()";

			// returns last identity value if table has identity field
			return EasyDataPL.InsertPrimaryReturn(sqlCmd);
		}

		public static int UpdateBIMImportOption(int Id, int BIMImportId, string Name, string Abbreviation, string Code, string Condition, int BIMImportConfigId, string IsImported, string Description)
		{
			// Every column is rewritten, so a caller who changes one field must still pass the
			// current values of all the others, or those columns are overwritten.
			string sqlCmd = "UPDATE BIMImportOption SET "
				+ "BIMImport_Id = '" + BIMImportId
				+ "', BIMImportOption_Name = '" + Formatting.ReplaceApos(Name)
				+ "', BIMImportOption_Abbreviation = '" + Formatting.ReplaceApos(Abbreviation)
				+ "', BIMImportOption_Code = '" + Formatting.ReplaceApos(Code)
				+ "', BIMImportOption_Condition = '" + Formatting.ReplaceApos(Condition)
				+ "', BIMImportConfig_Id = '" + BIMImportConfigId
				+ "', BIMImportOption_IsImported = '" + Formatting.ReplaceApos(IsImported)
				+ "', BIMImportOption_Description = '" + Formatting.ReplaceApos(Description)
				+ "' WHERE BIMImportOption_Id = " + Id;

			return EasyDataPL.Update(sqlCmd);
		}

		public static int DeleteBIMImportOption(int Id)
		{
			return EasyDataPL.Delete("DELETE FROM BIMImportOption WHERE BIMImportOption_Id = " + Id);
		}
	}
}
