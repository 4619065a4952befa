/*
 * Asynchronously views an address that is passed in as plain text.
 */
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public interface IMapAddressService
    {
        Task ViewAddress(string address);
    }

}
