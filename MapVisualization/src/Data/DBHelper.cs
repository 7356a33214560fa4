/*
 * Hides the SQL differences between SQLite and a TOP-style engine, chosen by
 * MapGlobals.IsSQLiteDB, when limiting rows and reading single values, and uses these helpers to
 * find the insertion date of the n-th newest row in Routes. Each route query opens its own
 * connection from MapGlobals, checks the row count first, then runs a nested limited query, and
 * closes the connection in a finally block. Exceptions are swallowed and turned into a default
 * result instead of being rethrown.
 */
using System;
using System.Data.Common;
using System.Data;

namespace Synoro.Products.TourPlanner.MapVisualization.Data
{
    public class DBHelper
    {
        /// <summary>
        /// Limits a SELECT to nrEntries rows. SQLite gets a trailing LIMIT; otherwise " TOP n" is
        /// inserted at index 6, right after the six letters of SELECT, so cmd must start with that
        /// keyword. For example, "SELECT Id FROM R" with 3 becomes "SELECT TOP 3 Id FROM R".
        /// </summary>
        public static string AppendNEntries(string cmd, int nrEntries = 1)
        {
            if (MapGlobals.IsSQLiteDB())
            {
                return string.Format("{0} LIMIT {1}", cmd, nrEntries);
            }
            return cmd.Insert(6, string.Format(" TOP {0}", nrEntries));
        }
        /// <summary>
        /// On SQLite, the first column of the first row is read through a data reader. Elsewhere,
        /// ExecuteScalar is used and the cast unboxes it, so the value must be a boxed Int32 and a
        /// null result throws.
        /// </summary>
        public static int GetScalarValueInt32(DbCommand cmd)
        {
            if (MapGlobals.IsSQLiteDB())
            {
                DbDataReader r = cmd.ExecuteReader();
                if (r.Read())
                {
                    return r.GetInt32(0);
                }
            }
            return (int)cmd.ExecuteScalar();
        }

        /// <summary>
        /// Uses the same engine split as GetScalarValueInt32 but returns the raw value, so callers
        /// do their own conversion.
        /// </summary>
        public static object GetScalarValueObject(DbCommand cmd)
        {
            if (MapGlobals.IsSQLiteDB())
            {
                DbDataReader r = cmd.ExecuteReader();
                if (r.Read())
                {
                    return r.GetValue(0);
                }
            }
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Returns true when fewer than n routes exist, when the query yields null, or when any
        /// exception occurs. Otherwise it compares the n-th newest route's InsertionDate with
        /// minDate.
        /// </summary>
        public static bool IsNLatestRouteRequestBefore(int n, DateTime minDate)
        {
            DbConnection connection = null;
            try
            {
                connection = MapGlobals.GetConnection();
                connection.Open();
                var nRoutes = connection.CreateCommand();
                nRoutes.CommandText = "SELECT COUNT(*) FROM Routes";
                if (GetScalarValueInt32(nRoutes) < n)
                {
                    return true;
                }
                var cmd = connection.CreateCommand();
                // The inner query keeps the n highest Ids, and the outer one sorts them ascending
                // and keeps one row, which is the n-th newest. With Ids 1 to 5 and n = 3, the
                // inner set is 5, 4, 3 and the result is the date of Id 3.
                var Nrequests = AppendNEntries("SELECT Id, InsertionDate FROM Routes ORDER BY Id DESC", n);
                cmd.CommandText = AppendNEntries(string.Format("SELECT InsertionDate FROM ({0}) Temp ORDER BY Id", Nrequests), 1);
                object max = GetScalarValueObject(cmd);
                if (max == null)
                {
                    return true;
                }
                return Convert.ToDateTime(max) < minDate;
            }
            catch (Exception exc)
            {
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the same query as IsNLatestRouteRequestBefore but returns the date itself. It
        /// returns null when fewer than n routes exist, when the value is null, or when anything
        /// throws.
        /// </summary>
        public static DateTime? GetNLatestRouteRequest(int n)
        {
            DbConnection connection = null;
            try
            {
                connection = MapGlobals.GetConnection();
                connection.Open();
                var nRoutes = connection.CreateCommand();
                nRoutes.CommandText = "SELECT COUNT(*) FROM Routes";
                if (GetScalarValueInt32(nRoutes) < n)
                {
                    return null;
                }
                var cmd = connection.CreateCommand();
                var Nrequests = AppendNEntries("SELECT Id, InsertionDate FROM Routes ORDER BY Id DESC", n);
                cmd.CommandText = AppendNEntries(string.Format("SELECT InsertionDate FROM ({0}) Temp ORDER BY Id", Nrequests), 1);
                object max = GetScalarValueObject(cmd);
                if (max == null)
                {
                    return null;
                }
                return Convert.ToDateTime(max);
            }
            catch
            {
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Convert.ToInt64 accepts any boxed numeric type, so callers need not know which integer
        /// width the provider returned; a null value gives 0.
        /// </summary>
        public static Int64 GetInt64(object value)
        {
            return Convert.ToInt64(value);
        }

    }

}
