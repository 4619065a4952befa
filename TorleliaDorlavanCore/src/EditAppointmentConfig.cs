/*
 * Bundles an appointment with an optional calendar in one object, which can also be created empty
 * and filled through its setters.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Refit;
using Sharpnado.Tasks;
using Microsoft.AppCenter.Analytics;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
    public class EditAppointmentConfig
    {
        public EditAppointmentConfig()
        {

        }

        /// <summary>
        /// Calendar stays null unless one is given.
        /// </summary>
        public EditAppointmentConfig(Appointment appointment,Calendar calendar = null)
        {
            Appointment = appointment;
            Calendar = calendar;
        }

        public Calendar Calendar { get; set; }
        public Appointment Appointment { get; set; }
               
    }
}
