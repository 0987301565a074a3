/*
 * Wraps System.Data.SQLite so callers can run one statement and get back a plain result. The
 * connection string is fixed once from the SQLiteDbDirectory setting when the class is first used.
 * Each method checks that setting again through DatabaseExists, then opens a new connection and
 * closes it before returning. Exceptions raised while opening or executing are caught inside each
 * method and turned into a return value. Apart from FillString's Item2, a missing database or a
 * failed statement therefore looks to callers like an empty or zero result.
 */
using System;
using System.Data;
using System.Data.SQLite;
using QuaveVex.Revit.XRAY.Properties;

namespace QuaveVex.Revit.XRAY.DataAccess.Tools
{
    internal static class EasyData
    {

        #region Static Fields

        /// <summary>
        /// Set once by the static constructor, so a later change to the setting does not reach it,
        /// although DatabaseExists reads the setting anew on every call.
        /// </summary>
        internal static string StrConnection;

        #endregion Static Fields

        #region Constructors

        static EasyData() => StrConnection = @"Data Source=" + QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory;

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns true only when the file exists and a connection actually opens; the connection
        /// is closed straight away.
        /// </summary>
        internal static bool CheckDataConnection()
        {

            if (!DatabaseExists(QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory))
            {
                return false;
            }

            try
            {
                using (SQLiteConnection conn = new(StrConnection))
                {
                    conn.Open();
                    conn.Close();
                    return true;
                }
            }
            catch
            {
                return false;
            }

        }


        /// <summary>
        /// Exceptions from Open or Fill are swallowed, so the caller gets whatever was loaded
        /// before the failure, which may be an empty table with no columns. A null parameters array
        /// is skipped.
        /// </summary>
        internal static DataTable FillTable(string SQL, params SQLiteParameter[] parameters)
        {
            if (!DatabaseExists(QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory))
            {
                return new DataTable();
            }

            using (SQLiteConnection cn = new(StrConnection))
            {
                using (SQLiteCommand cmd = new(SQL, cn))
                {
                    if (parameters != null) cmd.Parameters.AddRange(parameters);
                    using (SQLiteDataAdapter adapter = new(cmd))
                    {
                        DataTable dt = new();
                        try
                        {
                            cn.Open();
                            adapter.Fill(dt);
                        }
                        catch
                        { }
                        finally
                        {
                            cn.Close();
                        }
                        return dt;
                    }
                }

            }
        }


        /// <returns>Item1 string of result
        /// Item2 Exception if one was picked</returns>
        internal static Tuple<string, Exception> FillString(string SQL)
        {
            if (!DatabaseExists(QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory))
            {
                return new Tuple<string, Exception>("", null);
            }

            using (SQLiteConnection cn = new(StrConnection))
            {
                using (SQLiteCommand cmd = new(SQL, cn))
                {
                    try
                    {
                        cn.Open();
                        // ExecuteScalar gives the first column of the first row. The as cast
                        // yields null both when there is no row and when the value is not text, so
                        // Item1 can be null here, unlike the empty string of the other paths.
                        string result = cmd.ExecuteScalar() as string;
                        return new Tuple<string, Exception>(result, null);
                    }
                    catch(Exception e)
                    {
                        return new Tuple<string, Exception>("", e);
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
        }


        internal static int FillInteger(string SQL, params SQLiteParameter[] parameters)
        {

            if (!DatabaseExists(QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory))
            {
                return 0;
            }

            using (SQLiteConnection cn = new(StrConnection))
            {
                using (SQLiteCommand cmd = new(SQL, cn))
                {
                    if (parameters != null) cmd.Parameters.AddRange(parameters);
                    try
                    {
                        cn.Open();
                        // Convert.ToInt32 maps a null scalar (no row) to 0, so 0 is also the
                        // not-found result. A DBNull or non-numeric value throws inside the try
                        // and likewise returns 0.
                        return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    catch
                    {
                        return 0;
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }

        }

        internal static int Insert(string SQL, params SQLiteParameter[] parameters)
        {
            if (!DatabaseExists(QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory))
            {
                return 0;
            }

            using (SQLiteConnection cn = new(StrConnection))
            {
                using (SQLiteCommand cmd = new(SQL, cn))
                {
                    if (parameters != null) cmd.Parameters.AddRange(parameters);
                    try
                    {
                        cn.Open();
                        // Returns the number of rows changed, not a generated key; see
                        // InsertPrimaryReturn for that.
                        return cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                        return 0;
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
        }

        internal static int InsertPrimaryReturn(string SQL, params SQLiteParameter[] parameters)
        {
            if (!DatabaseExists(QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory))
            {
                return 0;
            }
            using (SQLiteConnection cn = new(StrConnection))
            {
                using (SQLiteCommand cmd = new(SQL, cn))
                {
                    if (parameters != null) cmd.Parameters.AddRange(parameters);
                    try
                    {
                        cn.Open();
                        // Expects SQL that ends with a SELECT returning the key, such as
                        // "...;SELECT last_insert_rowid()". The INSERT yields no result set, so
                        // the scalar is that SELECT's value.
                        return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    catch
                    {
                        return 0;
                    }
                    finally
                    {
                        cn.Close();
                    }

                }

            }
        }

        internal static int Update(string SQL, params SQLiteParameter[] parameters)
        {
            if (!DatabaseExists(QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory))
            {
                return 0;
            }

            using (SQLiteConnection cn = new(StrConnection))
            {
                using (SQLiteCommand cmd = new(SQL, cn))
                {
                    if (parameters != null) cmd.Parameters.AddRange(parameters);
                    // rowCount stays 0 unless ExecuteNonQuery completes.
                    int rowCount = 0;
                    try
                    {
                        cn.Open();
                        rowCount = cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                        return 0;
                    }
                    finally
                    {
                        cn.Close();
                    }
                    return rowCount;
                }
            }
        }

        /// <summary>
        /// Takes no parameters, so callers place every value in the SQL text.
        /// </summary>
        internal static int Delete(string SQL)
        {
            if (!DatabaseExists(QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory))
            {
                return 0;
            }

            using (SQLiteConnection cn = new(StrConnection))
            {
            using (SQLiteCommand cmd = new(SQL, cn))
                {
                    int rowCount = 0;
                    try
                    {
                        cn.Open();
                        rowCount = cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                        return 0;
                    }
                    finally
                    {
                        cn.Close();
                    }
                    return rowCount;
                }
            }
        }


        internal static bool TableExists(string name)
        {
            if (!DatabaseExists(QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory))
            {
                return false;
            }


            using (SQLiteConnection cn = new(StrConnection))
            {
                using (SQLiteCommand cmd = new(cn))
                {

                    // Matches any sqlite_master entry with that name, so indexes, views and
                    // triggers count as well as tables.
                    cmd.CommandText = "SELECT name FROM sqlite_master WHERE name=@name";
                    cmd.Parameters.AddWithValue("@name", name ?? "");
                    try
                    {
                        cn.Open();
                        using SQLiteDataReader r = cmd.ExecuteReader();
                        if (r.HasRows)
                        {
                            return true;
                        }
                        else { return false; }

                    }
                    catch
                    {
                        return true;
                    }
                    finally
                    {
                        cn.Close();
                    }

                }
            }
        }

        /// <summary>
        /// Checks the SQLiteDbDirectory setting and returns false when it is null, empty or names
        /// no existing file. The other methods call this first and return their empty result on
        /// false.
        /// </summary>
        internal static bool DatabaseExists(string path)
        {
            if (string.IsNullOrEmpty(QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory) ||
                !System.IO.File.Exists(QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory)
                )
            {
                return false;
            }
            else { return true; }
        }

        internal static bool ColumnExists(string tableName, string columnName)
        {
            if (!DatabaseExists(QuaveVex.Revit.XRAY.Properties.Settings.Default.SQLiteDbDirectory))
            {
                return false;
            }

            using (SQLiteConnection cn = new(StrConnection))
            {
                using (SQLiteCommand cmd = new(cn))
                {
                    // Detects a column by running "SELECT column FROM table". If the statement
                    // executes, the column exists; any exception, including a missing table, reads
                    // as absent. No rows are read.
                    cmd.CommandText = "SELECT " + columnName + " FROM " + tableName;
                    try
                    {
                        cn.Open();

                        using SQLiteDataReader r = cmd.ExecuteReader();
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
        }

        #endregion Methods
    }
}
