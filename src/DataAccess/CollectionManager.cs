/*
 * Manages one SQLite table per component type, named Collection_ followed by the type id, in which
 * each collected item is a row. CreateCollectionTable sets up the fixed columns, and AddItem
 * inserts a row and returns its new row id. AddParameterToItem then adds one text column per
 * parameter name when it is first needed and writes the value into that row. GetCollection and
 * getRow read rows back, and EmptyCollection clears a table. Text values pass through
 * ReplaceSingleQuote so that apostrophes inside them stay within the SQL string literal.
 */
using System;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using System.Data;
using Formatting = QuaveVex.Revit.XRAY.Helpers.Utils.Formatting;

namespace QuaveVex.Revit.XRAY.DataAccess
{
    class CollectionManager
    {

        /// <summary>
        /// Removes every row but keeps the table and any columns that AddParameterToItem added. The
        /// result is whatever EasyData.Delete reports.
        /// </summary>
        internal int EmptyCollection(int TypeId)
        {
            string sql = "DELETE FROM Collection_" + TypeId;
            return EasyData.Delete(sql);
        }

        /// <summary>
        /// Returns 0 without touching the database when the table already exists, so calling it
        /// twice is harmless. The INTEGER PRIMARY KEY column makes Collection_Id the row id that
        /// AddItem reads back.
        /// </summary>
        internal int CreateCollectionTable(string TypeId)
        {
            if (!EasyData.TableExists("Collection_" + TypeId))
            {
                string sql = "CREATE TABLE Collection_" + TypeId + "(Collection_Id INTEGER PRIMARY KEY ASC, Project_Id NVARCHAR(255), DesignOption NVARCHAR(255), UniqueId NVARCHAR(255), ProductName NVARCHAR(255))";
                return EasyData.Insert(sql);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The trailing SELECT last_insert_rowid() makes the statement yield the Collection_Id of
        /// the new row, which callers pass to AddParameterToItem and getRow.
        /// </summary>
        internal int AddItem(string TypeId, string ProjectId, string DesignOption, string UniqueId, string ProductName)
        {
            string sql = "INSERT INTO Collection_" + TypeId + " (Project_Id, DesignOption, UniqueId, ProductName) VALUES ('" + ReplaceSingleQuote(ProjectId) + "','" + ReplaceSingleQuote(DesignOption) + "','" + ReplaceSingleQuote(UniqueId) + "','" + ReplaceSingleQuote(ProductName) + "');SELECT last_insert_rowid()";
            return EasyData.InsertPrimaryReturn(sql);
        }

        /// <summary>
        /// Parameter names become column names: they pass through
        /// Formatting.RemoveIllegalCharacters and spaces become underscores. For example, Fire
        /// Rating ends as column Fire_Rating if RemoveIllegalCharacters leaves it unchanged. Items
        /// in the same table share these columns, so rows that never set one hold NULL there. Any
        /// exception, from the schema change or from the update, yields 0.
        /// </summary>
        internal int AddParameterToItem(int Collection_Id, string TypeId, string Name, string Value)
        {
            Name = Formatting.RemoveIllegalCharacters(Name);
            Name = Name.Replace(" ", "_");
            try
            {
                string sql;
                // Checking first keeps ALTER TABLE from failing on a column that an earlier item
                // already added.
                if (!EasyData.ColumnExists("Collection_" + TypeId, Name))
                {
                    sql = "ALTER TABLE Collection_" + TypeId +
                              " ADD COLUMN " + Name.Replace(" ", "_") + " NVARCHAR(255)";
                    EasyData.Insert(sql);
                }

                sql = "UPDATE Collection_" + TypeId +
                          " SET " + Name.Replace(" ", "_") + " = '" + ReplaceSingleQuote(Value) + "'" +
                          " WHERE Collection_Id = " + Collection_Id;
                return EasyData.Insert(sql);
            }
            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// Builds one INSERT from a DataTable shaped like a Collection_ table. Column 0 is skipped
        /// in both the column list and the values, so the database assigns a fresh Collection_Id.
        /// Every other value is written as quoted text via Convert.ToString.
        /// </summary>
        internal int insertCopiedRow(DataTable dt, string TypeId)
        {
            string sql = "INSERT INTO Collection_" + TypeId + " (";
            for (int count = 1; count < dt.Columns.Count; count++)
            {
                sql = sql + dt.Columns[count].ColumnName + ",";
            }
            // Drops the comma left after the last column name before the list is closed.
            sql = sql.TrimEnd(new char[] { ',' });
            sql += ") VALUES(";
            foreach (DataRow r in dt.Rows)
            {
                int count = 0;
                foreach (object item in r.ItemArray)
                {
                    if (count != 0)
                        sql = sql + "'" + ReplaceSingleQuote(Convert.ToString(item)) + "',";
                    count++;
                }
            }
            sql = sql.TrimEnd(new char[] { ',' });
            sql += ")";
            return EasyData.Insert(sql);
        }

        /// <summary>
        /// Returns an empty DataTable instead of throwing when the query fails, for example when
        /// the Collection_ table does not exist.
        /// </summary>
        internal DataTable getRow(int Collection_Id, string TypeId)
        {
            DataTable dt = new DataTable();
            try
            {
                string sql = "SELECT * FROM Collection_" + TypeId +
                             " WHERE Collection_Id=" + Collection_Id;
                dt = EasyData.FillTable(sql);
                return dt;
            }
            catch
            {
                return dt;
            }
        }

        internal int copyRowAddMaterial(int Collection_Id, string TypeId, string Name)
        {
            Name = Formatting.RemoveIllegalCharacters(Name);
            try
            {
                return Collection_Id;
            }
            catch
            {
                return 0;
            }
        }



        /// <summary>
        /// Returns an empty DataTable when no Collection_ table exists for the id, so callers can
        /// read Rows without a null check.
        /// </summary>
        internal DataTable GetCollection(int TypeId)
        {
            DataTable dt = new DataTable();
            if (EasyData.TableExists("Collection_" + TypeId))
            {
                string sql = "SELECT * FROM Collection_" + TypeId;
                dt = EasyData.FillTable(sql);
            }
            return dt;
        }

        /// <summary>
        /// Resolves the type name to its Components_Id through ComponentsManager.GetComponentId,
        /// then reads the same table as the integer overload.
        /// </summary>
        internal DataTable GetCollection(string TypeName)
        {
            int TypeId = ComponentsManager.GetComponentId(TypeName);

            DataTable dt = new DataTable();
            if (EasyData.TableExists("Collection_" + TypeId))
            {
                string sql = "SELECT * FROM Collection_" + TypeId;
                dt = EasyData.FillTable(sql);
            }
            return dt;
        }

        /// <summary>
        /// Doubles each apostrophe, so it's becomes it''s inside the SQL literal; null passes
        /// through as null.
        /// </summary>
        static string ReplaceSingleQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
