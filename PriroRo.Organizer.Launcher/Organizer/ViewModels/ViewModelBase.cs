using System.ComponentModel;

namespace PriroRo.Organizer.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A label group as the labels' search shows it.
    /// </summary>
    public class LabelGroupViewModel : ViewModelBase
    {
        private readonly Entities.LabelGroup group;

        public LabelGroupViewModel(Entities.LabelGroup group)
        {
            this.group = group;
        }

        public System.Guid ID
        {
            get { return group.ID; }
        }
    }
}
