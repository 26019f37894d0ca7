/*
 * Shows a warning screen whose background and button images come from platform-specific paths and
 * whose texts come from localized resources; tapping the button swaps the app's root page for a
 * WebviewPage.
 */
using Xamarin.Forms;

namespace NotaReal.Views
{
    public partial class WarningPage : ContentPage
    {
        public WarningPage()
        {
            InitializeComponent();

            _imagem_aviso.Source = ImageSource.FromFile(DependencyService.Get<IImageService>().GetImagePath("backgroundaviso@2x"));

            _aviso_titulo.Text = Properties.AppResources.aviso_titulo;
            _aviso_texto1.Text = Properties.AppResources.aviso_conteudo1;
            _aviso_texto2.Text = Properties.AppResources.aviso_conteudo2;

            _aviso_botao.ImageSource = ImageSource.FromFile(DependencyService.Get<IImageService>().GetImagePath("botao"));
            AutomationProperties.SetHelpText(_aviso_botao, Properties.AppResources.botao_descricao);
            AutomationProperties.SetName(_aviso_botao, "");
            
            _aviso_botao.Clicked += (s, e) =>
            {
                // Assigning MainPage replaces the root instead of pushing onto a stack, so this
                // page cannot be navigated back to.
                Application.Current.MainPage = new WebviewPage();
            };
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false marks the back press as unhandled, so the platform's default back
            // behavior runs.
            return false;
        }
    }
}
