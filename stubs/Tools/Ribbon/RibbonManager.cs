// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Gives Office the ribbons of an add-in (returned by <see cref="RibbonFactory.CreateRibbonManager"/>).
    /// </summary>
    internal sealed class RibbonManager : Microsoft.Office.Core.IRibbonExtensibility
    {
        private static readonly XNamespace CustomUI = "http://schemas.microsoft.com/office/2009/07/customui";

        private readonly List<RibbonBase> ribbons;

        internal RibbonManager(List<RibbonBase> ribbons)
        {
            this.ribbons = ribbons;
        }

        /// <summary>
        /// Office asks for the markup of one of its ribbons (e.g. "Microsoft.Excel.Workbook") when it opens a
        /// window: returns the tabs of the ribbons that extend it as customUI markup (null when none does),
        /// and loads those ribbons, which raises their Load.
        /// </summary>
        public string GetCustomUI(string RibbonID)
        {
            var extending = this.ribbons.Where(x => x.RibbonType == RibbonID).ToList();
            if (extending.Count == 0)
                return null;

            var tabs = extending.SelectMany(x => x.Tabs)
                .Select(tab => Element("tab", tab, tab.Groups.Select(group => Element("group", group, group.Items.Select(ToElement)))));
            var markup = new XElement(CustomUI + "customUI", new XElement(CustomUI + "ribbon", new XElement(CustomUI + "tabs", tabs))).ToString();

            foreach (var ribbon in extending)
                ribbon.PerformLoad();

            return markup;
        }

        private static XElement ToElement(RibbonControl control)
        {
            switch (control)
            {
                case RibbonButton _:
                    return Element("button", control, null);
                case RibbonToggleButton _:
                    return Element("toggleButton", control, null);
                case RibbonCheckBox _:
                    return Element("checkBox", control, null);
                case RibbonSplitButton splitButton:
                    return Element("splitButton", control, Element("menu", null, splitButton.Items.Select(ToElement)));
                case RibbonMenu menu:
                    return Element("menu", control, menu.Items.Select(ToElement));
                case RibbonLabel _:
                    return Element("labelControl", control, null);
                default:
                    return Element("separator", control, null);
            }
        }

        private static XElement Element(string name, RibbonComponent component, object content)
        {
            var element = new XElement(CustomUI + name, content);
            if (component != null)
            {
                element.SetAttributeValue("id", component.Name);
                element.SetAttributeValue("label", component.Label);
                if (!component.Visible)
                    element.SetAttributeValue("visible", "false");
                if (component is RibbonControl control && !control.Enabled)
                    element.SetAttributeValue("enabled", "false");
            }

            return element;
        }
    }
}
