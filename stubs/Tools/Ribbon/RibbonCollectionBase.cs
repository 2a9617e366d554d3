// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System.Linq;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Base of the generated ThisRibbonCollection (Globals.Ribbons): finds the add-in's ribbons.
    /// </summary>
    public abstract class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>Returns the ribbon of type <typeparamref name="T"/> created through the factory, or null.</summary>
        protected T GetRibbon<T>() where T : RibbonBase
        {
            return this.factory.Ribbons.OfType<T>().FirstOrDefault();
        }
    }
}
