/*
 * Static helpers that run SQL against SQLite files through System.Data.SQLite. Each call opens a
 * new connection through getConnection, runs one statement and closes the connection in a finally
 * block. Each method that opens a connection takes the shared objectlock first, so within the
 * process only one statement runs at a time. Errors are logged through KLogs.error and not
 * rethrown; queries then return null, 0 or a partial list. SQL text is used as given, and only the
 * three-argument execute binds parameter values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;

using System.Data.SQLite;

namespace com.zalsalio.kabala.commons
{
    public class KSQLiteTools
    {
        private static readonly Object objectlock = new object();

        /// <summary>
        /// Goes through execute, so a missing table is logged rather than thrown.
        /// </summary>
        public static void deleteTable(String dbname, String tablename)
        {
            execute(dbname, "drop table " + tablename);
        }
        public static bool existTable(String dbname, String tablename)
        {
            // count(*) always returns one row when the table exists. execuQuery returns null on
            // error, for example when the table is missing, so a non-null result means the table
            // exists.
            String[][] result = execuQuery(dbname, "select count(*) from " + tablename);

            if (result != null)
            {
                return true;
            }

            return false;

        }

        private static SQLiteConnection getConnection(String dbname)
        {
            String dburl = dbname;

            // When KFileTools.isFile says dbname is not a file, it is treated as relative to the
            // current directory. For example, "data.db" becomes CurrentDirectory + "/data.db". The
            // returned connection is already open and the caller must close it.
            if (!KFileTools.isFile(dbname))
            {
                dburl = System.Environment.CurrentDirectory + "/" + dbname;
            }

            SQLiteConnection conn = new SQLiteConnection("Data Source=" + dburl);
            conn.Open();
            return conn;
        }

        public static int countQuery(String dbname, String sql)
        {
            lock (objectlock)
            {
                SQLiteConnection conn = null;
                SQLiteCommand cmd = null;
                try
                {
                    // Opening inside try means a connection failure is logged and gives 0, unlike
                    // createTable and execute, where the open happens before try and its exception
                    // reaches the caller.
                    conn = getConnection(dbname);

                    cmd = new SQLiteCommand(sql, conn);
                    // Returns the count the query selects; errors are logged and give 0.
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch (Exception e)
                {
                    KLogs.error(e, sql);
                    return 0;
                }
                finally
                {
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }
            }

        }

        //  ===================== 建立新表
        public static void createTable(String dbname, String tablename, String[][] fields)
        {
            lock (objectlock)
            {
                SQLiteConnection conn = getConnection(dbname);

                StringBuilder sql = new StringBuilder();
                try
                {
                    // Each fields row is {name, type, size}, and the size is added in parentheses
                    // only when it is non-empty. For example, rows {"id","integer",""} and
                    // {"name","varchar","50"} on table t build "create table IF NOT EXISTS t (id
                    // integer  , name varchar (50) )". A row with fewer than three elements throws
                    // inside try and is logged.
                    sql.Append("create table IF NOT EXISTS ").Append(tablename).Append(" (");

                    if (fields != null)
                    {
                        // With null fields the statement has an empty column list.
                        for (int n = 0; n < fields.Length; n++)
                        {
                            sql.Append(fields[n][0]).Append(" ").Append(fields[n][1]).Append(" ");
                            if (fields[n][2] != null && fields[n][2].Length > 0)
                            {
                                sql.Append("(" + fields[n][2] + ")");
                            }
                            if (n < fields.Length - 1)
                            {
                                sql.Append(" , ");
                            }
                        }
                    }
                    sql.Append(" )");

                    SQLiteCommand cmd = new SQLiteCommand(sql.ToString(), conn);

                    cmd.ExecuteNonQuery();

                }
                catch (Exception e)
                {
                    KLogs.error(e, sql);
                }
                finally
                {
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }

            }
        }
        // =====================  查询数据库 返回 String[][]
        public static String[][] execuQuery(String dbname, String sql)
        {
            lock (objectlock)
            {
                SQLiteConnection conn = null;
                SQLiteCommand cmd = null;
                SQLiteDataReader reader = null;
                try
                {
                    conn = getConnection(dbname);

                    cmd = new SQLiteCommand(sql, conn);

                    reader = cmd.ExecuteReader();

                    // Returns null both when there are no rows and on error, so callers cannot
                    // tell the two apart.
                    if (!reader.HasRows)
                    {
                        return null;
                    }

                    int n = reader.FieldCount;

                    ArrayList al = new ArrayList();
                    while (reader.Read())
                    {
                        string[] tmp = new string[n];
                        for (int i = 0; i < n; i++)
                        {
                            try
                            {
                                // Every value is turned into a string; SQL NULL comes back as
                                // DBNull, whose ToString is an empty string. A column that throws
                                // is logged and left null in the row.
                                tmp[i] = reader.GetValue(i).ToString();
                            }
                            catch (Exception e)
                            {
                                KLogs.error(e, sql);
                            }

                        }
                        al.Add(tmp);
                    }

                    // Copies the untyped ArrayList into a jagged array, one string[] of FieldCount
                    // entries per row.
                    String[][] res = new String[al.Count][];
                    int index = 0;
                    foreach (String[] r in al)
                    {
                        res[index] = r;
                        index++;
                    }

                    return res;

                }
                catch (Exception e)
                {
                    KLogs.error(e, sql);
                    return null;
                }
                finally
                {
                    // The reader is closed before the connection, and this also runs on the early
                    // returns inside try.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }

            }
        }

        /// <summary>
        /// Like execuQuery, but each row becomes a dictionary from column name to raw value, with
        /// DBNull for SQL NULL.
        /// </summary>
        public static List<Dictionary<String, Object>> execuQueryJSON(String dbname, String sql)
        {
            lock (objectlock)
            {
                SQLiteConnection conn = null;
                SQLiteCommand cmd = null;
                SQLiteDataReader reader = null;

                List<Dictionary<String, Object>> list
                    = new List<Dictionary<string, object>>();

                try
                {
                    conn = getConnection(dbname);

                    cmd = new SQLiteCommand(sql, conn);

                    reader = cmd.ExecuteReader();

                    if (!reader.HasRows)
                    {
                        // No rows gives null, but an error gives the list read so far, possibly
                        // empty, because the catch does not return.
                        return null;
                    }

                    int n = reader.FieldCount;

                    while (reader.Read())
                    {
                        Dictionary<String, Object> line = new Dictionary<String, Object>();
                        for (int i = 0; i < n; i++)
                        {
                            // Dictionary.Add throws on a repeated column name, for example two
                            // unaliased columns with the same name. That ends the read in the
                            // catch and keeps the earlier rows.
                            line.Add(reader.GetName(i), reader.GetValue(i));
                        }
                        list.Add(line);
                    }
                }
                catch (Exception e)
                {
                    KLogs.error(e, sql);

                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }
                return list;

            }
        }

        //  ===================== 无查询操作
        public static void execute(String dbname, String sql)
        {
            lock (objectlock)
            {
                SQLiteConnection conn = getConnection(dbname);
                try
                {



                    SQLiteCommand cmd = new SQLiteCommand(sql, conn);

                    cmd.ExecuteNonQuery();

                }
                catch (Exception e)
                {

                    KLogs.error(e, sql);

                }
                finally
                {
                    conn.Close();

                }
            }

        }



        public static void execute(String dbname, String sql, Object[] datas)
        {
            lock (objectlock)
            {
                SQLiteConnection conn = getConnection(dbname);
                try
                {



                    SQLiteCommand cmd = new SQLiteCommand(sql, conn);

                    if (datas != null)
                    {
                        SQLiteParameter[] ps = new SQLiteParameter[datas.Length];
                        for (int i = 0; i < datas.Length; i++)
                        {
                            // Values bind by position as @1, @2, and so on, so the SQL must use
                            // those names. For example, "insert into t values(@1,@2)" with {"a",
                            // 5}. With null datas the statement runs with no bound values.
                            ps[i] = new SQLiteParameter("@" + (i + 1), datas[i]);
                        }
                        cmd.Parameters.AddRange(ps);
                    }

                    cmd.ExecuteNonQuery();

                }
                catch (Exception e)
                {

                    KLogs.error(e, sql);

                }
                finally
                {
                    conn.Close();

                }
            }

        }

    };
}
