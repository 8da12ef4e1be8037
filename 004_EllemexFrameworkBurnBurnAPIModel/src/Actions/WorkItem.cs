using System.Collections.Generic;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
    /// <summary>
    /// This class is used to encapsulate information about the action to be performed.
    /// </summary>
    internal class WorkItem
	{
        /// <summary>
        /// This is an enum for recognition of different actions.
        /// Special Actions are performed by intereacting directly with the action object.
        /// </summary>
        public enum ActionId
        {
            /// <summary>
            /// Undefined is the value of a new item, and the manager throws for it when the item is
            /// processed.
            /// </summary>
            Undefined = 0,
            Burn = 1,
            Erase = 2,
            Eject = 3, 
			EjectAndWaitForDisc = 4,
        }

        /// <summary>
        /// Used to indicate, which action is to be performed.
        /// </summary>
        public ActionId ActionIdentifier { get; set; }

        /// <summary>
        /// Used to specify the compilation for the ongoing process. Not necessarily specified.
        /// </summary>
        public ICompilation Compilation { get; set; }
        
        public string TemporaryImageCompilationFileName { get; set; }

		public OpticalDevice TargetDevice { get; set; }

		private HashSet<MediaType> _targetMediaTypes;
        /// <summary>
        /// Used to specify media types for WaitForMedia.
        /// </summary>
        public HashSet<MediaType> TargetMediaTypes
        {
			get
			{
				// An explicitly set collection takes precedence; otherwise the compilation's
				// supported types are used. Without a compilation each call returns a new empty
				// set, which the manager treats as nothing to wait for.
				if (_targetMediaTypes != null) 
				{ 
					return _targetMediaTypes; 
				}
				if (Compilation == null)
				{
					return new HashSet<MediaType>();
				}

				return Compilation.SupportedMediaTypes;
			}
			// Setting null falls back to the compilation's types.
			set { _targetMediaTypes = value; }
        }

        /// <summary>
        /// The current burning process phase. Used for processing of multiple work items in a
        /// chain of actions.
        /// </summary>
        public MultiBurnProcessPhase Phase { get; set; }
    }
}
