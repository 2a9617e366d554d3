// Stand-in for .NET Framework's refresh of the client configuration: there,
// ConfigurationManager.RefreshSection makes the next read of a section reread the .config file. Mono's
// client configuration system ignores it and keeps the file as first read, so what the add-in saves to
// its .config and reloads (options, Import Settings, saved connections) would read back stale. The host
// (examples/ExcelHost, and the tests' host) installs this before the add-in is created.

using System.Configuration.Internal;
using System.Reflection;

namespace System.Configuration
{
    /// <summary>
    /// Wraps Mono's client configuration system once, so that a refresh rereads the file as on .NET
    /// Framework (where the fields are not found and nothing is wrapped).
    /// </summary>
    public sealed class RefreshingConfigSystem : IInternalConfigSystem
    {
        private static readonly FieldInfo SystemField = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly IInternalConfigSystem inner;
        private readonly FieldInfo cached;

        private RefreshingConfigSystem(IInternalConfigSystem inner, FieldInfo cached)
        {
            this.inner = inner;
            this.cached = cached;
        }

        public static void Install()
        {
            var current = SystemField?.GetValue(null) as IInternalConfigSystem;
            var cached = current?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance);
            if (cached != null)
                SystemField.SetValue(null, new RefreshingConfigSystem(current, cached));
        }

        public bool SupportsUserConfig => this.inner.SupportsUserConfig;

        public object GetSection(string configKey) => this.inner.GetSection(configKey);

        public void RefreshConfig(string sectionName)
        {
            this.inner.RefreshConfig(sectionName);
            this.cached.SetValue(this.inner, null);
        }
    }
}
