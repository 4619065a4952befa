/*
 * Extension methods that let a view model start appointment flows. One flow picks a kind for a new
 * appointment and opens the editor. The others react to a tapped appointment by editing it,
 * showing its patient, opening its treatment journal or alerting its description. Services come
 * from the MvvmCross IoC container, choices come from Acr.UserDialogs action sheets, and
 * navigation goes through the view model's NavigationService. Data calls are wrapped in
 * vm.HandleResult, and their results are null-checked before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
    public static class AppointmentHelperExtension
    {
        /// <summary>
        /// Builds the action sheet from the allowed kinds' names, may put a shortcut first, and
        /// opens the editor with a prefilled appointment for the chosen entry. Nothing happens on
        /// cancel.
        /// </summary>
        public static async Task ShowNewAppointmentView(this BaseViewModel vm, DateTime? date = null, Action executeBeforeShowView = null, Patient patient = null, Calendar calendar = null)
        {
            var generalDataService = Mvx.IoCProvider.Resolve<IGeneralDataService>();
            var calendarDataService = Mvx.IoCProvider.Resolve<ICalendarDataService>();

            var appointmentTypeKinds = await vm.HandleResult(generalDataService.GetAllowedAppointmentTypeKinds(), true);

            // Empty when the kinds could not be fetched, so only the repeat shortcut can be offered.
            var options = appointmentTypeKinds?.Select(a => a.Name).ToList() ?? new List<string>();
            var rescheduleOption = string.Empty;
            var appointmentFromJustNow = await vm.HandleResult(calendarDataService.GetAppointmentFromJustNow(calendar?.PersonIID), true);
            // The shortcut is offered only for a treatment appointment, a target date of today or
            // later (or none), and either no patient or the same patient. For example, a date of
            // yesterday leaves the shortcut out.
            if (appointmentFromJustNow != null && appointmentFromJustNow.AppointmentType.Kind == AppointmentTypeKind.APPOINTMENT_TYPE_KIND_TREATMENT && (!date.HasValue || date.Value.Date >= DateTime.Today) && (patient == null || patient.Id == appointmentFromJustNow.Patient.Id))
            {
                // The label is rebuilt from type and patient here and matched again with
                // StartsWith after the sheet closes.
                rescheduleOption = "Nieuwe " + appointmentFromJustNow.AppointmentType.Name + " voor " + appointmentFromJustNow.Patient.DisplayName;
                options.Insert(0, rescheduleOption);
            }

            // Cancelling returns the cancel text "Annuleren", which the next check filters out.
            var result = await UserDialogs.Instance.ActionSheetAsync("Afspraaksoort selecteren", "Annuleren", null, null, options.ToArray());

            if (!string.IsNullOrEmpty(result) && result != "Annuleren")
            {
                // The shortcut is tested before the kinds, so it reuses the recent appointment's
                // type. A passed patient wins over the recent appointment's patient, and the start
                // is midnight today when no date was given.
                if (!string.IsNullOrEmpty(rescheduleOption) && result.StartsWith(rescheduleOption) && appointmentFromJustNow != null)
                {
                    var appointment = new Appointment()
                    {
                        AppointmentType = appointmentFromJustNow.AppointmentType,
                        Patient = patient ?? appointmentFromJustNow.Patient,
                        StartDate = date == null ? DateTime.Today : date.Value
                    };
                    await ShowEditAppointment(vm, executeBeforeShowView, patient, calendar, appointment);
                }
                else
                {
                    // The kind is found by its display name, so with duplicate names the first one
                    // wins.
                    var kind = appointmentTypeKinds?.FirstOrDefault(a => a.Name == result);
                    var typeResult = await generalDataService.GetDefaultAppointmentType(kind.Id);
                    // A default type is fetched for the kind, and the editor opens only when
                    // HandleResult reports success.
                    if (await vm.HandleResult((Result)typeResult))
                    {
                        var appointment = new Appointment()
                        {
                            AppointmentType = typeResult.Data,
                            Patient = patient,
                            StartDate = date == null ? DateTime.Today : date.Value
                        };
                        await ShowEditAppointment(vm, executeBeforeShowView, patient, calendar, appointment);
                    }

                }
            }
        }

        /// <summary>
        /// Runs the caller's callback first, then navigates to the editor with the new appointment
        /// and the optional calendar.
        /// </summary>
        private static async Task ShowEditAppointment(BaseViewModel vm, Action executeBeforeShowView, Patient patient, Calendar calendar,
            Appointment appointment)
        {
            executeBeforeShowView?.Invoke();
            await vm.NavigationService.Navigate<EditAppointmentViewModel, EditAppointmentConfig>(
                new EditAppointmentConfig(appointment, calendar));
        }

        /// <summary>
        /// A null appointment does nothing. Notes and treatments open the editor directly. Any
        /// other kind, including a missing type, shows its description and type, through
        /// customAlertAction if one was given.
        /// </summary>
        public static async Task ExecuteSimpleAppointmentSelectedAction(this BaseViewModel vm, Appointment appointment, Action executeBeforeShowEditView = null, Action<string, string> customAlertAction = null)
        {
            if (appointment == null)
                return;
            if (appointment.AppointmentType?.Kind == AppointmentTypeKind.APPOINTMENT_TYPE_KIND_NOTE || appointment.AppointmentType?.Kind == AppointmentTypeKind.APPOINTMENT_TYPE_KIND_TREATMENT)
            {
                executeBeforeShowEditView?.Invoke();
                await vm.NavigationService.Navigate<EditAppointmentViewModel, EditAppointmentConfig>(new EditAppointmentConfig(appointment));
            }
            else
            {
                if (customAlertAction == null)
                    await UserDialogs.Instance.AlertAsync(appointment.Description, appointment.Type);
                else
                    customAlertAction(appointment.Description, appointment.Type);
            }
        }

        /// <summary>
        /// Builds up to three labelled options from the appointment's kind and patient. With no
        /// options it only shows the description alert; otherwise it acts on the picked label.
        /// </summary>
        public static async Task ExecuteAppointmentSelectedAction(this BaseViewModel vm, Appointment appointment, Action executeBeforeShowEditView = null, Action<string,string> customAlertAction = null)
        {
            var option_edit_appointment = "Afspraak wijzigen";
            var option_view_patient = "Patiënt weergeven";
            var option_edit_journal = "Journaal bewerken";
            var options = new List<string>();
            // Example: a treatment typed "Behandeling" with a patient, for a non-Abakus user,
            // yields "Behandeling wijzigen", "Journaal bewerken" and "Patiënt weergeven".
            if (appointment.AppointmentType?.Kind == AppointmentTypeKind.APPOINTMENT_TYPE_KIND_NOTE || appointment.AppointmentType?.Kind == AppointmentTypeKind.APPOINTMENT_TYPE_KIND_TREATMENT)
            {
                option_edit_appointment = appointment.AppointmentType.Name + " wijzigen";
                options.Add(option_edit_appointment);
            }

            if (appointment.AppointmentType?.Kind == AppointmentTypeKind.APPOINTMENT_TYPE_KIND_TREATMENT && !Settings.IsAbakusUser )
                options.Add(option_edit_journal);

            if (appointment.Patient != null)
            {
                options.Add(option_view_patient);
            }

            if (options.Count == 0)
            {
                if (customAlertAction == null)
                    await UserDialogs.Instance.AlertAsync(appointment.Description, appointment.Type);
                else
                    customAlertAction(appointment.Description, appointment.Type);
                return;
            }

            var result = await UserDialogs.Instance.ActionSheetAsync(appointment.TitleString, "Annuleren", null, null, options.ToArray());

            // The result is compared with each label in turn, and a cancel matches none of them.
            if (result == option_view_patient)
            {
                // Fresh patient details are fetched, and the analytics event and navigation happen
                // only when they arrive.
                var patientDetail = await vm.HandleResult(Mvx.IoCProvider.Resolve<IPatientDataService>().GetPatientDetail(appointment.Patient.Id), true);
                if (patientDetail != null)
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Event_Calendar_ShowPatient");
                    await vm.NavigationService.Navigate<PatientDetailViewModel, Patient>(patientDetail);
                }
            }

            if (result == option_edit_appointment)
            {
                executeBeforeShowEditView?.Invoke();
                await vm.NavigationService.Navigate<EditAppointmentViewModel, EditAppointmentConfig>(new EditAppointmentConfig(appointment));
            }

            if (result == option_edit_journal)
            {
                // Journals are fetched for the patient and episode, then matched on the
                // appointment's JournalId. A failed fetch or a missing id both end in the error
                // alert.
                var journals = await vm.HandleResult(Mvx.IoCProvider.Resolve<IPatientDataService>().GetPatientJournals(appointment.Patient.Id,appointment.EpisodeId), true);
                var journal = journals?.FirstOrDefault(j => j.Id == appointment.JournalId);
                if (journal != null)
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Event_Calendar_EditJournal");
                    await vm.NavigationService.Navigate<EditPatientJournalViewModel, Journal>(journal);
                }
                else
                    await UserDialogs.Instance.AlertAsync(
                        "Fout bij het ophalen van het behandeljournaal");
            }
        }
    }
}
