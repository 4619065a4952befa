/*
 * Registers every creatable type whose name ends in "Service" as a lazy singleton under its
 * interfaces and initializes the data service. It then picks the first screen from stored
 * settings: first login when no user is stored, terms of use when the device needs activation,
 * pincode setup when no pincode is saved, and login otherwise.
 */
using System;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            Console.WriteLine("debug core 1");
            CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();
            Console.WriteLine("debug core 2");
            // This resolve works only after the registration above. The start screen is chosen
            // after it, from Settings.
            Mvx.IoCProvider.Resolve<IDataService>().InitDataService();
            Console.WriteLine("debug core 3");

            if (Settings.UserStored)
            {
                if (Settings.DeviceNeedsActivation)
                {
                    RegisterAppStart<TermsOfUseViewModel>();
                }
                else
                {
                    if (string.IsNullOrEmpty(Settings.UserPincode))
                    {
                        RegisterAppStart<PincodeSetupViewModel>();
                    }
                    else
                    {
                        RegisterAppStart<LoginViewModel>();
                    }
                }
            }
            else
            {
                RegisterAppStart<FirstLoginViewModel>();
            }
        }
    }
}
