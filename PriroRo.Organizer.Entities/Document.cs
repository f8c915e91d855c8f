using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace PriroRo.Organizer.Entities
{
    /// <summary>
    /// A stored document, self-tracking like Label: the service applies its recorded state and label links to the context.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(Label))]
    public class Document : IObjectWithChangeTracker, INotifyPropertyChanged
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
        public global::System.String PriroRoID
        {
            get { return _priroRoID; }
            set
            {
                if (_priroRoID != value)
                {
                    _priroRoID = value;
                    OnPropertyChanged("PriroRoID");
                }
            }
        }
        private global::System.String _priroRoID;

        [DataMember()]
        public global::System.String FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    OnPropertyChanged("FileName");
                }
            }
        }
        private global::System.String _fileName;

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
        public global::System.String Comments
        {
            get { return _comments; }
            set
            {
                if (_comments != value)
                {
                    _comments = value;
                    OnPropertyChanged("Comments");
                }
            }
        }
        private global::System.String _comments;

        [DataMember()]
        public global::System.DateTime DateImported
        {
            get { return _dateImported; }
            set
            {
                if (_dateImported != value)
                {
                    _dateImported = value;
                    OnPropertyChanged("DateImported");
                }
            }
        }
        private global::System.DateTime _dateImported;

        [DataMember()]
        public global::System.DateTime DateLastUpdated
        {
            get { return _dateLastUpdated; }
            set
            {
                if (_dateLastUpdated != value)
                {
                    _dateLastUpdated = value;
                    OnPropertyChanged("DateLastUpdated");
                }
            }
        }
        private global::System.DateTime _dateLastUpdated;

        [DataMember()]
        public global::System.Nullable<global::System.Boolean> IsDeleted
        {
            get { return _isDeleted; }
            set
            {
                if (_isDeleted != value)
                {
                    _isDeleted = value;
                    OnPropertyChanged("IsDeleted");
                }
            }
        }
        private global::System.Nullable<global::System.Boolean> _isDeleted;

        [DataMember()]
        public global::System.Nullable<global::System.DateTime> DateDeleted
        {
            get { return _dateDeleted; }
            set
            {
                if (_dateDeleted != value)
                {
                    _dateDeleted = value;
                    OnPropertyChanged("DateDeleted");
                }
            }
        }
        private global::System.Nullable<global::System.DateTime> _dateDeleted;

        [DataMember()]
        public byte[] Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                if (!ReferenceEquals(_thumbnail, value))
                {
                    _thumbnail = value;
                    OnPropertyChanged("Thumbnail");
                }
            }
        }
        private byte[] _thumbnail;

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
        /// A deleted document drops its links to its labels, so both sides lose them.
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
                    if (!item.Documents.Contains(this))
                    {
                        item.Documents.Add(this);
                    }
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
                    if (item.Documents.Contains(this))
                    {
                        item.Documents.Remove(this);
                    }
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
