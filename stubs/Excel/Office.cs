// Stand-in for the Office core library (office.dll, namespace Microsoft.Office.Core) on this machine,
// where Office does not exist. Only the members the add-in uses.
namespace Microsoft.Office.Core
{
    /// <summary>The ribbon user interface handed to a ribbon; the VSTO stand-in implements it.</summary>
    public interface IRibbonUI
    {
        void ActivateTab(string ControlID);
    }

    /// <summary>Implemented by an add-in's ribbon manager: gives Office the ribbon markup.</summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public enum RibbonControlSize
    {
        RibbonControlSizeRegular = 0,
        RibbonControlSizeLarge = 1
    }
}
