/*
 * Supplies the shared resource dictionary and new styled windows, preferring what the external UX
 * library provides and otherwise falling back to a packaged style dictionary. Every window from
 * GetWindow also gets a light or dark color dictionary merged in, chosen by the library's
 * dark-mode flag.
 */
using System;
using System.Collections.Generic;

namespace Ellemex.Chameleon.Engine.Styles
{
    using System.Windows;

    class Globals
    {
        public ResourceDictionary Dictionary { get; private set; }

        public Globals()
        {
            styles = new UxLibraryStyles();
            // If GlobalDictionary is null, the packaged fallback is loaded; if that load also
            // fails, Dictionary stays null.
            Dictionary = styles.GlobalDictionary ?? GetFallbackDictionary();
        }

        private UxLibraryStyles styles;

        private ResourceDictionary GetFallbackDictionary()
        {
            try
            {
                if (Application.LoadComponent(new Uri("/Elterix.Chameleon.Sharp;component/Styles/FallbackStyles.xaml",
                        UriKind.Relative)) is ResourceDictionary fallback)
                    return fallback;
            }
            catch (UriFormatException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (Exception)
            {
            }
            return null;
        }

        public Window GetWindow()
        {
            var window = styles.GetWindow() ?? GetFallbackWindow();

            // Without the library, IsDarkMode is false, so the light colors are used.
            if (styles.IsDarkMode)
            {
                var uri = new Uri("/Elterix.Chameleon.Sharp;component/Styles/DarkColors.xaml", UriKind.Relative);
                window.Resources.MergedDictionaries.Add(Application.LoadComponent(uri) as ResourceDictionary);
            }
            else
            {
                var uri = new Uri("/Elterix.Chameleon.Sharp;component/Styles/LightColors.xaml", UriKind.Relative);
                window.Resources.MergedDictionaries.Add(Application.LoadComponent(uri) as ResourceDictionary);
            }

            return window;
        }

        private Window GetFallbackWindow()
        {
            var window = new Window();

            // With no dictionary available, the fallback window keeps default WPF styling.
            if (Dictionary != null) window.Resources.MergedDictionaries.Add(Dictionary);

            return window;
        }
    }
}
