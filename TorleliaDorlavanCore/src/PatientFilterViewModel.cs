/*
 * Exposes two switches that read and write Settings directly, so the next PatientListViewModel
 * refresh passes the chosen values on to GetPatients.
 */
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
    public class PatientFilterViewModel : BaseViewModel
    {
        public bool ShowActivePatients
        {
            get => Settings.ShowActivePatients;
            set => Settings.ShowActivePatients = value;
        }
        
        public bool ShowOwnPatients
        {
            get => Settings.ShowOwnPatients;
            set => Settings.ShowOwnPatients = value;
        }
    }
}
