// Stand-in for Xamarin.TensorFlow.Lite: no package runs a .tflite model here, and the trained model
// can't be had. It reads the placeholder Assets/model/model_unquant.tflite (the input size, then one
// reference RGB colour per label of labels.txt) and scores every label by how near the input's mean
// colour is to that label's colour (a sharp softmax over the distances).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Xamarin.TensorFlow.Lite
{
    public class Tensor : Java.Lang.Object
    {
        readonly int[] forma;

        internal Tensor(int[] forma) { this.forma = forma; }

        public int[] Shape() => forma;
    }

    public class Interpreter : Java.Lang.Object
    {
        // Interpretadores ainda nao fechados, contados na thread que os criou.
        [ThreadStatic] public static int Abertos;
        const double NITIDEZ = 4;
        readonly int tamanho;
        readonly List<int[]> cores;

        public Interpreter(Java.Nio.ByteBuffer byteBuffer)
        {
            var linhas = Encoding.UTF8.GetString(byteBuffer.Dados).Split('\n')
                .Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith("#")).ToList();
            tamanho = int.Parse(linhas[0]);
            Abertos++;
            cores = linhas.Skip(1).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray()).ToList();
        }

        public void Close() => Abertos--;

        public Tensor GetInputTensor(int inputIndex) => new Tensor(new[] { 1, tamanho, tamanho, 3 });

        // Entrada: float32 RGB em [-1, 1] por pixel; saida: float[1][rotulos].
        public void Run(Java.Lang.Object input, Java.Lang.Object output)
        {
            var dados = ((Java.Nio.ByteBuffer)input).Dados;
            var media = new double[3];
            int pixels = dados.Length / 12;
            for (int i = 0; i < dados.Length; i += 4)
                media[i / 4 % 3] += (BitConverter.ToSingle(dados, i) + 1) * 127 / pixels;
            var pesos = cores.Select(c => Math.Exp(-Math.Sqrt(c.Select((v, k) => (v - media[k]) * (v - media[k])).Sum()) / NITIDEZ)).ToArray();
            var soma = pesos.Sum();
            var saida = output.ToArray<float[]>()[0];
            for (int i = 0; i < saida.Length; i++)
                saida[i] = (float)(pesos[i] / soma);
        }
    }
}
