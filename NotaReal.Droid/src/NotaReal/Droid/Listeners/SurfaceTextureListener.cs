/*
 * Opens the camera once the preview TextureView's surface exists, and on each new frame starts an
 * ImageTask unless one is still running. The public processing flag is the shared gate: it is set
 * here in the frame callback and cleared by the nested TextureImageResponse on the task's
 * background thread, so frames that arrive while a task runs are skipped.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace NotaReal.Droid.Listeners
{
    public class SurfaceTextureListener : Java.Lang.Object, TextureView.ISurfaceTextureListener
    {
        readonly MyCamera camera;

        private class TextureImageResponse : ImageResponse
        {
            SurfaceTextureListener textureListener;

            public TextureImageResponse(SurfaceTextureListener textureListener)
            {
                this.textureListener = textureListener;
            }

            public void ProcessFinished()
            {
                textureListener.processing = false;
            }
        }

        public bool processing;

        public SurfaceTextureListener(MyCamera camera)
        {
            if (camera == null)
                throw new ArgumentNullException("camera");
            this.camera = camera;
        }

        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            camera.OpenCamera(width, height);
        }

        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            // Returning true tells the TextureView that it may release the SurfaceTexture now.
            return true;
        }

        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
        }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
            if (processing)
            {
                return;
            }
            processing = true;
            new ImageTask(camera, new TextureImageResponse(this)).Execute();
        }
    }
}
