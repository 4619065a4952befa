/*
 * Lets an implementer expose a header text that can be both read and set.
 */
namespace Torlelia.Dorlavan.Core
{
    public interface IHeaderItem
    {
        string HeaderText { get; set; }
    }
}
