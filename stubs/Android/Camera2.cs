// Stand-in for Android.Hardware.Camera2 and the phone's back camera (a device): its frames are the
// PPM files of the folder that NOTAREAL_CAMERA names, fed in a loop while a repeating request runs.
// No folder set: the phone has no camera to open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace Android.Hardware.Camera2
{
    public enum LensFacing { Front = 0, Back = 1 }

    public enum CameraTemplate { Preview = 1 }

    public enum ControlAutoFocus { ContinuousPicture = 4 }

    public enum CameraError { CameraInUse = 1 }

    public class CameraAccessException : Java.Lang.Exception
    {
        public CameraAccessException(string message) : base(message) { }
    }

    public class CameraCharacteristics : Java.Lang.Object
    {
        public class Key : Java.Lang.Object { }

        public static readonly Key LensFacing = new Key();

        /// <summary>
        /// Returns Back for every key and camera in this stub; Camera2 answers each key with its
        /// own value.
        /// </summary>
        public Java.Lang.Object Get(Key key) => new Java.Lang.Integer((int)Android.Hardware.Camera2.LensFacing.Back);
    }

    public class CameraManager : Java.Lang.Object
    {
        static string Pasta => Environment.GetEnvironmentVariable("NOTAREAL_CAMERA");

        public string[] GetCameraIdList() => Directory.Exists(Pasta) ? new[] { "0" } : new string[0];

        public CameraCharacteristics GetCameraCharacteristics(string cameraId) => new CameraCharacteristics();

        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler)
        {
            var camera = new CameraDevice(Pasta);
            Executa(handler, () => callback.OnOpened(camera));
        }

        internal static void Executa(Handler handler, Action acao) => (handler?.Looper ?? Looper.MainLooper).Post(acao);
    }

    public class CameraDevice : Java.Lang.Object
    {
        readonly string pasta;
        CameraCaptureSession sessao;

        internal CameraDevice(string pasta) { this.pasta = pasta; }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnOpened(CameraDevice camera);
            public abstract void OnDisconnected(CameraDevice camera);
            public abstract void OnError(CameraDevice camera, CameraError error);
        }

        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType) => new CaptureRequest.Builder();

        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
        {
            sessao = new CameraCaptureSession(pasta);
            CameraManager.Executa(handler, () => callback.OnConfigured(sessao));
        }

        public void Close() => sessao?.Close();
    }

    public class CaptureRequest : Java.Lang.Object
    {
        public class Key : Java.Lang.Object { }

        public static readonly Key ControlAfMode = new Key();

        internal List<Surface> Alvos;

        public class Builder : Java.Lang.Object
        {
            readonly List<Surface> alvos = new List<Surface>();

            public void AddTarget(Surface outputTarget) => alvos.Add(outputTarget);

            /// <summary>
            /// Ignores key and value here, so settings such as autofocus mode have no effect,
            /// unlike Camera2.
            /// </summary>
            public void Set(Key key, object value) { }

            public CaptureRequest Build() => new CaptureRequest { Alvos = new List<Surface>(alvos) };
        }
    }

    public class CameraCaptureSession : Java.Lang.Object
    {
        readonly string pasta;
        volatile bool fechada;

        internal CameraCaptureSession(string pasta) { this.pasta = pasta; }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);
            public abstract void OnConfigureFailed(CameraCaptureSession session);
        }

        public abstract class CaptureCallback : Java.Lang.Object { }

        public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            var quadros = Directory.GetFiles(pasta, "*.ppm").OrderBy(f => f).Select(Bitmap.LePpm).ToList();
            new Thread(() =>
            {
                for (int i = 0; !fechada && quadros.Count > 0; i++)
                {
                    foreach (var alvo in request.Alvos)
                        alvo.Textura.View.Recebe(quadros[i % quadros.Count]);
                    Thread.Sleep(50);
                }
            }) { IsBackground = true }.Start();
            // Always returns 1 and ignores listener and handler in this stub; Camera2 returns a
            // new sequence id per request and reports captures to the listener.
            return 1;
        }

        public void Close() => fechada = true;
    }
}
