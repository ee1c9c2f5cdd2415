/*
 * XAML markup extension that looks up the Text key in the app's resource file for the culture set
 * on AppResources. If the lookup fails, it falls back to Default and then to the key. The resource
 * manager is created lazily once and shared by all instances.
 */
using MitaNex.Mobile.Resources.Translations;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace MitaNex.Mobile.Helpers
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private const string ResourceId = "MitaNex.Mobile.Resources.Translations.AppResources";

        private static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(
             () => new ResourceManager(ResourceId,
            typeof(TranslateExtension).GetTypeInfo().Assembly));
        public string Text { get; set; }

        public string Default { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing key gives an empty string without any lookup.
            if (Text == null)
                return "";

            CultureInfo cultureInfo = AppResources.Culture;
            string translation = resmgr.Value.GetString(Text, cultureInfo);
            if (translation == null)
            {
                translation = Default ?? Text; // returns the key, which GETS DISPLAYED TO THE USER
            }
            return translation;
        }
    }
}
