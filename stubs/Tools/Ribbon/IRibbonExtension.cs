// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A ribbon an add-in hands to <see cref="RibbonFactory.CreateRibbonManager"/>.
    /// </summary>
    public interface IRibbonExtension
    {
    }
}
