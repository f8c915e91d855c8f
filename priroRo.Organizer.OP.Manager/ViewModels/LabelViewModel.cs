/*
 * Wraps a Label entity for data binding and tracks whether the user has checked it. Each change to
 * the check state raises a property-change notification and then publishes a
 * LabelSelectionChangedMessage through the shared event aggregator, so other view models can react
 * to the new selection.
 */
using Caliburn.Micro;
using priroRo.Organizer.OP.SQLiteDAL;
using priroRo.Organizer.OP.Manager.Events;

namespace priroRo.Organizer.OP.Manager.ViewModels
{
    public class LabelViewModel : PropertyChangedBase
    {
        #region Members

        Label _label;
        private readonly IEventAggregator _eventAggregator;

        #endregion
        #region Constructor

        public LabelViewModel(Label label)
        {
            _eventAggregator = IoC.Get<IEventAggregator>();
            _label = label;
        }

        #endregion

        #region Label CheckState

        bool isChecked;

        /// <summary>
        /// Gets or sets the value that determines if the current instance is checked.
        /// </summary>
        /// <value><c>true</c> if this instance is checked; otherwise, <c>false</c>.</value>
        public bool IsCheckedExt
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                NotifyOfPropertyChange(() => IsCheckedExt);
                // This is published on every set, even when the value is unchanged. The message
                // carries no data, so handlers must read IsCheckedExt from the label view models
                // themselves.
                _eventAggregator.PublishOnUIThreadAsync(new LabelSelectionChangedMessage());
            }
        }

        #endregion

        #region Label
        public Label Label
        {
            get { return _label; }
        }
        #endregion
    }
}
