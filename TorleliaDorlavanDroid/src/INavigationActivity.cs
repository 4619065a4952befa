/*
 * Declares the contract that lets code reach an activity's navigation drawer.
 */
namespace Torlelia.Dorlavan.Droid
{
    public interface INavigationActivity
    {
        AndroidX.DrawerLayout.Widget.DrawerLayout DrawerLayout { get; set; }
    }
}
