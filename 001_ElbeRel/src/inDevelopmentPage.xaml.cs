/*
 * Code-behind for a content page whose only logic is loading its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class inDevelopmentPage : ContentPage
    {
        public inDevelopmentPage()
        {
            InitializeComponent();
        }
    }
}
