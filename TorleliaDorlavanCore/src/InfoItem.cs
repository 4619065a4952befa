/*
 * Plain pair of display text and a URL string, with no validation.
 */
namespace Torlelia.Dorlavan.Core
{
    public class InfoItem
	{
		public InfoItem()
		{
		}

        public string Text { get; set; }
        public string Url { get; set; }
    }
}
