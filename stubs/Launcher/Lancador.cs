// Stand-in for the phone's launcher, the host's part and no more: starts the app's activity marked
// MainLauncher, takes the user's actions typed on stdin, one a line, and prints what the app shows.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;

namespace Stubs.Launcher
{
    /// <summary>
    /// Unlike Android's launcher, which starts an activity through its MAIN/LAUNCHER intent filter,
    /// this one takes the first type in NotaReal.Droid whose ActivityAttribute sets MainLauncher.
    /// It then reads one user action per stdin line and runs it on the main looper. After each
    /// action it waits for that looper's queue to empty and prints the orientation and page. It
    /// stops when input ends or the activity finishes.
    /// </summary>
    public static class Lancador
    {
        const string AJUDA = "ações: segue <url ou #/...>, botao, x, voltar, sim, nao, espera <segundos>";

        public static void Main()
        {
            Console.WriteLine(AJUDA);
            Inicia();
            string linha;
            while (!Activity.Atual.IsFinishing && (linha = Console.ReadLine()) != null)
                Executa(linha);
        }

        public static void Inicia()
        {
            var app = Assembly.Load("NotaReal.Droid");
            Activity.Lanca(app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            Espera();
            MostraEstado();
        }

        public static void Executa(string linha)
        {
            var partes = linha.Trim().Split(' ', 2);
            switch (partes[0])
            {
                case "segue":
                    NaTela(() => Navegador.Segue(partes[1]));
                    break;
                case "botao":
                    NaTela(() => Activity.Atual.FindViewById(Recursos.Id("Id", "botao")).PerformClick());
                    break;
                case "x":
                    NaTela(() =>
                    {
                        var x = Application.Current.MainPage.FindByName<Label>("_fecha_camera");
                        ((TapGestureRecognizer)x.GestureRecognizers[0]).SendTapped(x);
                    });
                    break;
                case "voltar":
                    NaTela(() => Activity.Atual.OnBackPressed());
                    break;
                case "sim":
                case "nao":
                    NaTela(() => Forms.Alerta.SetResult(partes[0] == "sim"));
                    break;
                case "espera":
                    Thread.Sleep(int.Parse(partes[1]) * 1000);
                    break;
                default:
                    Console.WriteLine(AJUDA);
                    return;
            }
            Espera();
            MostraEstado();
        }

        public static void NaTela(Action acao)
        {
            using (var feito = new ManualResetEventSlim())
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    try { acao(); }
                    finally { feito.Set(); }
                });
                feito.Wait();
            }
        }

        // Espera a fila da tela esvaziar, com o que cada acao postou nela (recriacoes, respostas).
        public static void Espera()
        {
            bool vazia = false;
            while (!vazia)
                NaTela(() => vazia = Looper.MainLooper.Pendentes == 0);
        }

        static void MostraEstado() => NaTela(() =>
        {
            if (Activity.Atual.IsFinishing)
            {
                Console.WriteLine("app encerrado");
                return;
            }
            var tamanho = new Android.Graphics.Point();
            Activity.Atual.WindowManager.DefaultDisplay.GetSize(tamanho);
            Console.WriteLine("[" + (tamanho.X > tamanho.Y ? "paisagem" : "retrato") + "] "
                + (Application.Current.MainPage.IsVisible ? "notas: " + Navegador.Url : "câmera"));
        });
    }
}
