// Stand-in for Android.App and Android.Content (Mono.Android): the activity lifecycle as on a phone,
// resources and assets read from the app's Resources/ and Assets/ folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Stubs;

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4 }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AccessibilityService = "accessibility";
        public const string CameraService = "camera";

        public AssetManager Assets { get; } = new AssetManager();

        public string GetString(int resId) => Recursos.Texto(resId);

        /// <summary>
        /// Any name other than camera yields an AccessibilityManager in this stub, unlike Android,
        /// where each name maps to its own service and an unknown name gives null.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == CameraService
            ? new Android.Hardware.Camera2.CameraManager()
            : new Android.Views.Accessibility.AccessibilityManager();
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        static string Caminho(string nome) => Path.Combine(AppContext.BaseDirectory, "Assets", nome);

        public Stream Open(string fileName) => File.OpenRead(Caminho(fileName));

        public AssetFileDescriptor OpenFd(string fileName) => new AssetFileDescriptor(Caminho(fileName));
    }

    public class AssetFileDescriptor
    {
        internal AssetFileDescriptor(string caminho)
        {
            FileDescriptor = new Java.IO.FileDescriptor { Caminho = caminho };
            DeclaredLength = new FileInfo(caminho).Length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        /// <summary>
        /// StartOffset is always 0 here because each asset is a separate file; on Android an asset
        /// usually lies at some offset inside the package file.
        /// </summary>
        public long StartOffset => 0;

        public long DeclaredLength { get; }
    }

    // Os recursos do app: ids da classe Resource que o build do app traz, valores em Resources/.
    public static class Recursos
    {
        internal static Type Resource;

        public static int Id(string tipo, string nome) =>
            (int)Resource.GetNestedType(tipo).GetField(nome).GetValue(null);

        internal static string Nome(string tipo, int id) =>
            Resource.GetNestedType(tipo).GetFields().First(f => (int)f.GetValue(null) == id).Name;

        internal static XElement Xml(string caminho) =>
            XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", caminho));

        internal static string Texto(int id)
        {
            var nome = Nome("String", id);
            return Xml("values/strings.xml").Elements("string").First(e => (string)e.Attribute("name") == nome).Value.Trim('"');
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label, Theme;
        public bool MainLauncher, NoHistory;
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        // A atividade na tela: o Launcher a inicia, e ela muda a cada recriacao.
        public static Activity Atual { get; private set; }

        readonly List<View> conteudo = new List<View>();
        ScreenOrientation pedida = ScreenOrientation.Unspecified;

        public Window Window { get; } = new Window();

        public IWindowManager WindowManager { get; } = new Display();

        public bool IsFinishing { get; private set; }

        public static void Lanca(Type tipo)
        {
            Recursos.Resource = tipo.Assembly.GetTypes().First(t => t.Name == "Resource");
            Looper.MainLooper.Post(() =>
            {
                Atual?.Finish();
                Looper.MainLooper.Post(() =>
                {
                    Display.Paisagem = false;
                    Cria(tipo, null, ScreenOrientation.Unspecified);
                });
            });
        }

        static void Cria(Type tipo, Bundle estado, ScreenOrientation pedida)
        {
            Atual = (Activity)Activator.CreateInstance(tipo);
            Atual.pedida = pedida;
            Atual.OnCreate(estado);
            if (estado != null)
                Atual.OnRestoreInstanceState(estado);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnDestroy() { }

        protected virtual void OnSaveInstanceState(Bundle outState) { }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }

        /// <summary>
        /// Always returns true and changes nothing in this stub, unlike Android, where it reports
        /// whether the feature is supported and throws once content has been added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        /// <summary>
        /// The layout parameters are ignored here, unlike Android, which lays the view out with
        /// them.
        /// </summary>
        public void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            conteudo.Add(view);
            view.Anexa();
        }

        public View FindViewById(int id) => conteudo.Select(v => v.FindViewById(id)).FirstOrDefault(v => v != null);

        public void RunOnUiThread(Action action) => Looper.MainLooper.Post(action);

        public void RunOnUiThread(Java.Lang.IRunnable action) => Looper.MainLooper.Post(action.Run);

        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Looper.MainLooper.Post(OnDestroy);
        }

        public void Recreate()
        {
            Looper.MainLooper.Post(() =>
            {
                if (IsFinishing)
                    return;
                var estado = new Bundle();
                OnSaveInstanceState(estado);
                IsFinishing = true;
                OnDestroy();
                Cria(GetType(), estado, pedida);
            });
        }

        // O aparelho fica em pe: so Landscape vira a tela, e virar a tela recria a atividade.
        public ScreenOrientation RequestedOrientation
        {
            get { return pedida; }
            set
            {
                pedida = value;
                var paisagem = value == ScreenOrientation.Landscape;
                if (paisagem == Display.Paisagem)
                    return;
                Display.Paisagem = paisagem;
                Tela.Mostra("orientação: " + (paisagem ? "paisagem" : "retrato"));
                Recreate();
            }
        }
    }

    public class AlertDialog
    {
        readonly string titulo, mensagem;

        AlertDialog(string titulo, string mensagem)
        {
            this.titulo = titulo;
            this.mensagem = mensagem;
        }

        public void Show() => Tela.Mostra("diálogo: " + titulo + ": " + mensagem);

        public class Builder
        {
            string titulo, mensagem;

            public Builder(Context context) { }

            public Builder SetTitle(string title) { titulo = title; return this; }

            public Builder SetMessage(string message) { mensagem = message; return this; }

            public AlertDialog Create() => new AlertDialog(titulo, mensagem);
        }
    }
}
