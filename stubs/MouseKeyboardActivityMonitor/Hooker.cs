// Stand-in for MouseKeyboardActivityMonitor's hookers (the source of key events). Here the
// host hands key presses to Press, as the system hook would.
using System;
using System.Windows.Forms;

namespace MouseKeyboardActivityMonitor.WinApi
{
    public abstract class Hooker
    {
        internal event Action<KeyEventArgs> KeyPressed;

        /// <summary>
        /// Delivers a key press to the listeners of this hooker.
        /// </summary>
        public void Press(Keys key)
        {
            if (KeyPressed != null)
            {
                KeyPressed(new KeyEventArgs(key));
            }
        }
    }

    /// <summary>
    /// Hooker for the keys of the whole session.
    /// </summary>
    public class GlobalHooker : Hooker
    {
    }
}
