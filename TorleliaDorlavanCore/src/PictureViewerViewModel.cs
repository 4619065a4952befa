/*
 * Shows one image whose bytes come from a delegate in the navigation argument. Initialize calls
 * that delegate once and stores the result in ImageData.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace Torlelia.Dorlavan.Core
{
	public class PictureViewerViewModelContext
	{
		public Func<byte[]> GetImageData { get; set; }
	}

    public class PictureViewerViewModel : BaseViewModel<PictureViewerViewModelContext>
	{
		private byte[] _imageData;

		public PictureViewerViewModel()
		{
			Title = "Foto";
		}

		public byte[] ImageData
		{
			get => _imageData;
			set => SetProperty(ref _imageData, value);
		}

		public override Task Initialize()
		{
			// A missing argument or delegate leaves ImageData null instead of throwing.
			ImageData = Argument?.GetImageData?.Invoke();
			return base.Initialize();
		}
	}
}
