/*
 * Runs raw SQL strings against a SQLite database file whose path comes from the
 * BatchUploadDBDirectory setting. Every method first asks DatabaseExists whether that file is
 * present, then opens a new connection, runs a single command and closes the connection, so calls
 * share no connection or transaction state and need no particular order. Failures are mostly
 * turned into neutral results such as 0, false or an empty table rather than thrown. FillString is
 * the one method that hands the caught exception back to the caller.
 */
namespace QuaveVex.Revit.XRAY.PipelineAPI.DataAccess.Tools;


using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;

using QuaveVex.Revit.XRAY.Properties;

internal static class EasyDataPL
{

    #region "Properties"

    // Built from the setting on every use, so queries open the same path that DatabaseExists checks.
    internal static string StrConnection => "Data Source=" + Settings.Default.BatchUploadDBDirectory;

    #endregion "Properties"

    #region "Data Acess"

    /// <summary>
    /// Returns true only when the file exists and a connection to it opens; any exception thrown
    /// while opening is turned into false.
    /// </summary>
    internal static bool CheckDataConnection()
    {
        if (!DatabaseExists(Settings.Default.BatchUploadDBDirectory))
        {
            return false;
        }

        try
        {
            using var connection = new SQLiteConnection(StrConnection);
            connection.Open();
            connection.Close();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// On a missing file this returns an empty table. Errors during Open or Fill are swallowed, and
    /// the table is returned as it stands, holding whatever rows were loaded before the failure,
    /// often none. A caller therefore cannot tell a failed query from an empty result.
    /// </summary>
    internal static DataTable FillTable(string SQL)
    {
        // Check for Database Existance
        if (!DatabaseExists(Settings.Default.BatchUploadDBDirectory))
        {
            return new DataTable();
        }

        using (SQLiteConnection connection = new SQLiteConnection(StrConnection))
        {
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, connection))
            {
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                {
                    DataTable DT = new DataTable();

                    try
                    {
                        connection.Open();
                        adapter.Fill(DT);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        connection.Close();
                    }

                    return DT;
                }
            }
        }
    }

    /// <summary>
    /// Item1 is the first column of the first row, read with an "as string" cast. If there is no
    /// row, or the value is not text (an integer 5, say), Item1 is null and Item2 is null. A
    /// missing file gives ("", null), and a failure gives ("", the exception).
    /// </summary>
    internal static Tuple<string, Exception> FillString(string SQL)
    {
        // Check for Database existence
        if (!DatabaseExists(Settings.Default.BatchUploadDBDirectory))
        {
            return new Tuple<string, Exception>("", null);
        }

        using (SQLiteConnection connection = new SQLiteConnection(StrConnection))
        {
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, connection))
            {
                try
                {
                    connection.Open();
                    // The connection is opened inside the try, so an Open failure is also reported
                    // through Item2.
                    var result = cmd.ExecuteScalar() as string;
                    return new Tuple<string, Exception>(result, null);
                }
                catch(Exception ex)
                {
                    return new Tuple<string, Exception>("", ex);
                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }

    /// <summary>
    /// Convert.ToInt32 accepts a numeric or numeric-text scalar, so the text "42" gives 42. When
    /// there are no rows the scalar is null, and the result is 0. DBNull, non-numeric text and
    /// values outside the int range throw, and the catch turns them into 0.
    /// </summary>
    internal static int FillInteger(string SQL)
    {
        // Check for Database Existance
        if (!DatabaseExists(Settings.Default.BatchUploadDBDirectory))
        {
            return 0;
        }

        using (SQLiteConnection connection = new SQLiteConnection(StrConnection))
        {
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, connection))
            {
                try
                {
                    connection.Open();
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch {
                    return 0;
                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }

    /// <summary>
    /// Returns the row count from ExecuteNonQuery. A result of 0 can equally mean no rows matched,
    /// a missing file or a failed statement.
    /// </summary>
    internal static int Insert(string SQL)
    {
        // Check for Database Existance
        if (!DatabaseExists(Settings.Default.BatchUploadDBDirectory))
        {
            return 0;
        }

        using (SQLiteConnection connection = new SQLiteConnection(StrConnection))
        {
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, connection))
            {
                try
                {
                    connection.Open();
                    int count = cmd.ExecuteNonQuery();
                    return count;
                }
                catch {
                    return 0;
                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }

    /// <summary>
    /// Returns the first column of the first row the SQL yields, converted to int, so the statement
    /// must itself select the key it wants returned. The result is 0 on a missing file, on any
    /// error, or when there is no row.
    /// </summary>
    internal static int InsertPrimaryReturn(string SQL)
    {
        // Check for Database Existance
        if (!DatabaseExists(Settings.Default.BatchUploadDBDirectory))
        {
            return 0;
        }

        using (SQLiteConnection connection = new SQLiteConnection(StrConnection))
        {
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, connection))
            {
                try
                {
                    connection.Open();
                    var id = Convert.ToInt32(cmd.ExecuteScalar());
                    return id;
                }
                catch {
                    return 0;
                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }

    /// <summary>
    /// Shares the shape of Delete: count stays 0 unless ExecuteNonQuery completes. The catch
    /// returns 0 directly, and the finally block still closes the connection.
    /// </summary>
    internal static int Update(string SQL)
    {
        // Check for Database Existance
        if (!DatabaseExists(Settings.Default.BatchUploadDBDirectory))
        {
            return 0;
        }

        using (SQLiteConnection connection = new SQLiteConnection(StrConnection))
        {
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, connection))
            {
                int count = 0;

                try
                {
                    connection.Open();
                    count = cmd.ExecuteNonQuery();
                }
                catch
                {
                    return 0;
                }
                finally
                {
                    connection.Close();
                }
                return count;
            }
        }
    }

    internal static int Delete(string SQL)
    {
        // Check for Database Existance
        if (!DatabaseExists(Settings.Default.BatchUploadDBDirectory))
        {
            return 0;
        }

        using (SQLiteConnection connection = new SQLiteConnection(StrConnection))
        {
            using (SQLiteCommand cmd = new SQLiteCommand(SQL, connection))
            {
                int count = 0;

                try
                {
                    connection.Open();
                    count = cmd.ExecuteNonQuery();
                }
                catch
                {
                    return 0;
                }
                finally
                {
                    connection.Close();
                }
                return count;
            }
        }
    }

    /// <summary>
    /// sqlite_master lists tables, indexes, views and triggers, so a match on any of these kinds of
    /// schema object with this name returns true.
    /// </summary>
    internal static bool TableExists(string name)
    {
        if (!DatabaseExists(Settings.Default.BatchUploadDBDirectory))
        {
            return false;
        }

        using (SQLiteConnection Connection = new(StrConnection))
        {
            using (SQLiteCommand cmd = new(Connection))
            {
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE name=@name";
                // The name is bound as a parameter rather than spliced into the text; a null name
                // is bound as an empty string.
                cmd.Parameters.AddWithValue("@name", name ?? string.Empty);
                try
                {
                    Connection.Open();
                    using var rdr = cmd.ExecuteReader();
                    // HasRows is true as soon as sqlite_master returns at least one row with this
                    // name.
                    if (rdr.HasRows)
                    {
                        return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    Connection.Close();
                }
            }
        }
    }

    /// <summary>
    /// Tests the configured setting value. A null or empty setting, or no file at that location,
    /// gives false.
    /// </summary>
    internal static bool DatabaseExists(string path)
    {
        if (string.IsNullOrEmpty(Settings.Default.BatchUploadDBDirectory) ||
            !File.Exists(Settings.Default.BatchUploadDBDirectory))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Builds the query by joining the two names into SELECT text and treats an accepted reader as
    /// proof the column exists. Any error, such as an unknown table or column, returns false.
    /// </summary>
    internal static bool ColumnExists(string tableName, string columnName)
    {
        // Check for Database Existance
        if (!DatabaseExists(Settings.Default.BatchUploadDBDirectory))
        {
            return false;
        }

        using (SQLiteConnection connection = new SQLiteConnection(StrConnection))
        {
            using (SQLiteCommand cmd = new SQLiteCommand(connection))
            {
                cmd.CommandText = "SELECT " + columnName + " FROM " + tableName;
                try
                {
                    connection.Open();
                    // Only ExecuteReader is needed, since SQLite resolves the table and column
                    // names when preparing the statement; no rows are read.
                    using var rdr = cmd.ExecuteReader();
                    return true;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }
    #endregion
}
