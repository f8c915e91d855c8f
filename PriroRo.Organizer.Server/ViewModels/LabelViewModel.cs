/*
 * Wraps a Tag with a checked flag for binding, raising change notification whenever IsCheckedExt
 * is set; the flag lives only in this wrapper, not on the Tag.
 */
using PriroRo.Organizer.ServiceLibrary;

namespace PriroRo.Organizer.Server.ViewModels
{
    public class LabelViewModel : ViewModelBase
    {
        private Tag label;
        private bool isChecked;

        public LabelViewModel(Tag tag)
        {
            label = tag;
        }

        public bool IsCheckedExt
        {
            get { return this.isChecked; }
            set { isChecked = value; OnPropertyChanged("IsCheckedExt"); }
        }

        public Tag Label { get { return label; } }
    }
}
