using NotaReal.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(ImageService))]
namespace NotaReal.Droid
{
    public class ImageService : IImageService
    {
        // No Android as imagens sao drawables: o sufixo de densidade do iOS (@2x) nao entra no nome.
        public string GetImagePath(string name)
        {
            return name.Split('@')[0] + ".png";
        }
    }
}
