/*
 * Shows the Info tab as a fixed list of links: Prepare runs the refresh, which builds the
 * InfoItems, and selecting one opens its URL through IDocumentService.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using System.Collections.Generic;
using MvvmCross;
using Acr.UserDialogs;
using Torlelia.Dorlavan.Core.Helpers;
namespace Torlelia.Dorlavan.Core {
    public class InfoViewModel : BaseRefreshableViewModel {
        private List<InfoItem> infoItems;


        public InfoViewModel() {
            Title = "Info";
        }

        protected override bool IsRootViewModel => true;

        public List<InfoItem> InfoItems {
            get { return infoItems; }
            set {
                SetProperty(ref infoItems, value);
            }
        }

        public override void Prepare() {
            base.Prepare();
            RefreshCommand.Execute();
        }

        /// <summary>
        /// Nothing is fetched; each refresh replaces the list with a new instance holding the same
        /// five entries, and the new reference makes SetProperty raise a change.
        /// </summary>
        public async override Task RefreshCommandImplementation() {
            InfoItems = new List<InfoItem>() {
                new InfoItem() {Text = "Handleiding", Url = "https://support.vendor.example/Knowledgebase/Article/View/127/51/handleiding-pro-app-gebruik"},
                new InfoItem() { Text = "Webinars & trainingen", Url = "https://www.vendor.example/epd-training-cursus/" },
                new InfoItem() { Text = "Over Dorlavan", Url = "https://www.vendor.example/over-ons-verhaal/" },
                new InfoItem() { Text = "Gebruiksvoorwaarden", Url = "https://www.vendor.example/wp-content/uploads/2019/03/Algemene-voorwaarden.pdf" },
                new InfoItem() { Text = "Privacy & voorwaarden", Url = "https://www.vendor.example/privacyverklaring/" }
            };
        }

        public IMvxCommand ItemSelectedCommand => new MvxCommand<InfoItem>((i) => {
            // Items without a URL do nothing when selected.
            if(!string.IsNullOrEmpty(i.Url)) {
                Mvx.Resolve<IDocumentService>().OpenDocument(i.Url, false);
            }
        });

    }
}
