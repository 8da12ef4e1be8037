/*
 * Creates a hidden window on the WPF application's dispatcher thread and uses its message hook to
 * report device and media changes as two static events. DeviceChanged fires for volume arrival or
 * removal, for arrival or removal of device interfaces of the WPD_DEVINTERFACE class, and for
 * shell media-inserted or media-removed notices on non-CD drives. QueryDeviceRemove fires for
 * removal queries and media eject requests; on a removal query a handler can set IsDenied to veto
 * it. Setup is queued on the dispatcher from the static constructor, and WM_DESTROY of the window
 * releases the shared registrations. Per-device handle registrations are kept in a shared
 * dictionary keyed by the device handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Ellemex.Framework.MediaLibrary.Interop;

namespace Ellemex.Framework.MediaLibrary
{

  /// <summary>
  /// DeviceName holds a drive name, a device interface name or a shell media path, depending on
  /// which message produced the event; IsOffline is true for removals.
  /// </summary>
  public class DeviceChangedEventArgs : EventArgs
  {
    public bool IsOffline { get; set; }
    public string DeviceName { get; set; }
  }

  /// <summary>
  /// For removal queries, DeviceName is filled and IsDenied is read back afterwards; for eject
  /// requests only Handle is set, and IsDenied is not read back.
  /// </summary>
  public class QueryDeviceRemoveEventArgs : EventArgs
  {
    public string DeviceName { get; set; }
    public IntPtr Handle { get; set; }
    public bool IsDenied { get; set; }
  }

  /// <summary>
  /// Reports arrival, removal and removal requests of devices and media.
  /// </summary>
  public static class DeviceChangeMonitor
  {
    private const int WM_DESTROY               = 0x0002;
    private const int WM_DEVICECHANGE          = 0x0219;
    /// <summary>
    /// Private message id passed to SHChangeNotifyRegister, so shell events reach the same hook as
    /// device broadcasts.
    /// </summary>
    private const int WM_SHELLNOTIFY           = 0x0401;

    private const int DBT_DEVICEARRIVAL        = 0x8000;
    private const int DBT_DEVICEQUERYREMOVE    = 0x8001;
    private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
    private const int DBT_CUSTOMEVENT          = 0x8006;

    private const uint DBT_DEVTYP_DEVICEINTERFACE  = 5;
    private const uint DBT_DEVTYP_HANDLE           = 6;
    private const uint DEVICE_NOTIFY_WINDOW_HANDLE = 0;

    private const int WS_THICKFRAME          = 0x00040000;
    /// <summary>
    /// Value returned from the hook for a removal query that a handler denied.
    /// </summary>
    private const int BROADCAST_QUERY_DENY   = 0x424D5144;
    private const uint ALL_SHELL_EVENTS      = 0xFFFFFFFF;
    /// <summary>
    /// Length of the character buffer filled by SHGetPathFromIDList.
    /// </summary>
    private const int MAX_PATH               = 260;

    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

    /// <summary>
    /// Maps a device handle to its RegisterDeviceNotification handle; a present key means
    /// registered, so repeated registration of one device is skipped.
    /// </summary>
    private static Dictionary<IntPtr, IntPtr> deviceHandles;
    /// <summary>
    /// Null until the queued setup in RegisterNotifications has run, and again after WM_DESTROY;
    /// registering a device while it is null does nothing.
    /// </summary>
    private static HwndSource hwndSource;
    private static IntPtr deviceNotifyHandle;
    private static uint shellChangeNotifyId;

    public static event EventHandler<DeviceChangedEventArgs> DeviceChanged;
    public static event EventHandler<QueryDeviceRemoveEventArgs> QueryDeviceRemove;

    /// <summary>
    /// If no Application exists when the class is first used, RegisterNotifications returns early
    /// and no window or registration is ever created.
    /// </summary>
    static DeviceChangeMonitor()
    {
      deviceHandles = new Dictionary<IntPtr, IntPtr>();
      RegisterNotifications();
    }

    // ---------------------------------------------------

    public static void RegisterNotificationDevice(IntPtr device)
    {
      if (device == INVALID_HANDLE_VALUE) return;

      Action register = () =>
      {
        // Checked inside the action because, when queued, it runs later on the dispatcher, where
        // the window may not yet exist or may already be gone.
        if (hwndSource == null || deviceHandles.ContainsKey(device)) return;

        var filter = new NativeMethods.DEV_BROADCAST_HANDLE();
        filter.dbch_devicetype = DBT_DEVTYP_HANDLE;
        filter.dbch_handle = device;
        int size = Marshal.SizeOf(filter);
        // The size is written after marshaling the struct so that it equals its native byte
        // length.
        filter.dbch_size = (uint)size;

        IntPtr buffer = Marshal.AllocHGlobal(size);
        Marshal.StructureToPtr(filter, buffer, true);
        IntPtr notifyHandle = NativeMethods.RegisterDeviceNotification(hwndSource.Handle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);
        Marshal.FreeHGlobal(buffer);

        // A failed registration is not recorded, so a later call for the same device can try
        // again.
        if (notifyHandle != IntPtr.Zero)
          deviceHandles[device] = notifyHandle;
      };

      var app = Application.Current;
      if (app == null) return;

      // On the UI thread registration happens at once; from any other thread it is queued, so it
      // may not have happened when this method returns.
      if (app.Dispatcher == Dispatcher.CurrentDispatcher)
      {
        register();
        return;
      }
      app.Dispatcher.BeginInvoke(register, new object[0]);
    }

    // ---------------------------------------------------

    public static void UnregisterNotificationDevice(IntPtr device)
    {
      IntPtr notifyHandle = IntPtr.Zero;
      // Once the window is gone, entries are neither unregistered nor removed.
      if (hwndSource != null && deviceHandles.TryGetValue(device, out notifyHandle))
      {
        if (notifyHandle != IntPtr.Zero)
          NativeMethods.UnregisterDeviceNotification(notifyHandle);
        deviceHandles.Remove(device);
      }
    }

    // ---------------------------------------------------

    private static void RegisterNotifications()
    {
      var app = Application.Current;
      if (app == null) return;

      app.Dispatcher.BeginInvoke(new Action(() =>
      {
        // A zero-size window that is never shown; it serves only as the target for broadcasts and
        // shell notices.
        hwndSource = new HwndSource(new HwndSourceParameters("HiddenCBD", 0, 0) { WindowStyle = WS_THICKFRAME });
        hwndSource.AddHook(WinProcHook);

        var filter = new NativeMethods.DEV_BROADCAST_DEVICEINTERFACE();
        filter.dbch_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
        filter.dbch_reserved = 0;
        filter.dbch_eventguid = NativeMethods.WPD_DEVINTERFACE;
        int size = Marshal.SizeOf(filter);
        filter.dbch_size = (uint)size;

        IntPtr buffer = Marshal.AllocHGlobal(size);
        Marshal.StructureToPtr(filter, buffer, true);
        // Kept for UnregisterNotifications; zero when registration fails.
        deviceNotifyHandle = NativeMethods.RegisterDeviceNotification(hwndSource.Handle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);
        Marshal.FreeHGlobal(buffer);

        IntPtr desktopPidl;
        // A zero return means the desktop PIDL was obtained and must be freed below.
        if (NativeMethods.SHGetSpecialFolderLocation(hwndSource.Handle, NativeMethods.SpecialFolder.CSIDL_DESKTOP, out desktopPidl) == 0)
        {
          var entry = new NativeMethods.SHChangeNotifyEntry() { pidl = desktopPidl, Recursively = true };
          // Watches every shell event under the desktop recursively through one entry and posts
          // them as WM_SHELLNOTIFY.
          shellChangeNotifyId = NativeMethods.SHChangeNotifyRegister(hwndSource.Handle, NativeMethods.SHCNF.SHCNF_TYPE,
            (NativeMethods.SHCNE)ALL_SHELL_EVENTS, WM_SHELLNOTIFY, 1, ref entry);
          Marshal.FreeCoTaskMem(desktopPidl);
        }
      }), new object[0]);
    }

    // ---------------------------------------------------

    private static void UnregisterNotifications()
    {
      // Each resource is reset after release, so a second call skips what is already gone.
      if (deviceNotifyHandle != IntPtr.Zero)
      {
        NativeMethods.UnregisterDeviceNotification(deviceNotifyHandle);
        deviceNotifyHandle = IntPtr.Zero;
      }
      if (hwndSource != null)
      {
        hwndSource.Dispose();
        hwndSource = null;
      }
      if (shellChangeNotifyId != 0)
      {
        NativeMethods.SHChangeNotifyUnregister(shellChangeNotifyId);
        shellChangeNotifyId = 0;
      }
    }

    // ---------------------------------------------------

    private static IntPtr WinProcHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      if (msg == WM_DESTROY)
      {
        UnregisterNotifications();
      }
      else if (msg == WM_DEVICECHANGE)
      {
        // For WM_DEVICECHANGE, wParam carries the event type and lParam the broadcast structure.
        switch (wParam.ToInt32())
        {
          case DBT_DEVICEARRIVAL:
            ReportDeviceChange(lParam, false);
            break;
          case DBT_DEVICEREMOVECOMPLETE:
            ReportDeviceChange(lParam, true);
            break;
          case DBT_DEVICEQUERYREMOVE:
            // Only a query-remove returns a value to Windows, so a refusal can veto the removal;
            // a refusal is marked handled, or the default procedure would answer instead.
            IntPtr queryRemoveResult = ReportQueryRemoveDevice(lParam);
            handled = queryRemoveResult != IntPtr.Zero;
            return queryRemoveResult;
          case DBT_CUSTOMEVENT:
            ReportCustomEvent(lParam);
            break;
        }
      }
      else if (msg == WM_SHELLNOTIFY)
      {
        ReportSDCardChange(wParam, lParam);
      }
      return IntPtr.Zero;
    }

    // ---------------------------------------------------

    private static void ReportCustomEvent(IntPtr lParam)
    {
      // Only media eject requests on handle-registered devices are reported; the hook returns zero
      // for them, so a handler cannot veto here.
      var handler = QueryDeviceRemove;
      if (handler == null) return;

      var header = (NativeMethods.DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(NativeMethods.DEV_BROADCAST_HDR));
      if (header.dbch_devicetype != DBT_DEVTYP_HANDLE) return;

      var handle = (NativeMethods.DEV_BROADCAST_HANDLE)Marshal.PtrToStructure(lParam, typeof(NativeMethods.DEV_BROADCAST_HANDLE));
      if (handle.dbch_eventguid == NativeMethods.IO_MEDIA_EJECT_REQUEST)
      {
        handler(null, new QueryDeviceRemoveEventArgs() { Handle = handle.dbch_handle });
      }
    }

    // ---------------------------------------------------

    private static IntPtr ReportQueryRemoveDevice(IntPtr lParam)
    {
      // Stays zero unless a handler denies; when a volume spans several drive letters, one denial
      // is enough.
      IntPtr result = IntPtr.Zero;
      var handler = QueryDeviceRemove;
      if (handler == null) return result;

      var header = (NativeMethods.DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(NativeMethods.DEV_BROADCAST_HDR));
      if (NativeMethods.IsVolume(header))
      {
        var volume = (NativeMethods.DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(lParam, typeof(NativeMethods.DEV_BROADCAST_VOLUME));
        try
        {
          // An ArgumentOutOfRangeException from the drive enumeration ends the loop; denials
          // already recorded still stand.
          foreach (string driveName in NativeMethods.DriveNames(volume))
          {
            var args = new QueryDeviceRemoveEventArgs() { DeviceName = driveName };
            handler(null, args);
            if (args.IsDenied)
              result = new IntPtr(BROADCAST_QUERY_DENY);
          }
        }
        catch (ArgumentOutOfRangeException)
        {
        }
      }
      else if (NativeMethods.IsInterface(header))
      {
        var args = new QueryDeviceRemoveEventArgs() { DeviceName = InterfaceName(lParam) };
        handler(null, args);
        if (args.IsDenied)
          result = new IntPtr(BROADCAST_QUERY_DENY);
      }
      return result;
    }

    // ---------------------------------------------------

    private static void ReportDeviceChange(IntPtr lParam, bool isOffline)
    {
      var handler = DeviceChanged;
      if (handler == null) return;

      var header = (NativeMethods.DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(NativeMethods.DEV_BROADCAST_HDR));
      if (NativeMethods.IsVolume(header))
      {
        var volume = (NativeMethods.DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(lParam, typeof(NativeMethods.DEV_BROADCAST_VOLUME));
        try
        {
          // One event per drive letter of the volume, each with the same IsOffline.
          foreach (string driveName in NativeMethods.DriveNames(volume))
          {
            handler(null, new DeviceChangedEventArgs() { DeviceName = driveName, IsOffline = isOffline });
          }
        }
        catch (ArgumentOutOfRangeException)
        {
        }
      }
      else if (NativeMethods.IsInterface(header))
      {
        handler(null, new DeviceChangedEventArgs() { DeviceName = InterfaceName(lParam), IsOffline = isOffline });
      }
    }

    // ---------------------------------------------------

    private static string InterfaceName(IntPtr lParam)
    {
      // The name begins four bytes before the end of the marshaled struct; if it marshals to 32
      // bytes, the string is read from lParam plus 28.
      int nameOffset = Marshal.SizeOf(typeof(NativeMethods.DEV_BROADCAST_DEVICEINTERFACE)) - 4;
      return Marshal.PtrToStringUni(new IntPtr(lParam.ToInt64() + nameOffset));
    }

    // ---------------------------------------------------

    private static void ReportSDCardChange(IntPtr wParam, IntPtr lParam)
    {
      // lParam carries the shell event id; only media inserted and media removed continue.
      var infos = new NativeMethods.NotifyInfos((NativeMethods.SHCNE)(uint)lParam.ToInt32());
      if (infos.Notification != NativeMethods.SHCNE.SHCNE_MEDIAINSERTED &&
          infos.Notification != NativeMethods.SHCNE.SHCNE_MEDIAREMOVED)
        return;

      // wParam points at a struct whose dwItem1 is the ID list of the affected item.
      var notify = (NativeMethods.SHNOTIFYSTRUCT)Marshal.PtrToStructure(wParam, typeof(NativeMethods.SHNOTIFYSTRUCT));

      string path = new string('\0', MAX_PATH);
      // The preset MAX_PATH buffer is filled in place; trailing nulls are trimmed, and a failed
      // lookup gives an empty path and no event.
      path = NativeMethods.SHGetPathFromIDList(notify.dwItem1, path) ? path.TrimEnd('\0') : "";
      if (string.IsNullOrEmpty(path)) return;

      try
      {
        var drive = new DriveInfo(path);
        // CD-ROM drives are skipped; a path that DriveInfo rejects with ArgumentException is still
        // reported.
        if (drive.DriveType == DriveType.CDRom) return;
      }
      catch (ArgumentException)
      {
      }

      // A trailing separator is cut off, so "E:\" becomes "E:".
      if (path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
        path = path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar));

      var args = new DeviceChangedEventArgs()
      {
        DeviceName = path,
        IsOffline = infos.Notification != NativeMethods.SHCNE.SHCNE_MEDIAINSERTED
      };

      var handler = DeviceChanged;
      if (handler != null)
        handler(null, args);
    }
  }
}
