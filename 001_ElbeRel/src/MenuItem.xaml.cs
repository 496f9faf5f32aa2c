using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel
{
    /// <summary>
    /// This class will only display a menu item, nothing more
    /// This class will be compose by:
    /// 1. Icon
    /// 2. Text
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuItem : ViewCell
    {
        /// <summary>
        /// Built from the XAML partial class; ItemImage and ItemLabel exist only after
        /// InitializeComponent runs.
        /// </summary>
        public MenuItem()
        {
            // Must run first, so the named XAML elements exist before any code touches them.
            InitializeComponent();
        }
    }
}
