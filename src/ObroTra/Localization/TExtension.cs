/*
 * Lets XAML write {T SomeKey} and get the translated text for that key, looked up once through
 * Localizer.Translate when the element is loaded.
 */
using System;
using System.Windows.Markup;
using ObroTra.Localization;

namespace ObroTra.Localization
{
    /// <summary>
    /// A key in curly braces, so a window never carries its words around. Windows that were drawn when the chosen
    /// language was changed are not touched; that takes a restart, which is the same as the rest of the program.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class TExtension : MarkupExtension
    {
        public TExtension()
        {
        }

        public TExtension(string key)
        {
            Key = key;
        }

        /// <summary>
        /// ConstructorArgument lets XAML give the key by position and lets the XAML writer write it
        /// back the same way.
        /// </summary>
        [ConstructorArgument("key")]
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Localizer.Translate(Key);
        }
    }
}
