/*
 * Optical device backed by a burn engine device handle. Drive state is read straight from that
 * handle, and a nested struct gathers per-device details such as names, mount data, firmware,
 * supported media and a view sort index.
 */
using System.Collections.Generic;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{

	using BurnAPILib;

	internal class BurnAPIDevice : OpticalDevice
	{

		public DriveStatus GetDriveState()
		{
			// Calling this before the handle is set fails on the null handle. The cast means both
			// status enumerations must share numeric values.
			return (DriveStatus)this.AssociatedBurnEngineDeviceHandle.GetDriveStatus();
		}

		#region new properties and methods

		// this is hold internally
		internal IOpticalDevice AssociatedBurnEngineDeviceHandle { get; set; }
		#endregion

		#region helper structure for storing device infos
		internal struct DeviceInfos
		{
			public string productName;
			public string vendorName;
			public string busName;
			public string deviceID;
			public char driveLetter;
			public string mountPoint;
			public string uniqueMountID;
			public string firmwareRevision;
			public string firmwareRevisionDate;

			//important for internal use
			public DriveStatus currentDriveStatus;

			public HashSet<MediaType> mediaWriteSupport;
			public HashSet<MediaType> mediaReadSupport;

			//important for sorting the devices in the view
			public float sortIndex;

			public IOpticalDevice associatedBurnAPIDevice;
		}
		#endregion
	}
}
