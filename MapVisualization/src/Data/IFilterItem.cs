/*
 * Base class for filter entries with an enabled flag that raises IsEnabledChanged on every
 * assignment, even when the value is unchanged.
 */
using System;

namespace Synoro.Products.TourPlanner.MapVisualization.Data
{
    public abstract class IFilterItem
    {
        private bool mIsEnabled = false;

        public bool IsEnabled
        {
            get
            {
                return mIsEnabled;
            }
            set
            {
                mIsEnabled = value;
                OnIsEnabledChanged();

            }
        }

        public event EventHandler IsEnabledChanged;

        private void OnIsEnabledChanged()
        {
            if (IsEnabledChanged != null)
                IsEnabledChanged(this, EventArgs.Empty);
        }

        public IFilterItem()
        {
            // Writes the field directly, so items start enabled without raising the event.
            this.mIsEnabled = true;
        }
    }
}
