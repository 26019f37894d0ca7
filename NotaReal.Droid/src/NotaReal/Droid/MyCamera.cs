/*
 * Runs a Camera2 preview of the back camera on a TextureView and passes frames to an image
 * delegate. The expected order is CriaCamera, which finds the camera id, then the two setters,
 * then LigaCamera, which starts a background looper thread and attaches a surface listener. The
 * result of OpenCamera comes back through CameraStateCallback, which stores the device and builds
 * the preview session on that thread. ProcessaImagem hands the view's current bitmap to the
 * delegate, and DesligaCamera tears everything down.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Hardware.Camera2;
using Android.OS;
using Android.Views;
using NotaReal.Droid.Listeners;

namespace NotaReal.Droid
{
    public class MyCamera
    {
        readonly Activity activity;
        CameraManager manager;
        string mCameraId;
        AutoFitTextureView mTextureView;
        IProcessImageDelegate mDelegate;
        HandlerThread mBackgroundThread;

        public CameraDevice mCameraDevice;
        public CameraCaptureSession mCaptureSession;
        public CaptureRequest.Builder mPreviewRequestBuilder;
        public CaptureRequest mPreviewRequest;
        public Handler mBackgroundHandler;

        public MyCamera(Activity activity)
        {
            this.activity = activity;
        }

        // Escolhe a camera traseira; sem ela nao ha o que ligar.
        public void CriaCamera()
        {
            manager = (CameraManager)activity.GetSystemService(Context.CameraService);
            // Every id is checked, so with several back cameras the last one listed wins; ids
            // whose facing is null are skipped.
            foreach (var id in manager.GetCameraIdList())
            {
                var facing = (Java.Lang.Integer)manager.GetCameraCharacteristics(id).Get(CameraCharacteristics.LensFacing);
                if (facing != null && facing.IntValue() == (int)LensFacing.Back)
                    mCameraId = id;
            }
            if (mCameraId == null)
                throw new System.Exception("nenhuma câmera traseira");
        }

        public void SetImageProcessDelgate(IProcessImageDelegate processDelegate)
        {
            mDelegate = processDelegate;
        }

        public void SetTextureView(AutoFitTextureView textureView)
        {
            mTextureView = textureView;
        }

        // A camera abre quando a superficie da textura fica disponivel (SurfaceTextureListener).
        public void LigaCamera()
        {
            // The looper thread and handler come first because OpenCamera and CriaSessaoDePreview
            // post their callbacks to mBackgroundHandler.
            mBackgroundThread = new HandlerThread("CameraBackground");
            mBackgroundThread.Start();
            mBackgroundHandler = new Handler(mBackgroundThread.Looper);
            mTextureView.SurfaceTextureListener = new SurfaceTextureListener(this);
        }

        /// <summary>
        /// Needs CriaCamera for manager and mCameraId, and LigaCamera for the handler; the device
        /// arrives later in CameraStateCallback.OnOpened.
        /// </summary>
        public void OpenCamera(int width, int height)
        {
            manager.OpenCamera(mCameraId, new CameraStateCallback(this), mBackgroundHandler);
        }

        private void CriaSessaoDePreview()
        {
            // One Surface over the view's texture is both the request target and the session's
            // sole output, as Camera2 requires a request's targets to be outputs of the session.
            var surface = new Surface(mTextureView.SurfaceTexture);
            mPreviewRequestBuilder = mCameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
            mPreviewRequestBuilder.AddTarget(surface);
            mCameraDevice.CreateCaptureSession(new List<Surface> { surface }, new CameraCaptureSessionCallback(this), mBackgroundHandler);
        }

        public void ProcessaImagem()
        {
            // With no frame yet the bitmap is null and the delegate is not called; mDelegate must
            // already be set.
            var bitmap = mTextureView.Bitmap;
            if (bitmap != null)
                mDelegate.ProcessCapturedImage(bitmap);
        }

        public void DesligaCamera()
        {
            // Closes the session, then the device, then the thread; the null checks and resets let
            // this run twice, or before anything was opened.
            mCaptureSession?.Close();
            mCaptureSession = null;
            mCameraDevice?.Close();
            mCameraDevice = null;
            mBackgroundThread?.QuitSafely();
            mBackgroundThread = null;
            mBackgroundHandler = null;
        }

        private class CameraStateCallback : CameraDevice.StateCallback
        {
            readonly MyCamera owner;

            public CameraStateCallback(MyCamera owner)
            {
                this.owner = owner;
            }

            public override void OnOpened(CameraDevice camera)
            {
                // Stored before CriaSessaoDePreview runs, because that method reads mCameraDevice.
                owner.mCameraDevice = camera;
                owner.CriaSessaoDePreview();
            }

            public override void OnDisconnected(CameraDevice camera)
            {
                // On disconnect, as on error, the device is closed and forgotten and no session is
                // created.
                camera.Close();
                owner.mCameraDevice = null;
            }

            public override void OnError(CameraDevice camera, CameraError error)
            {
                camera.Close();
                owner.mCameraDevice = null;
            }
        }
    }
}
