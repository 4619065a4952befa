/*
 * Screen for recording audio that returns the recorded MediaItemStorage to its caller. Showing it
 * pauses TimeOutHelper. AddCommand closes the screen with MediaFile as the result once a file is
 * set. If the view is destroyed while finishing and no result has been given, the caller's task is
 * cancelled instead.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Torlelia.Dorlavan.Core
{
    public class RecordAudioViewModel : BaseViewModel, IMvxViewModelResult<MediaItemStorage>
    {
		private MediaItemStorage _mediaFile;

		/// <summary>
		/// Raises no change notification; while it is null, AddCommand only shows an alert and
		/// keeps the screen open.
		/// </summary>
		public MediaItemStorage MediaFile
		{
			get { return _mediaFile; }
			set { _mediaFile = value; }
		}

		public override void OnViewShow()
		{
			base.OnViewShow();

			TimeOutHelper.Instance.Pause();
		}

		public override void ViewDestroy(bool viewFinishing = true)
		{
			// The IsCompleted check keeps a result already delivered by Close from being replaced
			// by a cancellation.
			if (viewFinishing && CloseCompletionSource != null &&
				!CloseCompletionSource.Task.IsCompleted)
				CloseCompletionSource.TrySetCanceled();

			base.ViewDestroy(viewFinishing);
		}

		public IMvxCommand AddCommand => new MvxAsyncCommand(async () =>
		{
			if (MediaFile == null)
			{
				await UserDialogs.Instance.AlertAsync("Er is nog geen audio opgenomen");
				return;
			}
			await NavigationService.Close(this, MediaFile);
		});

		public TaskCompletionSource<object> CloseCompletionSource { get; set; }
	}
}
