/*
 * Classifies a camera bitmap with a TensorFlow Lite model from the app assets, and returns a label
 * only after it has been seen with high confidence over several frames. The model buffer and the
 * label list are static and load once. Each Classify call builds and closes its own Interpreter.
 * Classify cuts the image at several zoom levels, turns each crop into a normalized float buffer
 * through GetPhotoAsByteBuffer and runs the model on it. Confident hits that are not background
 * add votes to a per-instance map that persists between calls, so the same instance must be reused
 * across frames for votes to add up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Xamarin.TensorFlow.Lite;
using TFLite = Xamarin.TensorFlow.Lite;
using System.IO;
using Android.Graphics;
using Java.Nio.Channels;
using Java.Nio;
using Java.IO;
using Java.Lang;
using Android.Graphics.Drawables;
using NotaReal.Droid.Models;
using Android.Runtime;

namespace NotaReal.Droid
{
    public class TensorflowClassifier
    {
        /// <summary>
        /// Number of votes a label needs in resultMap before Classify returns it.
        /// </summary>
        private const int MIN_VEZES_RECONHECIDA = 3;
        /// <summary>
        /// Vote counts per recognized label, kept across Classify calls and cleared only when a
        /// label wins.
        /// </summary>
        private Dictionary<string, int> resultMap = new Dictionary<string, int>();

        public const int FloatSize = 4;
        public const int PixelSize = 3;

        /// <summary>
        /// Loaded once at type initialization; each Classify call creates an Interpreter over this
        /// same read-only buffer.
        /// </summary>
        static MappedByteBuffer mappedByteBuffer = GetModelAsMappedByteBuffer();

        static List<string> labels = GetLabels();

        public string Classify(Bitmap bitmap)
        {
            Interpreter tflite = new Interpreter(mappedByteBuffer);

            var inputTensor = tflite.GetInputTensor(0);
            // Input dimensions 1 and 2 are taken as width and height and passed to
            // GetPhotoAsByteBuffer as the target size.
            var shape = inputTensor.Shape();
            var width = shape[1];
            var height = shape[2];

            // One row with one probability slot per label; Run writes into it through the Java
            // wrapper below, and the values are read back with ToArray after each run.
            float[][] labelProb = new float[1][]{
              new float[labels.Count]
            };

            var output = Java.Lang.Object.FromArray(labelProb);

            var original = bitmap;
            // Images taller than 1080 pixels are first center-cropped, e.g. 1920 wide by 1440 high
            // becomes 1745x1028, before the zoom crops are built.
            if (bitmap.Height > 1080)
            {
              bitmap = Android.Media.ThumbnailUtils.ExtractThumbnail(bitmap, (int)(bitmap.Width / 1.1), (int)(bitmap.Height / 1.4));
            }

            // Crops are produced lazily, so an early return skips building the remaining ones.
            foreach (var croppedBitmap in buildCroppedBitmaps(bitmap))
            {
              var byteBuffer = GetPhotoAsByteBuffer(croppedBitmap, width, height);
              croppedBitmap.Recycle();

              tflite.Run(byteBuffer, output);

              float[][] result = output.ToArray<float[]>();

              List<Classification> predictions = new List<Classification>();

              for (int i = 0; i < labels.Count; i++)
              {
                  var label = labels[i];
                  predictions.Add(new Classification(label, result[0][i]));
              }

              var sortedList = predictions.OrderByDescending(x => x.Probability);
              var best = sortedList.First();

              byteBuffer.Dispose();
              // Only predictions at or above 0.99 count as votes; weaker frames leave resultMap
              // untouched.
              if (best.Probability >= 0.99)
              {
                // Keeps the text after the first space; with no space, IndexOf gives -1 and the
                // whole label is kept.
                var reconhecida = best.TagName.Substring(best.TagName.IndexOf(' ') + 1);
                if (!reconhecida.Equals("background"))
                {
                  // Example: A seen in three confident frames in a row counts 1, 2, 3 and is
                  // returned; A, A, then B leaves A at 1 and B at 1, since every entry loses one
                  // before the current label's count is written.
                  int vezes = 1;
                  if (resultMap.ContainsKey(reconhecida)) {
                    resultMap.TryGetValue(reconhecida, out vezes);
                    vezes = vezes + 1;
                  }

                  // Iterates over a copy because the loop assigns into resultMap.
                  foreach (KeyValuePair<string, int> entry in new List<KeyValuePair<string, int>>(resultMap))
                  {
                    resultMap[entry.Key] = entry.Value > 0 ? entry.Value - 1 : entry.Value;
                  }

                  resultMap[reconhecida] = vezes;

                  if (vezes >= MIN_VEZES_RECONHECIDA)
                  {
                    // The Interpreter and any thumbnail made here are released on both exits,
                    // while the caller's own bitmap is left to the caller.
                    resultMap.Clear();
                    tflite.Close();
                    if (bitmap != original) bitmap.Recycle();
                    return reconhecida;
                  }
                }
              }
            }

            tflite.Close();
            if (bitmap != original) bitmap.Recycle();
            return null;
        }

        private IEnumerable<Bitmap> buildCroppedBitmaps(Bitmap bitmap) {
            // Yields centered crops that shrink as the divisor rises from 1.1 in steps of 0.1
            // while below 1.6; a divisor of 1.5 keeps two thirds of each side.
            for (double size = 1.1; size < 1.6; size += 0.1) {
                yield return Android.Media.ThumbnailUtils.ExtractThumbnail(
                  bitmap, (int)(bitmap.Width / size), (int)(bitmap.Height / size)
                );
            }
        }

        private static List<string> GetLabels()
        {
          StreamReader reader =
             new StreamReader(Android.App.Application.Context.Assets.Open("model/labels.txt"));

          // One label per line, with blank lines and surrounding whitespace, including carriage
          // returns, dropped; output index i is paired with labels[i], so line order must match
          // the model's output order.
          var labelsList =
             reader.ReadToEnd().Split('\n')
             .Select(s => s.Trim())
             .Where(s => !string.IsNullOrEmpty(s))
             .ToList();

          reader.Close();

          return labelsList;
        }

        //ler modelo tflite como arquivo binario
        private static MappedByteBuffer GetModelAsMappedByteBuffer()
        {
            // Maps the asset region read-only; the mapping stays usable after the stream is closed
            // below.
            var assetDescriptor = Android.App.Application.Context.Assets.OpenFd("model/model_unquant.tflite");
            var inputStream = new FileInputStream(assetDescriptor.FileDescriptor);
            var mappedByteBuffer = inputStream.Channel.Map(
               FileChannel.MapMode.ReadOnly,
               assetDescriptor.StartOffset,
               assetDescriptor.DeclaredLength);
            inputStream.Close();
            return mappedByteBuffer;
        }

        //tratamento do bitmap para ser lido pela rede neural
        private ByteBuffer GetPhotoAsByteBuffer(Bitmap bitmap, int width, int height)
        {
            // Four bytes per float and three floats per pixel; e.g. a 224x224 input gives 602,112
            // bytes.
            int size = FloatSize * height * width * PixelSize;

            // Center-crops a square two thirds of the shorter side, then scales it to the model
            // size; both intermediate bitmaps are recycled once their pixels are read.
            int dim = getSquareCropDimensionForBitmap(bitmap);
            bitmap = Android.Media.ThumbnailUtils.ExtractThumbnail(
                bitmap, (int)(dim / 1.5), (int)(dim / 1.5)
            );

            var cropped = Bitmap.CreateScaledBitmap(bitmap, width, height, true);
            byte[] bytes = new byte[size];
            var intValues = new int[width * height];

            cropped.GetPixels(intValues, 0, cropped.Width, 0, 0, cropped.Width, cropped.Height);
            cropped.Recycle();
            bitmap.Recycle();

            int i = 0;

            for (int y = 0; y < width; y++)
            {
                for (int x = 0; x < height; x++)
                {
                    // Pixels are ARGB ints; red, green and blue each become c/127 - 1, so 0 maps
                    // to -1 and 255 to about 1.008, written in R, G, B order.
                    int val = intValues[i++];
                    System.Array.Copy(BitConverter.GetBytes(((val >> 16) & 0xFF) / 127f-1f), 0, bytes, ((y * width + x) * PixelSize * FloatSize + 0), FloatSize);
                    System.Array.Copy(BitConverter.GetBytes(((val >> 8) & 0xFF) / 127f-1f), 0, bytes, ((y * width + x) * PixelSize * FloatSize + FloatSize), FloatSize);
                    System.Array.Copy(BitConverter.GetBytes((val & 0xFF) / 127f-1f), 0, bytes, ((y * width + x) * PixelSize * FloatSize + 2 * FloatSize), FloatSize);
                }
            }

            return ByteBuffer.Wrap(bytes);
        }

        public int getSquareCropDimensionForBitmap(Bitmap bitmap)
        {
            // The shorter side is the edge of the largest centered square.
            return System.Math.Min(bitmap.Width, bitmap.Height);
        }
    }
}
