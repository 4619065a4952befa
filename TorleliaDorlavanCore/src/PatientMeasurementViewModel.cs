/*
 * Read-only list of a patient's measurements that is reloaded from IPatientDataService on every
 * view show. Each measurement becomes a row with a fixed header and its long text. It uses the
 * same close-result pattern as the other patient sub-screens, but nothing here sets
 * _changedSomething, so the result handed to CloseCompletionSource is always false.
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
    public class PatientMeasurementViewModel : BaseRefreshableViewModelWithArgument<Patient>, IMvxViewModelResult<bool>
    {
		private Patient _patient;

		private List<SimpleDataItem> _list;
		public List<SimpleDataItem> List
		{
			get => _list;
			set => SetProperty(ref _list, value);
		}

		private bool _changedSomething = false;
		public PatientMeasurementViewModel()
		{
			Title = "Metingen";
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

		public TaskCompletionSource<object> CloseCompletionSource { get; set; }

		public override void ViewDisappearing()
		{
			base.ViewDisappearing();

			CloseCompletionSource.TrySetResult(_changedSomething);
		}

		public override async Task RefreshCommandImplementation()
		{
			var dataFromServer = await Mvx.Resolve<IPatientDataService>().GetPatientMeasurements(_patient.Id, _patient.EpisodeId).GetDataOnSuccess();
			if (dataFromServer == null || _patient == null)
			{
				List = null;
			}
			else
			{
				// SubText is empty, so rows show no action label, since measurements cannot be
				// acted on from this screen.
				List = dataFromServer.Select(i => new SimpleDataItem
				{
					Data = i,
					HeaderText = "Meting",
					SubText = "",
					Text = i.ToLongString(),
				}).ToList();
			}
		}
	}
}
