/*
 * Backs a patient record screen. Prepare takes the patient and copies its episode into the
 * selected-episode state, and Initialize loads the episode list and the profile photo. Each time
 * the view shows, the refresh loads the next appointment, goals, journal, measurement and task in
 * parallel, then builds the tappable row list from them. Each row carries a command that opens a
 * detail screen; those commands either set the shouldRefresh flag before navigating or store the
 * bool the detail screen hands back, so coming back reloads only when asked. Other commands switch
 * the episode, which forces a reload, and handle the profile photo, adding media, SMS, email, the
 * map and phone calls through dialogs and platform services.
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
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
    /// <summary>
    /// The row list and the Next* properties stay null until a refresh that loads data has
    /// completed.
    /// </summary>
    public class PatientDetailViewModel : BaseRefreshableViewModelWithArgument<Patient>
    {
        #region Fields

        List<SimpleDataItem> _list;
        string _selectedEpisodeDescription;
        Patient _currentPatient;
        byte[] _profilePictureData;
        Appointment _nextAppointment;
        Journal _nextJournal;
        Measurement _nextMeasurement;
        DorlavanTask _nextTask;
        List<TreatmentGoal> _goals;
        /// <summary>
        /// Starts true so the first refresh after the view shows loads data.
        /// RefreshCommandImplementation clears it after a successful load. The navigation commands
        /// set it again, either directly or from the bool a detail screen returns.
        /// </summary>
        bool shouldRefresh = true;

        #endregion

        public PatientDetailViewModel()
        {
            this.Title = "Patiëntdossier";
        }

        /// <summary>
        /// Set to null at the start of each loading refresh and replaced as a whole by
        /// BuildResultList, so a binding sees one change per rebuild rather than one per row.
        /// </summary>
        public List<SimpleDataItem> List
        {
            get
            {
                return _list;
            }
            set { SetProperty(ref _list, value); }
        }

        /// <summary>
        /// Plain auto-property without change notification, so LoadEpisodes raises HasSingleEpisode
        /// itself after assigning it.
        /// </summary>
        public List<TreatmentEpisode> Episodes { get; set; }

        /// <summary>
        /// The episode the Load methods filter on; it raises no change notification, unlike
        /// SelectedEpisodeDescription.
        /// </summary>
        public string SelectedEpisodeId { get; set; }

        public string SelectedEpisodeDescription
        {
            get
            {
                return _selectedEpisodeDescription;
            }
            set
            {
                SetProperty(ref _selectedEpisodeDescription, value);
            }
        }

        /// <summary>
        /// True for a null list and for zero or one episode; two episodes give false, which lets
        /// SelectEpisodeCommand offer a choice.
        /// </summary>
        public bool HasSingleEpisode => (Episodes?.Count ?? 0) <= 1;

        public Patient CurrentPatient
        {
            get
            {
                return _currentPatient;
            }
            set
            {
                SetProperty(ref _currentPatient, value);
                // Assigning a patient resets the selected episode to the patient's own, so the
                // filters start on the patient's current episode; a null patient clears both
                // values.
                SelectedEpisodeId = _currentPatient?.EpisodeId;
                SelectedEpisodeDescription = _currentPatient?.Episode;
            }
        }

        public byte[] ProfilePictureData
        {
            get
            {
                return _profilePictureData;
            }

            set
            {
                SetProperty(ref _profilePictureData, value);
            }
        }

        public Appointment NextAppointment
        {
            get
            {
                return _nextAppointment;
            }
            set
            {
                SetProperty(ref _nextAppointment, value);
            }
        }

        public Journal NextJournal
        {
            get
            {
                return _nextJournal;
            }
            set
            {
                SetProperty(ref _nextJournal, value);
                // The description is computed from NextJournal, so it has to be announced again
                // whenever the journal changes; the measurement and task setters do the same.
                RaisePropertyChanged(() => NextJournalDescription);
            }
        }

        public Measurement NextMeasurement
        {
            get
            {
                return _nextMeasurement;
            }
            set
            {
                SetProperty(ref _nextMeasurement, value);
                RaisePropertyChanged(() => NextMeasurementDescription);
            }
        }

        public DorlavanTask NextTask
        {
            get
            {
                return _nextTask;
            }
            set
            {
                SetProperty(ref _nextTask, value);
                RaisePropertyChanged(() => NextTaskDescription);
                RaisePropertyChanged(() => NextTaskHeader);
            }
        }

        public string NextTaskDescription
        {
            get
            {
                if (NextTask == null) { return "-"; }
                return NextTask.ToLongString();
            }
        }

        public string NextTaskHeader
        {
            get
            {
                if (NextTask == null) { return "Volgende Taak"; }
                // The priority goes straight into the header, so a task with priority 3 gives
                // "Volgende Taak (Prio:3)".
                return "Volgende Taak (Prio:" + NextTask.Priority + ")";
                
            }
        }

        public string NextMeasurementDescription
        {
            get
            {
                if (NextMeasurement == null) { return "-"; }
                return NextMeasurement.ToLongString();
            }
        }

        public string NextJournalDescription
        {
            get
            {
                if (NextJournal == null) { return "-"; }
                return NextJournal.ToLongString();
            }
        }

        public string MainGoalsDescription
        {
            get
            {
                // Only level 1 goals are listed, one per line as "- target", with "(Behaald)"
                // appended with no space when the goal is done. For example, a done level 1 goal
                // "Walk" next to a level 2 goal yields "- Walk(Behaald)". A non-empty list with no
                // level 1 goals yields an empty string rather than the dash.
                if (Goals == null || Goals.Count == 0) { return "-"; }
                var stringBuilder = new System.Text.StringBuilder();

                foreach (var goal in Goals.Where(g => g.Level == 1)) 
                {
                    stringBuilder.AppendLine($"- {goal.Target}" + (goal.Done ? "(Behaald)" : ""));
                }
                // Trim drops the line break left after the last goal.
                return stringBuilder.ToString().Trim();
            }
        }

        public List<TreatmentGoal> Goals
        {
            get => _goals;
            set
            {
                SetProperty(ref _goals, value);
                // MainGoalsDescription is derived from Goals, so it is announced together with it.
                RaisePropertyChanged(() => MainGoalsDescription);
            }
        }

        #region commands

        public IMvxCommand SelectedItemCommand
        {
            get
            {
                // Each list row stores its target command in Data, and tapping the row runs that
                // command; a null row or a row without a command is ignored. The getter builds a
                // new command instance on each read.
                return new MvxCommand<SimpleDataItem>(i =>
                {
                    if (i != null && i.Data is IMvxCommand command)
                    {
                        command.Execute();
                    }
                });
            }
        }

        public IMvxCommand ShowPatientInfoCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    Analytics.TrackEvent("Event_Patient_ShowPatientInfo");
                    NavigationService.Navigate<PatientInfoViewModel, Patient>(CurrentPatient);
                });
            }
        }

        public IMvxCommand EditNoteCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The flag is set before navigating because this screen returns no result; the
                    // reload happens on the next view show.
                    shouldRefresh = true;
                    NavigationService.Navigate<EditNoteViewModel, Patient>(CurrentPatient);
                });
            }
        }

        public IMvxCommand ShowAppointmentsCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    shouldRefresh = true;
                    NavigationService.Navigate<PatientAppointmentsViewModel, Patient>(CurrentPatient);
                });
            }
        }

        public IMvxCommand ShowPatientTasksCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    // The awaited value is the bool the tasks screen closes with, so the flag is
                    // true only when that screen asks for a reload.
                    shouldRefresh  = await NavigationService.Navigate<PatientTasksViewModel, Patient, bool>(CurrentPatient);
                });
            }
        }

        public IMvxCommand ShowPatientGoalsCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    shouldRefresh = await NavigationService.Navigate<PatientGoalsViewModel, Patient, bool>(CurrentPatient);
                });
            }
        }

        public IMvxCommand ShowPatientMeasurementsCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    shouldRefresh = await NavigationService.Navigate<PatientMeasurementViewModel, Patient, bool>(CurrentPatient);
                });
            }
        }

        public IMvxCommand ShowPatientJournalsCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    // Uses the same result-driven flag as the tasks, goals and measurements
                    // screens.
                    shouldRefresh = await NavigationService.Navigate<PatientJournalsViewModel, Patient, bool>(CurrentPatient);
                });
            }
        }

        public IMvxCommand SelectEpisodeCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    // With zero or one episode there is nothing to choose, so the command does
                    // nothing.
                    if (!HasSingleEpisode) 
                    {
                        Analytics.TrackEvent("Event_Patient_SwitchEpisode");
                        // Only episodes with a description are offered, because that description
                        // text is also what identifies the choice afterwards.
                        var result = await UserDialogs.Instance.ActionSheetAsync("Episode selecteren", "Annuleren", null, null, Episodes.Where(e => !string.IsNullOrEmpty(e.Episode)).Select(e => e.Episode).ToArray());
                        // The chosen text is matched back to the first episode with that
                        // description. Cancelling returns the cancel label, which leaves
                        // everything unchanged unless an episode carries that same text.
                        var selectedEpisode = Episodes?.FirstOrDefault(e => e.Episode == result);
                        if (selectedEpisode != null) 
                        {
                            SelectedEpisodeId = selectedEpisode.EpisodeId;
                            // The patient's episode id is written too, because LoadGoals,
                            // LoadNextJournal and LoadNextAppointment pass
                            // CurrentPatient.EpisodeId to the service and filter the result on
                            // SelectedEpisodeId.
                            CurrentPatient.EpisodeId = SelectedEpisodeId;
                            SelectedEpisodeDescription = selectedEpisode.Episode;
                            // The flag must be set before the refresh runs; otherwise
                            // RefreshCommandImplementation would skip loading for the new episode.
                            shouldRefresh = true;
                            RefreshCommand.Execute();
                        }
                    }

                });
            }
        }

        public IMvxCommand TakeNewProfilePictureCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    var view_photo = "Foto bekijken";
                    var edit_photo = "Foto maken";

                    var options = new string[] { view_photo, edit_photo };
                    // Without a stored picture there is nothing to view, so only the option to
                    // take a photo is offered.
                    if (ProfilePictureData == null) options = new string[] { edit_photo };
            
                    var result = await UserDialogs.Instance.ActionSheetAsync("Profielfoto", "Annuleren", null, null, options);
                    if (result == edit_photo)
                    {
                        Analytics.TrackEvent("Event_Patient_EditProfilePhoto");

                        await EditProfilePhoto();
                    }
                    else if (result == view_photo)
                    {
                        Analytics.TrackEvent("Event_Patient_ViewProfilePhoto");
                        // The viewer gets a delegate rather than the bytes, so it reads
                        // ProfilePictureData at the moment it asks for the image.
                        await NavigationService.Navigate<PictureViewerViewModel, PictureViewerViewModelContext>(new PictureViewerViewModelContext()
                        {
                            GetImageData = () =>
                            {
                                return this.ProfilePictureData;
                            }
                        });
                    }

                });
            }
        }

        /// <summary>
        /// Takes a small, uncropped photo, stores it through the patient data service and only then
        /// shows it. Everything runs inside TryAsync with a failure message.
        /// </summary>
        async Task EditProfilePhoto()
        {
            await TryAsync(async () =>
            {

                await CrossMedia.Current.Initialize();

                // Without camera permission the method returns quietly, with no message.
                if (!(await MediaHelperExtension.HasPermission(new CameraPermission())))
                {
                    return;
                }

               MediaFile mediaFile =  await CrossMedia.Current?.TakePhotoAsync(
                    new StoreCameraMediaOptions
                    {
                        PhotoSize = PhotoSize.Small,
                        AllowCropping = false

                    });
                                 
                // A null media file ends the method without contacting the service.
                if (mediaFile != null)
                {
                    string fileName = System.IO.Path.GetFileName(mediaFile.Path);

                    // The stream is written to a temporary file and read back as bytes; the same
                    // bytes are sent as Base64 and are later shown on screen.
                    var tempFilePath = this.SaveToTempFile(mediaFile.GetStream(), fileName);

                    byte[] dataBytes = System.IO.File.ReadAllBytes(tempFilePath);
                    
                    // When the path yields no file name, one is built from the current local time
                    // in the pattern Photo_yyyyMMdd_HHmm.jpg.
                    var photo = new PatientPhoto
                    { Data = ImageDataHelper.ToBase64String(dataBytes),
                      FileName = string.IsNullOrEmpty(fileName)
                      ? "Photo" + DateTime.Now.ToString("_yyyyMMdd_HHmm") + ".jpg" : fileName
                    };


                    var result = await HandleResult(
                        Mvx.IoCProvider.Resolve <IPatientDataService>().UpdatePatientPhoto(CurrentPatient.Id, photo));

                    // The displayed picture changes only when the upload reports success, so a
                    // failed upload keeps the old picture on screen.
                    if (result)
                    {                        
                        ProfilePictureData = dataBytes;
                    }

                }

            }, unsuccessfulMessage: "Het is niet gelukt om een foto te maken");
        }

        public IMvxCommand AddMediaCommand
        {
            get
            {
                return new MvxCommand(async () =>
                {
                    var take_photo = "Foto";
                    var take_video = "Video";
                    var take_audio = "Audio opnemen";
                    var pick_file = "Bestand kiezen";
                    var start_scanning = "Scanner";

                    // The returned text is compared against the option labels, and a cancel
                    // matches none of them, so nothing happens. Each choice is recorded as an
                    // analytics event and handed to a media helper together with the current
                    // patient.
                    var result = await UserDialogs.Instance.ActionSheetAsync("Media toevoegen", "Annuleren", null, null, take_photo, take_video, take_audio, pick_file, start_scanning);
                    if (result == take_photo)
                    {
                        Analytics.TrackEvent("Event_Patient_TakePhoto");

                        await this.ShowPhotoMenuAsync(CurrentPatient);
                    }
                    else if (result == take_video)
                    {
                        Analytics.TrackEvent("Event_Patient_RecordVideo");
                        await this.ShowVideoMenuAsync(CurrentPatient);
                    }
                    else if (result == take_audio)
                    {
                        Analytics.TrackEvent("Event_Patient_RecordAudio");
                        await this.TakeAudioAsync(CurrentPatient);
                    }

                    else if (result == pick_file)
                    {
                        Analytics.TrackEvent("Event_Patient_PickFile");
                        await this.PickFileAsync(CurrentPatient);
                    }

                    else if (result == start_scanning)
                    {
                        Analytics.TrackEvent("Event_Patient_Scanner");
                        await this.AddScannedMediaAsync(CurrentPatient);
                    }
                });
            }
        }

        public IMvxCommand SendSmsCommand
        {
            get
            { 
                return new MvxAsyncCommand(async () =>
                {
                    try
                    {
                        var numbers = new List<string>();
                        // The mobile number is offered whenever present, the regular phone number
                        // only when IsMobileNumber accepts it. If both fields hold the same
                        // number, it is listed twice.
                        if (!string.IsNullOrEmpty(CurrentPatient?.MobilePhone))
                        {
                            numbers.Add(CurrentPatient.MobilePhone);
                        }
                        if (!string.IsNullOrEmpty(CurrentPatient?.Phone) && (CurrentPatient?.Phone.IsMobileNumber() ?? false))
                        {
                            numbers.Add(CurrentPatient.Phone);
                        }
                                    
                        Analytics.TrackEvent("Event_Patient_SendSMS");
                        // No number shows an alert, one number opens the composer directly, and
                        // two numbers bring up a picker first.
                        if (numbers.Count == 0)
                        {                           
                            await UserDialogs.Instance.AlertAsync("Er is geen mobiel telefoonnummer aanwezig");
                            return;
                        }
                        if (numbers.Count == 1)
                        {
                            await Xamarin.Essentials.Sms.ComposeAsync(new Xamarin.Essentials.SmsMessage("", new string[] { numbers[0] }));
                            return;
                        }
                        var cancelButtonText = "Annuleren";

                        var result = await UserDialogs.Instance.ActionSheetAsync("SMS", cancelButtonText, null, null, numbers.ToArray());
                        if (result != cancelButtonText)
                        {
                            await Xamarin.Essentials.Sms.ComposeAsync(new Xamarin.Essentials.SmsMessage("", new string[] { result }));
                        }
                    }
                    catch
                    {
                        // Any exception in the block, including one from the composer, is reported
                        // as the device being unable to send SMS.
                        await UserDialogs.Instance.AlertAsync("Dit apparaat kan geen sms versturen.");
                    }
                });
            }
        }

        public IMvxCommand SendEmailCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // A missing or empty address shows an alert instead of opening the mail
                    // composer.
                    if (!string.IsNullOrEmpty(CurrentPatient?.Email))
                    {
                        try
                        {
                            Analytics.TrackEvent("Event_Patient_SendEmail");
                            Xamarin.Essentials.Email.ComposeAsync("", "", CurrentPatient.Email);
                        }                            
                        catch
                        {
                            UserDialogs.Instance.AlertAsync("Dit apparaat kan geen emails versturen.");
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.AlertAsync("Er is geen emailadres aanwezig");
                    }
                });
            }
        }

        public IMvxCommand ShowAddressCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (!string.IsNullOrEmpty(CurrentPatient?.Address))
                    {
                        Analytics.TrackEvent("Event_Patient_ShowLocation");
                        // Only Address is checked; ZipCode and City are appended with single
                        // spaces even when they are empty.
                        Mvx.IoCProvider.Resolve<IMapAddressService>().ViewAddress(CurrentPatient.Address + " " + CurrentPatient.ZipCode + " " + CurrentPatient.City);
                    }
                    else
                    {
                        UserDialogs.Instance.AlertAsync("Er is geen adres aanwezig");
                    }
                });
            }
        }

        public IMvxCommand CallPersonCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {

                    var numbers = new List<string>();

                    try
                    {
                        if (!string.IsNullOrEmpty(CurrentPatient?.MobilePhone))
                        {
                            numbers.Add(CurrentPatient.MobilePhone);
                        }
                        // Unlike SendSmsCommand, the regular phone number is offered without a
                        // mobile check.
                        if (!string.IsNullOrEmpty(CurrentPatient?.Phone))
                        {
                            numbers.Add(CurrentPatient.Phone);
                        }

                        Analytics.TrackEvent("Event_Patient_Call");

                        if (numbers.Count == 0)
                        {
                            await UserDialogs.Instance.AlertAsync("Er is geen telefoonnummer aanwezig");
                            return;
                        }
                        if (numbers.Count == 1)
                        {
                            Xamarin.Essentials.PhoneDialer.Open(numbers[0]);
                            return;
                        }
                        var cancelButtonText = "Annuleren";

                        var result = await UserDialogs.Instance.ActionSheetAsync("Bellen", cancelButtonText, null, null, numbers.ToArray());
                        if (result != cancelButtonText)
                        {
                            Xamarin.Essentials.PhoneDialer.Open(result);
                        }
                    }
                    catch
                    {
                        await UserDialogs.Instance.AlertAsync("Dit apparaat kan geen telefoongesprek opzetten.");
                    }
                });
            }
        }

        #endregion

        public override void Prepare(Patient parameter)
        {
            base.Prepare(parameter);
            // Prepare runs before Initialize, so CurrentPatient and the selected episode are
            // already set when LoadEpisodes and LoadProfilePicture read the patient id.
            CurrentPatient = Argument;
        }

        /// <summary>
        /// Called through RefreshCommand on each view show; when the flag is clear it returns
        /// without touching the list.
        /// </summary>
        public override async Task RefreshCommandImplementation()
        {
            if (shouldRefresh)
            {
                // Clearing the list first empties the screen while the data loads.
                List = null;
                try
                {
                    // The five loads run in parallel, each writing its own property.
                    // BuildResultList must wait for all of them because it reads those properties.
                    await Task.WhenAll(
                        LoadNextAppointment(),
                        LoadGoals(),
                        LoadNextJournal(),
                        LoadNextMeasurement(),
                        LoadNextTask());
                    await BuildResultList();
                }
                catch (Exception exc)
                {
                    // Shown and reported; the flag stays set, so the next show tries again.
                    await HandleResult(Result.FailedResult(exc.Message, exc));
                    return;
                }
            }
            // Reached after a successful load or when no load was needed, so later shows keep the
            // built list until a command sets the flag again.
            shouldRefresh = false;
        }

        public async Task BuildResultList()
        {
            // Builds the rows inside Task.Run and assigns List once at the end.
            await Task.Run(() =>
            {
                var result = new List<SimpleDataItem>();

                result.Add(new SimpleDataItem()
                {
                    SubText = "Wijzigen",
                    HeaderText = "Notities",
                    Text = CurrentPatient?.Remarks,
                    Data = this.EditNoteCommand
                });

                // A missing appointment gives a null text, while the other rows show a dash.
                result.Add(new SimpleDataItem()
                {
                    SubText = "Meer",
                    HeaderText = "Volgende afspraak",
                    Text = NextAppointment?.ToDateTimeString,
                    Data = this.ShowAppointmentsCommand
                });

                // When IsAbakusUser is set, the goals, measurement and journal rows are left out,
                // matching the Load methods that skip those calls.
                if (!Settings.IsAbakusUser) {
					result.Add(new SimpleDataItem()
					{
						SubText = "Meer",
						HeaderText = "Hoofddoelen",
						Text = MainGoalsDescription,
						Data = this.ShowPatientGoalsCommand
					});
				}

				if (!Settings.IsAbakusUser) {
					result.Add(new SimpleDataItem()
					{
						SubText = "Meer",
						HeaderText = "Volgende Meting",
						Text = NextMeasurementDescription,
						Data = this.ShowPatientMeasurementsCommand
					});
				}

				if (!Settings.IsAbakusUser) {
					result.Add(new SimpleDataItem()
					{
						SubText = "Meer",
						HeaderText = "Volgende Behandeljournaal",
						Text = NextJournalDescription,
						Data = this.ShowPatientJournalsCommand
					});
				}
			                                  
                result.Add(new SimpleDataItem()
                {
                    SubText = "Meer",
                    HeaderText = "Volgende Taak",
                    Text = NextTaskDescription,
                    Data = this.ShowPatientTasksCommand
                });

                this.List = result;
            });
        }

        public override async void OnViewShow()
        {
            base.OnViewShow();

            // Refreshing on every show lets the flag set by the detail commands take effect when
            // the user comes back to this screen.
            RefreshCommand.Execute();
        }

        public async override Task Initialize()
        {
            // Episodes load before the photo; neither load depends on the refresh.
            await LoadEpisodes();
            await LoadProfilePicture();
            
        }


        async Task LoadEpisodes()
        {
           Episodes = await Mvx.IoCProvider.Resolve<IPatientDataService>().GetPatientEpisodes(CurrentPatient.Id, true).GetDataOnSuccess();
            // Episodes has no notification of its own, so the dependent flag is announced here.
            RaisePropertyChanged(() => HasSingleEpisode);
       }

        async Task LoadProfilePicture()
        {
            // A null result or empty data leaves ProfilePictureData as it was.
            var result = await HandleResult(Mvx.IoCProvider.Resolve<IPatientDataService>().GetPatientPhoto(CurrentPatient.Id), false, "Profielfoto kan niet geladen worden");
            
            if (result != null && !string.IsNullOrEmpty(result.Data))
            {
                try
                {

                    // Data that is not valid Base64 throws here; the exception is swallowed,
                    // leaving no picture.
                    ProfilePictureData = Convert.FromBase64String(result.Data); 
                }
                catch (Exception)
                {

                }
            }
        }


        async Task LoadGoals()
        {
			if (Settings.IsAbakusUser) { return; }

            // The service is called with the patient's episode id, and the result is then filtered
            // on SelectedEpisodeId. A null result sets Goals to null, which makes
            // MainGoalsDescription a dash.
            var result = await HandleResult(Mvx.IoCProvider.Resolve<IPatientDataService>().GetPatientGoals(CurrentPatient.Id, CurrentPatient.EpisodeId), false);
            if (result != null)
            {
                Goals = result.Where(g => g.EpisodeId == SelectedEpisodeId).ToList();
            }
            else { Goals = result; }
        }

        async Task LoadNextJournal()
        {
			if (Settings.IsAbakusUser) { return; }

            var result = await HandleResult(Mvx.IoCProvider.Resolve<IPatientDataService>().GetPatientJournals(CurrentPatient.Id, CurrentPatient.EpisodeId), false);
            if (result != null)
            {
                // Only dates are compared, so a journal earlier today still counts, for example
                // one at 08:00 viewed at 14:00; the earliest qualifying journal wins.
                NextJournal = result.Where(a => a.EpisodeId == SelectedEpisodeId && a.Date.Date >= DateTime.Today).OrderBy(a => a.Date).FirstOrDefault();
            }
            else { NextJournal = null; }
        }

        async Task LoadNextMeasurement()
        {
			if (Settings.IsAbakusUser) { return; }

            var result = await HandleResult(Mvx.IoCProvider.Resolve<IPatientDataService>().GetPatientMeasurements(CurrentPatient.Id, SelectedEpisodeId), false);
            if (result != null)
            {
                // Measurements are not limited to future dates; the earliest one returned for the
                // selected episode is shown.
                NextMeasurement = result.OrderBy(a => a.Date).FirstOrDefault(); //Dont filter on next
            }
            else { NextMeasurement = null; }
        }

        async Task LoadNextTask()
        {
            // Tasks are fetched by patient id alone, with no episode, and the earliest by date is
            // shown whatever its date.
            var result = await HandleResult(Mvx.IoCProvider.Resolve<IPatientDataService>().GetPatientTasks(CurrentPatient.Id), false);
            if (result != null)
            {
                NextTask = result.OrderBy(a => a.Date).FirstOrDefault(); //Dont filter on next
            }
            else { NextTask = null; }
        }

        async Task LoadNextAppointment()
        {
            var result = await HandleResult(Mvx.IoCProvider.Resolve<IPatientDataService>().GetPatientAppointments(CurrentPatient, CurrentPatient.EpisodeId), false);
            if (result != null)
            {
                // Unlike journals, appointments compare full date and time against now, so one
                // that started an hour ago is skipped.
                NextAppointment = result.Where(a => a.EpisodeId == SelectedEpisodeId && a.StartDate >= DateTime.Now).OrderBy(a => a.StartDate).FirstOrDefault();
            }
            else { NextAppointment = null; }
        }
    }
}
