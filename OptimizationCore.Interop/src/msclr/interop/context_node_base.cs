namespace msclr.interop
{
    /// <summary>
    /// A base class for context nodes. This class provides a mechanism for indicating
    /// whether or not a context node needs a marshalling context to do its work.
    /// </summary>
    internal class context_node_base
    {
        /// <summary>
        /// Indicates whether or not this node requires a marshalling context.
        /// </summary>
        public static bool _Needs_Context = true;
    }
}
