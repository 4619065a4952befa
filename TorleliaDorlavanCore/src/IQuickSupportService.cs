/*
 * Starts a quick-support session asynchronously, taking no input and returning no value.
 */
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public interface IQuickSupportService
    {
        Task StartQuickSupport();
    }
}
