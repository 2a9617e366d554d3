using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Identity.Client;

namespace SyreRo.DataAccess
{
    /// <summary>
    /// Enables the authentication to the Azure SQL Server and the data source.
    /// Available authentication type is: Azure Active Directory Interactive.
    /// </summary>
    public class ActiveDirectoryAuthProvider : SqlAuthenticationProvider
    {

        // SSMS 18.0 Preview 5 or later
        private static string SsmsClientId
        {
            get
            {
                return "YOUR_CLIENT_ID";
            }
        }

        /// <summary>
        /// Allows all scopes for a particular resource (Azure Database). 
        /// </summary>
        private static string DefaultScopeSuffix = "/.default";

        /// <summary>
        /// Note. See token caching for apps https://github.com/AzureAD/microsoft-authentication-library-for-dotnet/wiki/Token-cache.
        /// </summary>
        private static readonly Dictionary<string, IPublicClientApplication> ClientAppCache =
            new Dictionary<string, IPublicClientApplication>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Acquire token.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override async Task<SqlAuthenticationToken> AcquireTokenAsync(SqlAuthenticationParameters parameters)
        {
            AuthenticationResult result = null;

            // The tenant is the last path segment of the authority, so an authority ending in "/"
            // yields an empty tenant key.
            var authoritySplit = parameters.Authority.Split('/');
            var tenantId = authoritySplit.Last();

            // UserId is expected as "user###clientId"; with no separator present, index 1 does not
            // exist and the next line throws.
            var userIdSplit = parameters.UserId.Split(new string[] { MdmProviderBase.InteractiveSeparator }, StringSplitOptions.None);
            var userId = userIdSplit[0];
            // An empty client id part, as in "user###", falls back to the default client id.
            var clientId = !string.IsNullOrEmpty(userIdSplit[1]) ? userIdSplit[1] : SsmsClientId;

            /* Create or get client application if it has been created.
             See token caching for apps: https://github.com/AzureAD/microsoft-authentication-library-for-dotnet/wiki/Token-cache. 
             This technique is enough for client apps, which usually use a single account at a time. 
             For production multi-account apps and web apps you’ll need to design the key carefully or use one of the secure cache serialization extensions. 
             For example, one way to optimize your token cache is to make sure you have one token cache instance per account used in your application.*/
            IPublicClientApplication currentClientApp;
            lock (ClientAppCache)
            {
                if (!ClientAppCache.ContainsKey(tenantId))
                {
                    IPublicClientApplication newClientApp = PublicClientApplicationBuilder.Create(clientId)
                        .WithAuthority(AzureCloudInstance.AzurePublic, tenantId)
                        .WithRedirectUri(GetRedirectUri(clientId))
                        .Build();
                    ClientAppCache.Add(tenantId, newClientApp);
                }
                currentClientApp = ClientAppCache[tenantId];
            }

            switch (parameters.AuthenticationMethod)
            {
                case SqlAuthenticationMethod.ActiveDirectoryInteractive:
                {
                    // The scope is the resource with "/.default" appended once, which asks for
                    // every permission already granted on that resource.
                    var scopes = new List<string>() {
                        parameters.Resource.EndsWith(DefaultScopeSuffix) ? parameters.Resource : parameters.Resource + DefaultScopeSuffix
                    };

                    try
                    {
                        // The silent attempt uses the first cached account; with none cached it
                        // raises MsalUiRequiredException and falls through to the interactive
                        // prompt.
                        var accounts = await currentClientApp.GetAccountsAsync();
                        var firstAccount = accounts.FirstOrDefault();
                        result = await currentClientApp.AcquireTokenSilent(scopes, firstAccount).ExecuteAsync();
                    }
                    catch (MsalUiRequiredException)
                    {         
                        result = await currentClientApp.AcquireTokenInteractive(scopes).ExecuteAsync();
                    }
                    catch (MsalServiceException e) when (e.InnerException != null)
                    {
                        // See https://github.com/AzureAD/microsoft-authentication-library-for-dotnet/wiki/Exceptions
                        // A service error with no inner exception travels on as it is.
                        throw e.InnerException;
                    }
                    break;
                }
                default:
                    throw new InvalidOperationException();
            }
            // Only the interactive branch reaches here, so result is always set when this line
            // runs.
            return new SqlAuthenticationToken(result.AccessToken, result.ExpiresOn);
        }

        /// <summary>
        /// Supported authentication method.
        /// See complete list: https://docs.microsoft.com/en-us/dotnet/api/microsoft.data.sqlclient.sqlauthenticationmethod.
        /// </summary>
        /// <param name="authenticationMethod"></param>
        /// <returns></returns>
        public override bool IsSupported(SqlAuthenticationMethod authenticationMethod)
        {
            // Only interactive sign-in is declared, so SqlClient routes no other method to this
            // provider.
            var supported = new SqlAuthenticationMethod[] { 
                SqlAuthenticationMethod.ActiveDirectoryInteractive 
            };
            return supported.Contains(authenticationMethod);
        }

        /// <summary>
        /// Redirect URI when launching device system browser to authenticate user,
        /// see https://aka.ms/msal-net-system-browser.
        /// </summary>
        /// <param name="clientId"></param>
        /// <returns></returns>
        private static string GetRedirectUri(string clientId)
        {
            // The default client id uses the native-client redirect; any other client id uses the
            // msal{clientId}://auth scheme, which its app registration must list.
            if (clientId == SsmsClientId)
            {
                // transitions to AAD login page
                return "https://login.microsoftonline.com/common/oauth2/nativeclient";
            }
            else
            {
                return $"msal{clientId}://auth";
            }
        }
    }
}
