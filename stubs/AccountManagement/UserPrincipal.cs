// Stand-in for the directory service behind System.DirectoryServices.AccountManagement (absent from Mono here):
// UserPrincipal.Current is the signed-in user from the environment, user@domain, the domain from
// USERDNSDOMAIN when set, else the machine's DNS domain, else its host name.
using System.Net.NetworkInformation;

namespace System.DirectoryServices.AccountManagement
{
    public class UserPrincipal
    {
        public string UserPrincipalName { get; private set; }

        public static UserPrincipal Current
        {
            get
            {
                string domain = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
                if (string.IsNullOrEmpty(domain))
                {
                    domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                }
                if (string.IsNullOrEmpty(domain) || domain == "(none)")
                {
                    domain = Environment.MachineName;
                }
                return new UserPrincipal { UserPrincipalName = Environment.UserName + "@" + domain.ToLowerInvariant() };
            }
        }
    }
}
