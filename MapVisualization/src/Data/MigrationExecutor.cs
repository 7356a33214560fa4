/*
 * Applies pending schema migrations through DataMigrator using the shared connection string; any
 * exception is swallowed, so callers get no signal of failure.
 */
using System;
using Synoro.Products.TourPlanner.MapVisualization.Data.Migrations;

namespace Synoro.Products.TourPlanner.MapVisualization.Data
{
    public static class MigrationExecutor
    {
        public static void RunPendingMigrations()
        {
            try
            {
                DataMigrator m = new DataMigrator(MapGlobals.GetConnectionString());
                m.UpdatePendingChanges();
            }
            catch (Exception exc)
            {
            }
        }
    }
}
