namespace priroRo.Organizer.OP.DAL
{
    using System.Data.Entity;
    using System.Linq;

    /// <summary>
    /// Class ContextExtensions.
    /// </summary>
    public static class ContextExtensions
    {
        /// <summary>
        /// Converts to document details.
        /// </summary>
        /// <param name="self">The self.</param>
        /// <returns>IQueryable{Domain.DocumentAggregate}.</returns>
        public static IQueryable<Document> AsDocumentAggregate(this IQueryable<Document> self)
        {
            // Loads each label and its group in one query, since lazy loading is disabled in the
            // context.
            return self.Include("Labels")
                        .Include("Labels.LabelGroup");
        }

        /// <summary>
        /// Converts to label Aggregate.
        /// </summary>
        /// <param name="self">The self.</param>
        /// <returns>IQueryable{Domain.Label}.</returns>
        public static IQueryable<Label> AsLabelAggregate(this IDbSet<Label> self)
        {
            return self.Include("LabelGroup");
        }

        /// <summary>
        /// Clears the specified database set.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dbSet">The database set.</param>
        public static void Clear<T>(this DbSet<T> dbSet) where T : class
        {
            // Marks every row for deletion only after loading them all into memory; nothing is
            // removed until SaveChanges.
            dbSet.RemoveRange(dbSet);
        }
    }
}
