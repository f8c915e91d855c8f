using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace PriroRo.Organizer.Entities
{
    /// <summary>
    /// A group of labels, self-tracking like Label; a label's LabelGroupID refers to it.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(Label))]
    public class LabelGroup : IObjectWithChangeTracker, INotifyPropertyChanged
    {
        [DataMember()]
        public global::System.Guid ID
        {
            get { return _iD; }
            set
            {
                if (_iD != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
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
        public global::System.String Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private global::System.String _name;

        [DataMember()]
        public TrackableCollection<Label> Labels
        {
            get
            {
                if (_labels == null)
                {
                    _labels = new TrackableCollection<Label>();
                    _labels.CollectionChanged += FixupLabels;
                }
                return _labels;
            }
            set
            {
                if (!ReferenceEquals(_labels, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_labels != null)
                    {
                        _labels.CollectionChanged -= FixupLabels;
                    }
                    _labels = value;
                    if (_labels != null)
                    {
                        _labels.CollectionChanged += FixupLabels;
                    }
                    OnNavigationPropertyChanged("Labels");
                }
            }
        }
        private TrackableCollection<Label> _labels;

        #region ChangeTracking

        protected virtual void OnPropertyChanged(String propertyName)
        {
            if (ChangeTracker.State != ObjectState.Added && ChangeTracker.State != ObjectState.Deleted)
            {
                ChangeTracker.State = ObjectState.Modified;
            }
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
        public ObjectChangeTracker ChangeTracker
        {
            get
            {
                if (_changeTracker == null)
                {
                    _changeTracker = new ObjectChangeTracker();
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
                return _changeTracker;
            }
            set
            {
                if (_changeTracker != null)
                {
                    _changeTracker.ObjectStateChanging -= HandleObjectStateChanging;
                }
                _changeTracker = value;
                if (_changeTracker != null)
                {
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
            }
        }
        private ObjectChangeTracker _changeTracker;

        /// <summary>
        /// A deleted group drops its labels, which its cascade handlers have marked deleted.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                Labels.Clear();
            }
        }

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
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        #endregion

        #region Association Fixup

        private void FixupLabels(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (e.NewItems != null)
            {
                foreach (Label item in e.NewItems)
                {
                    item.LabelGroup = this;
                    // Deleting the group deletes its labels too.
                    ChangeTracker.ObjectStateChanging += item.HandleCascadeDelete;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("Labels", item);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (Label item in e.OldItems)
                {
                    if (ReferenceEquals(item.LabelGroup, this))
                    {
                        item.LabelGroup = null;
                    }
                    ChangeTracker.ObjectStateChanging -= item.HandleCascadeDelete;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Labels", item);
                    }
                }
            }
        }

        #endregion
    }
}
