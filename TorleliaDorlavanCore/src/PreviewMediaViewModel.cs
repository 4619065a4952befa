/*
 * Holds the media item passed in navigation and an ImagePreview byte array that raises a change
 * notification on every set, even when the new value is the same.
 */
using MvvmCross.ViewModels;

namespace Torlelia.Dorlavan.Core
{
	public class PreviewMediaViewModel : BaseViewModel<MediaItemStorage>
	{
		public MediaItemStorage MediaItem { get; set; }
		public override void Prepare(MediaItemStorage parameter)
		{
			base.Prepare(parameter);
			MediaItem = this.Argument;
		}

		private byte[] _imagePreview;

		public byte[] ImagePreview
		{
			get { return _imagePreview; }
			set
			{
				_imagePreview = value;
				RaisePropertyChanged(() => ImagePreview);
			}
		}
	}
}
