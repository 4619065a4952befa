/*
 * Carries a numeric activation pincode as a single integer property.
 */
namespace Torlelia.Dorlavan.Core
{
    public class RestActivationData
    {
        public RestActivationData()
        {
        }

        public int Pincode { get; set; }
    }
}
