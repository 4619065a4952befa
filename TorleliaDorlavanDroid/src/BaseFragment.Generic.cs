/*
 * Gives subclasses ViewModel typed as TViewModel by casting the base property; setting stores
 * through to it.
 */
using MvvmCross.ViewModels;

namespace Torlelia.Dorlavan.Droid
{
    public abstract class BaseFragment<TViewModel> : BaseFragment
        where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
