/*
 * Extends WebView with a bindable IsBusy flag, default false, and a Uri property whose setter also
 * sets Source.
 */
using Xamarin.Forms;

namespace NotaReal
{
    public class MyWebView : WebView
    {
        // Onde o Android guarda a copia local de app.html (Assets/).
        public const string BASE_LOCAL = "file:///android_asset/";

        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(MyWebView), false);

        private string uri;

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public string Uri
        {
            get { return uri; }
            set
            {
                uri = value;
                Source = value.StartsWith("about:") ? value : BASE_LOCAL + value;
            }
        }
    }
}
