/*
 * Plain data naming one person's calendar and whether it belongs to the current user.
 */
namespace Torlelia.Dorlavan.Core
{
    public class Calendar
    {
        public int PersonIID { get; set; }
        public string Name { get; set; }
        public bool IsCurrentUser { get; set; }
    }
}
