// Stand-in for EntityFramework.Triggers: handlers that run on entities about to be inserted, before
// the context saves them.
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Reflection;

namespace EntityFramework.Triggers
{
    public interface IInsertingEntry<out TEntity> where TEntity : class
    {
        TEntity Entity { get; }
    }

    public static class Triggers<TEntity> where TEntity : class
    {
        public static event Action<IInsertingEntry<TEntity>> Inserting;

        internal static void RaiseInserting(TEntity entity)
        {
            Inserting?.Invoke(new InsertingEntry { Entity = entity });
        }

        private class InsertingEntry : IInsertingEntry<TEntity>
        {
            public TEntity Entity { get; set; }
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Raises Triggers&lt;T&gt;.Inserting for every added entity, then saves through baseSaveChanges.
        /// </summary>
        public static int SaveChangesWithTriggers(this DbContext context, Func<int> baseSaveChanges)
        {
            context.ChangeTracker.DetectChanges();
            // This stub raises triggers only for added entries and only before saving, while the
            // library also raises events for updates, deletions and after the save.
            foreach (var entry in context.ChangeTracker.Entries().Where(e => e.State == EntityState.Added).ToList())
            {
                var type = ObjectContext.GetObjectType(entry.Entity.GetType());
                typeof(Triggers<>).MakeGenericType(type).GetMethod("RaiseInserting", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new[] { entry.Entity });
            }
            return baseSaveChanges();
        }
    }
}
