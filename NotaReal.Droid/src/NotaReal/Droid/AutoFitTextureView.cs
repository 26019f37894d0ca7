/*
 * Subclasses TextureView with just the context-and-attributes constructor, which hands both
 * arguments to the base.
 */
using Android.Content;
using Android.Util;
using Android.Views;

namespace NotaReal.Droid
{
    public class AutoFitTextureView : TextureView
    {
        public AutoFitTextureView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
