// Stand-in for ClickOnce's System.Deployment.Application.ApplicationDeployment (System.Deployment.dll of
// the .NET Framework on Windows). Mono's System.Deployment has no such class, so it is not on this
// machine. Written from the add-in's calls; only the members it uses. The add-in counts as installed
// through ClickOnce (IsNetworkDeployed is true), which keeps its licence check in force.

using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Deployment.Application
{
    /// <summary>
    /// The ClickOnce deployment the running add-in was installed from.
    /// </summary>
    public sealed class ApplicationDeployment
    {
        private static ApplicationDeployment currentDeployment;

        private readonly Assembly assembly;

        private ApplicationDeployment(Assembly assembly)
        {
            this.assembly = assembly;
        }

        /// <summary>True: the add-in was installed through ClickOnce.</summary>
        public static bool IsNetworkDeployed => true;

        /// <summary>
        /// The deployment of the add-in: the assembly that first asks for it (the add-in runs in the host's
        /// application domain here, not in one of its own).
        /// </summary>
        public static ApplicationDeployment CurrentDeployment
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (currentDeployment == null)
                    currentDeployment = new ApplicationDeployment(Assembly.GetCallingAssembly());

                return currentDeployment;
            }
        }

        /// <summary>The published version, which is the add-in assembly's version.</summary>
        public Version CurrentVersion => this.assembly.GetName().Version;

        /// <summary>Where updates come from: the deployment manifest (.vsto) in the add-in's install folder.</summary>
        public Uri UpdateLocation => new Uri(Path.Combine(Path.GetDirectoryName(this.assembly.Location), this.assembly.GetName().Name + ".vsto"));
    }
}
