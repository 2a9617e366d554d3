// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), which comes only with Outlook
// on Windows and is served by no package registry, so it is not on this machine. Written from the
// add-in's calls; only the members it uses. The add-in reaches Outlook through COM activation
// (Type.GetTypeFromProgID / Activator.CreateInstance), which Mono does not have; there the add-in takes
// its own fallback path and these classes are not reached.

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The MAPI session of the running Outlook.
    /// </summary>
    public class NameSpace
    {
        internal NameSpace(string currentProfileName)
        {
            this.CurrentProfileName = currentProfileName;
        }

        /// <summary>Name of the mail profile Outlook runs with; empty when none is set up.</summary>
        public string CurrentProfileName { get; }
    }
}
