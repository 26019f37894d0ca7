using Xamarin.Forms;

namespace NotaReal.Views
{
    public partial class WarningPage : ContentPage
    {
        public WarningPage()
        {
            // Must run first; the named controls stay null until the XAML loads.
            InitializeComponent();

            // Fails if no platform registers IImageService, as Get then returns null.
            ImageSource imagem_aviso = ImageSource.FromFile(DependencyService.Get<IImageService>().GetImagePath("backgroundaviso@2x"));
            _imagem_aviso.Source = imagem_aviso;

            _aviso_titulo.Text = Properties.AppResources.aviso_titulo;
            _aviso_texto1.Text = Properties.AppResources.aviso_conteudo1;
            _aviso_texto2.Text = Properties.AppResources.aviso_conteudo2;

            ImageSource imagem_do_botao = ImageSource.FromFile(DependencyService.Get<IImageService>().GetImagePath("botao"));
            _aviso_botao.ImageSource = imagem_do_botao;
            AutomationProperties.SetHelpText(_aviso_botao, Properties.AppResources.botao_descricao);
            AutomationProperties.SetName(_aviso_botao, "");
            
            _aviso_botao.Clicked += (s, e) =>
            {
                // Replacing MainPage discards this page, leaving nothing to navigate back to.
                Application.Current.MainPage = new WebviewPage();
            };
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
