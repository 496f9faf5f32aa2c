using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PatientDerm
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoctorsPage : ContentPage
    {
    }
}
