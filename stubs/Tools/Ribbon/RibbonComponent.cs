// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Base of every ribbon element (tab, group, control). Each property setter raises
    /// <see cref="PropertyChanged"/> when the value changes, so the Excel window follows the ribbon live.
    /// </summary>
    public abstract class RibbonComponent : INotifyPropertyChanged
    {
        private string name;
        private string label;
        private bool visible = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return this.name; }
            set { this.SetValue(ref this.name, value); }
        }

        public string Label
        {
            get { return this.label; }
            set { this.SetValue(ref this.label, value); }
        }

        public bool Visible
        {
            get { return this.visible; }
            set { this.SetValue(ref this.visible, value); }
        }

        /// <summary>Stores <paramref name="value"/> and raises <see cref="PropertyChanged"/> if it differs.</summary>
        protected void SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
