using System;
using System.Reflection;
using System.Resources;
using System.Windows;


namespace Ellemex.Framework
{
	/// <summary>
	/// Assembly-level setting for handling application start and exit events
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
	public class EllemexWpfAssemblyHook : Attribute
	{
		/// <summary>
		/// Parameterless so each hook type can be set by name in the attribute usage; every
		/// property is left null unless set.
		/// </summary>
		public EllemexWpfAssemblyHook() {}

		public Type OnAppStart { get; set; } 
		public Type OnAppExit { get; set; } 

		/// <summary>
		/// Holds only a Type, so the type supplying the dictionary is what gets recorded here.
		/// </summary>
		public Type GlobalDictionary { get; set; } 
	}
}
