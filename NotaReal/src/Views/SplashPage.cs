/*
 * Each time the page appears, it pushes a new WarningPage onto the navigation stack.
 */
using Xamarin.Forms;

namespace NotaReal.Views
{
    public class SplashPage : ContentPage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Navigation.PushAsync(new WarningPage());
        }
    }
}
