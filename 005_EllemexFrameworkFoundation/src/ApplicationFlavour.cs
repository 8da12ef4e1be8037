/*
 * Enumerates the product variants an application can run as, declared CLS-compliant.
 */
using System;

namespace Ellemex.Framework.Foundation
{
	[CLSCompliant(true)]
	public enum ApplicationFlavour { Full, Lite, Essentials, Trial, Free };
}
