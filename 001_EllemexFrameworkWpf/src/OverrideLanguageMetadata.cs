/*
 * When constructed, it overrides the metadata of FrameworkElement.LanguageProperty with a coerce
 * callback. That callback replaces any language value with the XmlLanguage of the current UI
 * culture, so elements follow the application's culture instead of their own Language setting.
 */
using System.Windows.Markup;
using System.Windows;

namespace Ellemex.Framework.Wpf
{
	internal class OverrideLanguageMetadata
	{
		#region Construction
		
		/// <summary>
		/// WPF accepts only one metadata override of a property per type, so constructing a second
		/// instance in the same process throws.
		/// </summary>
		public OverrideLanguageMetadata()
		{ 
			Attach(); 
		}

		#endregion

		#region Private Methods

		private void Attach()
		{
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
					new FrameworkPropertyMetadata(new PropertyChangedCallback(
						delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
						{
							
						}), XmlLanguageCoerceValue));
		}

		private void Detach()
		{
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
					new FrameworkPropertyMetadata(new PropertyChangedCallback(
						delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
						{
						})));
		}

		/// <summary>
		/// Localize the controls language using current localizer.
		/// </summary>
		/// <param name="o">The control which prepares to coerce its language</param>
		/// <param name="param">Language object</param>
		private object XmlLanguageCoerceValue(DependencyObject o, object param)
		{
			// The requested value in param is ignored. The tag comes from
			// EllemexApplicationEssential.Current, so that instance must exist whenever WPF
			// coerces a language.
			return XmlLanguage.GetLanguage(EllemexApplicationEssential.Current.UICulture.IetfLanguageTag);
		}

		#endregion
	}
}
