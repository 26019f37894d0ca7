/*
 * Hosts the Xamarin.Forms App and switches between notes mode, where the web page is shown and the
 * camera is off, and camera mode, where camera frames are classified. WebviewPage drives the
 * switches by sending MessagingCenter messages. Camera mode is entered by forcing landscape, and
 * the static mInitModoCamera flag carries the request into the recreated instance, whose OnCreate
 * starts the camera and creates the classifier. Frames arrive through ProcessCapturedImage, and a
 * recognized label sends the page to its matching route. The current notes page is saved and
 * restored across recreation.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using System;
using Android.Graphics;
using Android.Media;
using NotaReal.Views;
using static Android.Media.ImageReader;

namespace NotaReal.Droid
{
    [Activity(Label = "", MainLauncher = true, NoHistory = false, Theme = "@style/SampleAppsTheme")]
    public class WebviewActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IProcessImageDelegate
    {
        RelativeLayout mUILayout;
        TextView botao;

        /// <summary>
        /// UnixEpoch means no frame has arrived yet; the first frame starts a 15 second deadline.
        /// </summary>
        private DateTime timeoutCamera = DateTime.UnixEpoch;
        public Activity activity;
        public App app;

        /// <summary>
        /// Gates whether ShowModalError prints the message and shows a dialog.
        /// </summary>
        private bool DEBUG = true;

        protected override void OnCreate(Bundle bundle)
        {

            // Installs a VM policy built with no detections enabled, replacing any previous one.
            StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());

            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            Window.SetNavigationBarColor(Color.Black);

            base.OnCreate(bundle);

            Xamarin.Essentials.Platform.Init(this, bundle);
            global::Xamarin.Forms.Forms.Init(this, bundle);
            activity = this;

            Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);

            Xamarin.Forms.MessagingCenter.Subscribe<WebviewPage>(
              this,
              "ModoNotas", (sender) =>
              {
                  ModoNotas();
              });

            Xamarin.Forms.MessagingCenter.Subscribe<WebviewPage>(
              this,
              "ModoCamera", (sender) =>
              {
                  InitModoCamera();
              });

            Xamarin.Forms.MessagingCenter.Subscribe<WebviewPage>(
              this,
              "Sair", (sender) =>
              {
                  Finish();
              });


            // A null bundle means a fresh launch, so a camera request left in the static flag by
            // an earlier instance is dropped.
            if (bundle == null)
            {
                mInitModoCamera = false;
            }

            // The overlay must be inflated before its texture view and button are looked up.
            LoadOverlay();
            mTexureView = (AutoFitTextureView)mUILayout.FindViewById(Resource.Id.texture);

            botao = (TextView)mUILayout.FindViewById(Resource.Id.botao);
            // The handler reads app only when clicked, so app can be assigned afterwards.
            botao.Click += (s, e) => (this.app.MainPage as WebviewPage).AcessaNotas();

            app = new App();

            LoadApplication(app);

            // True only in the instance recreated after InitModoCamera; the flag is reset
            // afterwards so that later recreations return to notes mode.
            if (mInitModoCamera)
            {
                ModoCamera();
                mClassifier = new TensorflowClassifier();
            } else
            {
                (this.app.MainPage as WebviewPage).SetaModoNotas();
            }

            mInitModoCamera = false;
        }

        protected override void OnDestroy()
        {
            // Unsubscribes all three messages so the destroyed instance stops receiving them.
            Xamarin.Forms.MessagingCenter.Unsubscribe<WebviewPage>(this, "ModoNotas");
            Xamarin.Forms.MessagingCenter.Unsubscribe<WebviewPage>(this, "ModoCamera");
            Xamarin.Forms.MessagingCenter.Unsubscribe<WebviewPage>(this, "Sair");

            this.app.Quit();
            this.app = null;
            mUILayout.Dispose();
            base.OnDestroy();
        }

        private void ModoNotas()
        {
            // Ignored while a camera switch is pending, so a notes request can't undo the
            // recreation in progress.
            if (mInitModoCamera)
                return;

            DesligarCamera();
            RequestedOrientation = ScreenOrientation.Sensor;
            // Hides the overlay from accessibility services so screen readers reach only the page.
            mUILayout.ImportantForAccessibility = ImportantForAccessibility.NoHideDescendants;
            if (this.app != null)
                (this.app.MainPage as WebviewPage).IsVisible = true;
        }

        /// <summary>
        /// Static so the camera request survives the activity being recreated in landscape.
        /// </summary>
        static bool mInitModoCamera = false;
        private void InitModoCamera()
        {
            mInitModoCamera = true;

            // When already in landscape, requesting landscape changes nothing, so Recreate forces
            // a new instance; otherwise the orientation change itself recreates the activity,
            // since no configuration changes are declared as handled.
            if (GetLandscape())
            {
                RequestedOrientation = ScreenOrientation.Landscape;
                Recreate();
            } else {
                RequestedOrientation = ScreenOrientation.Landscape;
            }
        }

        public bool GetLandscape()
        {
            Point displaySize = new Point();
            WindowManager.DefaultDisplay.GetSize(displaySize);
            return displaySize.X > displaySize.Y;
        }

        private void ModoCamera()
        {
            LigarCamera();
            // LigarCamera leaves mCamera null on failure, and the page is then sent back to notes
            // instead of being hidden.
            if (mCamera == null)
            {
                (this.app.MainPage as WebviewPage).AcessaNotas();
                return;
            }
            (this.app.MainPage as WebviewPage).IsVisible = false;
        }

        MyCamera mCamera;
        AutoFitTextureView mTexureView;
        TensorflowClassifier mClassifier;

        #region DLC_CameraAndVinho

        private void LigarCamera()
        {
            try
            {
                // Steps run in order: create, set the delegate and the texture view, then start.
                mCamera = new MyCamera(activity);
                mCamera.CriaCamera();
                mCamera.SetImageProcessDelgate(this);
                mCamera.SetTextureView(mTexureView);
                mCamera.LigaCamera();
            }
            catch (System.Exception ex)
            {
                // Clearing the reference lets ModoCamera detect the failure.
                mCamera = null;
                ShowModalError("Failed to start camera! Reason: " + ex.Message);
            }
        }

        private void DesligarCamera()
        {
            if (mCamera != null)
            {
                mCamera.DesligaCamera();
            }
            mCamera = null;
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            // Runs only when there is saved state, after OnCreate has made app; reopens the page
            // stored by OnSaveInstanceState.
            var pagina = savedInstanceState.GetString("pagina");

            (this.app.MainPage as WebviewPage).MudaPaginaDeNotas(pagina, false);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            var pagina = (this.app.MainPage as WebviewPage).GetPaginaDeNotas();
            outState.PutString("pagina", pagina);
        }

        #endregion

        #region DLC_Overlay
        void LoadOverlay()
        {
            LayoutInflater layoutInflater = LayoutInflater.From(this);
            mUILayout = (RelativeLayout)layoutInflater.Inflate(Resource.Layout.uioverlay, null);
            mUILayout.Visibility = ViewStates.Visible;
            mUILayout.SetBackgroundColor(Color.Black);
            if (!mInitModoCamera)
            {
                mUILayout.ImportantForAccessibility = ImportantForAccessibility.NoHideDescendants;
            }
            this.AddContentView(mUILayout, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        #endregion

        #region DLC_Error_Debug
        private void ShowModalError(string erro)
        {
            // With DEBUG off, errors are dropped silently.
            if (!DEBUG)
                return;

            System.Console.WriteLine(erro);
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("ERROR!!!");
            builder.SetMessage(erro);
            builder.Create().Show();
        }
        #endregion

        #region DLC_Process_CapturedImage

        public void ProcessCapturedImage(Bitmap imageData)
        {
            // After the deadline passes, every later frame shows the timeout toast, adding the
            // tutorial text when a screen reader is on, and asks the page to go to notes;
            // classification still runs for that frame.
            if (timeoutCamera == DateTime.UnixEpoch)
            {
                timeoutCamera = DateTime.Now.AddSeconds(15);
            } else if (DateTime.Now > timeoutCamera) {
                var msg = GetString(Resource.String.mensagem_timeout);

                if (AcessibilidadeAtivada()) {
                    msg += GetString(Resource.String.mensagem_timeout_tutorial);
                }

                ShowToast(msg);
                // UI changes are posted to the UI thread and skipped once OnDestroy has cleared
                // app.
                activity.RunOnUiThread(() => { if (app != null) { (this.app.MainPage as WebviewPage).AcessaNotas(); } });
            }

            try
            {
                // Returns null until a label has enough votes, so most frames do nothing further.
                string reconhecida = mClassifier.Classify(imageData);

                if (reconhecida != null)
                {
                    // Labels starting with "front" only prompt the user about orientation.
                    if (reconhecida.StartsWith("front"))
                    {
                        ShowToast(GetString(Resource.String.mensagem_orientacao));
                    } else {
                        string notaEncontrada = TraduzNota(reconhecida);
                        // Replace turns every 'v' into 'f', so the back marker from TraduzNota
                        // ends up as 'f', and so does any other v.
                        notaEncontrada = notaEncontrada.Replace('v', 'f');
                        var pagina = "app.html#/cedula/" + notaEncontrada;
                        activity.RunOnUiThread(() => { if (app != null) { (this.app.MainPage as WebviewPage).MudaPaginaDeNotas(pagina, true); } });
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Covers a missing classifier and labels with too few underscore parts, among
                // other failures.
                ShowModalError("Image classification error! Reason: " + ex.Message);
            }

            // Each frame is recycled here in every case, because Classify leaves the bitmap it
            // receives alone.
            imageData.Recycle();
        }

        public void ShowToast(string text)
        {
            activity.RunOnUiThread(new ShowToastRunnable(this, text));
        }

        /// <summary>
        /// Splits on underscores and reorders the parts: "20_x_back" becomes "fx_c20_v". Fewer than
        /// three parts throws, and ProcessCapturedImage reports the error.
        /// </summary>
        private string TraduzNota(string reconhecida)
        {
            string[] dados = reconhecida.Split("_");
            return
                "f" + dados[1] +
                "_c" + dados[0] + "_" +
                (dados[2] == "back" ? "v" : "f");
        }
        #endregion

        #region Outros

        /// <summary>
        /// True when touch exploration is on, or when accessibility is enabled with at least one
        /// spoken-feedback service.
        /// </summary>
        private bool AcessibilidadeAtivada()
        {
            var am = (Android.Views.Accessibility.AccessibilityManager)
                this.GetSystemService(Android.Content.Context.AccessibilityService);

            if (am == null)
            {
              return false;
            }

            if (am.IsTouchExplorationEnabled)
            {
              return true;
            }

            if (am.IsEnabled)
            {
              var serviceInfoList = am.GetEnabledAccessibilityServiceList(Android.AccessibilityServices.FeedbackFlags.Spoken);

              if (serviceInfoList.Count != 0)
              {
                return true;
              }
            }

            return false;
        }

        /// <summary>
        /// Wraps a toast in a Java runnable so RunOnUiThread can show it from any thread.
        /// </summary>
        private class ShowToastRunnable : Java.Lang.Object, Java.Lang.IRunnable
        {
            string text;
            Activity context;

            public ShowToastRunnable(Activity context, string text)
            {
                this.context = context;
                this.text = text;
            }

            public void Run()
            {
                Toast.MakeText(context, text, ToastLength.Short).Show();
            }
        }
        #endregion
    }
}
