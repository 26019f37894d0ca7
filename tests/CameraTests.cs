/*
 * Drives camera mode the way a user would, through the Launcher. Each test writes a one-colour
 * frame with Quadros and points the app's camera at it with Inicia. Following about:blank turns
 * camera mode on, and the tests then check orientation, page visibility, the URL and the toasts on
 * the screen. The last test calls TensorflowClassifier directly and checks the labels it returns.
 * It also checks that the counts of live bitmaps and open interpreters come back to the expected
 * values.
 */
using System;
using Android.Graphics;
using NotaReal.Droid;
using Stubs.Launcher;
using Xunit;
using static NotaReal.Tests.Apoio;

namespace NotaReal.Tests
{
    public class CameraTests
    {
        // As cores de referencia do modelo em Assets/model, na ordem de labels.txt.
        static readonly byte[] FUNDO = { 40, 40, 40 }, FRENTE = { 230, 230, 230 }, DEZ = { 200, 40, 50 };

        [Fact]
        public void Modo_camera_vira_a_tela_recria_e_esconde_a_pagina()
        {
            Inicia(Quadros(FRENTE));
            var antes = Android.App.Activity.Atual;

            Lancador.Executa("segue about:blank");

            Assert.True(Paisagem);
            // Switching to landscape is expected to recreate the activity, so the current activity
            // is a new object.
            Assert.NotSame(antes, Android.App.Activity.Atual);
            Assert.False(Pagina.IsVisible);
            Espera(() => Mostrou("toast: Vire a cédula: aponte a câmera para o verso."));

            Lancador.Executa("botao");
            Assert.False(Paisagem);
            Assert.True(Pagina.IsVisible);
            Assert.Equal(BASE + "app.html#/all", Url);
        }

        [Fact]
        public void Nota_de_dez_reconhecida_abre_a_pagina_dela_em_modo_notas()
        {
            Inicia(Quadros(DEZ));

            Lancador.Executa("segue about:blank");

            // Recognising the ten is expected to open that note's page and bring the screen back
            // to portrait without any user action.
            Espera(() => Url == BASE + "app.html#/cedula/f10_c2_f" && !Paisagem);
            Assert.True(Pagina.IsVisible);
            Assert.Equal("app.html#/cedula/f10_c2_f", Pagina.GetPaginaDeNotas());
        }

        [Fact]
        public void Sem_nota_em_15_segundos_avisa_e_volta_para_a_lista()
        {
            Inicia(Quadros(FUNDO));
            // Set after Inicia, because Inicia deletes this variable, and before camera mode
            // starts.
            Environment.SetEnvironmentVariable("NOTAREAL_ACESSIBILIDADE", "1");

            Lancador.Executa("segue about:blank");

            // The limit is 25 seconds, longer than the 15 seconds in the test's name.
            Espera(() => !Paisagem && Pagina.IsVisible, 25);
            Assert.True(Mostrou("toast: Nenhuma cédula reconhecida. Voltando para a lista de cédulas."
                + " Segure a cédula pelo verso, a um palmo da câmera, num lugar bem iluminado."));
            Assert.Equal(BASE + "app.html#/all", Url);
        }

        [Fact]
        public void Sem_camera_mostra_o_erro_e_fica_nas_notas()
        {
            // With no camera variable, starting the camera is expected to fail with a dialog and
            // leave the notes page in place.
            Inicia();

            Lancador.Executa("segue about:blank");

            Assert.True(Mostrou("diálogo: ERROR!!!: Failed to start camera! Reason: nenhuma câmera traseira"));
            Assert.True(Pagina.IsVisible);
            Assert.Equal(BASE + "app.html#/all", Url);
        }

        [Fact]
        public void Classify_so_aceita_a_nota_com_confianca_e_ignora_o_fundo()
        {
            Inicia();
            var classificador = new TensorflowClassifier();
            Bitmap Quadro(params byte[] cor) => Bitmap.LePpm(System.IO.Path.Combine(Quadros(cor), "0.ppm"));
            // The five new bitmaps are the four frames from Quadro plus the scaled copy. The count
            // of open interpreters is expected to stay the same, because each Classify closes the
            // interpreter it opens.
            var esperado = (Bitmap.Vivos + 5, Xamarin.TensorFlow.Lite.Interpreter.Abertos);

            Assert.Equal("2_10_back", classificador.Classify(Quadro(200, 40, 50)));
            // A colour between the ten's and the others is expected to be rejected (null) rather
            // than taken as the ten.
            Assert.Null(classificador.Classify(Quadro(195, 75, 50)));
            // A tall 64 × 1200 frame of the background colour is expected to give no label.
            Assert.Null(classificador.Classify(Bitmap.CreateScaledBitmap(Quadro(40, 40, 40), 64, 1200, true)));
            Assert.Equal("front", classificador.Classify(Quadro(230, 230, 230)));
            // So os cinco quadros seguem vivos: cada quadro libera seus recortes e seu interpretador.
            Assert.Equal(esperado, (Bitmap.Vivos, Xamarin.TensorFlow.Lite.Interpreter.Abertos));
        }
    }
}
