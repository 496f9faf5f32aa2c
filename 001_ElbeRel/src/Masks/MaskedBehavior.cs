/*
 * Reformats an Entry's text on each change while the behavior is attached: the new text is cut
 * down to its digits, poured into Mask, and written back only if it differs.
 */
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace ElbeRel.Masks
{
    /// <summary>
    /// Keeps an entry's digits in the shape of Mask, each X standing for one digit: with
    /// "(XXX) XXX-XX-XX", typing 9123456789 shows "(912) 345-67-89". Digits past the mask are
    /// dropped.
    /// </summary>
    public class MaskedBehavior : Behavior<Entry>
    {
        public string Mask { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = (Entry)sender;
            var masked = Apply(args.NewTextValue);
            // Writing Text raises TextChanged again; the second pass gives the same string, so
            // this check ends the loop.
            if (entry.Text != masked)
                entry.Text = masked;
        }

        string Apply(string text)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(Mask))
                return text;
            var digits = text.Where(char.IsDigit).ToArray();
            var result = new StringBuilder();
            int next = 0;
            foreach (var m in Mask)
            {
                // Stopping at the last digit keeps trailing literals out: "912" gives "(912", and
                // ") " appears only with the fourth digit.
                if (next == digits.Length)
                    break;
                result.Append(m == 'X' ? digits[next++] : m);
            }
            return result.ToString();
        }
    }
}
