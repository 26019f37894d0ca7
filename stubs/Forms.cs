// Stand-in for the Android platform parts of Xamarin.Forms (Xamarin.Forms.Platform.Android) and of
// Xamarin.Essentials: there is no Android workload here. Forms.Init hands Forms its platform services;
// the activity shows the main page and its alerts, and its WebView loads pages and follows links.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Stubs;
using Xamarin.Forms.Internals;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// In this stub Init does nothing, while Xamarin.Essentials keeps the activity to serve its
        /// later calls.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, Bundle bundle) { }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        // O alerta na tela, a espera de resposta.
        public static AlertArguments Alerta { get; private set; }

        public static void Init(global::Android.App.Activity activity, Bundle bundle)
        {
            if (IsInitialized)
                return;
            IsInitialized = true;
            Device.PlatformServices = new Platform.Android.ServicosDaPlataforma();
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.RecursosDoSistema>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), "Xamarin.SendAlert", (pagina, alerta) =>
            {
                Alerta = alerta;
                Tela.Mostra("alerta: " + alerta.Title + ": " + alerta.Message + " [" + alerta.Accept + "/" + alerta.Cancel + "]");
            });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ServicosDaPlataforma : IPlatformServices
    {
        public string RuntimePlatform { get; set; } = Device.Android;

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        /// <summary>
        /// Always Light in this stub, while Xamarin.Forms on Android follows the device's dark or
        /// light setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// Every named size is 14 here, while Xamarin.Forms on Android gives a different size for
        /// each NamedSize value.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        /// <summary>
        /// Only writes the address to the screen log, while Xamarin.Forms on Android starts an
        /// activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Tela.Mostra("abre: " + uri);

        public void QuitApplication() { }

        public Ticker CreateTicker() => throw new NotSupportedException();

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Color GetNamedColor(string name) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
    }

    public class RecursosDoSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public void LoadApplication(Application application)
        {
            Application.Current = application;
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Mostra(application.MainPage);
            };
            Mostra(application.MainPage);
        }

        // Como os renderers do Android: a pagina ganha plataforma (o que libera seus alertas) e aparece.
        static void Mostra(Page pagina)
        {
            pagina.IsPlatformEnabled = true;
            Navegador.Liga(pagina);
            pagina.SendAppearing();
        }

        public override void OnBackPressed()
        {
            if (!Application.Current.MainPage.SendBackButtonPressed())
                base.OnBackPressed();
        }
    }

    // O WebView na tela: carrega cada Source novo e segue os links que o usuario toca.
    public static class Navegador
    {
        public static WebView WebView { get; private set; }

        public static string Url { get; private set; }

        internal static void Liga(Page pagina)
        {
            foreach (var webView in ((IElementController)pagina).Descendants().OfType<WebView>())
            {
                WebView = webView;
                webView.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "Source")
                        Carrega(webView);
                };
                Carrega(webView);
            }
        }

        static void Carrega(WebView webView) => Navega(webView, ((UrlWebViewSource)webView.Source).Url);

        public static void Segue(string link) => Navega(WebView, link.StartsWith("#") ? Url.Split('#')[0] + link : link);

        static void Navega(WebView webView, string url)
        {
            var navegando = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)webView).SendNavigating(navegando);
            if (navegando.Cancel)
                return;
            if (webView == WebView)
            {
                Url = url;
                Tela.Mostra("página: " + url);
            }
            ((IWebViewController)webView).SendNavigated(
                new WebNavigatedEventArgs(WebNavigationEvent.NewPage, navegando.Source, url, WebNavigationResult.Success));
        }
    }
}
