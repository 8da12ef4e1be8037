/*
 * Data compilation that creates its own engine data compilation in the constructor, wraps it in a
 * tree object holding the file content, and stores it as the base class's engine handle. Burn
 * readiness depends on all of the tree's data threads having finished. The volume label reads and
 * writes the engine's file system settings directly.
 */
using System;
using System.Collections.Generic;
using Ellemex.Framework.Burn.BurnAPIModel.Impl;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{

	[CLSCompliant(false)]
	public class DataCompilation : AbstractCompilation, IDataCompilation
	{

		private bool _multisessionSupport;
		
		private HashSet<MediaType> _supportedMediaTypes;
		private VXSBurnAPITree _bapiTree;

		internal DataCompilation()
		{
			_supportedMediaTypes = new HashSet<MediaType>();
			BurnAPILib.IDataCompilation dataCompilation = new BurnAPILib.DataCompilationClass();
			_bapiTree = new VXSBurnAPITree(dataCompilation, this);
			this.BurnEngineCompilationHandle = dataCompilation;
		}

		#region Data compilation methods

		/// <summary>
		/// Raises a change named CanBurn so bindings query burn readiness again.
		/// </summary>
		internal void OnThreadPoolStateChanged()
		{
			base.OnPropertyChanged("CanBurn");
		}

		public VXS Tree 
		{
			get { return _bapiTree; }
		}

		

		public string VolumeLabel
		{
			get
			{
				BurnAPILib.IDataCompilation casted = BurnEngineCompilationHandle as BurnAPILib.IDataCompilation;
				// Returns an empty string once the handle is no longer an engine data compilation,
				// for example after Dispose has cleared it.
				if (casted != null) return casted.FSSettings.VolumeName;
				else return "";
			}
			set
			{
				BurnAPILib.IDataCompilation casted = BurnEngineCompilationHandle as BurnAPILib.IDataCompilation;
				if (casted != null)
				{
					casted.FSSettings.VolumeName = value;
					OnPropertyChanged("VolumeLabel");
				}
			
			}
		}

		public bool BurnMultiSession
		{
			get { return _multisessionSupport; }
		}
		
		#endregion

		public override HashSet<MediaType> SupportedMediaTypes
		{
			get { return _supportedMediaTypes; }
		}

		#region ViewModel.ICompilation
		/// <summary>
		/// The context is ignored here, so a null context can still return true.
		/// </summary>
		public override bool CanBurn(BurnContext context)
		{
			return _bapiTree.DataThreads.IsAllFinished;
		}
		#endregion
	}

}
