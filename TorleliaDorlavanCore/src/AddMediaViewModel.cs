/*
 * Lets the user attach a captured media item to a patient and a treatment episode, name it, and
 * then either queue it for upload or delete its file. The item arrives as the navigation argument,
 * and the bound properties read and write it directly, so edits end up in the object handed to the
 * media service. Episodes are fetched per patient and cached by patient id. Choosing a patient
 * clears the episode and then preselects one from the fresh list. Save checks patient, episode and
 * file name, in that order, before queueing and closing.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.File;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public class AddMediaViewModel : BaseViewModel<MediaItemStorage>
    {
        protected readonly IMvxFileStore _mvxFileStore;
        protected readonly IMediaService _mediaService;
        /// <summary>
        /// Holds the item being edited; Prepare swaps this default for the navigation argument.
        /// </summary>
        protected MediaItemStorage _media = new MediaItemStorage();
        /// <summary>
        /// Kept alongside _media.Episode: the display text reads this field, while Save checks the
        /// one on _media.
        /// </summary>
        protected TreatmentEpisode _episode;

        public AddMediaViewModel(IMvxFileStore mvxFileStore, IMediaService mediaService)
        {
            _mvxFileStore = mvxFileStore;
            _mediaService = mediaService;
            Title = "Media toevoegen";
        }

        public override void Prepare(MediaItemStorage parameter)
        {
            base.Prepare(parameter);
            // From here on, the property getters and setters below read and write the item held in
            // Argument.
            _media = Argument;
        }

        /// <summary>
        /// Id of the patient whose episodes are held in _treatmentEpisodes; a different patient id
        /// triggers a new fetch.
        /// </summary>
        private string _loadedTreatmentEpisodesPatientId = null;
        private List<TreatmentEpisode> _treatmentEpisodes;

        public Patient SelectedPatient
        {
            get
            {
                return _media.Patient;
            }
            set
            {
                // Setting the patient alone leaves the chosen episode untouched;
                // SelectPatientCommand clears it separately.
                _media.Patient = value;
                RaisePropertyChanged(() => SelectedPatient);
                RaisePropertyChanged(() => SelectedPatientText);
            }
        }

        public TreatmentEpisode SelectedEpisode
        {
            get
            {
                return _episode;
            }
            set
            {
                _episode = value;
                _media.Episode = value;
                RaisePropertyChanged(() => SelectedEpisode);
                RaisePropertyChanged(() => SelectedEpisodeText);
            }
        }

        public MediaItemStorage Media
        {
            get
            {
                return _media;
            }
        }

        public string SelectedPatientText
        {
            get
            {
                if (SelectedPatient != null)
                {
                    return SelectedPatient.DisplayName;
                }

                return "Patiënt";
            }
        }

        public string SelectedEpisodeText
        {
            get
            {
                if (_episode != null)
                {
                    return _episode.Episode;
                }

                return "Episode";
            }
        }

        public string Name
        {
            get
            {
                return _media.FileName;
            }
            set
            {
                _media.FileName = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public override async Task Initialize()
        {
            // If the argument already carries a patient, this fetches its episodes and preselects
            // one; with no patient, the episode is cleared.
            await LoadEpisodesIfNeeded(SelectEpisodeMode.SelectFirstEpisode);
        }

        protected enum SelectEpisodeMode
        {
            DoNothing = 0,
            SelectFirstEpisode = 1
        }

        /// <summary>
        /// Returns whether an episode list is available. In SelectFirstEpisode mode it picks the
        /// episode whose EpisodeId matches the patient's EpisodeId, and leaves the selection as is
        /// when none matches. If the patient has no EpisodeId, it picks the first entry in the
        /// list, or null for an empty list. For example, a patient with EpisodeId "E2" and episodes
        /// E1, E2 gets E2 selected. DoNothing mode never changes the selection once a patient is
        /// set.
        /// </summary>
        private async Task<bool> LoadEpisodesIfNeeded(SelectEpisodeMode selectMode = SelectEpisodeMode.DoNothing)
        {
            if (SelectedPatient == null)
            {
                SelectedEpisode = null;
                return false;
            }
            // After a failed load no id is recorded, so the next call fetches again.
            if (SelectedPatient.Id != _loadedTreatmentEpisodesPatientId)
            {
                _treatmentEpisodes = await HandleResult(Mvx.IoCProvider.Resolve<IPatientDataService>().GetPatientEpisodes(SelectedPatient.Id, true));
                _loadedTreatmentEpisodesPatientId = _treatmentEpisodes != null ? SelectedPatient.Id : null;
            }

            if (_treatmentEpisodes != null)
            {
                string searchFor = null;
                if (selectMode == SelectEpisodeMode.SelectFirstEpisode)
                {
                    searchFor = SelectedPatient.EpisodeId;
                }

                if (!string.IsNullOrEmpty(searchFor))
                {
                    var e = _treatmentEpisodes.FirstOrDefault(t => t.EpisodeId == searchFor);
                    if (e != null)
                    {
                        SelectedEpisode = e;
                    }
                } else if (selectMode == SelectEpisodeMode.SelectFirstEpisode)
                {
                    SelectedEpisode = _treatmentEpisodes.FirstOrDefault();
                }
            }
            return _treatmentEpisodes != null;
        }

        public IMvxAsyncCommand SelectPatientCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    var selectedPatient = await NavigationService.Navigate<SelectPatientViewModel, Patient>();
                    // Backing out of the picker keeps the patient and episode chosen before.
                    if (selectedPatient == null)
                    {
                        return;
                    }
                    SelectedPatient = selectedPatient;
                    // Clearing before the load means that a failed fetch, or an EpisodeId that
                    // matches nothing, leaves no episode from the previous patient selected.
                    SelectedEpisode = null;
                    await LoadEpisodesIfNeeded(SelectEpisodeMode.SelectFirstEpisode);
                });
            }
        }

        public IMvxAsyncCommand SelectEpisodeCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    if (await LoadEpisodesIfNeeded())
                    {
                        if (_treatmentEpisodes != null)
                        {
                            // Only episodes with a non-empty name are offered. The chosen name is
                            // mapped back to the first episode with that name, so duplicate names
                            // always resolve to the earlier one.
                            string result = await UserDialogs.Instance.ActionSheetAsync("Episode selecteren", "Annuleren", null, null,
                                   _treatmentEpisodes.Where(e => !string.IsNullOrEmpty(e.Episode)).Select(e => e.Episode).ToArray());
                            var episode = _treatmentEpisodes?.FirstOrDefault(e => e.Episode == result);
                            if (episode != null)
                            {
                                SelectedEpisode = episode;
                            }
                        }
                    }
                });
            }
        }

        public IMvxAsyncCommand SaveCommand
        {
            get
            {
                return new MvxAsyncCommand(Save);
            }
        }

        public IMvxAsyncCommand DeleteAndCloseCommand
        {
            get
            {
                return new MvxAsyncCommand(DeleteAndClose);
            }
        }

        protected virtual async Task Save()
        {
            if (_media.Patient == null)
            {
                await UserDialogs.Instance.AlertAsync("Er is nog geen patiënt geselecteerd");
                return;
            }
            if (_media.Episode == null)
            {
                await UserDialogs.Instance.AlertAsync("Er is nog geen episode geselecteerd");
                return;
            }
            if (string.IsNullOrWhiteSpace(_media.FileName))
            {
                await UserDialogs.Instance.AlertAsync("Er is geen bestandsnaam opgegeven");
                return;
            }

            // Photos reuse their own file as the thumbnail; other media types keep whatever
            // ThumbnailPath they already had.
            if (_media.MediaType == MediaType.Photo)
            {
                _media.ThumbnailPath = _media.Path;
            }

            // The service stores the item and starts its upload loop; the screen closes without
            // waiting for the upload.
            _mediaService.AddMediaItemToUploadQueue(_media);
            CloseCommand.Execute();
        }

        protected virtual async Task DeleteAndClose()
        {
            // The delete runs on a background task behind a loading indicator. An IOException from
            // the file store is ignored, so the screen still closes.
            UserDialogs.Instance.ShowLoading();
            await Task.Run(() =>
            {
                try
                {
                    _mvxFileStore.DeleteFile(_media.Path);
                }
                catch (IOException) { }
            });
            UserDialogs.Instance.HideLoading();
            CloseCommand.Execute();
        }
    }
}
