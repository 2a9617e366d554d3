// Stand-in for the VSTO runtime (Visual Studio Tools for Office, Microsoft.Office.Tools*.dll), which
// comes only with Office / Visual Studio on Windows and is served by no package registry, so it is not
// on this machine. Written from the add-in's calls; only the members it uses.
//
// AddInBase holds the lifecycle that the generated ThisAddIn.Designer.cs overrides. Office's loader
// calls the protected members; here the host does it through the explicit IAddInExtension
// implementation (see IAddInExtension.cs for the order).

using System;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// Base class of an application-level add-in.
    /// </summary>
    public abstract class AddInBase : IAddInExtension
    {
        private readonly Microsoft.Office.Tools.Excel.ApplicationFactory factory;
        private readonly IServiceProvider serviceProvider;

        protected AddInBase(Microsoft.Office.Tools.Excel.ApplicationFactory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.factory = factory;
            this.serviceProvider = serviceProvider;
        }

        /// <summary>Raised by <see cref="OnStartup"/>, when the add-in has been loaded.</summary>
        public event EventHandler Startup;

        /// <summary>Raised by <see cref="OnShutdown"/>, when the add-in is unloaded.</summary>
        public event EventHandler Shutdown;

        /// <summary>
        /// The document's data cache, when the host's service provider offers one; null otherwise
        /// (an add-in has no document of its own).
        /// </summary>
        protected ICachedDataProvider DataHost
        {
            get { return this.serviceProvider?.GetService(typeof(ICachedDataProvider)) as ICachedDataProvider; }
        }

        /// <summary>
        /// Returns the host object named by <paramref name="primaryCookie"/>; the add-in's host item is the
        /// Excel application held by the factory.
        /// </summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            var application = this.factory.Application;
            if (primaryCookie != "Application" || !type.IsInstanceOfType(application))
                throw new ArgumentException("No host item '" + primaryCookie + "' of type " + type.FullName + ".", nameof(primaryCookie));

            return (T)(object)application;
        }

        /// <summary>Starts the batch of initialization of the add-in's components (nothing to defer here).</summary>
        public void BeginInit()
        {
        }

        /// <summary>Ends the batch started by <see cref="BeginInit"/>.</summary>
        public void EndInit()
        {
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
            this.OnStartup();
        }

        protected virtual void InitializeDataBindings()
        {
        }

        protected virtual void OnStartup()
        {
            this.Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            this.Shutdown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the object that gives Office the add-in's ribbons; an add-in without ribbons has none.
        /// </summary>
        protected virtual Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        void IAddInExtension.Initialize() => this.Initialize();

        void IAddInExtension.FinishInitialization() => this.FinishInitialization();

        void IAddInExtension.InitializeDataBindings() => this.InitializeDataBindings();

        void IAddInExtension.OnShutdown() => this.OnShutdown();

        Microsoft.Office.Core.IRibbonExtensibility IAddInExtension.CreateRibbonExtensibilityObject() => this.CreateRibbonExtensibilityObject();
    }
}
