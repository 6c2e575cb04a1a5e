// Stand-in for the phone under the app: Forms' platform set up on PlatformServices, the
// DependencyService parts each platform project hands in (TorbeRo.Contracts), alerts answered,
// and pages shown as a renderer would show them. What the user would see or hear is printed and kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TorbeRo.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorbeRo.Host
{
    public static class Phone
    {
        static bool initialized;
        static readonly HashSet<NavigationPage> hooked = new HashSet<NavigationPage>();

        public static List<string> Dialled { get; } = new List<string>();
        public static List<Uri> Opened { get; } = new List<Uri>();
        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        // Alerts are answered with their cancel button unless this is set.
        public static bool AcceptAlerts { get; set; }

        public static AppVersionProvider Version { get; } = new AppVersionProvider();

        /// <summary>
        /// Sets Forms up on this stand-in. servicesProxy is the setting that reaches the web
        /// services: every HTTP request of the app goes through it as through a proxy.
        /// </summary>
        public static void Init(string servicesProxy)
        {
            HttpClient.DefaultProxy = new WebProxy(servicesProxy);
            if (initialized)
                return;
            initialized = true;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new ScreenInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.RegisterSingleton<IDialer>(new Dialer());
            DependencyService.RegisterSingleton<IAppVersionProvider>(Version);
            DependencyService.RegisterSingleton<IBaseUrl>(new BaseUrl());
            MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, "Xamarin.SendAlert", (page, alert) => Answer(alert));
        }

        /// <summary>
        /// Starts the app on the main thread and shows its first page.
        /// </summary>
        public static Task<App> Start() => MainThread.Invoke(() =>
        {
            var app = new App();
            app.ModalPushed += (s, e) =>
            {
                var stack = app.MainPage.Navigation.ModalStack;
                Hide(stack.Count > 1 ? stack[stack.Count - 2] : app.MainPage);
                Show(e.Modal);
            };
            app.ModalPopped += (s, e) =>
            {
                Hide(e.Modal);
                Show(Screen.Top(app));
            };
            Show(app.MainPage);
            return app;
        });

        public static void Open(Uri uri)
        {
            Console.WriteLine("[open] " + uri);
            Opened.Add(uri);
        }

        static void Answer(AlertArguments alert)
        {
            bool accept = AcceptAlerts && alert.Accept != null;
            Console.WriteLine($"[alert] {alert.Title}: {alert.Message} -> {(accept ? alert.Accept : alert.Cancel)}");
            Alerts.Add(alert);
            alert.SetResult(accept);
        }

        // What a renderer does for a page that comes on top: it is enabled, then appears.
        static void Show(Page page)
        {
            Console.WriteLine("[page] " + Screen.Pages(page).Last().Title);
            var shown = Screen.Pages(page).ToList();
            foreach (var p in shown)
            {
                if (p is NavigationPage nav && hooked.Add(nav))
                {
                    nav.Pushed += (s, e) =>
                    {
                        Hide(nav.Pages.ElementAt(nav.StackDepth - 2));
                        Show(e.Page);
                    };
                    nav.Popped += (s, e) =>
                    {
                        Hide(e.Page);
                        Show(nav.CurrentPage);
                    };
                }
                p.IsPlatformEnabled = true;
            }
            foreach (var p in shown)
                p.SendAppearing();
        }

        static void Hide(Page page)
        {
            foreach (var p in Screen.Pages(page).Reverse())
                p.SendDisappearing();
        }
    }

    public class Dialer : IDialer
    {
        public Task DialAsync(string number)
        {
            Console.WriteLine("[dial] " + number);
            Phone.Dialled.Add(number);
            return Task.CompletedTask;
        }
    }

    public class AppVersionProvider : IAppVersionProvider
    {
        public string AppVersion { get; set; } = typeof(App).Assembly.GetName().Version.ToString();
    }

    public class BaseUrl : IBaseUrl
    {
        public string Get() => new Uri(AppContext.BaseDirectory).AbsoluteUri;
    }
}
