// Stand-in for MouseKeyHook (Gma.System.MouseKeyHook): the system-wide mouse hook. A device-level hook
// into the operating system is not rebuilt; the events it hands out never fire.
using System;
using System.Windows.Forms;

namespace Gma.System.MouseKeyHook
{
    public interface IKeyboardMouseEvents : IDisposable
    {
        event MouseEventHandler MouseWheel;
    }

    /// <summary>
    /// Mouse event data of the hook; Handled keeps the event from other windows.
    /// </summary>
    public class MouseEventExtArgs : MouseEventArgs
    {
        public MouseEventExtArgs(MouseButtons buttons, int clicks, int x, int y, int delta)
            : base(buttons, clicks, x, y, delta)
        {
        }

        public bool Handled { get; set; }
    }

    public static class Hook
    {
        public static IKeyboardMouseEvents GlobalEvents()
        {
            return new GlobalEventFacade();
        }

        private class GlobalEventFacade : IKeyboardMouseEvents
        {
            public event MouseEventHandler MouseWheel;

            public void Dispose()
            {
            }
        }
    }
}
