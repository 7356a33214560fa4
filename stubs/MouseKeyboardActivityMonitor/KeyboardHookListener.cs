// Stand-in for MouseKeyboardActivityMonitor (global keyboard hook library): no system hook is
// installed here. The listener raises KeyDown for the keys handed to it while it is enabled.
using System.Windows.Forms;
using MouseKeyboardActivityMonitor.WinApi;

namespace MouseKeyboardActivityMonitor
{
    public class KeyboardHookListener
    {
        private readonly Hooker mHooker;

        public KeyboardHookListener(Hooker hooker)
        {
            mHooker = hooker;
            mHooker.KeyPressed += OnKeyPressed;
        }

        public bool Enabled { get; set; }

        public event KeyEventHandler KeyDown;

        private void OnKeyPressed(KeyEventArgs e)
        {
            if (Enabled && KeyDown != null)
            {
                KeyDown(this, e);
            }
        }
    }
}
