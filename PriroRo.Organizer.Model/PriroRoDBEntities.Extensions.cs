using System.Collections.Generic;
using System.Data;
using System.Data.Metadata.Edm;
using System.Data.Objects;
using System.Linq;
using PriroRo.Organizer.Entities;

namespace PriroRo.Organizer
{
    /// <summary>
    /// Applies the state that self-tracking entities recorded to a context, and loads documents and
    /// labels with the entities they are shown with. In this namespace so the service library sees
    /// them.
    /// </summary>
    public static class PriroRoDBContextExtensions
    {
        /// <summary>
        /// A document with its labels and their groups.
        /// </summary>
        public static ObjectQuery<Document> AsDocumentAggregate(this ObjectSet<Document> documents)
        {
            return documents.Include("Labels").Include("Labels.LabelGroup");
        }

        /// <summary>
        /// A label with its group.
        /// </summary>
        public static ObjectQuery<Label> AsLabelAggregate(this ObjectSet<Label> labels)
        {
            return labels.Include("LabelGroup");
        }

        /// <summary>
        /// The model's only reference, Label.LabelGroup, is a foreign-key association whose key the
        /// label holds itself (LabelGroupID), so there are no reference keys to keep beside it.
        /// </summary>
        public static void StoreReferenceKeyValues(this ObjectContext context, IObjectWithChangeTracker entity)
        {
        }

        /// <summary>
        /// Attaches the entity and everything reachable from it, then gives each the state it
        /// recorded (Added, Modified or Deleted) and adds or deletes the document-label links it
        /// recorded. Entities that left a collection marked deleted (a deleted group's labels) are
        /// deleted with it.
        /// </summary>
        public static void ApplyChanges<TEntity>(this ObjectSet<TEntity> objectSet, TEntity entity) where TEntity : class, IObjectWithChangeTracker
        {
            var context = objectSet.Context;
            var graph = PriroRoDBEntitiesIterator.Create(entity).Items.OfType<IObjectWithChangeTracker>().ToList();
            var removed = graph.SelectMany(e => e.ChangeTracker.ObjectsRemovedFromCollectionProperties.Values.SelectMany(v => v))
                .OfType<IObjectWithChangeTracker>().Distinct().ToList();

            context.AttachTo(objectSet.EntitySet.Name, entity);
            foreach (var item in removed.Where(r => !IsAttached(context, r)))
                context.AttachTo(EntitySetName(context, item), item);

            foreach (var item in graph)
            {
                foreach (var change in item.ChangeTracker.ObjectsAddedToCollectionProperties.Where(c => IsManyToMany(context, item, c.Key)))
                    foreach (var target in change.Value)
                        context.ObjectStateManager.ChangeRelationshipState(item, target, change.Key, EntityState.Added);
                foreach (var change in item.ChangeTracker.ObjectsRemovedFromCollectionProperties.Where(c => IsManyToMany(context, item, c.Key)))
                    foreach (var target in change.Value)
                        context.ObjectStateManager.ChangeRelationshipState(item, target, change.Key, EntityState.Deleted);
            }

            foreach (var item in graph.Concat(removed.Where(r => r.ChangeTracker.State == ObjectState.Deleted)).Distinct())
            {
                switch (item.ChangeTracker.State)
                {
                    case ObjectState.Added:
                        context.ObjectStateManager.ChangeObjectState(item, EntityState.Added);
                        break;
                    case ObjectState.Modified:
                        context.ObjectStateManager.ChangeObjectState(item, EntityState.Modified);
                        break;
                    case ObjectState.Deleted:
                        context.DeleteObject(item);
                        break;
                }
            }
        }

        private static bool IsAttached(ObjectContext context, object entity)
        {
            ObjectStateEntry entry;
            return context.ObjectStateManager.TryGetObjectStateEntry(entity, out entry);
        }

        private static EntityType EntityType(ObjectContext context, object entity)
        {
            return context.MetadataWorkspace.GetItems<EntityType>(DataSpace.CSpace).Single(t => t.Name == entity.GetType().Name);
        }

        private static string EntitySetName(ObjectContext context, object entity)
        {
            var type = EntityType(context, entity);
            return context.MetadataWorkspace.GetEntityContainer(context.DefaultContainerName, DataSpace.CSpace)
                .BaseEntitySets.Single(s => s.ElementType == type).Name;
        }

        /// <summary>
        /// Only links of a many-to-many association are recorded as links; the others are foreign
        /// keys that the entity's own state carries.
        /// </summary>
        private static bool IsManyToMany(ObjectContext context, object entity, string navigationProperty)
        {
            var property = EntityType(context, entity).NavigationProperties[navigationProperty];
            return property.FromEndMember.RelationshipMultiplicity == RelationshipMultiplicity.Many
                && property.ToEndMember.RelationshipMultiplicity == RelationshipMultiplicity.Many;
        }
    }
}
