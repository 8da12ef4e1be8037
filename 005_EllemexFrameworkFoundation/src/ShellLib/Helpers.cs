/*
 * These wrappers over Windows shell COM calls obtain the shell allocator and the desktop folder.
 * They also turn file-system paths into the names Explorer displays. GetLocalizedFolderPath walks
 * a path from leaf to root and asks GetLocalizedFolderName for each component. That method builds
 * an item ID list from the path and hands it to GetDisplayNameFromPidl, which binds to the parent
 * shell folder and reads the display name. The ID list and parent folder used for a lookup are
 * released in finally blocks.
 */
using Ellemex.Framework.Toolkit;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Ellemex.Framework.Foundation.ShellLib
{
    public class Helpers
    {
        public static IMalloc GetMalloc()
        {
            ShellApi.SHGetMalloc(out IntPtr ptr);
            return (IMalloc)Marshal.GetTypedObjectForIUnknown(ptr, GetMallocType());
        }

        public static IShellFolder GetDesktopFolder()
        {
            ShellApi.SHGetDesktopFolder(out IntPtr ptr);
            return GetShellFolder(ptr);
        }

        internal static IShellFolder GetShellFolder(IntPtr ptrShellFolder)
        {
            return (IShellFolder)Marshal.GetTypedObjectForIUnknown(ptrShellFolder, GetShellFolderType());
        }

        internal static Type GetShellFolderType()
        {
            // Type.GetType with a name that carries no assembly searches only the calling assembly
            // and the core library, so these interfaces must stay in this assembly under this
            // exact namespace or null is returned.
            return Type.GetType("Ellemex.Framework.Foundation.ShellLib.IShellFolder");
        }

        internal static Type GetMallocType()
        {
            return Type.GetType("Ellemex.Framework.Foundation.ShellLib.IMalloc");
        }

        internal static Type GetFolderFilterType()
        {
            return Type.GetType("Ellemex.Framework.Foundation.ShellLib.IFolderFilter");
        }

        internal static Type GetFolderFilterSiteType()
        {
            return Type.GetType("Ellemex.Framework.Foundation.ShellLib.IFolderFilterSite");
        }

        public static string GetLocalizedFolderName(string folderPath)
        {
            IntPtr idl = IntPtr.Zero;
            // The last path segment is used as the fallback when no ID list can be created for the
            // path.
            string name = Path.GetFileName(folderPath);

            try
            {
                idl = NativeMethods.ILCreateFromPath(folderPath);
                if (idl != IntPtr.Zero)
                    name = GetDisplayNameFromPidl(idl);
            }
            catch (InvalidOperationException e)
            {
                // Only InvalidOperationException is wrapped; other exceptions from the lookup
                // propagate unchanged.
                throw new FrameworkException("Could not get the LocalizedFolderName", e);
            }
            finally
            {
                // The ID list from ILCreateFromPath is freed here even when the lookup throws.
                if (idl != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(idl);
            }

            return name;
        }

        public static string GetLocalizedFolderPath(string folderPath)
        {
            DirectoryInfo info = new DirectoryInfo(folderPath);
            StringBuilder folderBuilder = new StringBuilder(info.Root.FullName);

            List<string> components = new List<string>();

            // Components are collected leaf first, and the loop stops at the root. For C:\A\B the
            // list becomes [name of B, name of A].
            while (info != null && info.FullName != info.Root.FullName)
            {
                components.Add(GetLocalizedFolderName(info.FullName));

                info = info.Parent;
            }

            // The list is walked backwards so the root-most name comes first. Separators go only
            // between names, so C:\A\B yields "C:\" + A + "\" + B with no trailing separator.
            for (int i = components.Count - 1; i >= 0; i--)
            {
                folderBuilder.Append(components[i]);
                if (i > 0)
                    folderBuilder.Append(Path.DirectorySeparatorChar);
            }

            return folderBuilder.ToString();
        }

        /// <summary>
        /// Gets display name from passed pidl
        /// </summary>
        private static string GetDisplayNameFromPidl(IntPtr pidl)
        {
            string strRet;

            IShellFolder prntFld = null;

            try
            {
                IntPtr pidlRelative = IntPtr.Zero;
                IntPtr unkPrntFld;

                /// Retrieve the parent's IShellFolder interface and
                /// the relative PIDL to the object.
                ShellApi.SHBindToParent(
                    pidl,
                    GUIDs.IID_IShellFolder,
                    out unkPrntFld,
                    ref pidlRelative);

                // The parent folder object is released in the finally block, and the raw pointer
                // here, which the wrapper holds a reference of its own to; the relative id points
                // into the caller's list, so it is not freed here.
                prntFld = (IShellFolder)Marshal.GetTypedObjectForIUnknown(unkPrntFld,
                    typeof(IShellFolder));
                Marshal.Release(unkPrntFld);

                // Flag 0 (SHGDN_NORMAL) asks for the plain display name, which is the localized
                // form rather than a parsing path.
                STRRET strret;

                /// Retrieve the friendly name that is
                /// suitable for display to the user.
                prntFld.GetDisplayNameOf(
                    pidlRelative,
                    0x0,
                    out strret);


                /// Get the string value from the STRRET
                ShellApi.StrRetToBSTR(ref strret, pidlRelative, out strRet);
            }
            catch (Exception x)
            {
                // The error is logged and rethrown with its stack intact, and the finally block
                // still releases the folder.
                Trace.TraceError(x.Message);
                throw;
            }

            finally
            {
                
                if (prntFld != null)
                { 
                    // This drops the wrapper's reference to the parent folder; the wrapper must
                    // not be used afterwards.
                    Marshal.ReleaseComObject(prntFld);
                }
            }


            return strRet;
        }

        private static class NativeMethods
        {
            [DllImport("shell32.dll", EntryPoint = "ILCreateFromPathW", CharSet = CharSet.Unicode)]
            public static extern IntPtr ILCreateFromPath([In, MarshalAs(UnmanagedType.LPWStr)] string path);
        }


        public static string GetShellFolderName(IShellFolder pShellFolder, IntPtr idl, bool bPath)
        {
            if (pShellFolder == null)
                throw new ArgumentNullException("pShellFolder");

            string strRet;

            uint nFlags = 0;
            // With SHGDN_FORPARSING the folder returns its parsing name, such as a full path,
            // instead of the display name.
            if (bPath)
                nFlags |= 0x8000; // SHGDN_FORPARSING

            STRRET pOut;
            pShellFolder.GetDisplayNameOf(idl, nFlags, out pOut);
            // The item ID is passed along because a STRRET may hold an offset into that ID rather
            // than a string.
            ShellApi.StrRetToBSTR(ref pOut, idl, out strRet);

            return strRet;
        }

    }
}
