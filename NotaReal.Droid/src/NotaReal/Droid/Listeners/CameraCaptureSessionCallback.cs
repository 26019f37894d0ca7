/*
 * Reacts to the camera capture session becoming ready by storing it on the owning MyCamera and
 * starting a repeating preview request with continuous autofocus. A failed configuration is only
 * written to the console.
 */
using System;
using Android.Hardware.Camera2;
using Java.Lang;

namespace NotaReal.Droid.Listeners
{
    public class CameraCaptureSessionCallback : CameraCaptureSession.StateCallback
    {
        readonly MyCamera owner;

        public CameraCaptureSessionCallback(MyCamera owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
            this.owner = owner;
        }

        public override void OnConfigureFailed(CameraCaptureSession session)
        {
            System.Console.WriteLine("failed");
        }

        public override void OnConfigured(CameraCaptureSession session)
        {
            // If the owner has no camera device, the session is neither stored nor used.
            if (null == owner.mCameraDevice)
            {
                return;
            }

            // When the session is ready, we start displaying the preview.
            owner.mCaptureSession = session;
            try
            {
                // Auto focus should be continuous for camera preview.
                owner.mPreviewRequestBuilder.Set(CaptureRequest.ControlAfMode, (int)ControlAutoFocus.ContinuousPicture);
                // The built request is stored on the owner before it is submitted as the repeating
                // preview request, with no capture callback, on the owner's background handler.
                owner.mPreviewRequest = owner.mPreviewRequestBuilder.Build();

                // Finally, we start displaying the camera preview.
                owner.mCaptureSession.SetRepeatingRequest(owner.mPreviewRequest,
                        null, owner.mBackgroundHandler);
                
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
            }
        }
    }
}
