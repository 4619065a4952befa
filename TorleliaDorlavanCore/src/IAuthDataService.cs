/*
 * Awaitable authentication calls: credentials, demo account, numeric activation code, or an ID
 * token, each reporting its outcome as a Result.
 */
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public interface IAuthDataService
    {
        Task<Result> AuthenticateUser(string username, string password);
        Task<Result> AuthenticateDemoUser();
        Task<Result> ActivateUser(int activationCode);
        Task<Result> AuthenticateB2CUser(string idToken);
    }
}
