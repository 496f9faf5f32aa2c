/*
 * Each bindable property keeps its value on the control. Only Text and FontSize have change
 * callbacks, and both act only on the single Label that is the content. A tap works on a snapshot
 * of ItemsSource and edits SelectedItems in place. A pick never touches Text, so whoever binds
 * Text must update it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace ElbeRel
{
    /// <summary>
    /// Shows the chosen items as Text; a tap lists ItemsSource, the chosen ones ticked, and picking
    /// an item adds it to SelectedItems or takes it out.
    /// </summary>
    public class MultiPickerView<T> : ContentView
    {
        const string Tick = "✓ ";

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<T>), typeof(MultiPickerView<T>));
        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(nameof(SelectedItems), typeof(ObservableCollection<T>), typeof(MultiPickerView<T>), defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(MultiPickerView<T>), propertyChanged: (b, o, n) => ((MultiPickerView<T>)b).ShowText());
        /// <summary>
        /// The callback runs only on a change, so while FontSize stays at its default of 14 the
        /// label keeps its own font size.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(MultiPickerView<T>), 14.0, propertyChanged: (b, o, n) => ((MultiPickerView<T>)b).label.FontSize = (double)n);

        readonly Label label = new Label { TextColor = Color.Black };

        public MultiPickerView()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += OnTapped;
            GestureRecognizers.Add(tap);
            Content = label;
            ShowText();
        }

        public IEnumerable<T> ItemsSource
        {
            get => (IEnumerable<T>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ObservableCollection<T> SelectedItems
        {
            get => (ObservableCollection<T>)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        void ShowText()
        {
            label.Text = string.IsNullOrEmpty(Text) ? "…" : Text;
        }

        async void OnTapped(object sender, System.EventArgs e)
        {
            var items = (ItemsSource ?? Enumerable.Empty<T>()).ToList();
            var page = Parent;
            // Climbs the parents to the first Page, which the action sheet needs; when the control
            // is detached or there is nothing to list, the tap does nothing.
            while (page != null && !(page is Page))
                page = page.Parent;
            if (items.Count == 0 || page == null)
                return;
            var selected = SelectedItems ?? new ObservableCollection<T>();
            // Buttons use each item's ToString: items A and B with B chosen give "A" and "✓ B".
            var buttons = items.Select(i => (selected.Contains(i) ? Tick : "") + i).ToArray();
            var answer = await ((Page)page).DisplayActionSheet(null, Resource.ok, null, buttons);
            // The ok button or a dismissal gives an answer that is no button, so index is -1 and
            // nothing changes; equal texts resolve to the first item.
            int index = System.Array.IndexOf(buttons, answer);
            if (index < 0)
                return;
            // Toggle: Remove succeeds for a chosen item, otherwise the item is appended.
            if (!selected.Remove(items[index]))
                selected.Add(items[index]);
            // Setting the same instance raises no property change, so a bound source learns of the
            // edit only from the collection's own events; only a newly made collection is pushed
            // through the binding.
            SelectedItems = selected;
        }
    }
}
