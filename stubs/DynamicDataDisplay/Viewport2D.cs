// Stand-in for DynamicDataDisplay (Microsoft.Research.DynamicDataDisplay): the plotter's viewport.
using System;

namespace Microsoft.Research.DynamicDataDisplay.Common
{
    /// <summary>
    /// The data domain of a plotter and the part of it that is shown. Changing either redraws the plotter.
    /// </summary>
    public class Viewport2D
    {
        private DataRect mDomain;
        private DataRect mVisible;

        internal event EventHandler Changed;

        public DataRect Domain
        {
            get { return mDomain; }
            set { mDomain = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public DataRect Visible
        {
            get { return mVisible; }
            set { mVisible = value; Changed?.Invoke(this, EventArgs.Empty); }
        }
    }
}
