// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), which comes only with Outlook
// on Windows and is served by no package registry, so it is not on this machine. Written from the
// add-in's calls; only the members it uses. The add-in reaches Outlook through COM activation
// (Type.GetTypeFromProgID / Activator.CreateInstance), which Mono does not have; there the add-in takes
// its own fallback path and these classes are not reached.

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Kind of item <see cref="Application.CreateItem"/> creates.
    /// </summary>
    public enum OlItemType
    {
        olMailItem = 0
    }
}
