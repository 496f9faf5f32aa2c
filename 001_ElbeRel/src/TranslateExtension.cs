using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElbeRel
{
    /// <summary>
    /// {resources:Translate key} gives the Resource string of that key.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Text == null ? "" : Resource.ResourceManager.GetString(Text, Resource.Culture);
        }
    }
}
