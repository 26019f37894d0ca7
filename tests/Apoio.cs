/*
 * Shared helpers for the tests. Inicia resets the camera and accessibility environment variables
 * and clears the screen log, then launches the app through the Launcher. The properties read the
 * current page, the current URL and the orientation. Espera polls a condition on the UI thread
 * until it holds or a deadline passes. Quadros writes a one-colour camera frame into a new
 * temporary folder. Parallel runs are turned off for the assembly because the tests share static
 * state: the screen log, the current activity and the process environment.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using NotaReal.Views;
using Stubs;
using Stubs.Launcher;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NotaReal.Tests
{
    // Cada teste abre o app pelo Launcher, como o usuario, e le o que a tela mostra.
    static class Apoio
    {
        public const string BASE = "file:///android_asset/";

        /// <summary>
        /// A null camera deletes NOTAREAL_CAMERA, so the app starts with no camera frames. The
        /// accessibility variable is always deleted, so a value set by an earlier test is not
        /// carried over.
        /// </summary>
        public static void Inicia(string camera = null)
        {
            Environment.SetEnvironmentVariable("NOTAREAL_CAMERA", camera);
            Environment.SetEnvironmentVariable("NOTAREAL_ACESSIBILIDADE", null);
            // Clearing the log first means Mostrou only sees lines shown since this launch.
            Tela.Linhas.Clear();
            Lancador.Inicia();
        }

        public static WebviewPage Pagina => (WebviewPage)Xamarin.Forms.Application.Current.MainPage;

        public static string Url => Navegador.Url;

        public static bool Mostrou(string linha) => Tela.Linhas.Contains(linha);

        public static bool Paisagem => Activity.Atual.RequestedOrientation == Android.Content.PM.ScreenOrientation.Landscape;

        /// <summary>
        /// Each round runs the condition on the UI thread, so it reads state the screen owns. It
        /// then sleeps 50 ms, so the default 10 seconds gives about 200 tries. Once the deadline
        /// has passed, the assertion fails and its message holds the whole screen log. After a
        /// success, Lancador.Espera drains whatever the UI queue still holds.
        /// </summary>
        public static void Espera(Func<bool> condicao, int segundos = 10)
        {
            var limite = DateTime.Now.AddSeconds(segundos);
            var pronto = false;
            while (true)
            {
                Lancador.NaTela(() => pronto = condicao());
                if (pronto)
                    break;
                Assert.True(DateTime.Now < limite, "a tela não chegou ao esperado: " + string.Join(" | ", Tela.Linhas));
                Thread.Sleep(50);
            }
            Lancador.Espera();
        }

        // Uma pasta com um quadro PPM de uma cor so, como a camera o veria.
        public static string Quadros(params byte[] cor)
        {
            // Writes a binary PPM frame: the header "P6\n64 48\n255\n" followed by 64 × 48 = 3072
            // copies of cor. Three colour bytes give 9216 pixel bytes.
            var pasta = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(pasta, "0.ppm"),
                "P6\n64 48\n255\n"u8.ToArray().Concat(Enumerable.Repeat(cor, 64 * 48).SelectMany(c => c)).ToArray());
            return pasta;
        }
    }
}
