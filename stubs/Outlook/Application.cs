// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), which comes only with Outlook
// on Windows and is served by no package registry, so it is not on this machine. Written from the
// add-in's calls; only the members it uses. The add-in reaches Outlook through COM activation
// (Type.GetTypeFromProgID / Activator.CreateInstance), which Mono does not have; there the add-in takes
// its own fallback path and these classes are not reached.

using System;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The running Outlook. It runs with Outlook's default profile, "Outlook".
    /// </summary>
    public class Application
    {
        public Application()
        {
            this.Session = new NameSpace("Outlook");
        }

        public NameSpace Session { get; }

        /// <summary>Creates a new, unsaved item of the given kind (returned as a late-bound object, as in Outlook).</summary>
        public dynamic CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olMailItem:
                    return new MailItem();
                default:
                    throw new ArgumentOutOfRangeException(nameof(ItemType));
            }
        }
    }
}
