/*
 * Presents a filterable list of patients and returns the one picked to the caller through
 * MvvmCross's view-model result mechanism. Changing Filter re-runs the refresh. The refresh
 * fetches patients from the data service using the active and own patient settings flags, then
 * keeps those whose display name contains the filter, ignoring case. Picking an item through
 * SelectedItemCommand sets SelectedPatient, which closes the view. When the view disappears, the
 * completion source is resolved with the selection, or canceled if none was made.
 */
using MvvmCross.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
    public class SelectPatientViewModel : BaseRefreshableViewModel, MvvmCross.ViewModels.IMvxViewModelResult<Patient>
    {
        public SelectPatientViewModel()
        {
        }

        List<Patient> _list;
        public List<Patient> List
        {
            get => _list;
            set => SetProperty(ref _list, value);
        }

        Patient _selectedPatient;
        public Patient SelectedPatient
        {
            get => _selectedPatient;
            set
            {
                SetProperty(ref _selectedPatient, value);
                // Setting a patient closes the dialog at once; the chosen patient reaches the
                // caller later, in ViewDisappearing, not here.
                NavigationService.Close(this);
            }
        }

        public IMvxCommand SelectedItemCommand => new MvxCommand<Patient>((p) => SelectedPatient = p);

        string _filter = string.Empty;
        public string Filter
        {
            get => _filter;
            set
            {
                SetProperty(ref _filter, value);
                // The refresh starts after the field is stored because
                // RefreshCommandImplementation reads _filter, not the property argument.
                RefreshCommand.ExecuteAsync();
            }
        }


        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            // Canceling when nothing was chosen lets the awaiting caller tell a dismissal apart
            // from a real choice.
            if (SelectedPatient == null)
                CloseCompletionSource.TrySetCanceled();
            else
                CloseCompletionSource.TrySetResult(SelectedPatient);
        }

        public override async Task RefreshCommandImplementation()
        {
            // не будем обрабатывать ошибку, тк диалог уже закрылся
            var data = await MvvmCross.Mvx.Resolve<IPatientDataService>().GetPatients(Settings.ShowActivePatients, Settings.ShowOwnPatients).GetDataOnSuccess();

            // A null result from GetDataOnSuccess clears the list instead of leaving rows from an
            // older filter on screen.
            if (data == null)
                List = null;
            else
            {
                // Both sides are lowered, so the filter "jan" matches "Jansen". An empty filter
                // keeps every patient with a non-empty name, and patients with an empty name never
                // appear.
                var filterString = _filter.ToLower();
                List = data.Where(p => !string.IsNullOrEmpty(p.DisplayName) && p.DisplayName.ToLower().Contains(filterString)).ToList();
            }
        }
    }
}
