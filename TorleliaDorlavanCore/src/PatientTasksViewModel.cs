/*
 * Shows the tasks and signals that belong to one patient and lets the user mark one as done. Tasks
 * come from IGeneralDataService, not the patient service, and are filtered on the device by
 * PatientId. Completing a task updates it through the same service, sets the changed flag and
 * refreshes. The flag is returned through CloseCompletionSource when the screen disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Torlelia.Dorlavan.Core
{
    public class PatientTasksViewModel : BaseRefreshableViewModelWithArgument<Patient>, IMvxViewModelResult<bool>
    {
		private Patient _patient;

		private List<SimpleDataItem> _list;
		public List<SimpleDataItem> List
		{
			get => _list;
			set => SetProperty(ref _list, value);
		}

		private bool _changedSomething = false;
		public PatientTasksViewModel()
		{
			Title = "Taken & Signaleringen";
		}

		public override void Prepare(Patient parameter)
		{
			base.Prepare(parameter);

			_patient = this.Argument;
		}

		public override void OnViewShow()
		{
			base.OnViewShow();

			RefreshCommand.Execute();
		}

		public IMvxCommand MarkTaskAsDoneCommand => new MvxCommand<SimpleDataItem>(async item =>
		{
			// Unlike the goals screen, there is no Done check here, so confirming on a task that
			// is already done sends the update again.
			if (item.Data is DorlavanTask tsk)
			{
				if (await UserDialogs.Instance.ConfirmAsync("Wilt u deze taak afronden?", okText: "Ja", cancelText: "Nee"))
				{
					Analytics.TrackEvent("Event_Patient_MarkTaskDone");

					tsk.Done = true;
					await HandleResult(Mvx.Resolve<IGeneralDataService>().UpdateDorlavanTask(tsk), true);
					// Set after the update call whatever its outcome, so the caller is told
					// something changed as soon as the user confirms.
					_changedSomething = true;
					RefreshCommand.Execute();
				}
			}
		});

		public TaskCompletionSource<object> CloseCompletionSource { get; set; }

		public override void ViewDisappearing()
		{
			base.ViewDisappearing();

			CloseCompletionSource.TrySetResult(_changedSomething);
		}

		public override async Task RefreshCommandImplementation()
		{
			// Fetches every task the service returns; the restriction to this patient happens in
			// the Where below.
			var dataFromServer = await Mvx.Resolve<IGeneralDataService>().GetDorlavanTasks().GetDataOnSuccess();
			if (dataFromServer == null || _patient == null)
			{
				List = null;
			}
			else
			{
				// The priority is embedded in the header text, so Priority 2 shows as "Taak (Prio:
				// 2)".
				List = dataFromServer.Where(i=>i.PatientId == _patient.Id).Select(i => new SimpleDataItem
				{
					Data = i,
					HeaderText = "Taak (Prio: " + i.Priority + ")",
					SubText = "AFRONDEN",
					Text = i.ToLongString(),
				}).ToList();
			}
		}
	}
}
