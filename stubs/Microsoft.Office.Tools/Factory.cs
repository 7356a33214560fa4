// Stand-in for VSTO's Microsoft.Office.Tools: the factory through which an add-in makes its task
// pane and smart tag collections and reaches the ribbon factory.
using System;

namespace Microsoft.Office.Tools
{
    public abstract class Factory
    {
        private readonly Ribbon.RibbonFactory mRibbonFactory = new Ribbon.RibbonFactory();

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object container)
        {
            return new CustomTaskPaneCollection();
        }

        public SmartTagCollection CreateSmartTagCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object container)
        {
            return new SmartTagCollection();
        }

        public Ribbon.RibbonFactory GetRibbonFactory()
        {
            return mRibbonFactory;
        }
    }

    /// <summary>
    /// Smart tags of an add-in; this add-in registers none.
    /// </summary>
    public sealed class SmartTagCollection : IDisposable
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Makes designer ribbons; the add-in's ribbon here comes from its XML instead.
    /// </summary>
    public sealed class RibbonFactory
    {
    }
}
