// Stand-in for the dotMorten.Xamarin.Forms.AutoSuggestBox library (not served by NuGet here): an Entry to type in and a Picker listing the suggestions.
using System.Collections;
using Xamarin.Forms;

namespace dotMorten.Xamarin.Forms
{
    public delegate void TypedEventHandler<TSender, TArgs>(TSender sender, TArgs args);

    public enum AutoSuggestionBoxTextChangeReason { UserInput, ProgrammaticChange, SuggestionChosen }

    public class AutoSuggestBoxTextChangedEventArgs
    {
        public AutoSuggestionBoxTextChangeReason Reason { get; set; }
    }

    public class AutoSuggestBoxQuerySubmittedEventArgs
    {
        public string QueryText { get; set; }
        public object ChosenSuggestion { get; set; }
    }

    public class AutoSuggestBox : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(AutoSuggestBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((AutoSuggestBox)b).OnTextPropertyChanged());

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(AutoSuggestBox), Color.Default,
            propertyChanged: (b, o, n) => ((AutoSuggestBox)b).entry.TextColor = (Color)n);

        public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create(
            nameof(PlaceholderText), typeof(string), typeof(AutoSuggestBox), null,
            propertyChanged: (b, o, n) => ((AutoSuggestBox)b).entry.Placeholder = (string)n);

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IList), typeof(AutoSuggestBox), null,
            propertyChanged: (b, o, n) => ((AutoSuggestBox)b).OnItemsSourceChanged((IList)n));

        /// <summary>
        /// Only stored in this stub: the Picker shows whenever ItemsSource has items, while in the
        /// real control this property opens and closes the suggestion list.
        /// </summary>
        public static readonly BindableProperty IsSuggestionListOpenProperty = BindableProperty.Create(
            nameof(IsSuggestionListOpen), typeof(bool), typeof(AutoSuggestBox), false);

        readonly Entry entry = new Entry();
        readonly Picker picker = new Picker { IsVisible = false };
        AutoSuggestionBoxTextChangeReason reason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange;
        bool settingEntry;   // Entry.Text is being set from Text
        bool ignorePicker;   // the Picker's selection is being changed by this box

        public AutoSuggestBox()
        {
            entry.TextChanged += OnEntryTextChanged;
            entry.Completed += (s, e) =>
                QuerySubmitted?.Invoke(this, new AutoSuggestBoxQuerySubmittedEventArgs { QueryText = Text });
            picker.SelectedIndexChanged += OnPickerSelected;
            entry.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));
            picker.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));
            Content = new StackLayout { Spacing = 0, Children = { entry, picker } };
        }

        public event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxTextChangedEventArgs> TextChanged;
        public event TypedEventHandler<AutoSuggestBox, AutoSuggestBoxQuerySubmittedEventArgs> QuerySubmitted;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string PlaceholderText { get => (string)GetValue(PlaceholderTextProperty); set => SetValue(PlaceholderTextProperty, value); }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public bool IsSuggestionListOpen { get => (bool)GetValue(IsSuggestionListOpenProperty); set => SetValue(IsSuggestionListOpenProperty, value); }

        void SetText(string value, AutoSuggestionBoxTextChangeReason why)
        {
            reason = why;
            Text = value;
            reason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange;
        }

        void OnTextPropertyChanged()
        {
            var why = reason;
            reason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange;
            if (entry.Text != Text)
            {
                settingEntry = true;
                entry.Text = Text;
                settingEntry = false;
            }
            TextChanged?.Invoke(this, new AutoSuggestBoxTextChangedEventArgs { Reason = why });
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!settingEntry)
                SetText(e.NewTextValue, AutoSuggestionBoxTextChangeReason.UserInput);
        }

        void OnItemsSourceChanged(IList items)
        {
            var was = ignorePicker;
            ignorePicker = true;
            picker.SelectedIndex = -1;
            picker.ItemsSource = items;
            picker.IsVisible = items != null && items.Count > 0;
            ignorePicker = was;
        }

        void OnPickerSelected(object sender, System.EventArgs e)
        {
            if (ignorePicker || picker.SelectedIndex < 0)
                return;
            var item = picker.SelectedItem;
            // Suggestion text is always ToString here; the real control can take it from
            // TextMemberPath instead.
            var text = item?.ToString();
            ignorePicker = true;
            if (Text == text)
                TextChanged?.Invoke(this, new AutoSuggestBoxTextChangedEventArgs { Reason = AutoSuggestionBoxTextChangeReason.SuggestionChosen });
            else
                SetText(text, AutoSuggestionBoxTextChangeReason.SuggestionChosen);
            // Picking a suggestion only raises TextChanged and QuerySubmitted here; the real
            // control also raises its SuggestionChosen event.
            QuerySubmitted?.Invoke(this, new AutoSuggestBoxQuerySubmittedEventArgs { QueryText = text, ChosenSuggestion = item });
            picker.SelectedIndex = -1;
            ignorePicker = false;
        }
    }
}
