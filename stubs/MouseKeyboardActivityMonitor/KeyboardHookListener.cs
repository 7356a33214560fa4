// Stand-in for MouseKeyboardActivityMonitor (global keyboard hook library): no system hook is
// installed here, so KeyDown never fires.
using System.Windows.Forms;
using MouseKeyboardActivityMonitor.WinApi;

namespace MouseKeyboardActivityMonitor
{
    public class KeyboardHookListener
    {
        public KeyboardHookListener(Hooker hooker)
        {
        }

        public bool Enabled { get; set; }

        public event KeyEventHandler KeyDown;
    }
}
