/*
 * Supplies three WPF controls that recompute what they show whenever one of their dependency
 * properties changes. NullFallback keeps the content it was given in a field and swaps Content
 * between that and FallbackContent, with a flag so its own swap is not taken as new content.
 * LocalizedDynamicString looks its key up among resources, and NamedFormatHelper fills a bracketed
 * template from one value through TryNamedFormat.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Ellemex.Framework.Foundation;

namespace Ellemex.Framework.UXLibrary.Helper
{
    /// <summary>
    /// Shows its content, with Value as the content's data context, or FallbackContent while Value is null.
    /// </summary>
    public class NullFallback : ContentControl
    {
        /// <summary>
        /// Each change of Value or FallbackContent reruns Update, so the shown content always
        /// follows the latest pair.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(NullFallback), new PropertyMetadata(null, (d, e) => ((NullFallback)d).Update()));

        public static readonly DependencyProperty FallbackContentProperty = DependencyProperty.Register(
            "FallbackContent", typeof(object), typeof(NullFallback), new PropertyMetadata(null, (d, e) => ((NullFallback)d).Update()));

        /// <summary>
        /// The content as set from outside, kept apart from Content, which may be showing the
        /// fallback.
        /// </summary>
        private object content;
        /// <summary>
        /// True only while Update assigns Content itself.
        /// </summary>
        private bool switching;

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public object FallbackContent
        {
            get { return GetValue(FallbackContentProperty); }
            set { SetValue(FallbackContentProperty, value); }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // Without this guard Update's own assignment would arrive here, and with Value null
            // the fallback would replace the stored content for good.
            if (switching) return;
            content = newContent;
            Update();
        }

        private void Update()
        {
            // The DataContext is set before the swap, so the content sees Value, or null, whenever
            // it is shown.
            FrameworkElement element = content as FrameworkElement;
            if (element != null) element.DataContext = Value;
            switching = true;
            // Value null shows FallbackContent, which may itself be null; any other Value shows
            // the stored content.
            Content = Value == null ? FallbackContent : content;
            switching = false;
        }
    }

    /// <summary>
    /// Shows the string resource whose key String names; a String that is no key is shown as it is.
    /// </summary>
    public class LocalizedDynamicString : TextBlock
    {
        public static readonly DependencyProperty StringProperty = DependencyProperty.Register(
            "String", typeof(string), typeof(LocalizedDynamicString), new PropertyMetadata(null, (d, e) => ((LocalizedDynamicString)d).Resolve()));

        public LocalizedDynamicString()
        {
            // Resolves again once the element is in its tree, where TryFindResource can reach its
            // ancestors' resources.
            Loaded += (s, e) => Resolve();
        }

        public string String
        {
            get { return (string)GetValue(StringProperty); }
            set { SetValue(StringProperty, value); }
        }

        private void Resolve()
        {
            // A missing key or a resource that is not a string gives null from the cast, so String
            // itself is shown; a null String clears Text.
            Text = String == null ? null : TryFindResource(String) as string ?? String;
        }
    }

    /// <summary>
    /// Shows templateString with each [KEY] filled with the Placeholders value, or "-" without one.
    /// </summary>
    public class NamedFormatHelper : TextBlock
    {
        public static readonly DependencyProperty templateStringProperty = DependencyProperty.Register(
            "templateString", typeof(string), typeof(NamedFormatHelper), new PropertyMetadata(null, (d, e) => ((NamedFormatHelper)d).Format()));

        public static readonly DependencyProperty PlaceholdersProperty = DependencyProperty.Register(
            "Placeholders", typeof(string), typeof(NamedFormatHelper), new PropertyMetadata(null, (d, e) => ((NamedFormatHelper)d).Format()));

        public string templateString
        {
            get { return (string)GetValue(templateStringProperty); }
            set { SetValue(templateStringProperty, value); }
        }

        public string Placeholders
        {
            get { return (string)GetValue(PlaceholdersProperty); }
            set { SetValue(PlaceholdersProperty, value); }
        }

        private void Format()
        {
            // A Placeholders value of "-" counts as missing, like null.
            if (templateString == null || Placeholders == null || Placeholders == "-")
            {
                Text = "-";
                return;
            }
            var values = new Dictionary<string, string>();
            // Captures the text between each pair of brackets and maps it to the same Placeholders
            // value: "[SIZE_IN_MB] MB" with "700" gives the map SIZE_IN_MB to "700"; the indexer
            // lets repeated keys overwrite without throwing.
            foreach (Match key in Regex.Matches(templateString, @"\[([^\]]*)\]"))
                values[key.Groups[1].Value] = Placeholders;
            // A null result from TryNamedFormat also shows "-".
            Text = templateString.TryNamedFormat(values) ?? "-";
        }
    }
}
