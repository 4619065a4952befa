/*
 * Lists a patient's treatment journal entries and opens an editor for one of them. Every view show
 * reloads the journals. Editing first fetches the journals again to get the current copy of the
 * chosen entry, then navigates to EditPatientJournalViewModel and awaits its bool result. While
 * the editor is open, _editing holds back the close result; _changedSomething is returned through
 * CloseCompletionSource only when this screen itself disappears.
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
    public class PatientJournalsViewModel : BaseRefreshableViewModelWithArgument<Patient>, IMvxViewModelResult<bool>
    {
		private Patient _patient;

		private List<SimpleDataItem> _list;
		public List<SimpleDataItem> List
		{
			get => _list;
			set => SetProperty(ref _list, value);
		}

		private bool _changedSomething = false;
		/// <summary>
		/// True only while the editor navigation is being awaited; ViewDisappearing reads it to
		/// tell whether the editor is covering this screen or the screen is closing.
		/// </summary>
		private bool _editing;
		public PatientJournalsViewModel()
		{
			Title = "Behandeljournaal";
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

		public IMvxAsyncCommand<SimpleDataItem> EditJournalCommand => new MvxAsyncCommand<SimpleDataItem>(async item => 
		{
			var journal = item.Data as Journal;
			if(journal == null)
			{
				return;
			}

			// Edits a freshly fetched copy instead of the listed instance, so the editor starts
			// from the server's state. If the fetch fails or the entry no longer exists, no editor
			// opens.
			var result = await HandleResult(Mvx.Resolve<IPatientDataService>().GetPatientJournals(_patient.Id, _patient.EpisodeId));
			journal = result?.FirstOrDefault(d => d.Id == journal.Id);
			if (journal == null)
			{
				return;
			}

			// The flag is only ever set, so an edit followed by an unchanged edit still reports
			// true to the caller.
			_editing = true;
			var changed = await NavigationService.Navigate<EditPatientJournalViewModel, Journal, bool>(journal);
			_editing = false;
			if (changed)
			{
				_changedSomething = true;
				// The list reloads only when the editor reports a change, so a cancelled edit
				// causes no extra server call.
				RefreshCommand.Execute();
			}
		});

		public TaskCompletionSource<object> CloseCompletionSource { get; set; }

		public override void ViewDisappearing()
		{
			base.ViewDisappearing();

			// The editor covers this screen without closing it, so the result waits until then.
			if (!_editing)
				CloseCompletionSource.TrySetResult(_changedSomething);
		}

		public override async Task RefreshCommandImplementation()
		{
			var dataFromServer = await Mvx.Resolve<IPatientDataService>().GetPatientJournals(_patient.Id, _patient.EpisodeId).GetDataOnSuccess();
			if (dataFromServer == null || _patient == null)
			{
				List = null;
			}
			else
			{
				// Every row has the same header and AANPASSEN action label; Text holds the entry's
				// long form from ToLongString.
				List = dataFromServer.Select(i => new SimpleDataItem
				{
					Data = i,
					HeaderText = "Behandeljournaal",
					SubText = "AANPASSEN",
					Text = i.ToLongString(),
				}).ToList();
			}
		}
	}
}
