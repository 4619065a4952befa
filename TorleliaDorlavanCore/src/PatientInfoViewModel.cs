/*
 * Builds a detail list for one patient and turns some rows into actions: showing the address on a
 * map, dialing a number, or composing an email. Prepare fills InfoItems once from the navigation
 * argument, adds a row only for fields that have a value, and attaches a command to the rows that
 * can act. SelectedItemCommand runs the tapped row's command. Each action command checks its own
 * data again, logs an analytics event, and shows an alert when the data is missing or the device
 * cannot perform the action.
 */
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace Torlelia.Dorlavan.Core
{
    public class PatientInfoViewModel : BaseViewModel<Patient>
	{
		private Patient _currentPatient;

		public PatientInfoViewModel()
		{

		}

		public override void Prepare(Patient parameter)
		{
			base.Prepare(parameter);

			this.CurrentPatient = this.Argument;

			// InfoItems is a plain List that is filled only here, so changing CurrentPatient later
			// does not rebuild the rows.
			InfoItems = new List<InfoDetailViewModel>();

			InfoItems.Add(
				new InfoDetailViewModel
				{
					Title = "Patientnummer",
					SubTitle = CurrentPatient.Id,
				}
			);
			// DateTime.MinValue marks a missing birth date, and in that case the row is left out
			// completely.
			if (CurrentPatient.BirthDate != System.DateTime.MinValue)
			{
				InfoItems.Add(
					new InfoDetailViewModel
					{
						Title = "Geboortedatum",
						SubTitle = CurrentPatient.BirthDateDisplay,
					}
				);
			}

			// The row shows AddressDisplay, but ShowAddressCommand checks Address and builds its
			// query from Address, ZipCode and City itself.
			if (!string.IsNullOrEmpty(CurrentPatient.AddressDisplay))
			{
				InfoItems.Add(
					new InfoDetailViewModel
					{
						Title = "Adres",
						SubTitle = CurrentPatient.AddressDisplay,
						Command = ShowAddressCommand
					}
				);
			}

			// PhonesDisplay only decides whether the row appears; CallPersonCommand picks the
			// numbers from MobilePhone and Phone.
			if (!string.IsNullOrEmpty(CurrentPatient.PhonesDisplay))
			{
				InfoItems.Add(
					new InfoDetailViewModel
					{
						Title = "Telefoon",
						SubTitle = CurrentPatient.PhonesDisplay,
						Command = CallPersonCommand
					}
				);
			}
			if (!string.IsNullOrEmpty(CurrentPatient.Email))
			{
				InfoItems.Add(
					new InfoDetailViewModel
					{
						Title = "E-mail",
						SubTitle = CurrentPatient.Email,
						Command = SendEmailCommand
					}
				);
			}
			if(!string.IsNullOrEmpty(CurrentPatient.Therapist))
			{
				InfoItems.Add(
					new InfoDetailViewModel
					{
						Title = "Arts",
						SubTitle = CurrentPatient.Therapist
					}
				);
			}
		}

		public List<InfoDetailViewModel> InfoItems { get; set; }

		public Patient CurrentPatient
		{
			get => _currentPatient;
			set => SetProperty(ref _currentPatient, value);
		}

		/// <summary>
		/// Rows without a command, such as patient number, birth date and therapist, do nothing
		/// when tapped.
		/// </summary>
		public IMvxAsyncCommand<InfoDetailViewModel> SelectedItemCommand => new MvxAsyncCommand<InfoDetailViewModel>(async p => 
		{
			if(p.Command != null)
			await p.Command.ExecuteAsync();
		});

		public IMvxAsyncCommand SendEmailCommand => new MvxAsyncCommand(async () => 
		{
			if (!string.IsNullOrEmpty(CurrentPatient?.Email))
            {
                try
                {
                    Analytics.TrackEvent("Event_Patient_SendEmail");

                    // Only the recipient is filled in; subject and body are empty strings. Any
                    // exception from composing is reported as the device being unable to send
                    // email.
                    await Email.ComposeAsync("", "", CurrentPatient.Email);
                }
                catch
                {
                    await UserDialogs.Instance.AlertAsync("Dit apparaat kan geen emails versturen.");
                }
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("Er is geen emailadres aanwezig");
            }
		});

		public IMvxAsyncCommand ShowAddressCommand => new MvxAsyncCommand(async () => 
		{
			if (!string.IsNullOrEmpty(CurrentPatient?.Address))
            {
                Analytics.TrackEvent("Event_Patient_ShowLocation");

                // The three address parts are joined with single spaces, and an empty ZipCode or
                // City still adds its space.
                await Mvx.IoCProvider.Resolve<IMapAddressService>().ViewAddress(CurrentPatient.Address + " " + CurrentPatient.ZipCode + " " + CurrentPatient.City );
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("Er is geen adres aanwezig");
            }
		});

		public IMvxAsyncCommand CallPersonCommand => new MvxAsyncCommand(async () =>
		{
            // The mobile number is added first and the landline second, so the mobile number heads
            // the action sheet. Both are added even if they are equal.
            var phoneNumbers = new List<string>();
            try
            {
                if (!string.IsNullOrEmpty(CurrentPatient?.MobilePhone))
                {
                    phoneNumbers.Add(CurrentPatient.MobilePhone);
                }
                if (!string.IsNullOrEmpty(CurrentPatient?.Phone))
                {
                    phoneNumbers.Add(CurrentPatient.Phone);
                }

                // The event is logged before the count check, so it is also logged when there is
                // no number to call.
                Analytics.TrackEvent("Event_Patient_Call");

                if (phoneNumbers.Count == 0)
                {
                    await UserDialogs.Instance.AlertAsync("Er is geen telefoonnummer aanwezig");
                }
                else if (phoneNumbers.Count == 1)
                {
                    // With exactly one number the dialer opens directly, without asking the user.
                    PhoneDialer.Open(phoneNumbers[0]);
                }
                else
                {
                    var cancel = "Annuleren";
                    var action = await UserDialogs.Instance.ActionSheetAsync("Bellen", cancel, null, null, phoneNumbers.ToArray());
                    // The action sheet returns the text of the tapped button, so a chosen number
                    // is dialed exactly as listed, and comparing the result with the cancel text
                    // skips dialing.
                    if (action != cancel)
                    {
                        PhoneDialer.Open(action);
                    }
                }
            }
            catch
            {
                // Any exception inside the try block, including one from PhoneDialer.Open, ends up
                // in this single alert.
                await UserDialogs.Instance.AlertAsync("Dit apparaat kan geen telefoongesprek opzetten.");
            }
		});
	}
}
