// Stand-in for the Office core interop assembly (office.dll): the ribbon interfaces Office hands to
// an add-in. Office itself is not here; the add-in's ribbon class implements IRibbonExtensibility.
namespace Microsoft.Office.Core
{
    /// <summary>Implemented by an add-in to give Office its ribbon markup.</summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>The loaded ribbon, handed to the add-in's onLoad callback.</summary>
    public interface IRibbonUI
    {
        void Invalidate();
        void ActivateTabQ(string ControlID, string Namespace);
    }

    /// <summary>The control that raised a ribbon callback.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
    }
}
