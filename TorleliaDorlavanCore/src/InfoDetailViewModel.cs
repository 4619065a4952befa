/*
 * Plain title, subtitle and async command; this is not an MvxViewModel, so property changes raise
 * no notifications.
 */
using MvvmCross.Commands;

namespace Torlelia.Dorlavan.Core
{
    public class InfoDetailViewModel
	{
		public InfoDetailViewModel()
		{
		}

        public string Title { get; set; }
        public string SubTitle { get; set; }

        public IMvxAsyncCommand Command { get; set; }
    }

}
