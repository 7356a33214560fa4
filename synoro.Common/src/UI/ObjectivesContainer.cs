using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Synoro.Products.Common.UI
{
    /// <summary>
    /// The objectives of one workbook, in the order the optimizer input reads them.
    /// </summary>
    public class ObjectivesContainer
    {
        public ObjectivesContainer()
        {
            Items = new ObservableCollection<ObjectiveItem>();
        }

        public ObservableCollection<ObjectiveItem> Items { get; private set; }
    }

    /// <summary>
    /// One objective: its locale key, its name in the UI language and its weight.
    /// </summary>
    public class ObjectiveItem : INotifyPropertyChanged
    {
        private double mImportance;
        private string mObjectiveNameLocalized;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ObjectiveName { get; set; }

        public string ObjectiveNameLocalized
        {
            get { return mObjectiveNameLocalized; }
            set
            {
                mObjectiveNameLocalized = value;
                OnPropertyChanged("ObjectiveNameLocalized");
            }
        }

        public double Importance
        {
            get { return mImportance; }
            set
            {
                mImportance = value;
                OnPropertyChanged("Importance");
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
