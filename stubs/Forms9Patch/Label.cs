// Stand-in for the Forms9Patch library (not served by NuGet here): a label showing HTML as plain text whose link raises ActionTagTapped when tapped.
using System;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Forms9Patch
{
    public class ActionTagEventArgs : EventArgs
    {
        public string Href { get; set; }
    }

    public class Label : Xamarin.Forms.Label
    {
        public static readonly BindableProperty HtmlTextProperty = BindableProperty.Create(
            nameof(HtmlText), typeof(string), typeof(Label), null,
            propertyChanged: (b, o, n) => ((Label)b).OnHtmlTextChanged((string)n));

        string href;

        public Label()
        {
            var tap = new TapGestureRecognizer();
            // A tap anywhere on the label reports the first href found in HtmlText, whereas the
            // Forms9Patch label reports only the link under the tapped text.
            tap.Tapped += (s, e) =>
            {
                if (href != null)
                    ActionTagTapped?.Invoke(this, new ActionTagEventArgs { Href = href });
            };
            GestureRecognizers.Add(tap);
        }

        public event EventHandler<ActionTagEventArgs> ActionTagTapped;

        public string HtmlText { get => (string)GetValue(HtmlTextProperty); set => SetValue(HtmlTextProperty, value); }

        void OnHtmlTextChanged(string html)
        {
            html ??= "";
            var match = Regex.Match(html, "href\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
            href = match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
            Text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
        }
    }
}
