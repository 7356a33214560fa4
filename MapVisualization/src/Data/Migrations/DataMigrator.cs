/*
 * Finds migration classes by reflection and builds each one with the stored connection string. It
 * sorts them by Id and runs, in that order, those that report pending.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace Synoro.Products.TourPlanner.MapVisualization.Data.Migrations
{
  public sealed class DataMigrator
  {
    private string mConnectionString;

    public DataMigrator(string connectionString)
    {
      mConnectionString = connectionString;
    }

    List<IMigration> GetMigrations()
    {
      List<IMigration> res = new List<IMigration>();
      Type[] all;
      try
      {
        all = GetType().Assembly.GetTypes();
      }
      catch (ReflectionTypeLoadException e)
      {
        // Where WPF is missing (e.g. under Mono) its controls do not load; the migrations do.
        all = e.Types.Where(t => t != null).ToArray();
      }
      // Only concrete classes in this namespace whose direct base is IMigration qualify.
      var types = all.Where(t => t.IsClass && t.Namespace == this.GetType().Namespace && t.BaseType == typeof(IMigration) && !t.IsAbstract);

      foreach (Type t in types)
      {
        // Each migration needs a public constructor taking one string, or CreateInstance throws.
        var migration = (IMigration)Activator.CreateInstance(t, mConnectionString);
        res.Add(migration);
      }

      // Ids are class names compared as strings, so Migration10 sorts before Migration2.
      res.Sort((x, y) => x.Id.CompareTo(y.Id));

      return res;
    }

    public void UpdatePendingChanges()
    {
      var migrations = GetMigrations();

      foreach (var item in migrations)
      {
        if (item.IsPending())
          item.Migrate();
      }
    }
  }
}
