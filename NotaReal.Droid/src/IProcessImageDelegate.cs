/*
 * Declares a callback for receiving a captured camera frame as a Bitmap.
 */
using Android.Graphics;

public interface IProcessImageDelegate
{
    void ProcessCapturedImage(Bitmap imageData);
}
