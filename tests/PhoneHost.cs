using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using MobileApi;
using MvvmCross;
using StandIn;
using Torlelia.Dorlavan.Droid;
using Xunit;

namespace Torlelia.Dorlavan.Tests
{
    /// <summary>
    /// The phone for a test: stubs/MobileApi in process on a free loopback port, and the Device on a
    /// fresh data folder with ServerEndpoint pointing at it, started through MainApplication and the
    /// launcher. Each action waits until the UI is idle; Dispose stops both.
    /// </summary>
    public sealed class PhoneHost : IDisposable
    {
        public PhoneHost(IDictionary<string, string> settings = null, bool start = true, string dataFile = null)
        {
            Api = MobileApiHost.Start(dataFile: dataFile);
            DataFolder = Directory.CreateTempSubdirectory("phone").FullName;
            var stored = new Dictionary<string, string>(settings ?? new Dictionary<string, string>()) { ["ServerEndpoint"] = Api.Address };
            Device = new Device(DataFolder, stored);
            if (start) Device.Start(typeof(MainApplication));
        }

        public MobileApiHost Api { get; }
        public Device Device { get; }
        public string DataFolder { get; }

        /// <summary>The screen as text (see Device.Screen).</summary>
        public string Screen => Device.Screen();

        public PhoneHost Type(string id, string text) { Device.Type(id, text); return this; }
        public PhoneHost Tap(string id) { Device.Tap(id); return this; }
        public PhoneHost LongTap(string id) { Device.LongTap(id); return this; }
        public PhoneHost Item(string id, int index) { Device.Item(id, index); return this; }
        public PhoneHost Menu(string id) { Device.Menu(id); return this; }
        public PhoneHost Back() { Device.Back(); return this; }
        public PhoneHost Answer(string text) { Device.Answer(text); return this; }
        public PhoneHost WaitIdle() { Device.WaitIdle(); return this; }

        /// <summary>
        /// The screen once it shows what is awaited, for what comes after a delay the UI does not
        /// count as work (the drawer's closing, loads that finish off the UI thread).
        /// </summary>
        public static string WaitFor(Device device, Func<string, bool> shows)
        {
            var screen = device.Screen();
            for (var i = 0; i < 200 && !shows(screen); i++)
            {
                Thread.Sleep(100);
                screen = device.Screen();
            }
            Assert.True(shows(screen), screen);
            return screen;
        }

        public static string WaitFor(Device device, string text) => WaitFor(device, screen => screen.Contains(text));

        public string WaitFor(Func<string, bool> shows) => WaitFor(Device, shows);

        public void Dispose()
        {
            Device.Dispose();
            Api.Dispose();
        }
    }

    /// <summary>
    /// One of the app's services in the container with one call answered by the test where answer
    /// gives a task (a failure, or a held answer), and by the service itself where it gives null.
    /// </summary>
    public class Answering<T> : DispatchProxy where T : class
    {
        T real;
        string method;
        Func<object[], object> answer;

        public static void Replace(string method, Func<object[], object> answer)
        {
            var proxy = DispatchProxy.Create<T, Answering<T>>();
            var answering = (Answering<T>)(object)proxy;
            (answering.real, answering.method, answering.answer) = (Mvx.IoCProvider.Resolve<T>(), method, answer);
            Mvx.IoCProvider.RegisterSingleton<T>(proxy);
        }

        protected override object Invoke(MethodInfo called, object[] args) =>
            (called.Name == method ? answer(args) : null) ?? called.Invoke(real, args);
    }
}
