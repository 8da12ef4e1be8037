using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
	/// <summary>
	/// Base for all compilation kinds. It owns one engine compilation object, and Dispose releases
	/// it fully. Most members need that handle to be set first and throw InvalidOperationException
	/// without it.
	/// </summary>
	[CLSCompliant(false)]
	public abstract class AbstractCompilation : ICompilation
	{
		private bool _disposed;
		private BurnAPILib.ICompilation _burnEngineCompilation;

		#region ICompilation implementation

		// property changed event for WPF data bindings
		public event PropertyChangedEventHandler PropertyChanged;

		public abstract HashSet<MediaType> SupportedMediaTypes { get; }

		public abstract bool CanBurn(BurnContext context);

		/// <summary>
		/// Indicates if a simulation shall be done before the burn.
		/// </summary>
		public bool ShallSimulate { get; set; }

		/// <summary>
		/// Indicates if a verification shall be done after the burn.
		/// </summary>
		public bool ShallVerify { get; set; }

		/// <summary>
		/// Indicates if a disc shall be finalized after the burn.
		/// </summary>
		public bool ShallFinalize
		{
			// The finalize state is stored in the engine compilation, not in this object, so
			// reading or writing it before the handle is set throws.
			get
			{
				if (_burnEngineCompilation == null)
				{
					Logger.Error("AbstractCompilation.GetFinalizeState", "No BurnEngine Compilation given!");
					throw new InvalidOperationException("No BurnEngine Compilation given!");
				}
				return _burnEngineCompilation.GetFinalizeDisc();
			}
			set
			{
				if (_burnEngineCompilation == null)
				{
					Logger.Error("AbstractCompilation.SetFinalizeState", "No BurnEngine Compilation given!");
					throw new InvalidOperationException("No BurnEngine Compilation given!");
				}
				_burnEngineCompilation.SetFinalizeDisc(value);
			}
		}
		
		/// <summary>
		/// The Handle of the compilation from the belonging burn engine.
		/// </summary>
		public object BurnEngineCompilationHandle
		{
			get
			{
				return _burnEngineCompilation;
			}
			// Null is accepted. Any other value that is not an engine ICompilation throws
			// InvalidCastException here.
			set
			{
				_burnEngineCompilation = (BurnAPILib.ICompilation)value;
			}
		}
		/// <summary>
		/// Stores the engine progress object in burnProcess. Image recorders burn to their
		/// DestinationImageFileName; any other recorder must be a BurnAPIDevice.
		/// </summary>
		internal virtual void BurnCompilation(OpticalDevice recorder, ref BurnProcess burnProcess)
		{
			CheckPreConditions(recorder, burnProcess);

			ImageRecorder imageRecord = recorder as ImageRecorder;
			if (recorder.IsImageRecorder == true)
			{
				imageRecord = recorder as ImageRecorder;
				if (imageRecord == null)
				{
					Logger.Error("AbstractCompilation.BurnCompilation", "Used recorder seems not to be a valid Image Recorder!");
					throw new InvalidOperationException("Used recorder seems not to be a valid Image Recorder!");
				}

				burnProcess.BurnEngineProgress = ((BurnAPILib.ICompilation)BurnEngineCompilationHandle).BurnToImage(imageRecord.DestinationImageFileName);
			}
			else
			{
				BurnAPIDevice devRecord = recorder as BurnAPIDevice;
				if (devRecord == null)
				{
					Logger.Error("AbstractCompilation.BurnCompilation", "Could not cast ViewModel.OpticalDevice to BurnAPIDevice");
					throw new InvalidOperationException("Could not cast ViewModel.OpticalDevice to BurnAPIDevice");
				}
				BurnAPILib.IOpticalDevice dev = devRecord.AssociatedBurnEngineDeviceHandle;
				// The second engine argument is the inverse of ShallSimulate: ShallSimulate = true
				// passes false.
				burnProcess.BurnEngineProgress = ((BurnAPILib.ICompilation)BurnEngineCompilationHandle).Burn(dev, !ShallSimulate, ShallVerify);
			}
		}

		public void GetDiscLayout(out int numSessions, out int numTracks)
		{
			numSessions = 0;
			numTracks = 0;

			if (BurnEngineCompilationHandle == null)
			{
				Logger.Error("AbstractCompilation.GetDiscLayout", "No BurnEngine Compilation given!");
				throw new InvalidOperationException("No BurnEngine Compilation given!");
			}
			// if image compilation, mounting could be necessary

			uint nSessions, nTracks;
			_burnEngineCompilation.GetDiscLayout(out nSessions, out nTracks);
			numSessions = (int)nSessions;
			numTracks = (int)nTracks;
		}

		/// <summary>
		/// The engine size is unsigned and the cast to int is unchecked, so a size above
		/// int.MaxValue comes back negative.
		/// </summary>
		public void GetSize(out int usedCapacity)
		{
			usedCapacity = 0;
			if (BurnEngineCompilationHandle == null)
			{
				Logger.Error("AbstractCompilation.GetSize", "No BurnEngine Compilation given!");
				throw new InvalidOperationException("No BurnEngine Compilation given!");
			}
			// if image compilation, mounting could be necessary
			usedCapacity = (int)_burnEngineCompilation.GetSize();
		}

		public void GetTrackLayout(int trackIndex, out int sessionIndex, out int trackStartAddress, out int readableTrackLength, out int overallTrackLength, out TrackType trackType)
		{
			sessionIndex = 0;
			readableTrackLength = 0;
			overallTrackLength = 0;
			trackType = TrackType.UNDEFINED;
			if (BurnEngineCompilationHandle == null)
			{
				Logger.Error("AbstractCompilation.GetTrackLayout", "No BurnEngine Compilation given!");
				throw new InvalidOperationException("No BurnEngine Compilation given!");
			}
			// if image compilation, mounting could be necessary

			uint track_sessionIndex, track_startAddress, track_readableLength, track_overallLength;
			BurnAPILib.BurnAPITrackType track_trackType;

			// trackIndex is cast to uint, so -1 reaches the engine as 4294967295. The track type
			// is converted by numeric value.
			_burnEngineCompilation.GetTrackLayout((uint)trackIndex, out track_sessionIndex, out track_startAddress, out track_readableLength, out track_overallLength, out track_trackType);
			sessionIndex = (int)track_sessionIndex;
			trackStartAddress = (int)track_startAddress;
			readableTrackLength = (int)track_readableLength;
			overallTrackLength = (int)track_overallLength;
			trackType = (TrackType)track_trackType;

		}

		#endregion

		/// <summary>
		/// Shared guard for the burn paths. A null argument throws ArgumentNullException; a missing
		/// engine compilation throws InvalidOperationException.
		/// </summary>
		internal void CheckPreConditions(OpticalDevice recorder, BurnProcess burnProcess)
		{
			//--- check preconditions
			if (recorder == null)
			{
				Logger.Error("AbstractCompilation.BurnCompilation", "No recorder selected!");
				throw new ArgumentNullException("recorder");
			}
			if (burnProcess == null)
			{
				Logger.Error("AbstractCompilation.BurnCompilation", "No burnProcess given!");
				throw new ArgumentNullException("burnProcess");
			}
			if (BurnEngineCompilationHandle == null)
			{
				Logger.Error("AbstractCompilation.BurnCompilation", "No BurnEngine Compilation given!");
				throw new InvalidOperationException("No BurnEngine Compilation given!");
			}
		}

		/// <summary>
		/// Picks the family from the hundreds of the enum's numeric value, which enum GetHashCode
		/// returns. For example, 2xx gives MTYP_DVD, and anything outside 100..499 gives
		/// MTYP_UNKNOWN.
		/// </summary>
		internal MediaType ReturnFamilyOfMediaType(MediaType mediaType)
		{
			MediaType family;
			switch (mediaType.GetHashCode() / 100)
			{
				default:
					Logger.Debug("AbstractCompilation.ReturnFamilyOfMediaType", "Unknown media type");
					family = MediaType.MTYP_UNKNOWN;
					break;
				case 1:
					family = MediaType.MTYP_CDROM;
					break;
				case 2:
					family = MediaType.MTYP_DVD;
					break;
				case 3:
					family = MediaType.MTYP_BD;
					break;
				case 4:
					family = MediaType.MTYP_OPAQUE;
					break;
			}
			return family;
		}

		/// <summary>
		/// Default implementation to call a changed event from implementing classes.
		/// </summary>
		/// <param name="propertyName"></param>
		protected void OnPropertyChanged(string propertyName)
		{
			// Copied to a local so that a handler removed on another thread between the check and
			// the call cannot lead to a null invocation.
			PropertyChangedEventHandler tmp = PropertyChanged;
			if (tmp != null)
			{
				PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
				tmp(this, e);
			}
		}

		#region IDisposable

		/// <summary>
		/// Dispose all Resources
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// To implement IDisposable fully standard-compliant, we need an intermediate virtual-method hook through which inheriting classes may participate in the dispose method.
		/// The signature must be as follows:
		/// </summary>
		/// <param name="disposing"></param>
		// NOTE: Leave out the finalizer altogether if this class doesn't directly own any resources (this class) 
		protected virtual void Dispose(bool disposing)
		{
			// _disposed turns repeated Dispose calls into no-ops.
			if (!this._disposed)
			{
				if (disposing)
				{
					// free managed resources in this class instance
					ReleaseBaseClassManagedResources();
				}
				// free unmanaged resources in this class instance
				ReleaseBaseClassUnmanagedResources();
				_disposed = true;
			}
		}

		private static void ReleaseBaseClassUnmanagedResources()
		{
		}

		private void ReleaseBaseClassManagedResources()
		{
			if (_burnEngineCompilation != null)
			{
				// FinalReleaseComObject drops every runtime reference to the engine object, so any
				// other holder of this handle is left with a released object. Only a COM object can
				// be released so; a managed engine object is left to the collector.
				if (Marshal.IsComObject(_burnEngineCompilation)) Marshal.FinalReleaseComObject(_burnEngineCompilation);
				_burnEngineCompilation = null;
			}
		}

		#endregion

	}
}
