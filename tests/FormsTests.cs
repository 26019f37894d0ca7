/*
 * Tests the Forms side of the app through the Launcher. They cover the launch state, following
 * links inside the list and how MudaPaginaDeNotas rewrites a URL. They also cover closing a note,
 * the exit prompt on back, keeping the page across activity recreation, and the iOS path through
 * the warning page. The last tests point the rating service at a local HTTP server and check the
 * link it opens or the alert shown when no link comes back.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using NotaReal.Views;
using Stubs.Launcher;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static NotaReal.Tests.Apoio;

namespace NotaReal.Tests
{
    public class FormsTests
    {
        [Fact]
        public void Lancamento_abre_a_lista_de_notas_em_modo_notas()
        {
            Inicia();

            Assert.IsType<NotaReal.Droid.WebviewActivity>(Android.App.Activity.Atual);
            // In notes mode the activity lets the sensor choose the orientation, while camera mode
            // forces landscape.
            Assert.Equal(Android.Content.PM.ScreenOrientation.Sensor, Android.App.Activity.Atual.RequestedOrientation);
            Assert.True(Pagina.IsVisible);
            Assert.Equal("app.html#/all", Pagina.GetPaginaDeNotas());
            Assert.Equal(BASE + "app.html#/all", Url);
        }

        [Fact]
        public void Link_de_uma_nota_na_lista_abre_a_pagina_dela()
        {
            Inicia();

            Lancador.Executa("segue #/cedula/f10_c2_f");

            Assert.Equal("app.html#/cedula/f10_c2_f", Pagina.GetPaginaDeNotas());
            Assert.Equal(BASE + "app.html#/cedula/f10_c2_f", Url);
        }

        [Fact]
        public void MudaPaginaDeNotas_guarda_so_o_que_vem_depois_do_sustenido()
        {
            Inicia();
            string comCedula = null, semSustenido = null, branca = null;

            // Run on the UI thread because the page methods touch the page. Only the part after
            // '#' is kept. "outra.html#/cedula/f5_c2_f" becomes "app.html#/cedula/f5_c2_f". A URL
            // without '#' falls back to "app.html#/all". "x#about:blank" keeps just "about:blank",
            // with no "app.html#" added.
            Lancador.NaTela(() =>
            {
                Pagina.MudaPaginaDeNotas("outra.html#/cedula/f5_c2_f");
                comCedula = Pagina.GetPaginaDeNotas();
                Pagina.MudaPaginaDeNotas("outra.html");
                semSustenido = Pagina.GetPaginaDeNotas();
                Pagina.MudaPaginaDeNotas("x#about:blank");
                branca = Pagina.GetPaginaDeNotas();
            });

            Assert.Equal("app.html#/cedula/f5_c2_f", comCedula);
            Assert.Equal("app.html#/all", semSustenido);
            Assert.Equal("about:blank", branca);
        }

        [Fact]
        public void Fechar_pelo_X_ou_pelo_botao_volta_para_a_lista()
        {
            Inicia();
            var modoNotas = 0;
            // MessagingCenter is static, so the handler is removed in finally. Otherwise it would
            // keep counting in later tests. Closing with the X is expected to send exactly one
            // ModoNotas message.
            MessagingCenter.Subscribe<WebviewPage>(this, "ModoNotas", p => modoNotas++);
            try
            {
                Lancador.Executa("segue #/cedula/f10_c2_f");
                Lancador.Executa("x");
                Assert.Equal(BASE + "app.html#/all", Url);
                Assert.Equal(1, modoNotas);

                Lancador.Executa("segue #/cedula/f20_c2_f");
                Lancador.Executa("botao");
                Assert.Equal(BASE + "app.html#/all", Url);
            }
            finally
            {
                MessagingCenter.Unsubscribe<WebviewPage>(this, "ModoNotas");
            }
        }

        [Fact]
        public void Voltar_pergunta_antes_de_sair()
        {
            Inicia();

            Lancador.Executa("voltar");
            // The Forms stub writes an alert as "alerta: title: message [accept/cancel]".
            Assert.True(Mostrou("alerta: Sair: Deseja sair do aplicativo? [Sim/Não]"));
            // "nao" answers the alert with false and the app keeps running. "sim" answers true and
            // the activity finishes.
            Lancador.Executa("nao");
            Assert.False(Android.App.Activity.Atual.IsFinishing);

            Lancador.Executa("voltar");
            Lancador.Executa("sim");
            Assert.True(Android.App.Activity.Atual.IsFinishing);
        }

        [Fact]
        public void Recriar_a_atividade_mantem_a_pagina()
        {
            Inicia();
            Lancador.Executa("segue #/cedula/f10_c2_f");
            var antes = Android.App.Activity.Atual;

            // Recreate is run on the UI thread, and Espera then lets the queued recreation finish
            // before the new activity is checked.
            Lancador.NaTela(() => antes.Recreate());
            Lancador.Espera();

            Assert.NotSame(antes, Android.App.Activity.Atual);
            Assert.Equal("app.html#/cedula/f10_c2_f", Pagina.GetPaginaDeNotas());
            Assert.Equal(BASE + "app.html#/cedula/f10_c2_f", Url);
        }

        [Fact]
        public void No_iOS_o_app_abre_pelo_aviso_e_o_botao_leva_as_notas()
        {
            Inicia();
            var servicos = (ServicosDaPlataforma)Device.PlatformServices;
            // PlatformServices is shared by all tests, so the platform is set back to Android in
            // finally.
            servicos.RuntimePlatform = Device.iOS;
            try
            {
                // Loading a new App while the platform reads as iOS is expected to give a
                // NavigationPage with the splash page as its root and the warning page on top.
                Lancador.NaTela(() => ((FormsAppCompatActivity)Android.App.Activity.Atual).LoadApplication(new App()));
                Lancador.Espera();

                var navegacao = Assert.IsType<NavigationPage>(Application.Current.MainPage);
                Assert.IsType<SplashPage>(navegacao.RootPage);
                var aviso = Assert.IsType<WarningPage>(navegacao.CurrentPage);
                Assert.Equal(Properties.AppResources.aviso_titulo, aviso.FindByName<Label>("_aviso_titulo").Text);
                Assert.Equal(Properties.AppResources.aviso_conteudo2, aviso.FindByName<Label>("_aviso_texto2").Text);
                var imagem = (FileImageSource)aviso.FindByName<Image>("_imagem_aviso").Source;
                // The warning image's file must exist under Resources/drawable in the test output
                // folder.
                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources/drawable", imagem.File)));

                Lancador.NaTela(() => ((IButtonController)aviso.FindByName<Button>("_aviso_botao")).SendClicked());

                Assert.IsType<WebviewPage>(Application.Current.MainPage);
                Assert.Equal(BASE + "app.html#/all", Url);

                // Carregada outra pagina, o indicador de carga se apaga na thread da tela.
                var webView = Pagina.FindByName<MyWebView>("_wv_notas");
                bool? apagouNaTela = null;
                // Records whether IsBusy turned false on the main looper's thread. It stays null
                // until that happens.
                webView.PropertyChanged += (s, e) => { if (e.PropertyName == "IsBusy" && !webView.IsBusy) apagouNaTela = Android.OS.Looper.MainLooper.IsCurrentThread; };
                Lancador.NaTela(() => Pagina.MudaPaginaDeNotas("app.html#/cedula/f10_c2_f"));
                Espera(() => apagouNaTela != null);
                Assert.True(apagouNaTela);
            }
            finally
            {
                servicos.RuntimePlatform = Device.Android;
            }
        }

        // Um servidor HTTP nesta maquina no lugar do servico de avaliacao.
        static HttpListener Servidor(HttpStatusCode status, string corpo)
        {
            // Binding port 0 lets the OS choose a free port. The listener is stopped again so that
            // HttpListener can take that port.
            var porta = new TcpListener(IPAddress.Loopback, 0);
            porta.Start();
            var endereco = "http://127.0.0.1:" + ((IPEndPoint)porta.LocalEndpoint).Port + "/";
            porta.Stop();
            var servidor = new HttpListener();
            servidor.Prefixes.Add(endereco);
            servidor.Start();
            // Answers a single request with the given status and body, then stops serving.
            Task.Run(async () =>
            {
                var contexto = await servidor.GetContextAsync();
                contexto.Response.StatusCode = (int)status;
                var bytes = Encoding.UTF8.GetBytes(corpo);
                await contexto.Response.OutputStream.WriteAsync(bytes);
                contexto.Response.Close();
            });
            // Each call points the app's static rating address at this server, with a fixed path
            // and query.
            App.UrlAvaliacao = endereco + "api/urlAvaliacao/?servico=12671&canalPrestacao=1";
            return servidor;
        }

        [Fact]
        public void Avaliacao_abre_o_link_que_o_servico_devolve()
        {
            Inicia();
            // Disposing the listener at the end of the block closes it, so the port is freed for
            // the next test.
            using (Servidor(HttpStatusCode.OK, "{\"urlAvaliacao\": \"https://avaliacao.example/form?id=7\"}"))
            {
                App.chamaAvaliacao();
                Espera(() => Mostrou("abre: https://avaliacao.example/form?id=7"));
            }
        }

        [Theory]
        [InlineData(HttpStatusCode.OK, "{\"outro\": 1}")]
        [InlineData(HttpStatusCode.InternalServerError, "{\"urlAvaliacao\": \"https://avaliacao.example/\"}")]
        public void Avaliacao_sem_link_ou_com_erro_avisa_que_esta_indisponivel(HttpStatusCode status, string corpo)
        {
            Inicia();
            using (Servidor(status, corpo))
            {
                App.chamaAvaliacao();
                // The alert is expected to have an empty title and no accept button, only Fechar.
                Espera(() => Mostrou("alerta: : Avaliação indisponível. Tente mais tarde. [/Fechar]"));
            }
        }
    }
}
