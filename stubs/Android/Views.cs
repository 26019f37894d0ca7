// Stand-in for Android.Views, Android.Widget and Android.Webkit (Mono.Android): views inflated from
// Resources/layout, a TextureView that shows the camera's frames, toasts shown on the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Stubs;

namespace Android.Util
{
    public interface IAttributeSet { }
}

namespace Android.AccessibilityServices
{
    public enum FeedbackFlags { Spoken = 1 }
}

namespace Android.Views.Accessibility
{
    // Desligada, a nao ser que NOTAREAL_ACESSIBILIDADE=1 (um leitor de tela em uso).
    public class AccessibilityManager : Java.Lang.Object
    {
        public bool IsEnabled => Environment.GetEnvironmentVariable("NOTAREAL_ACESSIBILIDADE") == "1";

        public bool IsTouchExplorationEnabled => IsEnabled;

        /// <summary>
        /// Always empty in this stub, even when IsEnabled is true; Android lists the services that
        /// are on.
        /// </summary>
        public IList<Java.Lang.Object> GetEnabledAccessibilityServiceList(Android.AccessibilityServices.FeedbackFlags feedbackTypeFlags) =>
            new List<Java.Lang.Object>();
    }
}

namespace Android.Views
{
    public enum WindowFeatures { NoTitle = 1 }

    public enum WindowManagerFlags { Fullscreen = 1024 }

    public enum ViewStates { Visible = 0 }

    public enum ImportantForAccessibility { NoHideDescendants = 4 }

    public class Window
    {
        /// <summary>
        /// SetFlags and SetNavigationBarColor do nothing here, unlike Android, where the fullscreen
        /// flag and the bar color change the window.
        /// </summary>
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }

        public void SetNavigationBarColor(Color color) { }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : IWindowManager
    {
        // A tela do aparelho, de 1080 x 1920 em pe.
        internal static bool Paisagem;

        public Display DefaultDisplay => this;

        public void GetSize(Point outSize)
        {
            outSize.X = Paisagem ? 1920 : 1080;
            outSize.Y = Paisagem ? 1080 : 1920;
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context, IAttributeSet attrs) { }

        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public ImportantForAccessibility ImportantForAccessibility { get; set; }

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public void SetBackgroundColor(Color color) { }

        public virtual View FindViewById(int id) => Id == id ? this : null;

        internal virtual void Anexa() { }
    }

    public class ViewGroup : View
    {
        readonly List<View> filhos = new List<View>();

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void AddView(View child) => filhos.Add(child);

        public override View FindViewById(int id) =>
            base.FindViewById(id) ?? filhos.Select(f => f.FindViewById(id)).FirstOrDefault(v => v != null);

        internal override void Anexa() => filhos.ForEach(f => f.Anexa());

        public class LayoutParams
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height) { }
        }
    }

    public class LayoutInflater
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Context context;

        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        /// <summary>
        /// The root is ignored here, so the view is never added to it, unlike Android, where a
        /// non-null root receives the inflated view.
        /// </summary>
        public View Inflate(int resource, ViewGroup root) =>
            Cria(Recursos.Xml("layout/" + Recursos.Nome("Layout", resource) + ".xml"));

        View Cria(XElement elemento)
        {
            var nome = elemento.Name.LocalName;
            var tipo = nome.Contains('.')
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(nome)).First(t => t != null)
                : typeof(View).Assembly.GetType("Android.Widget." + nome) ?? typeof(View).Assembly.GetType("Android.Views." + nome);
            var view = (View)Activator.CreateInstance(tipo, context, null);
            var id = (string)elemento.Attribute(android + "id");
            if (id != null)
                view.Id = Recursos.Id("Id", id.Split('/')[1]);
            foreach (var filho in elemento.Elements())
                ((ViewGroup)view).AddView(Cria(filho));
            return view;
        }
    }

    public class Surface : Java.Lang.Object
    {
        internal readonly SurfaceTexture Textura;

        public Surface(SurfaceTexture surfaceTexture) { Textura = surfaceTexture; }
    }

    public class TextureView : View
    {
        ISurfaceTextureListener listener;
        Bitmap quadro;
        bool anexada;

        public TextureView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SurfaceTexture = new SurfaceTexture(this);
        }

        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
            /// <summary>
            /// This stub never calls OnSurfaceTextureDestroyed or OnSurfaceTextureSizeChanged,
            /// which Android calls when the surface goes away or resizes.
            /// </summary>
            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }

        public SurfaceTexture SurfaceTexture { get; }

        // Como no aparelho, a superficie fica disponivel depois que a view entra na tela.
        public ISurfaceTextureListener SurfaceTextureListener
        {
            get { return listener; }
            set { listener = value; AvisaDisponivel(); }
        }

        internal override void Anexa()
        {
            anexada = true;
            AvisaDisponivel();
        }

        void AvisaDisponivel()
        {
            if (!anexada || listener == null)
                return;
            var tamanho = new Point();
            // The size passed is the whole screen's, not the view's own surface size that Android
            // reports.
            new Display().GetSize(tamanho);
            Looper.MainLooper.Post(() => listener.OnSurfaceTextureAvailable(SurfaceTexture, tamanho.X, tamanho.Y));
        }

        // Uma copia do ultimo quadro, como no aparelho.
        public Bitmap Bitmap => quadro?.Copia();

        internal void Recebe(Bitmap novo)
        {
            quadro = novo;
            Looper.MainLooper.Post(() => listener?.OnSurfaceTextureUpdated(SurfaceTexture));
        }
    }
}

namespace Android.Widget
{
    public class RelativeLayout : Android.Views.ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TextView : Android.Views.View
    {
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string texto;

        Toast(string texto) { this.texto = texto; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Tela.Mostra("toast: " + texto);
    }
}

namespace Android.Webkit
{
    public class WebView
    {
        public static void SetWebContentsDebuggingEnabled(bool enabled) { }
    }
}
