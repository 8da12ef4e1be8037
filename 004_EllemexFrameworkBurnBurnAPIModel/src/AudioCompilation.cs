/*
 * Audio compilation whose supported media set, filled once in the internal constructor, holds only
 * CD media. It accepts a burn for any non-null context.
 */
using System;
using System.Collections.Generic;
using Ellemex.Framework.Burn.BurnAPIModel.Impl;
using Ellemex.Framework.Burn.ViewModel;


namespace Ellemex.Framework.Burn.BurnAPIModel
{

	[CLSCompliant(false)]
	public class AudioCompilation : AbstractCompilation
	{

		HashSet<MediaType> _supportedMediaTypes;

		internal AudioCompilation()
		{
			_supportedMediaTypes = new HashSet<MediaType>();
			_supportedMediaTypes.Add(MediaType.MTYP_CDROM);
		}

		public override HashSet<MediaType> SupportedMediaTypes
		{
			get { return _supportedMediaTypes; }
		}

		/// <summary>
		/// Only a null context is refused; no disc or track state is checked.
		/// </summary>
		public override bool CanBurn(BurnContext context)
		{
			return context != null;
		}
	}

}
