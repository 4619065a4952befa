/*
 * Builds a multi-page scanned document. Each page is a photo that the user takes or picks from the
 * gallery into storage, and it is added to an ordered list where it is numbered and can be
 * deleted. Saving joins the page images, in list order, into one PDF, sets that path on the media
 * item and queues the item for upload. UpdatePages runs after every add or remove so that titles,
 * the add-page label, change notification and the view's ReloadPages callback stay in step. Page
 * image files are deleted after a successful save or when the screen is discarded.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Plugin.File;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public class AddScannedMediaViewModel : AddMediaViewModel
    {
        private IPdfService _pdfService;
        private string _addPageLabel = "Eerste pagina";
        /// <summary>
        /// List order is both the page numbering and the page order inside the generated PDF.
        /// </summary>
        private List<DocumentPage> _pages = new List<DocumentPage>();

        public AddScannedMediaViewModel(IMvxFileStore mvxFileStore, IMediaService mediaService, IPdfService pdfService) : base(mvxFileStore, mediaService)
        {
            Title = "Document scannen";
            _pdfService = pdfService;
        }
        
        public string AddPageLabel
        {
            get { return _addPageLabel; }
            set { SetProperty(ref _addPageLabel, value); }
        }

		public List<DocumentPage> Pages
        {
            get { return _pages; }
            set
            {
                SetProperty(ref _pages, value); 
            }
        }

        /// <summary>
        /// Optional callback that the view sets. It is invoked after every page change because
        /// Pages is changed in place rather than replaced.
        /// </summary>
        public Action ReloadPages { get; set; }

        /// <summary>
        /// A new command instance is created each time the property is read.
        /// </summary>
        public IMvxAsyncCommand AddPageCommand => new MvxAsyncCommand(AddPage);

        /// <summary>
        /// Cancelling the action sheet, or any other result, leaves media null, so nothing is
        /// added.
        /// </summary>
        protected async Task AddPage()
        {
            string take_photo = "Foto maken";
            string pick_photo = "Kies foto uit galerij";

            MediaItemStorage media = null;

            var action = await UserDialogs.Instance.ActionSheetAsync("Pagina toevoegen", "Annuleren", null, null, take_photo, pick_photo);
            if (action == pick_photo)
            {
                // Kies een foto
                media = await this.PickPhotoToStorageAsync(null);
            }
            else if (action == take_photo)
            {
                // Maak een foto
                media = await this.TakePhotoToStorageAsync(null);
            }

            if (media != null)
            {
                var page = new DocumentPage();
                page.MediaItem = media;
                // The lambda captures this page and its media, so deleting removes exactly this
                // entry even after the list has been renumbered.
                page.DeleteMediaCommand = new MvxAsyncCommand(async () => 
                {
                    await DeletePageFile(media);

                    Pages.Remove(page);
                    UpdatePages();
                });

                Pages.Add(page);
                UpdatePages();
            }
        }

        /// <summary>
        /// Renumbers every page from 1 in list order. For example, pages "1.", "2.", "3." become
        /// "1." and "2." after the second page is removed.
        /// </summary>
        private void UpdatePages()
        {
            int count = 1;
            foreach (var item in _pages)
            {
                item.Title = $"{count}.";

                count += 1;
            }

            // The label switches back to its first-page text once the last page is removed.
            AddPageLabel = (_pages?.Count ?? 0) == 0 ? "Eerste pagina" : "Extra pagina";

            // This is needed because Add and Remove change the same list instance, so the Pages
            // setter's SetProperty never fires for them.
            RaisePropertyChanged(() => Pages);

            ReloadPages?.Invoke();
        }

        /// <summary>
        /// Deletes on a pool thread and swallows IOException, so one failed delete does not stop
        /// the loops that delete the remaining pages.
        /// </summary>
        Task DeletePageFile(MediaItemStorage media)
        {
            return Task.Run(() => 
            {
                try
                {
                    _mvxFileStore.DeleteFile(media.Path);
                }
                catch (IOException)
                {
                }
            });
        }

        /// <summary>
        /// Checks run in this order, and the first failing one shows its alert and returns before
        /// anything is written or queued.
        /// </summary>
        protected override async Task Save()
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

            if (Pages.Count == 0)
            {
                await UserDialogs.Instance.AlertAsync("Er zijn nog geen pagina's toegevoegd");
                return;
            }

            try
            {
                UserDialogs.Instance.ShowLoading("PDF maken");

                // Maak het uiteindelijke PDF document
                var tempFilePath = Media.FullFileName.GetTempFilePath();
                // Page image paths are passed in list order. An empty or whitespace result counts
                // as failure.
                var filePath = await _pdfService.SaveImageAsPdf(Pages.Select(p => p.MediaItem.Path), tempFilePath);
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    await UserDialogs.Instance.AlertAsync("Het is niet gelukt om een PDF document te genereren.");
                    // This return happens inside try, so the finally still hides the loader. The
                    // page files are then kept and nothing is queued.
                    return;
                }
                Media.Path = filePath;
            }
            finally
            {
                // Runs even if PDF creation throws, so the loading indicator never stays up.
                UserDialogs.Instance.HideLoading();
            }

            // Alle temp pagina's weggooien
            foreach (var item in Pages)
            {
                await DeletePageFile(item.MediaItem);
            }

            _mediaService.AddMediaItemToUploadQueue(_media);

            CloseCommand.Execute();
        }

        /// <summary>
        /// Discarding deletes every page image before closing, with a loader shown while it runs.
        /// </summary>
        protected override async Task DeleteAndClose()
        {
            UserDialogs.Instance.ShowLoading();
            foreach (var item in Pages)
            {
                await DeletePageFile(item.MediaItem);
            }
            UserDialogs.Instance.HideLoading();

            CloseCommand.Execute();
        }
    }
}
