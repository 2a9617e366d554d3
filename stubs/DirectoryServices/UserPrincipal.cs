// Stand-in for System.DirectoryServices.AccountManagement (a .NET Framework assembly for Windows that
// Mono does not have, so it is not on this machine). Written from the add-in's calls; only the members
// it uses. This machine is in no domain, so the current user cannot be looked up in a directory and
// UserPrincipal.Current throws, as it does off-domain.

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A user account in a directory.
    /// </summary>
    public class UserPrincipal
    {
        private UserPrincipal()
        {
        }

        /// <summary>
        /// The user the thread runs as. No domain controller can be reached from this machine, so it throws
        /// <see cref="PrincipalServerDownException"/>.
        /// </summary>
        public static UserPrincipal Current
        {
            get { throw new PrincipalServerDownException("The server could not be contacted."); }
        }

        public string EmailAddress { get; set; }
    }
}
