/*
 * Hosts the notes web app in _wv_notas and switches between a notes mode and a camera mode shown
 * as an overlay. The Navigating handler catches about:blank to enter camera mode and turns
 * "#/cedula/" links into hash routes on the notes page. Other code drives the page through the
 * public methods, and each mode change is broadcast through MessagingCenter as "ModoCamera" or
 * "ModoNotas". On iOS, tab order and the accessibility tree are switched so only the active layer
 * can be reached.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NotaReal.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class WebviewPage : ContentPage
    {
        public const string PAGINA_NOTAS = "app.html#/all";
        public const string PAGINA_BLANK = "about:blank";
        private bool cameraEnabled = true;

        public WebviewPage()
        {
            InitializeComponent();
            InicializarWebViews();
        }

        private void InicializarWebViews()
        {
            _wv_notas.Uri = PAGINA_NOTAS;
            _fecha_camera.GestureRecognizers.Add(TapRecognizer());

            AutomationProperties.SetHelpText(_fecha_camera, Properties.AppResources.xis_descricao);
            _camera_title.Text = Properties.AppResources.camera_title;
            _camera_texto.Text = Properties.AppResources.camera_texto;

            _wv_notas.Navigating += WebViewNavigating;
            // ContinueWith runs off the UI thread, so clearing the busy flag one second after
            // navigation is sent back to the main thread.
            _wv_notas.Navigated += ((s, e) => Task.Delay(1000).ContinueWith(task => Device.BeginInvokeOnMainThread(() => _wv_notas.IsBusy = false)));

            if (Device.RuntimePlatform == "iOS")
            {
                AutomationProperties.SetIsInAccessibleTree(_wv_notas, false);
                SetaModoNotas();
            }
        }

        private void WebViewNavigating(object s, WebNavigatingEventArgs e)
        {
            // A navigation to about:blank is cancelled and becomes a switch to camera mode, or
            // back to the notes route when the camera is disabled.
            if (e.Url.EndsWith(PAGINA_BLANK))
            {
                e.Cancel = true;
                if (cameraEnabled)
                    SetaModoCamera();
                else
                    _wv_notas.Uri = PAGINA_NOTAS;
            }
            
            if (_wv_notas.Uri.EndsWith(PAGINA_NOTAS))
            {
                if (e.Url.Contains("#/cedula/"))
                {
                    e.Cancel = true;
                    _wv_notas.Uri = PAGINA_NOTAS.Split('#')[0]
                        + "#" + e.Url.Split('#')[1];
                }
            }
        }

        /// <summary>
        /// The URL is normalized by StripPage first, and on iOS the busy flag is set only when the
        /// page will actually change.
        /// </summary>
        public void MudaPaginaDeNotas(string url, bool setaModoNotas=false)
        {
            var strURL = StripPage(url);
            if (Device.RuntimePlatform == "iOS" && !_wv_notas.Uri.Equals(strURL))
            {
                _wv_notas.IsBusy = true;
            }
            if (setaModoNotas) {
                SetaModoNotas();
            }
            _wv_notas.Uri = strURL;
        }

        public string GetPaginaDeNotas()
        {
            return _wv_notas.Uri;
        }

        private string StripPage(string url)
        {
            // Examples: anything containing about:blank gives about:blank, "x" with no '#' gives
            // "app.html#/all", and "y/app.html#/nota/3" gives "app.html#/nota/3".
            if (url.Contains(PAGINA_BLANK))
                return PAGINA_BLANK;
            var aux = url.Split('#');
            if (aux.Length < 2)
                return PAGINA_NOTAS;
            return PAGINA_NOTAS.Split('#')[0] + "#" + aux[1];
        }

        /// <summary>
        /// On iOS, the overlay's title, text and close control get tab order 0 to 2 and join the
        /// accessibility tree.
        /// </summary>
        public void SetaModoCamera()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                _layout_overlay.IsVisible = true;
                _camera_title.TabIndex = 0;
                _camera_texto.TabIndex = 1;
                _fecha_camera.TabIndex = 2;
                AutomationProperties.SetIsInAccessibleTree(_camera_title, true);
                AutomationProperties.SetIsInAccessibleTree(_camera_texto, true);
                AutomationProperties.SetIsInAccessibleTree(_fecha_camera, true);
            }
            MessagingCenter.Send<WebviewPage>(this, "ModoCamera");
        }

        public void SetaModoNotas()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                _camera_title.TabIndex = -1;
                _camera_texto.TabIndex = -1;
                _fecha_camera.TabIndex = -1;
                AutomationProperties.SetIsInAccessibleTree(_camera_title, false);
                AutomationProperties.SetIsInAccessibleTree(_camera_texto, false);
                AutomationProperties.SetIsInAccessibleTree(_fecha_camera, false);
            }
            _layout_overlay.IsVisible = false;
            MessagingCenter.Send<WebviewPage>(this, "ModoNotas");
        }

        public void AcessaNotas()
        {
            // The busy flag is set only when leaving some other route, because reloading the notes
            // list needs no indicator.
            if (!_wv_notas.Uri.StartsWith(PAGINA_NOTAS))
                _wv_notas.IsBusy = true;
            SetaModoNotas();
            _wv_notas.Uri = PAGINA_NOTAS;
        }

        TapGestureRecognizer TapRecognizer()
        {
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += ((s, e) => AcessaNotas());
            return tapGesture;
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Returning true consumes the back press at once, and "Sair" is sent only if the user
            // later confirms the alert.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(Properties.AppResources.desligar,
                        Properties.AppResources.desligar_confirma,
                        Properties.AppResources.sim, Properties.AppResources.nao)
                    )
                    MessagingCenter.Send<WebviewPage>(this, "Sair");
            });
            return true;
        }
    }
}
