using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using PriroRo.Organizer.Entities;

namespace PriroRo.Organizer.Entities
{
    /// <summary>
    /// The state a self-tracking entity carries to the service, which applies it to its context.
    /// </summary>
    [Flags]
    [DataContract]
    public enum ObjectState
    {
        [EnumMember] Unchanged = 0x1,
        [EnumMember] Added = 0x2,
        [EnumMember] Modified = 0x4,
        [EnumMember] Deleted = 0x8
    }

    public interface IObjectWithChangeTracker
    {
        ObjectChangeTracker ChangeTracker { get; }
    }

    public class ObjectStateChangingEventArgs : EventArgs
    {
        public ObjectState NewState { get; set; }
    }

    /// <summary>
    /// Entities that were added to or removed from one collection property.
    /// </summary>
    [CollectionDataContract(ItemName = "ObjectValue")]
    public class ObjectList : List<object> { }

    [CollectionDataContract(ItemName = "CollectionPropertyChanges", KeyName = "CollectionPropertyName", ValueName = "ChangedObjects")]
    public class ObjectsAddedToCollectionProperties : Dictionary<string, ObjectList> { }

    [CollectionDataContract(ItemName = "CollectionPropertyChanges", KeyName = "CollectionPropertyName", ValueName = "DeletedObjects")]
    public class ObjectsRemovedFromCollectionProperties : Dictionary<string, ObjectList> { }

    [CollectionDataContract(ItemName = "OriginalValues", KeyName = "Name", ValueName = "OriginalValue")]
    public class OriginalValuesDictionary : Dictionary<string, object> { }

    /// <summary>
    /// Records an entity's state, the original values of the references it changed and the entities
    /// added to or removed from its collections, while tracking is enabled.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(Document))]
    [KnownType(typeof(Label))]
    [KnownType(typeof(LabelGroup))]
    public class ObjectChangeTracker
    {
        private ObjectState _objectState = ObjectState.Added;
        private OriginalValuesDictionary _originalValues;
        private ObjectsAddedToCollectionProperties _objectsAdded;
        private ObjectsRemovedFromCollectionProperties _objectsRemoved;

        public event EventHandler<ObjectStateChangingEventArgs> ObjectStateChanging;

        [DataMember]
        public ObjectState State
        {
            get { return _objectState; }
            set
            {
                if (IsDeserializing || ChangeTrackingEnabled)
                {
                    ObjectStateChanging?.Invoke(this, new ObjectStateChangingEventArgs { NewState = value });
                    _objectState = value;
                }
            }
        }

        public bool ChangeTrackingEnabled { get; set; }

        [DataMember]
        public OriginalValuesDictionary OriginalValues
        {
            get { return _originalValues ?? (_originalValues = new OriginalValuesDictionary()); }
            set { _originalValues = value; }
        }

        [DataMember]
        public ObjectsAddedToCollectionProperties ObjectsAddedToCollectionProperties
        {
            get { return _objectsAdded ?? (_objectsAdded = new ObjectsAddedToCollectionProperties()); }
            set { _objectsAdded = value; }
        }

        [DataMember]
        public ObjectsRemovedFromCollectionProperties ObjectsRemovedFromCollectionProperties
        {
            get { return _objectsRemoved ?? (_objectsRemoved = new ObjectsRemovedFromCollectionProperties()); }
            set { _objectsRemoved = value; }
        }

        private bool IsDeserializing { get; set; }

        [OnDeserializing]
        public void OnDeserializingMethod(StreamingContext context) { IsDeserializing = true; }

        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context) { IsDeserializing = false; }

        /// <summary>
        /// Only the first original value of a property is kept, and only for an Unchanged or
        /// Modified entity.
        /// </summary>
        internal void RecordOriginalValue(string propertyName, object value)
        {
            if (ChangeTrackingEnabled && _objectState != ObjectState.Added && !OriginalValues.ContainsKey(propertyName))
                OriginalValues[propertyName] = value;
        }

        internal void RecordAdditionToCollectionProperties(string propertyName, object value)
        {
            if (!ChangeTrackingEnabled)
                return;
            // Adding back an entity removed earlier cancels the removal.
            if (ObjectsRemovedFromCollectionProperties.TryGetValue(propertyName, out var removed) && removed.Remove(value))
            {
                if (removed.Count == 0)
                    ObjectsRemovedFromCollectionProperties.Remove(propertyName);
                return;
            }
            if (!ObjectsAddedToCollectionProperties.TryGetValue(propertyName, out var added))
                ObjectsAddedToCollectionProperties[propertyName] = added = new ObjectList();
            added.Add(value);
        }

        internal void RecordRemovalFromCollectionProperties(string propertyName, object value)
        {
            if (!ChangeTrackingEnabled)
                return;
            // Removing an entity added earlier cancels the addition.
            if (ObjectsAddedToCollectionProperties.TryGetValue(propertyName, out var added) && added.Remove(value))
            {
                if (added.Count == 0)
                    ObjectsAddedToCollectionProperties.Remove(propertyName);
                return;
            }
            if (!ObjectsRemovedFromCollectionProperties.TryGetValue(propertyName, out var removed))
                ObjectsRemovedFromCollectionProperties[propertyName] = removed = new ObjectList();
            if (!removed.Contains(value))
                removed.Add(value);
        }
    }

    /// <summary>
    /// An ObservableCollection whose Clear raises a removal for each item, so the fixups of both
    /// ends of a link see every entity that leaves it.
    /// </summary>
    public class TrackableCollection<T> : ObservableCollection<T>
    {
        protected override void ClearItems()
        {
            new List<T>(this).ForEach(t => Remove(t));
        }

        protected override void InsertItem(int index, T item)
        {
            if (!Contains(item))
                base.InsertItem(index, item);
        }
    }
}

namespace PriroRo.Organizer
{
    /// <summary>
    /// State changes of a self-tracking entity; in this namespace so both the entities and the
    /// service library see them.
    /// </summary>
    public static class ObjectWithChangeTrackerExtensions
    {
        public static T MarkAsDeleted<T>(this T trackingItem) where T : IObjectWithChangeTracker
        {
            trackingItem.ChangeTracker.ChangeTrackingEnabled = true;
            trackingItem.ChangeTracker.State = ObjectState.Deleted;
            return trackingItem;
        }

        public static T MarkAsUnchanged<T>(this T trackingItem) where T : IObjectWithChangeTracker
        {
            trackingItem.ChangeTracker.ChangeTrackingEnabled = true;
            trackingItem.ChangeTracker.State = ObjectState.Unchanged;
            return trackingItem;
        }

        public static void StartTracking(this IObjectWithChangeTracker trackingItem)
        {
            trackingItem.ChangeTracker.ChangeTrackingEnabled = true;
        }
    }
}
