/*
 * View model for one document page. Title raises change notifications through SetProperty, while
 * later changes to MediaItem and DeleteMediaCommand are not announced to bindings.
 */
using MvvmCross.ViewModels;
using MvvmCross.Commands;

namespace Torlelia.Dorlavan.Core
{
    public class DocumentPage : MvxViewModel
    {
        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        public MediaItemStorage MediaItem { get; set; }
        public IMvxAsyncCommand DeleteMediaCommand { get; set; }
    }
}
