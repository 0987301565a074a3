/*
 * Manages the BIMImport table, the parent of config, option and product rows, through EasyDataPL
 * with SQL built as text. Lookup, insert and update each work on a single row. DeleteBIMImport
 * uses the other managers to remove the child rows before it removes the import itself. It finds
 * them by the import's id in each child table's BIMImport_Id.
 */
using System;
using System.Data;
using QuaveVex.Revit.XRAY.PipelineAPI.DataAccess.Tools;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;


namespace QuaveVex.Revit.XRAY.PipelineAPI.DataAccess
{
	internal class BIMImportManager
	{
		public static DataTable GetAll()
		{
			return EasyDataPL.FillTable("SELECT * FROM BIMImport");
		}

		public static DataRow GetBIMImportById(int BIMImport_Id)
		{
			string sqlCmd = "SELECT * FROM BIMImport WHERE BIMImport_Id = " + BIMImport_Id;
			DataTable dt = EasyDataPL.FillTable(sqlCmd);
			// When no row has this id the filled table is empty, and Rows[0] throws
			// IndexOutOfRangeException.
			DataRow row = dt.Rows[0];
			return row;
		}

		public static DataTable GetBIMImportByHouseId(int House_Id)
		{
			// The house id is compared with BIMImport_AssetId, the column that InsertBIMImport
			// fills from AssetId.
			string sqlCmd = "SELECT * FROM BIMImport WHERE BIMImport_AssetId = " + House_Id;
			return EasyDataPL.FillTable(sqlCmd);
		}

		public static int InsertBIMImport(int AssetTypeId, int SourceTypeId, int TypeId, int AssetId, string Name, string ImportDate, string SourceTypesId)
		{
			// ImportDate and SourceTypesId are strings and pass through ReplaceApos like Name. The
			// four ints are quoted, so an AssetId of 12 becomes '12'.
			string sqlCmd = "INSERT INTO BIMImport (BIMImportAssetType_Id, BIMImportSourceType_Id, BIMImportType_Id, BIMImport_AssetId, BIMImport_Name, BIMImport_ImportDate, SourceTypes_Id) "
				+ "VALUES "
				+ "('" + AssetTypeId + "', '" + SourceTypeId + "', '" + TypeId + "', '" + AssetId + "', '" + Formatting.ReplaceApos(Name) + "', '" + Formatting.ReplaceApos(ImportDate) + "', '" + Formatting.ReplaceApos(SourceTypesId) + "'); SELECT last_insert_rowid()";

			// returns last identity value if table has identity field
			return EasyDataPL.InsertPrimaryReturn(sqlCmd);
		}

		public static int UpdateBIMImport(int Id, int AssetTypeId, int SourceTypeId, int TypeId, int AssetId, string Name, string ImportDate, string SourceTypesId)
		{
			string sqlCmd = "UPDATE BIMImport SET "
				+ "BIMImportAssetType_Id = '" + AssetTypeId
				+ "', BIMImportSourceType_Id = '" + SourceTypeId
				+ "', BIMImportType_Id = '" + TypeId
				+ "', BIMImport_AssetId = '" + AssetId
				+ "', BIMImport_Name = '" + Formatting.ReplaceApos(Name)
				+ "', BIMImport_ImportDate = '" + Formatting.ReplaceApos(ImportDate)
				+ "', SourceTypes_Id = '" + Formatting.ReplaceApos(SourceTypesId)
				+ "' WHERE BIMImport_Id = " + Id;

			return EasyDataPL.Update(sqlCmd);
		}

		public static int DeleteBIMImport(int Id)
		{
			// Each child query is read into a DataTable before its loop starts, so the deletes do
			// not change the rows being iterated. Products go first, and DeleteBIMImportProduct
			// also clears each product's element id rows.
			foreach (DataRow Product in BIMImportProductManager.GetBIMImportProductsByImportId(Id).Rows)
			{
				BIMImportProductManager.DeleteBIMImportProduct(Convert.ToInt32(Product["BIMImportProduct_Id"]));
			}
			foreach (DataRow Config in BIMImportConfigManager.GetBIMImportConfigByImportId(Id).Rows)
			{
				BIMImportConfigManager.DeleteBIMImportConfig(Convert.ToInt32(Config["BIMImportConfig_Id"]));
			}
			foreach (DataRow Option in BIMImportOptionManager.GetBIMImportOptionByImportId(Id).Rows)
			{
				BIMImportOptionManager.DeleteBIMImportOption(Convert.ToInt32(Option["BIMImportOption_Id"]));
			}
			// Runs only after the config, option and product rows for this BIMImport_Id have been
			// deleted, so none of them is left pointing at a removed import.
			return EasyDataPL.Delete("DELETE FROM BIMImport WHERE BIMImport_Id = " + Id);
		}
	}
}
