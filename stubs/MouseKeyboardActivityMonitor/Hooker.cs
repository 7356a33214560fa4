// Stand-in for MouseKeyboardActivityMonitor's hookers (the source of key events). No system hook
// is installed here, so a hooker hands out no key.
namespace MouseKeyboardActivityMonitor.WinApi
{
    public abstract class Hooker
    {
    }

    /// <summary>
    /// Hooker for the keys of the whole session.
    /// </summary>
    public class GlobalHooker : Hooker
    {
    }
}
