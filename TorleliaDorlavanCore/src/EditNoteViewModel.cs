/*
 * Edits a patient's remarks in place on the Patient passed in, keeping the text from Prepare so
 * Cancel can put it back. Save sends the patient's remarks to IPatientDataService and closes the
 * screen only when that succeeds.
 */
using System;
using MvvmCross.Commands;
using MvvmCross;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;

namespace Torlelia.Dorlavan.Core {
    public class EditNoteViewModel : BaseViewModel<Patient> {

        public EditNoteViewModel() {

        }

        public override void Prepare(Patient parameter) {
            base.Prepare(parameter);
            this.CurrentPatient = this.Argument;

            this.oldRemarks = this.CurrentPatient?.Remarks;
        }
        private string oldRemarks;

        private Patient _currentPatient;
        public Patient CurrentPatient
        {
            get => this._currentPatient;
            set => SetProperty(ref this._currentPatient, value);
        }

        public IMvxCommand CancelCommand => new MvxCommand(() =>
        {
            if(this.CurrentPatient != null) {
                this.CurrentPatient.Remarks = this.oldRemarks;
            }
            this.NavigationService.Close(this);
        });

        public IMvxCommand SaveCommand =>
            new MvxAsyncCommand(
               async () => {
                   // The event is logged on every save attempt, before the outcome is known.
                   Analytics.TrackEvent("Event_Patient_SaveNote");
                   
                   if(await HandleResult(Mvx.Resolve<IPatientDataService>().UpdatePatientRemarks(CurrentPatient))) {
                       this.NavigationService.Close(this);
                   }
               });
    }
}
