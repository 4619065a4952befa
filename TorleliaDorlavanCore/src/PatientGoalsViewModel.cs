/*
 * Shows a patient's treatment goals and lets the user mark a goal that is not yet done as done.
 * Prepare stores the patient passed in navigation, and every view show reloads the goals from
 * IPatientDataService and maps them into SimpleDataItem rows. Completing a goal sets a flag, and
 * ViewDisappearing hands that flag back to the caller through CloseCompletionSource as the bool
 * result.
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
    public class PatientGoalsViewModel : BaseRefreshableViewModelWithArgument<Patient>, IMvxViewModelResult<bool>
    {
		private Patient _patient;

		private List<SimpleDataItem> _list;
		public List<SimpleDataItem> List
		{
			get => _list;
			set => SetProperty(ref _list, value);
		}

		/// <summary>
		/// Only ever set to true, so it tells the caller whether at least one goal was completed
		/// while this screen was open.
		/// </summary>
		private bool _changedSomething = false;
		public PatientGoalsViewModel()
		{
			Title = "Behandeldoelen";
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

		public IMvxCommand MarkGoalAsDoneCommand => new MvxCommand<SimpleDataItem>(async item =>
		{
			// Goals that are already done are skipped, so tapping a completed row shows no prompt.
			if (item.Data is TreatmentGoal goal
				&& !goal.Done)
			{
				if (await UserDialogs.Instance.ConfirmAsync("Wilt u dit doel afronden?", okText: "Ja", cancelText: "Nee"))
				{
					Analytics.TrackEvent("Event_Patient_MarkGoalDone");

					goal.Done = true;
					// The goal is changed locally before the update call, and the refresh that
					// follows replaces the whole list with the server's data.
					await HandleResult(Mvx.Resolve<IPatientDataService>().UpdatePatientGoal(_patient.Id, goal), true);
					_changedSomething = true;
					RefreshCommand.Execute();
				}
			}
		});

		public TaskCompletionSource<object> CloseCompletionSource { get; set; }

		public override void ViewDisappearing()
		{
			base.ViewDisappearing();

			// TrySetResult has no effect once the task is complete, so if the view disappears
			// again the first value stays.
			CloseCompletionSource.TrySetResult(_changedSomething);
		}

		public override async Task RefreshCommandImplementation()
		{
			var dataFromServer = await Mvx.Resolve<IPatientDataService>().GetPatientGoals(_patient.Id, _patient.EpisodeId).GetDataOnSuccess();
			if (dataFromServer == null || _patient == null)
			{
				List = null;
			}
			else
			{
				// Level 1 gives the header Hoofddoel, and any other level gives Doel. A done goal
				// gets a " (Behaald)" suffix and an empty action text, so a done level 2 goal
				// shows "Doel (Behaald)" with no AFRONDEN label.
				List = dataFromServer.Select(i => new SimpleDataItem
				{
					Data = i,
					HeaderText = (i.Level == 1 ? "Hoofddoel" : "Doel") + (i.Done ? " (Behaald)" : ""),
					SubText = i.Done ? "" : "AFRONDEN",
					Text = i.Target,
				}).ToList();
			}
		}
	}
}
