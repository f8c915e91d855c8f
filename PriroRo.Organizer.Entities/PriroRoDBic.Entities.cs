/*
 * Defines the serializable Label entity and a helper that gathers every entity reachable from a
 * starting object through its navigation properties. The gathering starts in Create, which calls
 * Visit; Visit records each new object and hands it to the matching Traverse overload, which calls
 * Visit again for each related Document, Label or LabelGroup. Label keeps both sides of its
 * associations in step: setting LabelGroup or changing Documents updates the other side's Labels
 * collection. It also records original values and collection changes in its ChangeTracker. While
 * deserialization is running, those fixups are skipped, and tracking is switched on once it
 * completes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
namespace PriroRo.Organizer.Entities
{
    [KnownType(typeof(LabelGroup))]
    [KnownType(typeof(Document))]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Label))]
    public class PriroRoDBEntitiesIterator : IEnumerable<object>
    {
        #region Private Constructor
        private PriroRoDBEntitiesIterator()
        {
        }

        /// <summary>
        /// The start entity is always the first item; Visit ignores a null entity, so Create(null)
        /// yields an empty iterator.
        /// </summary>
        public static PriroRoDBEntitiesIterator Create<T>(T entity)
        {
            var iterator = new PriroRoDBEntitiesIterator();
            iterator.Visit(entity);
            return iterator;
        }

        /// <summary>
        /// OfType filters by runtime type, so Execute&lt;Label&gt;(...) runs the action only on the
        /// Label items and skips Documents and LabelGroups in the same graph.
        /// </summary>
        public void Execute<TFilter>(Action<TFilter> action)
        {
            foreach(var item in Items.OfType<TFilter>())
            {
                action(item);
            }
        }

        public static void Execute<TFilter>(PriroRoDBEntitiesIterator iterator, Action<TFilter> action)
        {
            foreach(var item in iterator.Items.OfType<TFilter>())
            {
                action(item);
            }
        }

        /// <summary>
        /// Builds a fresh iterator from the entity on each call, so the graph is walked again every
        /// time.
        /// </summary>
        public static void Execute<TEntity, TFilter>(TEntity entity, Action<TFilter> action)
        {
            var iterator = Create(entity);
            foreach (var item in iterator.Items.OfType<TFilter>())
            {
                action(item);
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// AsReadOnly wraps the live list, so a caller holding this view sees later additions but
        /// cannot add or remove items itself.
        /// </summary>
        public ReadOnlyCollection<object> Items
        {
            get
            {
                return this.WritableItems.AsReadOnly();
            }
        }

        /// <summary>
        /// Created on first access because a deserialized instance can come back with a null _items
        /// when the data has no items.
        /// </summary>
        protected List<object> WritableItems
        {
            get
            {
                if (this._items == null)
                    this._items = new List<object>();
                return this._items;
            }
        }
        #endregion

        /// <summary>
        /// The entity is added before its neighbours are traversed, which stops the cycles between
        /// labels and documents, such as Label to Document to the same Label, from recursing
        /// forever.
        /// </summary>
        internal void Visit(object entity)
        {
            if (entity != null)
            {
                if (!this.WritableItems.Contains(entity))            
                {
                    this.WritableItems.Add(entity);
                    // Casting to dynamic picks the Traverse overload by the entity's runtime type.
                    // Any other type has no matching overload, so the runtime binder throws.
                    PriroRoDBEntitiesExtensions.Traverse(entity as dynamic, this);
                }
            }
        }

        /// <summary>
        /// Only this list is serialized, under the name Items; the entities inside it keep their
        /// references because the types are reference-preserving data contracts.
        /// </summary>
        [DataMember(Name= "Items")]
        protected List<object> _items;
        #region IEnumerable<object> Members

        IEnumerator<object> IEnumerable<object>.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        #endregion
    }

    public static class PriroRoDBEntitiesExtensions
    {
        #region Traverse Methods
/// <summary>
/// Visits each label attached to the document; a null Labels collection is simply skipped.
/// </summary>
internal static void Traverse (this Document entity, PriroRoDBEntitiesIterator visitor){
  if ((entity.Labels != null)) {
    foreach (Label navigationProperty in entity.Labels) {
      visitor.Visit(navigationProperty);
    }
  }
}
/// <summary>
/// Follows both the single parent group and the many-to-many documents, so a walk from any label
/// reaches its group's sibling labels and every document sharing a label.
/// </summary>
internal static void Traverse (this Label entity, PriroRoDBEntitiesIterator visitor){
  if ((entity.LabelGroup != null)) {
    visitor.Visit(entity.LabelGroup);
  }
  if ((entity.Documents != null)) {
    foreach (Document navigationProperty in entity.Documents) {
      visitor.Visit(navigationProperty);
    }
  }
}
/// <summary>
/// Visits every label in the group, which in turn leads to their documents.
/// </summary>
internal static void Traverse (this LabelGroup entity, PriroRoDBEntitiesIterator visitor){
  if ((entity.Labels != null)) {
    foreach (Label navigationProperty in entity.Labels) {
      visitor.Visit(navigationProperty);
    }
  }
}
        #endregion
    }
    [DataContract(IsReference = true)]
    [KnownType(typeof(Document))]
    [KnownType(typeof(LabelGroup))]
    public class Label : IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties
    
        [DataMember()]
        public global::System.Guid ID
        {
            get
            {
                return _iD;
            }
            // Key property: once tracking is on, it can only change while the object is in the
            // Added state; otherwise the setter throws before any value is stored.
            set
            {
                if (_iD != value)
                {
                   if(ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                   {
                      throw new InvalidOperationException("The property 'ID' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                   }
                   _iD = value;
                    OnPropertyChanged("ID");
                }
            }
        }
        private global::System.Guid _iD;
    
        [DataMember()]
        public global::System.String Color
        {
            get
            {
                return _color;
            }
            set
            {
                if (_color != value)
                {
                    _color = value;
                    OnPropertyChanged("Color");
                }
            }
        }
        private global::System.String _color;
    
        [DataMember()]
        public global::System.String Keyword
        {
            get
            {
                return _keyword;
            }
            set
            {
                if (_keyword != value)
                {
                    _keyword = value;
                    OnPropertyChanged("Keyword");
                }
            }
        }
        private global::System.String _keyword;
    
        [DataMember()]
        public global::System.Guid LabelGroupID
        {
            get
            {
                return _labelGroupID;
            }
            // The old key is recorded before the change. If the attached group has a different ID,
            // the group reference is dropped, so the two never disagree. For example, with
            // LabelGroup.ID equal to A and a new value of B, LabelGroup becomes null, which
            // removes this label from A's Labels.
            set
            {
                if (_labelGroupID != value)
                {
                    ChangeTracker.RecordOriginalValue("LabelGroupID", _labelGroupID);
                    // During deserialization the navigation property may not be set yet, so the
                    // comparison is skipped to avoid clearing it.
                    if (!IsDeserializing)
                    {
                        if (LabelGroup != null && LabelGroup.ID != value)
                        {
                            LabelGroup = null;
                        }
                    }
                    _labelGroupID = value;
                    OnPropertyChanged("LabelGroupID");
                }
            }
        }
        private global::System.Guid _labelGroupID;
    
        [DataMember()]
        public global::System.Nullable<global::System.Int32> SortOrder
        {
            get
            {
                return _sortOrder;
            }
            set
            {
                if (_sortOrder != value)
                {
                    _sortOrder = value;
                    OnPropertyChanged("SortOrder");
                }
            }
        }
        private global::System.Nullable<global::System.Int32> _sortOrder;
    
        [DataMember()]
        public global::System.Boolean AutoApply
        {
            get
            {
                return _autoApply;
            }
            set
            {
                if (_autoApply != value)
                {
                    _autoApply = value;
                    OnPropertyChanged("AutoApply");
                }
            }
        }
        private global::System.Boolean _autoApply;
    
        [DataMember()]
        public global::System.String AutoApplyWords
        {
            get
            {
                return _autoApplyWords;
            }
            set
            {
                if (_autoApplyWords != value)
                {
                    _autoApplyWords = value;
                    OnPropertyChanged("AutoApplyWords");
                }
            }
        }
        private global::System.String _autoApplyWords;

        #endregion
    
        #region Navigation Properties
    
        [DataMember()]
        public LabelGroup LabelGroup
        {
            get
            {
                return _labelGroup;
            }
            set
            {
                // Compares references, so assigning the same group again does no fixup and raises
                // no event.
                if (!ReferenceEquals(_labelGroup, value))
                {
                    var previousValue = _labelGroup;
                    _labelGroup = value;
                    FixupLabelGroup(previousValue);
                    OnNavigationPropertyChanged("LabelGroup");
                }
            }
        }
        private LabelGroup _labelGroup;

        [DataMember()]
        public TrackableCollection<Document> Documents
        {
            get
            {
                // Created lazily and hooked to FixupDocuments, so every add or remove on the
                // collection also updates the other side.
                if (_documents == null)
                {
                    _documents = new TrackableCollection<Document>();
                    _documents.CollectionChanged += FixupDocuments;
                }
                return _documents;
            }
            set
            {
                if (!ReferenceEquals(_documents, value))
                {
                    // Replacing the collection while tracking would bypass the recorded collection
                    // changes, so it is only allowed when tracking is off.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
    
                    // The handler moves from the old collection to the new one, so the old
                    // collection no longer drives fixups.
                    if (_documents != null )
                    {
                        _documents.CollectionChanged -= FixupDocuments;
                    }
                    _documents = value;
                    if (_documents != null )
                    {
                        _documents.CollectionChanged += FixupDocuments;
                    }
                    OnNavigationPropertyChanged("Documents");
                }
            }
        }
        private TrackableCollection<Document> _documents;

        #endregion

        #region ChangeTracking
    
        protected virtual void OnPropertyChanged(String propertyName)
        {
            // Added and Deleted are kept as they are, so only an Unchanged or Modified object ends
            // up Modified after a scalar edit.
            if (ChangeTracker.State != ObjectState.Added && ChangeTracker.State != ObjectState.Deleted)
            {
                ChangeTracker.State = ObjectState.Modified;
            }
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    
        /// <summary>
        /// Navigation changes notify listeners but leave the object state alone; their tracking
        /// happens in the fixup methods.
        /// </summary>
        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        #endregion
    
        #region INotifyPropertyChanged
    
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                _propertyChanged += value;
            }
            remove
            {
                _propertyChanged -= value;
            }
        }
        private event PropertyChangedEventHandler _propertyChanged;
        
        #endregion

        #region ChangeTracking
        
        [DataMember()]
        public ObjectChangeTracker ChangeTracker
        {
            // Created on first use with the delete handler attached, so moving to Deleted always
            // clears the navigation properties.
            get
            {
                if(_changeTracker == null) 
                {
                    _changeTracker = new ObjectChangeTracker();
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
                return _changeTracker;
            }
            // Moves the ObjectStateChanging subscription to the new tracker, so a replaced tracker
            // no longer triggers clearing here.
            set
            {
                if(_changeTracker != null)
                {
                    _changeTracker.ObjectStateChanging -= HandleObjectStateChanging;
                }
                
                _changeTracker = value;
                
                if(_changeTracker != null)
                {
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
            }
        }
        private ObjectChangeTracker _changeTracker;

        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }
    
        /// <summary>
        /// Subscribed to another object's state changes: when that object is being deleted, this
        /// label is marked deleted as well.
        /// </summary>
        internal void HandleCascadeDelete(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                this.MarkAsDeleted();
            }
        }

        #endregion
        /// <summary>
        /// True only between the two serialization callbacks below, so the fixup methods leave
        /// deserialized associations untouched.
        /// </summary>
        protected bool IsDeserializing { get; private set; }

        [OnDeserializing]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            // Objects come out of deserialization with tracking enabled, so later edits are
            // recorded.
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected virtual void ClearNavigationProperties()
        {
            // Setting LabelGroup to null runs FixupLabelGroup, which removes this label from the
            // group's Labels.
            LabelGroup = null;
            Documents.Clear();
        }

        #region Association Fixup
    
        private void FixupLabelGroup(LabelGroup previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }
            // Detaches from the old group first, then attaches to the new one. The Contains checks
            // stop the group's own fixup from adding or removing this label a second time.
            if (previousValue != null && previousValue.Labels.Contains(this))
            {
                previousValue.Labels.Remove(this);
            }
           if (LabelGroup != null)
            {
                if (!LabelGroup.Labels.Contains(this))
                {
                    LabelGroup.Labels.Add(this);
                }
                // Keeps the foreign key in step; the ID already matches the group, so the
                // LabelGroupID setter does not clear the reference again.
                LabelGroupID = LabelGroup.ID;
            }
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // Setting the group back to its recorded original cancels the change by removing
                // that entry; any other change records the previous group as the original.
                if (ChangeTracker.OriginalValues.ContainsKey("LabelGroup")
                    && ChangeTracker.OriginalValues["LabelGroup"] == LabelGroup)
                {
                    ChangeTracker.OriginalValues.Remove("LabelGroup");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("LabelGroup", previousValue);
                }
                // A newly attached group is brought under tracking as well, so its own changes are
                // recorded.
                if (LabelGroup != null && !LabelGroup.ChangeTracker.ChangeTrackingEnabled)
                {
                    LabelGroup.StartTracking();
                }
            }
        }

        private void FixupDocuments(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
            
            if (e.NewItems != null)
            {
                foreach (Document item in e.NewItems)
                {
                    // Mirrors the addition into the document's Labels; the Contains check stops
                    // the document's matching fixup from adding this label twice.
                    if (!item.Labels.Contains(this))
                    {
                        item.Labels.Add(this);
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        // The document starts tracking before the addition is recorded against
                        // this label's Documents property.
                        ChangeTracker.RecordAdditionToCollectionProperties("Documents", item);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (Document item in e.OldItems)
                {
                    // Mirrors the removal on the document side; the removal is recorded only while
                    // tracking is on.
                    if (item.Labels.Contains(this))
                    {
                        item.Labels.Remove(this);
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Documents", item);
                    }
                }
            }
        }

        #endregion

    }
}
