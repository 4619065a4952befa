/*
 * Root screen that lists patients. They are fetched with the two filter switches from Settings and
 * then narrowed on the device by a text filter. Every view show and every change to Filter starts
 * a refresh. Selecting a patient loads its full detail and navigates to PatientDetailViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
	public class PatientListViewModel : BaseRefreshableViewModel
	{
		protected override bool IsRootViewModel => true;

		private List<Patient> _list;
		private string _filter = string.Empty;

		public PatientListViewModel()
		{
			Title = "Patiënten";
		}

		public string Filter
		{
			get => _filter;
			set
			{
				SetProperty(ref _filter, value);
				// The refresh is started without awaiting it, so the setter returns at once while
				// the fetch runs.
				RefreshCommand.ExecuteAsync();
			}
		}

		public List<Patient> List
		{
			get => _list;
			set => SetProperty(ref _list, value);
		}

        public override void OnViewShow()
        {
            base.OnViewShow();

            RefreshCommand.Execute();
		}

        public override async Task RefreshCommandImplementation()
        {
			var dataFromServer = await Mvx.Resolve<IPatientDataService>().GetPatients(Settings.ShowActivePatients, Settings.ShowOwnPatients).GetDataOnSuccess<List<Patient>>();
			if (dataFromServer == null)
			{
				List = null;
			}
			else
			{
				// Both sides are lowercased, so the match ignores case; "AN" becomes "an" and
				// matches a name containing "An". An empty filter keeps every patient, but
				// patients without a DisplayName are dropped whatever the filter is.
				var f = _filter.ToLower();
				List = dataFromServer.Where(p=>!string.IsNullOrEmpty(p.DisplayName) && p.DisplayName.ToLower().Contains(f)).ToList();
			}
		}

		public void ShowFilterView()
		{
			// The switches changed there take effect only on the next refresh, such as the one
			// when this view shows again.
			NavigationService.Navigate<PatientFilterViewModel>();
		}

		public IMvxAsyncCommand<Patient> SelectedItemCommand => new MvxAsyncCommand<Patient>(async p =>
		{
			// A null result means the detail could not be loaded, and the user stays on the list.
			var dataFromServer = await HandleResult(Mvx.Resolve<IPatientDataService>().GetPatientDetail(p.Id));
			if (dataFromServer != null)
			{
				await NavigationService.Navigate<PatientDetailViewModel, Patient>(dataFromServer);
			}
        });
	}
}
