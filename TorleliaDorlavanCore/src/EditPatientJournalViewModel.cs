/*
 * Edits a journal entry's description and four value fields directly on the Journal passed in, and
 * reports back to the caller whether it was saved. Prepare snapshots the five fields; Cancel
 * writes them back, and ConfirmSaveOrCancel compares against them to decide whether to ask about
 * saving. The bool result is set through CloseCompletionSource when the view disappears, from the
 * saved flag that only a successful save sets.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using MvvmCross.ViewModels;

namespace Torlelia.Dorlavan.Core {
    public class EditPatientJournalViewModel : BaseViewModel<Journal>, IMvxViewModel<Journal, bool>, IMvxViewModelResult<bool> {

        private string originalValue1;
        private string originalValue2;
        private string originalValue3;
        private string originalValue4;
        private string originalDescription;

        public EditPatientJournalViewModel() {

        }

        public override void Prepare(Journal parameter) {
            base.Prepare(parameter);
            this.CurrentJournal = this.Argument;

            if(this.CurrentJournal != null) {
                this.originalDescription = this.CurrentJournal.Description;
                this.originalValue1 = this.CurrentJournal.Value1;
                this.originalValue2 = this.CurrentJournal.Value2;
                this.originalValue3 = this.CurrentJournal.Value3;
                this.originalValue4 = this.CurrentJournal.Value4;
            }
        }

        public Journal CurrentJournal { get; set; }

        public async Task ConfirmSaveOrCancel() {
            if(CurrentJournal != null) {
                // string.Equals compares ordinally and treats two nulls as equal, so a field
                // changed from null to an empty string counts as a change.
                if(!string.Equals(this.originalDescription, this.CurrentJournal.Description) 
                    || !string.Equals(this.originalValue1, this.CurrentJournal.Value1)
                    || !string.Equals(this.originalValue2, this.CurrentJournal.Value2)
                    || !string.Equals(this.originalValue3, this.CurrentJournal.Value3)
                    || !string.Equals(this.originalValue4, this.CurrentJournal.Value4)
                ) {
                    // Answering yes starts the save and returns; SaveCommand is not awaited, and
                    // if the save fails the screen stays open with the edits. Answering no, or
                    // having no changes, falls through to Cancel, which restores the fields and
                    // closes.
                    if(await UserDialogs.Instance.ConfirmAsync("Wilt u de gemaakte wijzigingen opslaan?", null, "Ja", "Nee", null)) {
                        this.SaveCommand.Execute();
                        return;
                    }
                }
            }
            this.CancelCommand.Execute();
        }


        public IMvxCommand CancelCommand => new MvxCommand(() => {
            if(this.CurrentJournal != null) {
                this.CurrentJournal.Value1 = this.originalValue1;
                this.CurrentJournal.Value2 = this.originalValue2;
                this.CurrentJournal.Value3 = this.originalValue3;
                this.CurrentJournal.Value4 = this.originalValue4;
                this.CurrentJournal.Description = this.originalDescription;
            }
            this.NavigationService.Close(this);
        });

        public IMvxCommand SaveCommand =>
            new MvxAsyncCommand(
               async () => {
                   Analytics.TrackEvent("Event_Patient_SaveJournal");

                   if(await HandleResult(Mvx.Resolve<IPatientDataService>().UpdatePatientJournal(this.CurrentJournal.Id, CurrentJournal))) {
                       this.saved = true;
                       this.NavigationService.Close(this);
                   }
               });


        private bool saved { get; set; }

        public override void ViewDisappearing() {
            base.ViewDisappearing();

            // TrySetResult ignores later calls once a result is set; closing without a successful
            // save yields false.
            CloseCompletionSource?.TrySetResult(this.saved);
        }


        #region MvxViewModelResult Implementation
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }
        #endregion
    }
}
