// Stand-in for the Xamarin.CustomControls.AccordionView library (not served by NuGet here): items with a header button that open and close their content.
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CustomControls
{
    public class AccordionView : StackLayout
    {
        public bool KeepOnlyOneItemOpen { get; set; }

        internal void ItemOpened(AccordionItemView opened)
        {
            if (!KeepOnlyOneItemOpen)
                return;
            foreach (var item in Children.OfType<AccordionItemView>().Where(i => i != opened))
                item.SetOpen(false);
        }
    }

    public class AccordionItemView : StackLayout
    {
        readonly Button header = new Button();
        readonly ContentView body = new ContentView { IsVisible = false };
        bool isOpen;
        Color activeBorderColor = Color.Default, borderColor = Color.Default;
        Color activeTextColor = Color.Default, textColor = Color.Default;
        Color buttonBackgroundColor = Color.Default, buttonActiveBackgroundColor = Color.Default;

        public AccordionItemView()
        {
            Spacing = 0;
            header.Clicked += (s, e) => SetOpen(!isOpen);
            Children.Add(header);
            Children.Add(body);
        }

        public string Text { get => header.Text; set => header.Text = value; }
        public double FontSize { get => header.FontSize; set => header.FontSize = value; }
        public Color ActiveBorderColor { get => activeBorderColor; set { activeBorderColor = value; ApplyColors(); } }
        public Color BorderColor { get => borderColor; set { borderColor = value; ApplyColors(); } }
        public Color ActiveTextColor { get => activeTextColor; set { activeTextColor = value; ApplyColors(); } }
        public Color TextColor { get => textColor; set { textColor = value; ApplyColors(); } }
        public Color ButtonBackgroundColor { get => buttonBackgroundColor; set { buttonBackgroundColor = value; ApplyColors(); } }
        public Color ButtonActiveBackgroundColor { get => buttonActiveBackgroundColor; set { buttonActiveBackgroundColor = value; ApplyColors(); } }
        /// <summary>
        /// TextPosition, RightImage and RotateImages are only stored in this stub and change
        /// nothing on screen, whereas the real control uses them to place the header text and
        /// image.
        /// </summary>
        public TextAlignment TextPosition { get; set; }
        public string RightImage { get; set; }
        public bool RotateImages { get; set; }
        public View ItemContent { get => body.Content; set => body.Content = value; }

        internal void SetOpen(bool open)
        {
            isOpen = open;
            body.IsVisible = open;
            ApplyColors();
            if (open)
                (Parent as AccordionView)?.ItemOpened(this);
        }

        void ApplyColors()
        {
            header.BorderColor = isOpen ? activeBorderColor : borderColor;
            header.TextColor = isOpen ? activeTextColor : textColor;
            header.BackgroundColor = isOpen ? buttonActiveBackgroundColor : buttonBackgroundColor;
        }
    }
}
