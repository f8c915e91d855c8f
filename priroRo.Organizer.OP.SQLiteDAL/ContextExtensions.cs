/*
 * Extension helpers that add eager loading to document and label queries, and that empty a whole
 * set.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace priroRo.Organizer.OP.SQLiteDAL
{
    public static class ContextExtensions
    {
        public static IQueryable<Document> AsDocumentAggregate(this IQueryable<Document> self)
        {
            return self.Include(d => d.DocumentLabels)
                    .ThenInclude(d => d.Label)
                    .ThenInclude(l => l.LabelGroup);
        }

        public static IQueryable<Label> AsLabelAggregate(this IQueryable<Label> self)
        {
            return self.Include(l => l.LabelGroup);
        }

        public static void Clear<T>(this DbSet<T> dbSet) where T : class
        {
            // Enumerating the set loads every row into tracking and marks each one Deleted;
            // nothing is removed until SaveChanges runs.
            dbSet.RemoveRange(dbSet);
        }
    }
}
