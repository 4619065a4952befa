/*
 * An IHeaderItem that only holds header text, set through the constructor or the property.
 */
namespace Torlelia.Dorlavan.Core
{
    public class HeaderItem : IHeaderItem
    {
        public HeaderItem()
        {
        }

        public HeaderItem(string headerText)
        {
            HeaderText = headerText;
        }

        public string HeaderText { get; set; }
    }
}
