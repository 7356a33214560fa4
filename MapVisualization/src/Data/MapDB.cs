/*
 * Entity Framework context for locations, routes and waypoints. The constructor probes the
 * database with a raw connection: if it opens, no initializer runs; if it fails and LocalDB is
 * installed, the database is created on first use. Saves run through EntityFramework.Triggers.
 */
using System.Data.Common;
using System.Data.Entity;
using EntityFramework.Triggers;
using Synoro.Products.TourPlanner.MapVisualization.Data.Migrations;
using Synoro.Products.TourPlanner.MapVisualization.GIS;

namespace Synoro.Products.TourPlanner.MapVisualization.Data
{
    public class MapDB : DbContext
    {
        public MapDB()
            : base(MapGlobals.GetConnectionString())
        {
            // With automatic change detection off, edits to tracked entities are saved only if
            // changes are detected or entry states are set explicitly.
            Configuration.AutoDetectChangesEnabled = false;
            try
            {
                DbConnection conn = MapGlobals.GetConnection();
                conn.Open();
                conn.Close();
                // SetInitializer is static, so this choice applies to every MapDB in the process.
                Database.SetInitializer<MapDB>(null);
            }
            catch
            {
                if (MapGlobals.IsLocalDBInstalled())
                {
                    //Create the DB if it doesn't exist
                    Database.SetInitializer<MapDB>(new CreateDatabaseIfNotExists<MapDB>());
                }
            }
        }
        
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Deleting a route deletes its waypoints, but deleting a location used as Start or End
            // does not cascade to routes.
            modelBuilder.Entity<GISRoute>().HasMany(w => w.WayPoints).WithRequired(w => w.Route).HasForeignKey(w => w.RouteId).WillCascadeOnDelete(true);
            modelBuilder.Entity<GISRoute>().HasRequired(t => t.Start).WithMany().HasForeignKey(d => d.StartId).WillCascadeOnDelete(false);
            modelBuilder.Entity<GISRoute>().HasRequired(t => t.End).WithMany().HasForeignKey(d => d.EndId).WillCascadeOnDelete(false);
        }

        public override int SaveChanges()
        {
            return this.SaveChangesWithTriggers(base.SaveChanges);
        }

        public DbSet<GISLocation> Locations { get; set; }
        public DbSet<GISRoute> Routes { get; set; }
        public DbSet<GISWayPoint> WayPoints { get; set; }
    }
}
