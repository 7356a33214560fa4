using System;
using System.ComponentModel;
using System.Linq;

namespace Synoro.OptimizationSuite.Visualization.Data
{
    ///<summary>Base class for observable objects.</summary>
    public class AObject : INotifyPropertyChanged
    {
        ///<summary>This event should be raised when a property change,<br />
        ///or it should be called from OnPropertyChanged().</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        ///<summary>This method raise the PropertyChanged event.</summary>
        ///<param name="propertyName">The name of the changed property.</param>
        protected void OnPropertyChanged(String propertyName)
        {
            // Nothing is raised when no handler is attached. The name is passed on unchecked, so
            // it must match the property exactly for bindings to react.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
