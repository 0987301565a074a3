/*
 * Reads and writes BIMImportParameter rows, each holding a name and a value string tied to one
 * product through BIMImportProduct_Id. The SQL text is passed to EasyDataPL. Parameters can be
 * removed one at a time by their own id, or all at once for a product.
 */
using System.Data;
using QuaveVex.Revit.XRAY.PipelineAPI.DataAccess.Tools;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;


namespace QuaveVex.Revit.XRAY.PipelineAPI.DataAccess
{
	internal class BIMImportParameterManager
	{
		public static DataTable GetAll()
		{
			return EasyDataPL.FillTable("SELECT * FROM BIMImportParameter");
		}

		public static DataTable GetBIMImportParameterByProductId(int BIMImportProduct_Id)
		{
			string sqlCmd = "SELECT * FROM BIMImportParameter WHERE BIMImportProduct_Id = " + BIMImportProduct_Id;
			return EasyDataPL.FillTable(sqlCmd);
		}

		public static int InsertBIMImportParameter(int BIMImportProductId, string Name, string Value)
		{
			string sqlCmd = "INSERT INTO BIMImportParameter (BIMImportProduct_Id, BIMImportParameter_Name, BIMImportParameter_Value) "
				+ "VALUES "
				+ "('" + BIMImportProductId + "', '" + Formatting.ReplaceApos(Name) + "', '" + Formatting.ReplaceApos(Value) + "'); SELECT last_insert_rowid()";

			// returns last identity value if table has identity field
			return EasyDataPL.InsertPrimaryReturn(sqlCmd);
		}

		public static int UpdateBIMImportParameter(int Id, int BIMImportProductId, string Name, string Value)
		{
			string sqlCmd = "UPDATE BIMImportParameter SET "
				+ "BIMImportProduct_Id = '" + BIMImportProductId
				+ "', BIMImportParameter_Name = '" + Formatting.ReplaceApos(Name)
				+ "', BIMImportParameter_Value = '" + Formatting.ReplaceApos(Value)
				+ "' WHERE BIMImportParameter_Id = " + Id;

			return EasyDataPL.Update(sqlCmd);
		}

		public static int DeleteBIMImportParameter(int Id)
		{
			return EasyDataPL.Delete("DELETE FROM BIMImportParameter WHERE BIMImportParameter_Id = " + Id);
		}

		public static int DeleteBIMImportParameterByProductId(int ProductId)
		{
			// A single statement deletes every parameter whose BIMImportProduct_Id matches. A
			// product with none matches no rows, and the statement still runs.
			return EasyDataPL.Delete("DELETE FROM BIMImportParameter WHERE BIMImportProduct_Id = " + ProductId);
		}
	}
}
