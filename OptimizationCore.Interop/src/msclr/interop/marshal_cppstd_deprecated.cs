/*
 * Provides a marshalling context that owns a list of objects and disposes each disposable one when
 * the context itself is disposed. It also provides a handle that releases an unmanaged byte buffer
 * through Module1.bdr. Entries placed in _clean_up_list live until the context is disposed.
 */
namespace msclr.interop
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<Object> _clean_up_list = new LinkedList<Object>();

        public marshal_context()
        {
        }

        /// <summary>
        /// Proceeds through the cleanup list and disposes the contained objects.
        /// </summary>
        private void _Clean_Up()
        {
            // Entries that are not IDisposable are skipped. The list is not emptied, so disposing
            // the context twice disposes each entry again.
            foreach (Object obj in _clean_up_list)
            {
                IDisposable i = obj as IDisposable;
                if (i != null)
                {
                    i.Dispose();
                }
            }
        }

        /// <summary>
        /// Cleanup runs only when disposing is true; a call with false does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this._Clean_Up();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public class DisposableHandle
        {
            public DisposableHandle()
            {
            }
        }

        public class CleanUpEntry
        {
            public CleanUpEntry()
            {
            }
        }
    }

    internal class UnmanagedBufferHandle : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        private unsafe void FreeBufferOnFinalize()
        {
            Module1.bdr(_ptr);
        }

        /// <summary>
        /// Both branches release the same buffer through Module1.bdr. The non-disposing branch
        /// reaches it through FreeBufferOnFinalize.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Module1.bdr(_ptr);
            }
            else
            {
                FreeBufferOnFinalize();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
