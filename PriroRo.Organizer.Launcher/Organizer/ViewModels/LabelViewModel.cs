/*
 * Wraps a Label entity for WPF binding, passing most properties through to the entity and raising
 * change notifications. Labels built from an existing entity subscribe to search events on the UI
 * thread, so their search check box follows label and category search changes made elsewhere. The
 * search command publishes add or remove events and then asks all document views to refresh. Save
 * inserts a new label after checking its keyword fragments against stored labels, or updates a
 * label that already exists.
 */
using PriroRo.Organizer.Code;
using PriroRo.Organizer.Commands;
using PriroRo.Organizer.Entities;
using static PriroRo.Organizer.IDataAccess.Events;
using PriroRo.Organizer.Library.Resources;
using PriroRo.Organizer.Models;
using System;
using System.Linq;
using System.Windows;
using PostSharp.Patterns.Diagnostics;

namespace PriroRo.Organizer.ViewModels
{
    public class LabelViewModel : ViewModelBase
    {
        /// <summary>
        /// Wraps tag.LabelGroup; stays null for a label made with the parameterless constructor
        /// until Group is set.
        /// </summary>
        private LabelGroupViewModel group;
        private PriroRo.Organizer.Entities.Label tag;
        private DelegateCommand searchCommand;
        private bool searchCheckBoxChecked;
        private bool searchCheckBoxVisible;
        private bool isChecked;

        public Label Entity
        {
            get
            {
                return tag;
            }
        }

        /// <summary>
        /// Default constructor used when Adding
        /// </summary>
        public LabelViewModel()
        {
            searchCheckBoxVisible = true;
            tag = new Label();
            tag.ID = Guid.NewGuid();
            Random r = new Random();
            // Random.Next excludes its upper bound, so each channel is 0–254 and alpha is fixed at
            // 255; the colour is stored as the WPF Color string form "#AARRGGBB".
            tag.Color = System.Windows.Media.Color.FromArgb(255, (byte)r.Next(0, 255), (byte)r.Next(0, 255), (byte)r.Next(0, 255)).ToString();
        }

        /// <summary>
        /// Constructor used for an existing label
        /// </summary>
        public LabelViewModel(Label label)
        {
            searchCheckBoxVisible = true;
            tag = label;
            group = new LabelGroupViewModel(tag.LabelGroup);

            // Only this constructor subscribes, so a label created for adding ignores search
            // events.
            EventAggregator.GetEvent<ClearLabelSearchEvent>().Subscribe(ClearLabelSearch, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);
            EventAggregator.GetEvent<CategorySearchAddEvent>().Subscribe(AddSearchCategoryID, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);
            EventAggregator.GetEvent<LabelSearchAddEvent>().Subscribe(AddLabelSearchID, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);
        }

        [Log(AttributeExclude = true)]
        public void AddSearchCategoryID(Guid ID)
        {
            // A category search on this label's own group replaces the label search: the box is
            // unchecked and this label's search is withdrawn.
            if (group.ID == ID)
            {
                SearchCheckBoxChecked = false;
                EventAggregator.GetEvent<LabelSearchRemoveEvent>().Publish(this.ID);
                OnPropertyChanged("SearchCheckBoxChecked");
            }
        }

        [Log(AttributeExclude = true)]
        public void AddLabelSearchID(Label label)
        {
            if(ID == label.ID)
            {
                // The SearchCheckBoxChecked setter raises no notification, so each handler raises
                // it after changing the value.
                SearchCheckBoxChecked = true;
                OnPropertyChanged("SearchCheckBoxChecked");
            }
        }

        [Log(AttributeExclude = true)]
        public void ClearLabelSearch(bool execute)
        {
            // The execute argument is ignored; a notification is raised only when the box was
            // checked.
            if (SearchCheckBoxChecked)
            {
                SearchCheckBoxChecked = false;
                OnPropertyChanged("SearchCheckBoxChecked");
            }
        }

        public string Color
        {
            get
            {
                return tag.Color;
            }
            set
            {
                tag.Color = value;
                OnPropertyChanged("Color");
            }
        }

        public LabelGroupViewModel Group
        {
            get
            {
                return group;
            }
            set
            {
                // A missing or different group reloads the entity's LabelGroup from data access by
                // ID. The same ID only swaps the view model reference and leaves the entity
                // untouched.
                if (group == null || group.ID != value.ID)
                {
                    group = value;
                    tag.LabelGroup = Models.DataAccess.LabelGroups.Get(value.ID);
                    OnPropertyChanged("Group");
                }
                else
                {
                    group = value;
                    OnPropertyChanged("Group");
                }
            }
        }

        public Guid ID
        {
            get
            {
                return tag.ID;
            }
            set
            {
                tag.ID = value;
                OnPropertyChanged("ID");
            }
        }

        public string Keyword
        {
            get
            {
                return tag.Keyword;
            }
            set
            {
                tag.Keyword = value;
                OnPropertyChanged("Keyword");
            }
        }

        public int? SortOrder
        {
            get
            {
                return tag.SortOrder;
            }
            set
            {
                tag.SortOrder = value;
                OnPropertyChanged("SortOrder");
            }
        }

        public bool AutoApply
        {
            get
            {
                return tag.AutoApply;
            }
            set
            {
                tag.AutoApply = value;
                // Turning AutoApply off empties the word list through its property. The dependent
                // properties are then refreshed, because AutoApplyWordsEditable mirrors AutoApply.
                if (value == false)
                {
                    AutoApplyWords = string.Empty;
                }

                OnPropertyChanged("AutoApplyWords");
                OnPropertyChanged("AutoApplyWordsEditable");
            }
        }

        public string AutoApplyWords
        {
            get
            {
                return tag.AutoApplyWords;
            }
            set
            {
                tag.AutoApplyWords = value;
                OnPropertyChanged("AutoApplyWords");
            }
        }

        /// <summary>
        /// Read-only copy of tag.AutoApply.
        /// </summary>
        public bool AutoApplyWordsEditable
        {
            get
            {
                return tag.AutoApply;
            }
        }

        public string SearchToolTip
        {
            get
            {
                // Built on each read from the resource prefix and the current Keyword.
                return PriroRoOrganizerResources.LabelViewModel_SearchToolTip + Keyword;
            }
        }

        public void Save()
        {
            // Whether the ID is found in storage decides between insert and update. The duplicate
            // check runs only on insert.
            if (Models.DataAccess.Labels.Get(ID) == null)
            {
                // The keyword is split on ";" and empty parts are dropped, e.g. "tax;;car" gives
                // ["tax", "car"].
                string[] words = Keyword.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < words.Length; i++)
                {
                    string word = words[i];
                    // Fragments shorter than three characters are not checked against existing
                    // labels.
                    if (word.Length >= 3)
                    {
                        // The first stored label whose keyword contains the fragment, ignoring
                        // case, is a match, e.g. "car" matches "Cars;Insurance".
                        Label existingLabel = Models.DataAccess.Labels.GetAll().FirstOrDefault(o => o.Keyword.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) != -1);
                        if (existingLabel != null)
                        {
                            // Any answer other than No stops checking the remaining fragments and
                            // goes on to insert. No returns without saving.
                            if (UIServiceProvider.Instance.ShowMessageBox(string.Format(PriroRoOrganizerResources.LabelViewModel_LabelExistsText, existingLabel.Keyword), PriroRoOrganizerResources.LabelViewModel_LabelExistsCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.No)
                            {
                                break;
                            }
                            return;
                        }
                    }
                }
                Models.DataAccess.Labels.Insert(tag);
            }
            else
            {
                Models.DataAccess.Labels.Update(tag);
            }
        }

        public System.Windows.Input.ICommand SearchCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                if (searchCommand == null)
                {
                    searchCommand = new DelegateCommand(this.onSearchCommand);
                }
                return searchCommand;
            }
        }

        private void onSearchCommand()
        {
            // Checked publishes the label for searching, withdraws the category search for its
            // group, then refreshes the documents. Unchecked withdraws the label by ID and
            // refreshes.
            if (SearchCheckBoxChecked)
            {
                EventAggregator.GetEvent<LabelSearchAddEvent>().Publish(tag);
                EventAggregator.GetEvent<CategorySearchRemoveEvent>().Publish(group.ID);
                EventAggregator.GetEvent<UpdateAllDocumentsViewEvent>().Publish(true);
            }
            else
            {
                EventAggregator.GetEvent<LabelSearchRemoveEvent>().Publish(ID);
                EventAggregator.GetEvent<UpdateAllDocumentsViewEvent>().Publish(true);
            }
        }

        /// <summary>
        /// Plain backing property with no notification; the handlers and callers raise
        /// SearchCheckBoxChecked themselves.
        /// </summary>
        public bool SearchCheckBoxChecked
        {
            get
            {
                return searchCheckBoxChecked;
            }
            set
            {
                searchCheckBoxChecked = value;
            }
        }

        public bool SearchCheckBoxVisible
        {
            get
            {
                return searchCheckBoxVisible;
            }
            set
            {
                searchCheckBoxVisible = value;
                OnPropertyChanged("SearchCheckBoxVisible");
            }
        }

        /// <summary>
        /// Separate from the search state and not stored on the entity.
        /// </summary>
        public bool IsCheckedExt
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                OnPropertyChanged("IsCheckedExt");
            }
        }
    }
}
