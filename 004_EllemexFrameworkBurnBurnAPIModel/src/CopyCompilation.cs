using System;
using System.Collections.Generic;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using System.ComponentModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{

	/// <summary>
	/// Copies from SourceDrive. The handle must be an engine copy compilation before SourceDrive is
	/// set.
	/// </summary>
	[CLSCompliant(false)]
	public class CopyCompilation : AbstractCompilation, ICopyCompilation
	{
		private OpticalDevice _sourceDrive;
		private string _copyOverImageFileName;
		private HashSet<MediaType> _supportedMediaTypes;
		internal IImageCompilation temporaryImageCompilation;
		internal OpticalDevice temporaryImageRecorder;

		internal CopyCompilation()
		{
			_supportedMediaTypes = new HashSet<MediaType>();
		}
		
		public override HashSet<MediaType> SupportedMediaTypes
		{
		    get
		    {
				// The same set instance is cleared and refilled on every read, so a set returned
				// earlier changes too. It stays empty without a source drive or a disc.
				_supportedMediaTypes.Clear();
				if (_sourceDrive == null) return _supportedMediaTypes;
				OpticalMedia media = _sourceDrive.CurrentDiscInDrive;
				if (media == null) return _supportedMediaTypes;
				// ISO and DVD logical formats keep the disc's own media type. Audio discs map to
				// CD media only.
				if (media.LogicalFormatType == LogicalFormatType.ISO || media.LogicalFormatType == LogicalFormatType.DVD)
				{
					_supportedMediaTypes.Add(media.CurrentMediaType);
				}
				else if (media.LogicalFormatType == LogicalFormatType.AUDIO)
				{
					_supportedMediaTypes.Add(MediaType.MTYP_CDROM);
				}
				else
				{
					// In all other cases we use opaque for the supported media for a copy job!
					_supportedMediaTypes.Add(MediaType.MTYP_OPAQUE);
				}

				return _supportedMediaTypes;
			}
		}

		/// <summary>
		/// Set the optical device the compilation shall be copied from.
		/// For creating an image or for burning the first track to the disc given in the SourceDrive.
		/// </summary>
		public OpticalDevice SourceDrive
		{

			get { return _sourceDrive; }
			set {
				// The previous source is no longer watched.
				if (_sourceDrive != null)
					DependencyPropertyDescriptor.FromProperty(OpticalDevice.DiscRecognitionStatusProperty, typeof(OpticalDevice)).RemoveValueChanged(_sourceDrive, SourceMediaChange);

				// An image recorder is rejected. The source is cleared and the change is raised
				// before the throw, so bindings show no source.
				if (value.IsImageRecorder == true)
				{
					Logger.Error("CopyCompilation.SourceDrive", "It is not possible to use the image recorderas source drive for a copy compilation!");
					_sourceDrive = null;
					OnPropertyChanged("SourceDrive");
					throw new InvalidOperationException("It is not possible to use the imagerecorder as source drive for a copy compilation!");
				}
	
				_sourceDrive = value;
				BurnAPIDevice dev = _sourceDrive as BurnAPIDevice;
				if (dev == null)
				{
					Logger.Error("CopyCompilation.SourceDrive", "Could not cast ViewModel.OpticalDevice to BurnAPIDevice");
					throw new InvalidOperationException("Could not cast ViewModel.OpticalDevice to BurnAPIDevice");
				}
				BurnAPILib.IOpticalDevice burnDev = dev.AssociatedBurnEngineDeviceHandle;
				((BurnAPILib.ICopyCompilation)BurnEngineCompilationHandle).SetSourceDrive(burnDev);
				OnPropertyChanged("SourceDrive");
				// Watches the source's disc recognition so that a disc change re-raises
				// CanExecute.
				DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(OpticalDevice.DiscRecognitionStatusProperty, typeof(OpticalDevice));
				dpd.AddValueChanged(_sourceDrive, SourceMediaChange);
			}
		}

		public string CopyOverImageFileName
		{
			get { return _copyOverImageFileName; }
			set
			{
				_copyOverImageFileName = value;
				// Keeps the temporary image recorder's destination in step with this name.
				if (temporaryImageRecorder != null)
				{
					(temporaryImageRecorder as ImageRecorder).DestinationImageFileName = _copyOverImageFileName;
				}
				OnPropertyChanged("CopyOverImageFileName");
			}
		}

		public override bool CanBurn(BurnContext context)
		{
			if (context == null) return false;
			// The source must be idle (status NONE) and have a disc detected.
			if (_sourceDrive == null || _sourceDrive.CurrentDriveStatus != DriveStatus.NONE || _sourceDrive.DiscRecognitionStatus != DiscRecognitionStatus.DISC_DETECTED) return false;
			// Copying onto the source drive itself needs the temporary image recorder and a file
			// name for the intermediate image.
			if (context.TargetDevice != null && _sourceDrive == context.TargetDevice)
			{
				// source should be copied onto targetdevice
				if (temporaryImageRecorder == null || string.IsNullOrEmpty(_copyOverImageFileName))
				{
					// it is not possible to copy disc to disc without temporaryImageRecorder or CopyOverImageFileName
					return false;
				}
			}
			return true;
		}

		private void SourceMediaChange(object sender, System.EventArgs e)
		{
			OnPropertyChanged("CanExecute");
		}
	}
}
