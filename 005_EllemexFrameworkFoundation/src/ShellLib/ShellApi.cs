/*
 * Declares the COM interfaces, struct and shell32/shlwapi entry points for walking the Windows
 * shell namespace: SHGetDesktopFolder or SHBindToParent yields a raw IShellFolder pointer,
 * GetDisplayNameOf fills a STRRET, StrRetToBSTR turns it into a string, and the IMalloc from
 * SHGetMalloc frees returned item ID lists.
 */
using System;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.Foundation.ShellLib
{
    [ComImport, Guid("000214E6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellFolder
    {
        /// <summary>
        /// PreserveSig on every method returns the HRESULT as an int instead of throwing, so the
        /// caller must check each result.
        /// </summary>
        [PreserveSig] int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, ref uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes);
        [PreserveSig] int EnumObjects(IntPtr hwnd, uint grfFlags, out IntPtr ppenumIDList);
        [PreserveSig] int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
        [PreserveSig] int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
        [PreserveSig] int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
        [PreserveSig] int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// cidl gives how many item ID pointers apidl holds.
        /// </summary>
        [PreserveSig] int GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref uint rgfInOut);
        [PreserveSig] int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);
        [PreserveSig] int GetDisplayNameOf(IntPtr pidl, uint uFlags, out STRRET pName);
        [PreserveSig] int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, uint uFlags, out IntPtr ppidlOut);
    }

    [ComImport, Guid("00000002-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMalloc
    {
        [PreserveSig] IntPtr Alloc(UIntPtr cb);
        [PreserveSig] IntPtr Realloc(IntPtr pv, UIntPtr cb);
        [PreserveSig] void Free(IntPtr pv);
        [PreserveSig] UIntPtr GetSize(IntPtr pv);
        [PreserveSig] int DidAlloc(IntPtr pv);
        [PreserveSig] void HeapMinimize();
    }

    /// <summary>
    /// The shell's string return value: a type tag followed by a union of a pointer, an offset or a MAX_PATH byte buffer (x64 layout).
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 272)]
    public struct STRRET
    {
        /// <summary>
        /// uType tells which union member carries the string; only the pointer member is declared,
        /// and the explicit size leaves room for the inline buffer the shell may fill instead.
        /// </summary>
        [FieldOffset(0)] public uint uType;
        [FieldOffset(8)] public IntPtr pOleStr;
    }

    public static class GUIDs
    {
        public static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");
    }

    public static class ShellApi
    {
        [DllImport("shell32.dll")]
        public static extern int SHGetMalloc(out IntPtr hObject);

        [DllImport("shell32.dll")]
        public static extern int SHGetDesktopFolder(out IntPtr ppshf);

        /// <summary>
        /// LPStruct passes the Guid by reference, as a REFIID; the out pointers are raw and need
        /// Marshal to become objects.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHBindToParent(IntPtr pidl, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv, ref IntPtr ppidlLast);

        /// <summary>
        /// The marshaler turns the returned BSTR into a string and frees it.
        /// </summary>
        [DllImport("shlwapi.dll")]
        public static extern int StrRetToBSTR(ref STRRET pstr, IntPtr pidl, [MarshalAs(UnmanagedType.BStr)] out string pbstr);
    }
}
