using ElbeRel.Containers;
using ElbeRel.Views.Session;
using Xamarin.Forms;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace ElbeRel
{
    public partial class App : Application
    {
        public App()
        {
            // Loads the XAML-declared application resources, so it must run before any page is
            // built.
            InitializeComponent();
            // The login page is wrapped in a navigation page so later pages can be pushed onto a
            // stack that shares this coloured bar.
            var navigationPage = new NavigationPage(new LoginPage()) { BarBackgroundColor = AppContainer.AccentColor, BarTextColor = Color.White };

            this.MainPage = navigationPage;
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
