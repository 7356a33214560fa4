// Stand-in for VSTO's Microsoft.Office.Tools: task panes beside a host window, each holding a
// Windows Forms control. Nothing is drawn; a pane keeps its control, size and
// visibility, and tells when its visibility changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    public sealed class CustomTaskPane
    {
        private bool mVisible;

        internal CustomTaskPane(UserControl control)
        {
            Control = control;
        }

        public event EventHandler VisibleChanged;

        public event EventHandler DockPositionChanged;

        public UserControl Control { get; private set; }

        public int Height { get; set; }

        public int Width { get; set; }

        public bool Visible
        {
            get { return mVisible; }
            set
            {
                if (mVisible == value)
                {
                    return;
                }
                mVisible = value;
                if (VisibleChanged != null)
                {
                    VisibleChanged(this, EventArgs.Empty);
                }
            }
        }
    }

    public sealed class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        private readonly List<CustomTaskPane> mPanes = new List<CustomTaskPane>();

        internal CustomTaskPaneCollection()
        {
        }

        public int Count
        {
            get { return mPanes.Count; }
        }

        /// <summary>
        /// A new, hidden pane with the control, beside the given window.
        /// </summary>
        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            CustomTaskPane pane = new CustomTaskPane(control);
            mPanes.Add(pane);
            return pane;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
            foreach (CustomTaskPane pane in mPanes)
            {
                pane.Control.Dispose();
            }
            mPanes.Clear();
        }

        public IEnumerator<CustomTaskPane> GetEnumerator()
        {
            return mPanes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
