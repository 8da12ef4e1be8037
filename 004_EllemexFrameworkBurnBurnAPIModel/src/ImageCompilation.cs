/*
 * Image compilation that burns from an image file. Setting the file name passes it to the engine
 * image compilation and, when a temporary image recorder is attached, mounts the image there. The
 * supported media set is derived from the disc mounted in that recorder. CD-Text and media type
 * queries go to the engine handle, and the engine's media type arrays are mapped onto internal
 * MediaType values. Burn readiness needs only a context and a non-empty file name.
 */
using System;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Burn.BurnAPIModel.Impl;
using System.Collections.Generic;

namespace Ellemex.Framework.Burn.BurnAPIModel
{

	[CLSCompliant(false)]
	public class ImageCompilation : AbstractCompilation, IImageCompilation
	{
		private string _imageFileName;
		private HashSet<MediaType> _supportedMediaTypes;
		/// <summary>
		/// This is assigned from outside this class. While it is null, SupportedMediaTypes stays
		/// empty and setting the file name mounts nothing.
		/// </summary>
		internal OpticalDevice temporaryImageRecorder;

		internal ImageCompilation()
		{
			_supportedMediaTypes = new HashSet<MediaType>();
		}
		

		#region image compilation methods
		public override HashSet<MediaType> SupportedMediaTypes
		{
		    get
		    {
				// The shared set is cleared and refilled on every read, and stays empty until a
				// recorder with a mounted disc is set. It uses the same mapping as the copy
				// compilation: a data image keeps its own media type, an audio image needs a CD.
				_supportedMediaTypes.Clear();
				if (temporaryImageRecorder == null) return _supportedMediaTypes;
				OpticalMedia media = temporaryImageRecorder.CurrentDiscInDrive;
				if (media == null) return _supportedMediaTypes;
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
		/// Image file name of Source Image to be burned
		/// </summary>
		public string ImageFileName
		{
			get { return _imageFileName; }
			set
			{
				// The engine handle is cast directly, so it must already be an engine image
				// compilation. Mounting follows only after the engine has received the new name.
				_imageFileName = value;
				((BurnAPILib.IImageCompilation)BurnEngineCompilationHandle).SetImageFilename(_imageFileName);
				if (temporaryImageRecorder != null)
				{
					(temporaryImageRecorder as ImageRecorder).MountImage(this);
				}
				OnPropertyChanged("ImageFileName");
			}
		}

		public override bool CanBurn(BurnContext context)
		{
			if (context == null) return false;
			// A null or empty name refuses the burn; whether the file exists is not checked.
			if (ImageFileName == null || ImageFileName == "")
			{
				return false;
			}
			return true;
		}
		
		public CDTextInformation GetCDTextDiscInformation()
		{
			CDTextInformation result = new CDTextInformation();

			if (BurnEngineCompilationHandle == null)
			{
				Logger.Error("ImageCompilation.GetCDTextDiscInformation", "No BurnEngine Compilation given!");
				throw new InvalidOperationException("No BurnEngine Compilation given!");
			}

			// A handle of another engine type throws InvalidCastException instead of returning
			// empty CD-Text fields.
			if (BurnEngineCompilationHandle is BurnAPILib.IImageCompilation)
			{
				((BurnAPILib.IImageCompilation)BurnEngineCompilationHandle).GetCDTextDiscInformation(out result.artist, out result.title);
			}
			else
			{
				throw new InvalidCastException("This is not a BurnAPI ImageCompilation!");
			}
			
			return result;
		}

		/// <summary>
		/// trackIndex is cast to uint, so -1 reaches the engine as 4294967295.
		/// </summary>
		public CDTextInformation GetCDTextTrackInformation(int trackIndex)
		{
			CDTextInformation result = new CDTextInformation();

			if (BurnEngineCompilationHandle == null)
			{
				Logger.Error("ImageCompilation.GetCDTextTrackInformation", "No BurnEngine Compilation given!");
				throw new InvalidOperationException("No BurnEngine Compilation given!");
			}

			if (BurnEngineCompilationHandle is BurnAPILib.IImageCompilation)
			{
				((BurnAPILib.IImageCompilation)BurnEngineCompilationHandle).GetCDTextTrackInformation((uint)trackIndex, out result.artist, out result.title);
			}
			else
			{
				throw new InvalidCastException("This is not a BurnAPI ImageCompilation!");
			}

			return result;
		}

		public void GetMediaType(out MediaType mediaType)
		{
			mediaType = MediaType.MTYP_UNKNOWN;
			// Only COM failures are turned into InvalidOperationException. Other exceptions, such
			// as a failed cast of the handle, pass through unchanged.
			try
			{
				BurnAPILib.BurnAPIMediaType[] burnMedias = ((BurnAPILib.IImageCompilation)BurnEngineCompilationHandle).GetMediaType();
				mediaType = MapToInternalMediaType(burnMedias);
			}
			catch (System.Runtime.InteropServices.COMException)
			{
				Logger.Warn("ImageCompilation.GetMediaType", "A call of GetMediaType on the image failed!");
				throw new InvalidOperationException("A call of GetMediaType on the image failed!");
			}
		}
		
		/// <summary>
		/// An empty array maps to MTYP_ANY. A single entry is cast directly, which relies on both
		/// enumerations sharing values. With several entries, each is sorted into the CD, DVD or BD
		/// family. Any entry outside these families gives MTYP_OPAQUE, a single family gives that
		/// family's general type, and a mix gives MTYP_UNKNOWN. For example, DVDR plus DVDRW gives
		/// MTYP_DVD, while CDR plus DVDR gives MTYP_UNKNOWN.
		/// </summary>
		private static MediaType MapToInternalMediaType(BurnAPILib.BurnAPIMediaType[] burnAPIMediaTypes)
		{
			// mapping logic for the return, which is described in the burn API
			MediaType result = MediaType.MTYP_UNKNOWN;
			
			// zero elements -> any
			if (burnAPIMediaTypes.Length == 0) return MediaType.MTYP_ANY;
			if (burnAPIMediaTypes.Length == 1)
			{
				result = (MediaType)burnAPIMediaTypes[0];
			}
			else
			{
				// more than one -> audio or plus or minus 
				bool containsCD = false;
				bool containsDVD = false;
				bool containsBD = false;
				bool containsHDDVD = false;
				foreach (BurnAPILib.BurnAPIMediaType mediaType in burnAPIMediaTypes)
				{
					if (mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_CDROM ||
					      mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_CDR ||
					      mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_CDRW)
					{
					  containsCD = true;
					}
					else if (mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_DVDROM ||
					      mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_DVDR ||
					      mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_DVDPR ||
					      mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_DVDPRDL ||
					      mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_DVDRW ||
					      mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_DVDRAM ||
					      mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_DVDPRW ||
					      mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_DVDPRWDL
						 )
					{
						containsDVD = true;
					}
					else if (mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_BD ||
					      mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_BDR ||
					      mediaType == BurnAPILib.BurnAPIMediaType.BAPI_MT_BDRW)
					{
						containsBD = true;
					}

					else	// catch the rest
					{
						containsHDDVD = true;
					}
				}
				if (containsHDDVD) result = MediaType.MTYP_OPAQUE;
				else if (containsCD && !(containsDVD || containsBD)) result = MediaType.MTYP_CDROM;
				else if (containsDVD && !(containsCD || containsBD)) result = MediaType.MTYP_DVD;
				else if (containsBD && !(containsCD || containsDVD)) result = MediaType.MTYP_BD;
				else	// all other cases would be audio
					result = MediaType.MTYP_UNKNOWN;
			}
			// A single entry that casts to MTYP_NONE is reported as MTYP_UNKNOWN.
			if (result == MediaType.MTYP_NONE)
			{
				result = MediaType.MTYP_UNKNOWN;
			}
			return result;
		}

		#endregion

		#region IDisposable
		/// <summary>
		/// Adds nothing to the base disposal, which releases the engine handle.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion

	}
}
