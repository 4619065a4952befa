/*
 * Given a username, asynchronously produces an MSAL AuthenticationResult for that login.
 */
using Microsoft.Identity.Client;
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core.Services.Interfaces
{
    public interface IAzureAdB2cLoginService
    {
        Task<AuthenticationResult> Login(string username);
    }
}
