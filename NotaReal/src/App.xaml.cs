using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

using Xamarin.Forms;

using NotaReal.Views;

namespace NotaReal
{
	public partial class App : Application
	{
        // Endereco do servico de avaliacao; um teste ou uma execucao local aponta para outro servidor.
        public static string UrlAvaliacao = "https://www.bcb.gov.br/api/urlAvaliacao/?servico=12671&canalPrestacao=1";

        public App()
		{
			InitializeComponent();

            if (Device.RuntimePlatform == "iOS") {
                MainPage = new NavigationPage(new SplashPage());
            } else {
                MainPage = new WebviewPage();
            }
		}

        /// <summary>
        /// Any failure here, from the network, the JSON or a missing link, ends in the alert below
        /// rather than escaping the async void.
        /// </summary>
        public static async void chamaAvaliacao() {

            try {
                using var client = new HttpClient();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var response = await client.GetStringAsync(UrlAvaliacao);

                // A null body or null urlAvaliacao throws here and so reaches the catch.
                Uri uri = new Uri(JsonConvert.DeserializeObject<LinkAvaliacao>(response).urlAvaliacao);

                Device.OpenUri(uri);

            } catch {
                // Posted to the main thread, since UI calls must run there.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("", "Avaliação indisponível. Tente mais tarde.", "Fechar");
                });

            }

        }

		protected override void OnStart ()
		{
			// Handle when your app starts
		}

		protected override void OnSleep ()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume ()
		{
			// Handle when your app resumes
		}
	}
}
