/*
 * Base for schema migrations, which DataMigrator builds with a connection string, asks IsPending,
 * then runs Migrate.
 */
namespace Synoro.Products.TourPlanner.MapVisualization.Data.Migrations
{
  abstract class IMigration
  {
    protected string mConnectionString;

    public string Id;

    public IMigration(string connectionString)
    {
      this.mConnectionString = connectionString;
      // Id is the concrete class name, which sets the run order.
      Id = this.GetType().Name;
    }

    public abstract bool IsPending();
    public abstract void Migrate();
  }
}
