using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using Plugin.Fingerprint.Abstractions;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
	/// <summary>
	/// Second step of choosing a pincode: the user enters the pincode again and it is compared with
	/// the model passed from the setup screen. A complete entry that does not match shows an alert
	/// and then clears the field. A match stores the value in Settings.UserPincode and goes on to
	/// fingerprint setup when a fingerprint reader is available, otherwise to MainViewModel with
	/// the navigation stack cleared.
	/// </summary>
	public class PincodeValidationViewModel : BaseViewModel<PincodeModel>
	{
		private PincodeModel _newPincode;
		private PincodeModel _pincode;
		public PincodeValidationViewModel()
		{
			Pincode = new PincodeModel(5);
			Pincode.SetValidation(IsValidPincode, ContinueCommand);
			Pincode.SetPropertyChangedOnParentViewModel(this, () => Pincode);
		}

		public override void Prepare(PincodeModel parameter)
		{
			base.Prepare(parameter);

			_newPincode = Argument;
		}

		public PincodeModel Pincode
		{
			get => _pincode;
			set => SetProperty(ref _pincode, value);
		}

		private bool IsValidPincode(PincodeModel pincode)
		{
			// Partial input is rejected quietly, so the mismatch alert appears only once every
			// digit is entered.
			if(!pincode.IsFilled)
			{
				return false;
			}

			if(pincode != _newPincode)
			{
				ShowInvalidMessage();
				return false;
			}

			return true;
		}

		private void ShowInvalidMessage()
		{
			// The alert and the clearing run on the main thread, and the field is cleared only
			// after the user dismisses the alert.
			InvokeOnMainThread(async () => {
				await UserDialogs.Instance.AlertAsync("Voer nogmaals dezelfde pincode in");
				Pincode.Value = string.Empty;
			});
		}

		public IMvxCommand ContinueCommand => new MvxAsyncCommand(async () => 
		{
			// The value is stored before the fingerprint check, so the pincode is saved on both
			// paths.
			Settings.UserPincode = Pincode.Value;

			if (await Mvx.Resolve<IFingerprint>().IsAvailableAsync(false))
			{
				await NavigationService.Navigate<FingerprintSetupViewModel>();
			}
			else
			{
				this.NavigateAndClearStack<MainViewModel>();
			}
		});
	}
}
