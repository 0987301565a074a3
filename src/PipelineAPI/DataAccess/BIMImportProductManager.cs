/*
 * Manages BIMImportProduct rows, which link an import to a config and an option and carry text
 * fields plus a numeric quantity. SQL is built as text for EasyDataPL: strings pass through
 * ReplaceApos and the quantity is formatted in the invariant culture. Deleting a product first
 * clears its rows in BIMImportProductElementIds. BIMImportManager.DeleteBIMImport calls
 * DeleteBIMImportProduct for every product of an import.
 */
using System.Data;
using System.Globalization;
using QuaveVex.Revit.XRAY.PipelineAPI.DataAccess.Tools;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;

namespace QuaveVex.Revit.XRAY.PipelineAPI.DataAccess
{
	internal class BIMImportProductManager
	{
		public static DataTable GetAll()
		{
			return EasyDataPL.FillTable("SELECT * FROM BIMImportProduct");
		}

		public static DataRow GetBIMImportProductById(int BIMImportProduct_Id)
		{
			string sqlCmd = "SELECT * FROM BIMImportProduct WHERE BIMImportProduct_Id = " + BIMImportProduct_Id;
			DataTable dt = EasyDataPL.FillTable(sqlCmd);
			// An id with no row leaves the table empty, and Rows[0] throws
			// IndexOutOfRangeException.
			DataRow row = dt.Rows[0];
			return row;
		}

		public static DataTable GetBIMImportProductsByImportId(int BIMImport_Id)
		{
			// BIMImportManager.DeleteBIMImport uses this to find the products it must delete
			// before the import row goes.
			string sqlCmd = "SELECT * FROM BIMImportProduct WHERE BIMImport_Id = " + BIMImport_Id;
			return EasyDataPL.FillTable(sqlCmd);
		}

		/// <summary>
		/// Quantity is a decimal here but a double in UpdateBIMImportProduct. Both are joined into
		/// the SQL text as strings in the invariant culture, so the stored quantity stays a number.
		/// </summary>
		public static int InsertBIMImportProduct(int BIMImportId, string Name, string Description, string Level, string SKU, string Unit, decimal Quantity, string Use, string Phase, string Style, int BIMImportConfigId, int BIMImportOptionId, string Manufacturer)
		{
			// With the invariant culture a quantity of 2.5 is written as '2.5', even where the
			// current culture would print 2,5. The thirteen values must stay in the same order as
			// the thirteen columns listed before them.
			string sqlCmd = "INSERT INTO BIMImportProduct (BIMImport_Id, BIMImportProduct_Name, BIMImportProduct_Description, BIMImportProduct_Level, BIMImportProduct_SKU, BIMImportProduct_Unit, BIMImportProduct_Quantity, BIMImportProduct_Use, BIMImportProduct_Phase, BIMImportProduct_Style, BIMImportConfig_Id, BIMImportOption_Id, BIMImportProduct_Manufacturer) "
				+ "VALUES "
				+ "('" + BIMImportId + "', '" + Formatting.ReplaceApos(Name) + "', '" + Formatting.ReplaceApos(Description) + "', '" + Formatting.ReplaceApos(Level) + "', '" + Formatting.ReplaceApos(SKU) + "', '" + Formatting.ReplaceApos(Unit) + "', '" + Quantity.ToString(CultureInfo.InvariantCulture) + "', '" + Formatting.ReplaceApos(Use) + "', '" + Formatting.ReplaceApos(Phase) + "', '" + Formatting.ReplaceApos(Style) + "', '" + BIMImportConfigId + "', '" + BIMImportOptionId + "', '" + Formatting.ReplaceApos(Manufacturer) + "'); SELECT last_insert_rowid()";

			// returns last identity value if table has identity field
			return EasyDataPL.InsertPrimaryReturn(sqlCmd);
		}

		public static int UpdateBIMImportProduct(int Id, int BIMImportId, string Name, string Description, string Level, string SKU, string Unit, double Quantity, string Use, string Phase, string Style, int BIMImportConfigId, int BIMImportOptionId, string Manufacturer)
		{
			// Every column, including BIMImport_Id and both link ids, is overwritten, so callers
			// pass full current values. The ints are quoted, for example '6', while the WHERE id
			// is left unquoted.
			string sqlCmd = "UPDATE BIMImportProduct SET "
				+ "BIMImport_Id = '" + BIMImportId
				+ "', BIMImportProduct_Name = '" + Formatting.ReplaceApos(Name)
				+ "', BIMImportProduct_Description = '" + Formatting.ReplaceApos(Description)
				+ "', BIMImportProduct_Level = '" + Formatting.ReplaceApos(Level)
				+ "', BIMImportProduct_SKU = '" + Formatting.ReplaceApos(SKU)
				+ "', BIMImportProduct_Unit = '" + Formatting.ReplaceApos(Unit)
				+ "', BIMImportProduct_Quantity = '" + Quantity.ToString(CultureInfo.InvariantCulture)
				+ "', BIMImportProduct_Use = '" + Formatting.ReplaceApos(Use)
				+ "', BIMImportProduct_Phase = '" + Formatting.ReplaceApos(Phase)
				+ "', BIMImportProduct_Style = '" + Formatting.ReplaceApos(Style)
				+ "', BIMImportConfig_Id = '" + BIMImportConfigId
				+ "', BIMImportOption_Id = '" + BIMImportOptionId
				+ "', BIMImportProduct_Manufacturer = '" + Formatting.ReplaceApos(Manufacturer)
				+ "' WHERE BIMImportProduct_Id = " + Id;

			return EasyDataPL.Update(sqlCmd);
		}

		public static int DeleteBIMImportProduct(int Id)
		{
			// Element id rows go first so that none is left pointing at the deleted
			// BIMImportProduct_Id. The count from this call is discarded, and only the product
			// delete's result is returned.
			BIMImportProductElementIdsManager.DeleteBIMImportElementIdsByProductId(Id);
			return EasyDataPL.Delete("DELETE FROM BIMImportProduct WHERE BIMImportProduct_Id = " + Id);
		}
	}
}
