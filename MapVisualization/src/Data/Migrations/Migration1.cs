/*
 * Adds an InsertionDate DATETIME column to the Routes table when it is not there yet, opening a
 * connection from MapGlobals for each step.
 */
using System;

namespace Synoro.Products.TourPlanner.MapVisualization.Data.Migrations
{
  class Migration1 : IMigration
  {
    public Migration1(string connectionString)
      : base(connectionString)
    {
    }

    public override bool IsPending()
    {
      try
      {
        var conn = MapGlobals.GetConnection();
        conn.Open();

        // Restricts the Columns schema listing to table Routes. The fourth field of each row is
        // read as the column name and compared in lower case.
        System.Data.DataTable dt = conn.GetSchema("Columns", new[] { null, null, "Routes" });
        bool columnExists = false;
        foreach (var row in dt.Rows)
        {
          if ((row as System.Data.DataRow)[3].ToString().ToLower() == "insertiondate")
          {
            columnExists = true;
            break;
          }
        }

        conn.Close();

        return !columnExists;
      }
      catch (Exception ex)
      {
        // Any failure reports not pending, so Migrate is skipped.
        return false;
      }
    }

    public override void Migrate()
    {
      try
      {
        var conn = MapGlobals.GetConnection();
        conn.Open();

        var cmd = conn.CreateCommand();

        // Existing rows get NULL in the new column.
        cmd.CommandText = "ALTER TABLE Routes ADD InsertionDate DATETIME DEFAULT (NULL)";
        cmd.ExecuteNonQuery();

        conn.Close();
      }
      catch (Exception ex)
      { }
    }
  }
}
