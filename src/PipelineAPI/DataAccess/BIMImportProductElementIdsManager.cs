/*
 * Stores string values against a product in BIMImportProductElementIds, one row per value keyed by
 * BIMImportProduct_Id, with SQL text run by EasyDataPL.
 * BIMImportProductManager.DeleteBIMImportProduct calls DeleteBIMImportElementIdsByProductId before
 * it deletes the product row.
 */
using System.Data;
using QuaveVex.Revit.XRAY.PipelineAPI.DataAccess.Tools;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;

namespace QuaveVex.Revit.XRAY.PipelineAPI.DataAccess
{
	internal class BIMImportProductElementIdsManager
	{
		public static DataTable GetAll()
		{
			return EasyDataPL.FillTable("SELECT * FROM BIMImportProductElementIds");
		}

		public static DataTable GetBIMImportElementIdsByProductId(int BIMImportProduct_Id)
		{
			string sqlCmd = "SELECT * FROM BIMImportProductElementIds WHERE BIMImportProduct_Id = " + BIMImportProduct_Id;
			return EasyDataPL.FillTable(sqlCmd);
		}

		public static int InsertBIMImportElementIds(int BIMImportProductId, string Value)
		{
			string sqlCmd = "INSERT INTO BIMImportProductElementIds (BIMImportProduct_Id, BIMImportProductElementIds_Value) "
				+ "VALUES "
				+ "('" + BIMImportProductId + "', '" + Formatting.ReplaceApos(Value) + "'); SELECT last_insert_rowid()";

			// returns last identity value if table has identity field
			return EasyDataPL.InsertPrimaryReturn(sqlCmd);
		}

		public static int UpdateBIMImportElementIds(int Id, int BIMImportProductId, string Value)
		{
			string sqlCmd = "UPDATE BIMImportProductElementIds SET "
				+ "BIMImportProduct_Id = '" + BIMImportProductId
				+ "', BIMImportProductElementIds_Value = '" + Formatting.ReplaceApos(Value)
				+ "' WHERE BIMImportProductElementIds_Id = " + Id;

			return EasyDataPL.Update(sqlCmd);
		}

		public static int DeleteBIMImportElementIds(int Id)
		{
			return EasyDataPL.Delete("DELETE FROM BIMImportProductElementIds WHERE BIMImportProductElementIds_Id = " + Id);
		}

		public static int DeleteBIMImportElementIdsByProductId(int ProductId)
		{
			// Removes all rows for the product in one statement. DeleteBIMImportProduct relies on
			// this to clear them before the product row goes.
			return EasyDataPL.Delete("DELETE FROM BIMImportProductElementIds WHERE BIMImportProduct_Id = " + ProductId);
		}
	}
}
