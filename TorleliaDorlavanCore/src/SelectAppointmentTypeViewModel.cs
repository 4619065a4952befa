/*
 * Lets the user pick an appointment type from a server list, narrowed by a name search that
 * ignores case, and returns the choice to the caller. Selecting an item sets
 * SelectedAppointmentType, which closes the screen at once. ViewDisappearing then completes
 * CloseCompletionSource with the selection, or cancels it when nothing was chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Torlelia.Dorlavan.Core
{
    public class SelectAppointmentTypeViewModel : BaseRefreshableViewModel, IMvxViewModelResult<AppointmentType>
	{
		private List<AppointmentType> _list;
		public List<AppointmentType> List
		{
			get => _list;
			set => SetProperty(ref _list, value);
		}
		private AppointmentType _selectedAppointmentType;
		public AppointmentType SelectedAppointmentType
		{
			get => _selectedAppointmentType;
			set
			{
				SetProperty(ref _selectedAppointmentType, value);
				// Close is called from the setter without awaiting it, so any assignment, even of
				// null, closes the screen.
				NavigationService.Close(this);
			}
		}

		public IMvxCommand SelectedItemCommand => new MvxCommand<AppointmentType>(p =>
		{
			SelectedAppointmentType = p;
		});

		public override async Task RefreshCommandImplementation()
		{
			var dataFromServer = await Mvx.IoCProvider.Resolve<IGeneralDataService>().GetAppointmentTypes().GetDataOnSuccess();
			if (dataFromServer == null)
			{
				List = null;
			}
			else
			{
				// _filter starts as an empty string, so a refresh before any typing keeps every
				// type with a non-empty Name.
				var filterString = _filter.ToLower();
				List = dataFromServer.Where(at => !string.IsNullOrEmpty(at.Name) && at.Name.ToLower().Contains(filterString)).ToList();
			}
		}

		private string _filter = string.Empty;
		public string Filter
		{
			get => _filter;
			set
            {
				SetProperty(ref _filter, value);
				RefreshCommand.ExecuteAsync();
            }
		}

		public TaskCompletionSource<object> CloseCompletionSource { get; set; }

		public override void ViewDisappearing()
		{
			base.ViewDisappearing();
			// With no selection, for example when the user goes back, the caller's awaited task is
			// cancelled rather than completed with null.
			if (_selectedAppointmentType == null)
			{
				CloseCompletionSource.TrySetCanceled();
			}
			else
			{
				CloseCompletionSource.TrySetResult(_selectedAppointmentType);
			}
		}
	}
}
