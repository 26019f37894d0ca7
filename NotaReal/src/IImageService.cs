/*
 * Turns an image name into a path; the Android version strips any @-suffix.
 */
namespace NotaReal
{
    public interface IImageService
    {
        string GetImagePath(string name);
    }
}
