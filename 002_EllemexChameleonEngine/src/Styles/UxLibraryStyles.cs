/*
 * Binds at run time to an optional UX library assembly through reflection, looking up
 * parameterless methods that create a tool window and report dark mode. If the assembly, the type
 * or a method is missing, the stored method stays null. Callers then get the defaults: no window
 * and light mode.
 */
namespace Ellemex.Chameleon.Engine.Styles
{
    using System;
    using System.Windows;
    using System.Reflection;

    class UxLibraryStyles
    {
        public ResourceDictionary GlobalDictionary
        {
            // Always null, so Globals always takes its fallback dictionary.
            get { return null; }
        }
        public bool IsDarkMode
        {
            get
            {
                if (methodIsDarkMode != null)
                    return (bool)methodIsDarkMode.Invoke(null, null);
                else
                    return false;
            }
        }

        public Window GetWindow()
        {
            try
            {
                // Invoked with a null target, so the method must be static; a result that isn't a
                // Window also yields null.
                if (methodGetWindow != null)
                    return methodGetWindow.Invoke(null, null) as Window;
            }
            catch (TargetException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (TargetInvocationException)
            {
            }
            catch (TargetParameterCountException)
            {
            }
            catch (MethodAccessException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            return null;
        }

        MethodInfo methodGetWindow;
        MethodInfo methodIsDarkMode;

        public UxLibraryStyles()
        {
            System.Type type = null;
            try
            {
                var uxlibrary = Assembly.Load("Elterix.UXLibrary");
                if (uxlibrary == null)
                    return;

                type = uxlibrary.GetType("Ellemex.Framework.UXLibrary.Globals");
            }
            catch (System.ArgumentException)
            {
                return;
            }
            catch (System.IO.FileNotFoundException)
            {
                return;
            }
            catch (System.IO.FileLoadException)
            {
                return;
            }
            if (type == null)
                return;

            try
            {
                // Only zero-parameter overloads are looked up; an ambiguous match leaves the field
                // being looked up, and any after it, null.
                methodGetWindow = type.GetMethod("CreateToolWindow", System.Type.EmptyTypes);
                methodIsDarkMode = type.GetMethod("IsDarkMode", System.Type.EmptyTypes);
            }
            catch (AmbiguousMatchException)
            {
            }
        }
    }


}
