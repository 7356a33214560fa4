// Stand-in for VSTO's Microsoft.Office.Tools: the base of an application add-in. The host creates
// the add-in with a factory and a service provider that hands out its objects, then calls Load,
// which runs the add-in's initialization, asks for its ribbon and raises Startup. Nothing unloads
// it here, so Shutdown is not raised.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase
    {
        private readonly IServiceProvider mServiceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            mServiceProvider = serviceProvider;
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        public CustomTaskPaneCollection CustomTaskPanes { get; protected set; }

        /// <summary>
        /// An application add-in has no document to cache data in, so there is no data host.
        /// </summary>
        protected ICachedDataHost DataHost
        {
            get { return null; }
        }

        /// <summary>
        /// Loads the add-in as the host does: initialization, data bindings, the ribbon request
        /// and then Startup. Returns the ribbon the add-in offers, or null.
        /// </summary>
        public IRibbonExtensibility Load()
        {
            Initialize();
            InitializeDataBindings();
            IRibbonExtensibility ribbon = CreateRibbonExtensibilityObject();
            FinishInitialization();
            return ribbon;
        }

        /// <summary>
        /// The host object registered under the given type, e.g. the application.
        /// </summary>
        protected T GetHostItem<T>(Type type, string cookie)
        {
            return (T)mServiceProvider.GetService(type);
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void InitializeDataBindings()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        protected void OnStartup()
        {
            if (Startup != null)
            {
                Startup(this, EventArgs.Empty);
            }
        }

        protected virtual void OnShutdown()
        {
            if (Shutdown != null)
            {
                Shutdown(this, EventArgs.Empty);
            }
        }

        protected void BeginInit()
        {
        }

        protected void EndInit()
        {
        }
    }

    /// <summary>
    /// The host's store of data cached in a document.
    /// </summary>
    public interface ICachedDataHost
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }
}
