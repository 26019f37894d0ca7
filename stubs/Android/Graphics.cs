// Stand-in for Android.Graphics and Android.Media (Mono.Android): bitmaps with real pixels, read
// from PPM frames, cropped and scaled as ThumbnailUtils and CreateScaledBitmap do.
using System;
using System.IO;
using System.Text;
using Android.Views;

namespace Android.Graphics
{
    public struct Color
    {
        public static readonly Color Black = new Color(unchecked((int)0xFF000000));

        public Color(int argb) { Argb = argb; }

        public int Argb { get; }
    }

    public class Point : Java.Lang.Object
    {
        public int X, Y;
    }

    public class SurfaceTexture : Java.Lang.Object
    {
        internal readonly TextureView View;

        internal SurfaceTexture(TextureView view) { View = view; }
    }

    public class Bitmap : Java.Lang.Object
    {
        // Bitmaps ainda nao reciclados, contados na thread que os criou.
        [ThreadStatic] public static int Vivos;
        int[] pixels;

        Bitmap(int width, int height, int[] pixels)
        {
            Vivos++;
            Width = width;
            Height = height;
            this.pixels = pixels;
        }

        public int Width { get; }

        public int Height { get; }

        // Um quadro PPM binario: "P6 largura altura 255", depois os bytes RGB.
        public static Bitmap LePpm(string caminho)
        {
            var dados = File.ReadAllBytes(caminho);
            int pos = 0;
            string Campo()
            {
                while (char.IsWhiteSpace((char)dados[pos])) pos++;
                int inicio = pos;
                while (!char.IsWhiteSpace((char)dados[pos])) pos++;
                return Encoding.ASCII.GetString(dados, inicio, pos - inicio);
            }
            if (Campo() != "P6")
                throw new InvalidDataException(caminho + " não é um PPM P6");
            int largura = int.Parse(Campo()), altura = int.Parse(Campo());
            Campo();
            pos++;
            var px = new int[largura * altura];
            for (int i = 0; i < px.Length; i++, pos += 3)
                px[i] = unchecked((int)0xFF000000) | dados[pos] << 16 | dados[pos + 1] << 8 | dados[pos + 2];
            return new Bitmap(largura, altura, px);
        }

        internal Bitmap Copia() => new Bitmap(Width, Height, (int[])pixels.Clone());

        // A regiao (x0, y0, largura, altura) desta imagem levada a w x h pelo vizinho mais proximo.
        internal Bitmap Amostra(double x0, double y0, double largura, double altura, int w, int h)
        {
            var px = new int[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    px[y * w + x] = pixels[(int)(y0 + (y + 0.5) * altura / h) * Width + (int)(x0 + (x + 0.5) * largura / w)];
            return new Bitmap(w, h, px);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            src.Amostra(0, 0, src.Width, src.Height, dstWidth, dstHeight);

        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int linha = 0; linha < height; linha++)
                Array.Copy(this.pixels, (y + linha) * Width + x, pixels, offset + linha * stride, width);
        }

        // Como no Android, um bitmap reciclado nao pode mais ser lido.
        public void Recycle()
        {
            if (pixels != null)
                Vivos--;
            pixels = null;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}

namespace Android.Media
{
    public class ImageReader : Java.Lang.Object { }

    public static class ThumbnailUtils
    {
        // Escala a imagem ate cobrir width x height e corta o centro.
        public static Android.Graphics.Bitmap ExtractThumbnail(Android.Graphics.Bitmap source, int width, int height)
        {
            var escala = Math.Max((double)width / source.Width, (double)height / source.Height);
            double largura = width / escala, altura = height / escala;
            return source.Amostra((source.Width - largura) / 2, (source.Height - altura) / 2, largura, altura, width, height);
        }
    }
}
