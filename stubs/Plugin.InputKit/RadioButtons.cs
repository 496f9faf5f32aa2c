// Stand-in for the Plugin.InputKit library (not served by NuGet here): radio buttons and their group, composed of Xamarin.Forms labels.
using System.Linq;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class RadioButtonGroupView : StackLayout
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(RadioButtonGroupView), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RadioButtonGroupView)b).UpdateChecks());

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            UpdateChecks();
        }

        internal void Select(RadioButton button) =>
            SelectedIndex = Children.OfType<RadioButton>().ToList().IndexOf(button);

        void UpdateChecks()
        {
            var i = 0;
            foreach (var button in Children.OfType<RadioButton>())
                button.IsChecked = i++ == SelectedIndex;
        }
    }

    public class RadioButton : StackLayout
    {
        readonly Label circle = new Label { Text = "( )", VerticalOptions = LayoutOptions.Center };
        readonly Label label = new Label { VerticalOptions = LayoutOptions.Center };
        bool isChecked;

        public RadioButton()
        {
            Orientation = StackOrientation.Horizontal;
            Children.Add(circle);
            Children.Add(label);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => (Parent as RadioButtonGroupView)?.Select(this);
            GestureRecognizers.Add(tap);
        }

        public string Text { get => label.Text; set => label.Text = value; }

        public double TextFontSize
        {
            get => label.FontSize;
            set { label.FontSize = value; circle.FontSize = value; }
        }

        public Color TextColor { get => label.TextColor; set => label.TextColor = value; }

        public Color CircleColor { get => circle.TextColor; set => circle.TextColor = value; }

        /// <summary>
        /// Only stored here and changes nothing shown, whereas in Plugin.InputKit it colors the
        /// circle.
        /// </summary>
        public Color Color { get; set; }

        public bool IsChecked
        {
            get => isChecked;
            set { isChecked = value; circle.Text = value ? "(•)" : "( )"; }
        }
    }
}
