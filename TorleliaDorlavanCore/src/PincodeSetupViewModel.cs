/*
 * First step of choosing a pincode. Once every digit is filled in, the validation passes and
 * ContinueCommand hands the entered model to PincodeValidationViewModel to be entered a second
 * time. Only the second step stores the pincode.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace Torlelia.Dorlavan.Core
{
	public class PincodeSetupViewModel : BaseViewModel
	{
		private PincodeModel _pincode;

		public PincodeSetupViewModel()
		{
			Pincode = new PincodeModel(5);
			Pincode.SetValidation(IsValidPincode, ContinueCommand);
			Pincode.SetPropertyChangedOnParentViewModel(this, () => Pincode);
		}

		public PincodeModel Pincode
		{
			get => _pincode;
			set => SetProperty(ref _pincode, value);
		}

		/// <summary>
		/// Only requires a complete entry; any combination of digits is accepted here.
		/// </summary>
		private bool IsValidPincode(PincodeModel pincode)
		{
			return pincode.IsFilled;
		}

		public IMvxCommand ContinueCommand => new MvxAsyncCommand(async () =>
		{
			await Task.Delay(100);
			NavigationService.Navigate<PincodeValidationViewModel, PincodeModel>(Pincode);
		});
	}
}
