/*
 * Runs MyCamera.ProcessaImagem off the UI thread through an Android AsyncTask, then reports
 * completion through ImageResponse.ProcessFinished. The task always returns null, so its Exception
 * result is never filled, and OnPostExecute does nothing.
 */
using System;
using Android.Graphics;
using Android.OS;

namespace NotaReal.Droid.Listeners
{
    public interface ImageResponse
    {
        void ProcessFinished();
    }

    public class ImageTask : AsyncTask<Java.Lang.Void, Java.Lang.Void, System.Exception>
    {
        MyCamera camera;
        ImageResponse imageResponse;

        public ImageTask(MyCamera camera, ImageResponse imageResponse)
        {
            this.camera = camera;
            this.imageResponse = imageResponse;
        }

        protected override System.Exception RunInBackground(params Java.Lang.Void[] @params)
        {
            camera.ProcessaImagem();
            // ProcessFinished runs on the background thread, and only if ProcessaImagem returns
            // without throwing.
            imageResponse.ProcessFinished();
            return null;
        }

        protected override void OnPostExecute(System.Exception result)
        {
            
        }
    }
}
