/*
 * Displays one photo in a page whose image source is supplied by the caller when it is created.
 */
using ElbeRel.PinchGesture;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel.ReceptionViews
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoAnalisisPage : ContentPage
    {
        public PhotoAnalisisPage(ImageSource filePath)
        {
            InitializeComponent();

            // Runs after InitializeComponent, which creates the Photo element from the XAML.
            Photo.Source = filePath;
        }
    }
}
