using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using TorbeRo.Host;
using TorbeRo.Model;
using Xamarin.Forms;
using Xunit;

// The app and Forms keep their state in statics, as on a phone: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorbeRo.Tests
{
    /// <summary>
    /// The web services' stand-in, started once on a free loopback port.
    /// </summary>
    public static class Services
    {
        static readonly Lazy<string> address = new Lazy<string>(() =>
        {
            var app = TorbeRo.Services.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().Wait();
            return app.Urls.First();
        });

        public static string Address => address.Value;
    }

    /// <summary>
    /// Each test gets a freshly installed app on a connected phone whose HTTP reaches the
    /// services' stand-in, and runs on the phone's main thread. A crash of the app fails it.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        protected App App;
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "TorbeRo.Tests", Guid.NewGuid().ToString("N"));

        protected PhoneTest()
        {
            // The app's local data folder, and so its database, is new for each test.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            Phone.Init(Services.Address);
            CrossConnectivity.Current.IsConnected = true;
            CrossPermissions.Current.Reset();
            CrossPermissions.Current.RequestAnswer = PermissionStatus.Granted;
            Phone.AcceptAlerts = false;
            Phone.Version.AppVersion = typeof(App).Assembly.GetName().Version.ToString();
            CategoryPopupModel.selectedCategoryID = CategoryPopupModel.selectedCategoryName = "";
            DivisionPopupModel.selectedDivisionID = DivisionPopupModel.selectedDivisionName = "";
            TownshipPopupModel.selectedTownshipID = TownshipPopupModel.selectedTownshipName = "";
            MainThread.Invoke(() =>
            {
                Phone.Dialled.Clear();
                Phone.Opened.Clear();
                Phone.Alerts.Clear();
                MainThread.Crashes.Clear();
            }).Wait();
        }

        public void Dispose() => Assert.Empty(MainThread.Crashes);

        protected static Task OnPhone(Func<Task> test) => MainThread.Invoke(test).Unwrap();

        protected async Task StartApp() => App = await Phone.Start();

        protected static void ServicesUnreachable() => HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");

        protected static async Task Until(Func<bool> condition, int seconds = 10)
        {
            for (var waited = 0; !condition(); waited += 20)
            {
                if (waited > seconds * 1000)
                    throw new TimeoutException("the screen did not change");
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// The innermost shown page of that type: on top of its navigation stack, or the one
        /// that shows it.
        /// </summary>
        protected T Shown<T>() where T : Page => Screen.Pages(Screen.Top(App)).OfType<T>().LastOrDefault();

        protected async Task<T> WaitFor<T>() where T : Page
        {
            await Until(() => Shown<T>() != null);
            return Shown<T>();
        }

        protected static void Tap(Element page, string name) => Screen.Tap(page.FindByName<Xamarin.Forms.View>(name));

        protected static string[] Alerts() => Phone.Alerts.Select(a => a.Title).ToArray();

        /// <summary>
        /// A row's button: the tappable image with that picture.
        /// </summary>
        protected static Image RowButton(ListView list, int row, string picture) =>
            Screen.Find<Image>(list.TemplatedItems[row], i => i.GestureRecognizers.Count > 0 && ((FileImageSource)i.Source).File == picture);

        protected static async Task<ListView> Rows(Element page, string name, int count)
        {
            var list = page.FindByName<ListView>(name);
            await Until(() => list.TemplatedItems.Count == count);
            return list;
        }
    }
}
