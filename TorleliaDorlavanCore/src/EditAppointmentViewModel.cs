/*
 * Backs the screen for creating or changing a calendar appointment. It wraps one Appointment from
 * EditAppointmentConfig, or a new one, and exposes its patient, calendar, episode, type, times and
 * description for binding. Prepare seeds the start, end and length, Initialize then loads the
 * patient's treatment episodes, and the picker commands write straight into the wrapped
 * Appointment. Start, end and length are kept in step: setting EndDate recomputes Length, and
 * setting StartDate or choosing a type resets EndDate. Whether the appointment has an Id decides
 * both edit mode, which disables the pickers, and whether SaveCommand inserts or updates.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.ViewModels;
using MvvmCross;
using Acr.UserDialogs;

namespace Torlelia.Dorlavan.Core {
    public class EditAppointmentViewModel : BaseViewModel<EditAppointmentConfig> {

        /// <summary>
        /// Calendars fetched by SelectAgendaCommand; stays null until a load returns a list, so a
        /// failed load is tried again the next time the picker opens.
        /// </summary>
        private List<Calendar> _calendars = null;
        private Appointment _appointment;
        private TreatmentEpisode _episode;
        private Calendar _calendar;
        private DateTime _endDate;
        /// <summary>
        /// Minutes used when the appointment has no length of its own; taken from the appointment
        /// type in Prepare, or 30 when there is none.
        /// </summary>
        private int _defaultDurationMinutes = 30;
        /// <summary>
        /// True when the appointment already had an Id in Prepare; not changed afterwards.
        /// </summary>
        private bool _editMode;
        /// <summary>
        /// Length the appointment had when the screen opened, preferred over the type default when
        /// CalculateLength moves the start.
        /// </summary>
        private int _initialMinutes;

        /// <summary>
        /// Tells LoadEpisodesIfNeeded which episode, if any, to select once the list is there.
        /// </summary>
        private enum SelectEpisodeMode {
            DoNothing,
            SelectPrefilledEpisode,
            SelectFirstEpisode
        }

        /// <summary>
        /// Patient Id that the cached _treatmentEpisodes belong to; null when nothing is loaded.
        /// </summary>
        private string _loadedTreatmentEpisodesPatientId;
        private List<TreatmentEpisode> _treatmentEpisodes = null;

        public override void Prepare(EditAppointmentConfig parameter) {
            base.Prepare(parameter);

            // Without a config or appointment a blank Appointment is edited, which counts as new
            // because it has no Id.
            _appointment = Argument?.Appointment ?? new Appointment();
            _calendar = Argument?.Calendar;

            _initialMinutes = _appointment.Length;

            _editMode = !String.IsNullOrEmpty(_appointment?.Id);

            updateTitleText();

            // Must be set before the end date below, which falls back on it when the appointment
            // has no length.
            _defaultDurationMinutes = _appointment.AppointmentType?.DefaultDuration ?? 30;

            // A start left at its default value is taken as unset and replaced with the current
            // time.
            if(_appointment.StartDate == DateTime.MinValue) {
                _appointment.StartDate = DateTime.Now;
            }

            // With an existing length the appointment's own EndDate is kept; otherwise the end is
            // start plus the default, e.g. 10:00 with a 45-minute type gives 10:45. Assigning
            // EndDate also recomputes Length, so a new appointment leaves Prepare with Length
            // equal to the default.
            if(_appointment.Length > 0) {
                EndDate = _appointment.EndDate;
            }
            else {
                EndDate = _appointment.StartDate.AddMinutes(_defaultDurationMinutes);
            }
        }

        /// <summary>
        /// Prefilled mode selects the episode whose Id the appointment already holds; with no
        /// patient it only clears the selection.
        /// </summary>
        public override async Task Initialize() {
            await LoadEpisodesIfNeeded(SelectEpisodeMode.SelectPrefilledEpisode);
        }

        public bool EditMode => _editMode;

        public Patient SelectedPatient {
            get => _appointment.Patient;
            set {
                _appointment.Patient = value;
                RaisePropertyChanged(() => SelectedPatient);
                RaisePropertyChanged(() => SelectedPatientText);
            }
        }

        public Calendar SelectedCalendar {
            get => _calendar;
            set {
                _calendar = value;
                RaisePropertyChanged(() => SelectedCalendar);
                RaisePropertyChanged(() => SelectedAgendaText);
            }
        }

        public TreatmentEpisode SelectedEpisode {
            get => _episode;
            set {
                _episode = value;
                // The appointment stores only the episode's Id; a null episode clears it.
                _appointment.EpisodeId = value?.EpisodeId;
                RaisePropertyChanged(() => SelectedEpisode);
                RaisePropertyChanged(() => SelectedEpisodeText);
            }
        }

        void updateTitleText() {
            Title = this._editMode
                ? $"{_appointment.AppointmentType?.Name ?? "Afspraak"} wijzigen"
                : $"Nieuwe {_appointment.AppointmentType?.Name ?? "Afspraak"}";
        }

        /// <summary>
        /// This and the other Selected...Text properties fall back to a fixed placeholder label
        /// while nothing is chosen.
        /// </summary>
        public string SelectedPatientText {
            get {
                if(SelectedPatient != null) {
                    return SelectedPatient.DisplayName;
                }

                return "Patiënt";
            }
        }

        public string SelectedAgendaText {
            get {
                if(_calendar != null) {
                    return _calendar.Name;
                }

                return "Agenda";
            }
        }

        public string SelectedAppointmentTypeText {
            get {
                if(_appointment.AppointmentType != null) {
                    return _appointment.AppointmentType.Name;
                }

                return "Afspraaktype";
            }
        }

        public string SelectedEpisodeText {
            get {
                if(_episode != null) {
                    return _episode.Episode;
                }

                return "Episode";
            }
        }

        public string Description {
            get => _appointment.Description;
            set => _appointment.Description = value;
        }

        public string AppointmentTypeColor => _appointment.AppointmentType?.Color;


        public DateTime StartDate {
            get => _appointment.StartDate;
            // With a length the end comes from the appointment's own EndDate, otherwise it is the
            // new start plus the default duration; the EndDate setter then recomputes Length from
            // the new start and end.
            set {
                _appointment.StartDate = value;
                if(_appointment.Length > 0) {
                    EndDate = _appointment.EndDate;
                }
                else {
                    EndDate = _appointment.StartDate.AddMinutes(_defaultDurationMinutes);
                }
                RaisePropertyChanged(() => StartDate);
            }
        }

        public DateTime EndDate {
            get => _endDate;
            set {
                // Every end change also updates Length, so the end is the value bindings write and
                // Length is derived from it.
                SetProperty(ref _endDate, value);
                CalculateLength();
            }
        }

        /// <summary>
        /// Derives Length in whole minutes from the end and the current start. Simple mode clamps a
        /// negative span to 0: start 10:00, end 10:45 gives 45, end 09:30 gives 0. The other mode
        /// keeps the end and moves the start instead when the span is zero or longer than the
        /// current length.
        /// </summary>
        public void CalculateLength(bool simple = true) {
            try {
                if(simple) {
                    _appointment.Length = (int)Math.Max((_endDate - StartDate).TotalMinutes, 0);
                }
                else {
                    var len = (int)Math.Max((_endDate - StartDate).TotalMinutes, 0);

                    // Example: initial length 0, default 30, end 09:00 before start 10:00 gives
                    // len 0, so the start becomes 08:30 and Length 30. A shorter positive span,
                    // such as 20 against a length of 45, is simply stored.
                    if(len == 0 || len > _appointment.Length) {
                        var minutes = _initialMinutes > 0 ? _initialMinutes : _defaultDurationMinutes;
                        _appointment.StartDate = _endDate.AddMinutes(-minutes);
                        _appointment.Length = minutes;

                        // The start changed without going through its setter, so bindings are told
                        // here.
                        RaisePropertyChanged(() => StartDate);
                    }
                    else {
                        _appointment.Length = len;
                    }
                }
            }
            catch(Exception) { }
        }

        public IMvxCommand SelectPatientCommand =>
           new MvxAsyncCommand(
              async () => {

                  var patient = await NavigationService.Navigate<SelectPatientViewModel, Patient>();
                  // Backing out of the picker keeps the patient and episode chosen before.
                  if(patient == null) {
                      return;
                  }

                  SelectedPatient = patient;
                  // The previous patient's episode never stays selected.
                  SelectedEpisode = null;

                  //Select first episode
                  await LoadEpisodesIfNeeded(SelectEpisodeMode.SelectFirstEpisode);
              },
              () => !this._editMode
           );

        public IMvxCommand SelectEpisodeCommand =>
          new MvxAsyncCommand(
              async () => {
                  // Reuses the cached list when the patient is unchanged; with no patient or a
                  // failed load no sheet is shown.
                  if(await LoadEpisodesIfNeeded() && _treatmentEpisodes != null) {
                      // Episodes without a name are left out of the sheet.
                      var result = await UserDialogs.Instance.ActionSheetAsync("Episode selecteren", "Annuleren", null, null, _treatmentEpisodes.Where(e => !String.IsNullOrEmpty(e.Episode)).Select(e => e.Episode).ToArray());

                      // The answer comes back as text and is matched by name, so with duplicate
                      // names the first wins; an answer with no matching episode leaves the
                      // selection as it was.
                      var ep = _treatmentEpisodes?.FirstOrDefault(e => e.Episode == result);

                      if(ep != null) {
                          SelectedEpisode = ep;
                      }
                  }
              },
              () => !this._editMode
          );

        /// <summary>
        /// Makes sure _treatmentEpisodes holds the selected patient's episodes, fetching only when
        /// the patient changed, then applies selectMode; returns whether a list is available.
        /// </summary>
        async Task<bool> LoadEpisodesIfNeeded(SelectEpisodeMode selectMode = SelectEpisodeMode.DoNothing) {
            if(SelectedPatient == null) {
                SelectedEpisode = null;
                return false;
            }

            // Switching patient forces a reload; after a failed load no Id is recorded, so the
            // next call tries again.
            if(SelectedPatient.Id != _loadedTreatmentEpisodesPatientId) {
                _treatmentEpisodes = await HandleResult(Mvx.IoCProvider.Resolve<IPatientDataService>().GetPatientEpisodes(SelectedPatient.Id));
                _loadedTreatmentEpisodesPatientId = _treatmentEpisodes != null ? SelectedPatient.Id : null;
            }

            if(_treatmentEpisodes != null) {
                string searchFor = null;
                // SelectFirstEpisode looks for the patient's own EpisodeId and falls back to the
                // first episode only when the patient has none; if that Id is set but absent from
                // the list nothing is selected. SelectPrefilledEpisode looks for the appointment's
                // EpisodeId with no fallback.
                if(selectMode == SelectEpisodeMode.SelectFirstEpisode) {
                    searchFor = SelectedPatient.EpisodeId;
                }
                else if(selectMode == SelectEpisodeMode.SelectPrefilledEpisode) {
                    searchFor = _appointment.EpisodeId;
                }

                if(!String.IsNullOrEmpty(searchFor)) {
                    var ep = _treatmentEpisodes.FirstOrDefault(t => t.EpisodeId == searchFor);
                    if(ep != null) {
                        SelectedEpisode = ep;
                    }
                }
                else if(selectMode == SelectEpisodeMode.SelectFirstEpisode) {
                    SelectedEpisode = _treatmentEpisodes.FirstOrDefault();
                }
            }

            return _treatmentEpisodes != null;
        }

        public IMvxCommand SelectAgendaCommand =>
            new MvxCommand( async () =>
            {
                // The calendar list is fetched on first use behind a loading indicator, which the
                // finally block hides even if the fetch throws; an empty or failed result shows no
                // sheet.
                if(_calendars == null) {
                    try {
                        UserDialogs.Instance.ShowLoading();
                        _calendars = await HandleResult(Mvx.IoCProvider.Resolve<ICalendarDataService>().GetCalendars());
                    }
                    finally {
                        UserDialogs.Instance.HideLoading();
                    }
                }

                if(_calendars != null && _calendars.Count > 0) {
                    var config = new ActionSheetConfig {
                        Title = "Selecteer een agenda",
                        Cancel = new ActionSheetOption("Annuleren", null),
                        Options = _calendars.Select((c) => new ActionSheetOption(c.Name, () => {
                            SelectedCalendar = c;
                        }, "ic_therapist")).ToList()
                    };
                    UserDialogs.Instance.ActionSheet(config);
                }

            }, () => !this._editMode);

        public IMvxCommand SelectAppointmentTypeCommand =>
            new MvxCommand(() => {
                // The navigation and the property changes that follow run on the main thread.
                InvokeOnMainThread(async () => {
                    var result = await NavigationService.Navigate<SelectAppointmentTypeViewModel, AppointmentType>();
                    if(result != null) {
                        _appointment.AppointmentType = result;
                        RaisePropertyChanged(() => AppointmentTypeColor);

                        // The chosen type's duration replaces the length and the end is reset from
                        // it; the EndDate setter then recomputes Length from the start and that
                        // end.
                        _defaultDurationMinutes = result.DefaultDuration;
                        _appointment.Length = result.DefaultDuration;
                        EndDate = _appointment.EndDate;
                        RaisePropertyChanged(() => SelectedAppointmentTypeText);

                        // The title contains the type name, so it is rebuilt after a change.
                        updateTitleText();
                    }
                });
            },
            () => !this._editMode
        );

        public IMvxCommand SaveCommand =>
            new MvxAsyncCommand(async () => {
                // Checks run in this order and stop at the first failure with an alert. Type,
                // patient and calendar are required only for new appointments, the patient only
                // for treatment types; note text is required for note types in both modes.
                if(_appointment.AppointmentType == null && !EditMode) {
                    await UserDialogs.Instance.AlertAsync("Er is nog geen afspraaktype geselecteerd");
                    return;
                }

                if(_appointment.AppointmentType?.Kind == AppointmentTypeKind.APPOINTMENT_TYPE_KIND_TREATMENT && _appointment.Patient == null && !EditMode) {
                    await UserDialogs.Instance.AlertAsync("Er is nog geen patiënt geselecteerd");
                    return;
                }

                if(_calendar == null && !EditMode) {
                    await UserDialogs.Instance.AlertAsync("Er is nog geen agenda geselecteerd");
                    return;
                }

                if(_appointment.AppointmentType?.Kind == AppointmentTypeKind.APPOINTMENT_TYPE_KIND_NOTE && String.IsNullOrEmpty(_appointment.Description)) {
                    await UserDialogs.Instance.AlertAsync("Er is nog geen notitie ingevuld");
                    return;
                }

                // A zero-length appointment is refused; one ending on another day than it starts
                // needs the user's confirmation.
                if(_appointment.EndDate == _appointment.StartDate) {
                    await UserDialogs.Instance.AlertAsync("De start en eindtijd mag niet gelijk zijn");
                    return;
                }

                if(_appointment.EndDate.Date != _appointment.StartDate.Date) {
                    var result = await UserDialogs.Instance.ConfirmAsync("Deze afspraak omvat meerdere dagen, is dat gewenst?", null, "Ja", "Nee");
                    if(!result) {
                        return;
                    }
                }

                // An Id-less appointment is inserted for the selected calendar's PersonIID,
                // otherwise updated; the screen closes only when HandleResult reports success, so
                // on failure the user stays with the edits.
                if(String.IsNullOrEmpty(_appointment.Id)) {
                    if(await HandleResult(Mvx.IoCProvider.Resolve<ICalendarDataService>().InsertAppointment(_appointment, _calendar?.PersonIID))) {
                        NavigationService.Close(this);
                    }
                }
                else {
                    if(await HandleResult(Mvx.IoCProvider.Resolve<ICalendarDataService>().UpdateAppointment(_appointment))) {
                        NavigationService.Close(this);
                    }
                }
            });

    }
}
