// Stand-in for System.DirectoryServices.AccountManagement (a .NET Framework assembly for Windows that
// Mono does not have, so it is not on this machine). Written from the add-in's calls; only the members
// it uses.

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// Thrown when the directory server cannot be contacted.
    /// </summary>
    public class PrincipalServerDownException : SystemException
    {
        public PrincipalServerDownException(string message)
            : base(message)
        {
        }
    }
}
