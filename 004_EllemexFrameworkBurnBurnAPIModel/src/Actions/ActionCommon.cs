/*
 * Base for burn actions that are bound to one BurnContext. Whenever the context reports an action
 * state change, it re-runs the precondition check silently and raises CanExecuteChanged on both
 * commands. Bound controls then query getCanStart and getCanAbort again. Those read the cached
 * _canStart and _canAbort values, so a subclass must update _canStart by calling
 * ReactOnPreconditionResult from its CheckPrecondition. The base check never does so. Subclasses
 * supply Start and Abort.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;

using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
	abstract class ActionCommon : INotifyPropertyChanged
	{

		#region member
		protected Ellemex.Framework.Burn.ViewModel.BurnContext burnContext;
		/// <summary>
		/// Overwritten by every CheckPrecondition call, so it holds null after a check that found
		/// no recorder.
		/// </summary>
		protected OpticalDevice cachedTargetDevice;

		protected bool IsRunning = false;
		/// <summary>
		/// Last precondition result, kept so CanStart is only announced when the result flips.
		/// </summary>
		protected bool _oldPrecondition = false;
		protected bool _canAbort = false;
		protected bool _canStart = false;

		RelayCommand _startCommand = null;
		RelayCommand _abortCommand = null;
		#endregion

		#region constructor/deconstructor
		protected ActionCommon(BurnContext context)
		{
			if (context == null)
			{
				throw new System.ArgumentNullException("context");
			}
			burnContext = context;
			// Subscribing here means any state change in the shared context re-evaluates this
			// action, even one caused by another action.
			burnContext.ActionStateChangedEvent += new BurnContext.ActionStateChangedEventHandler(OnActionStateChanged);
		}

		~ActionCommon()
		{
			burnContext.ActionStateChangedEvent -= new BurnContext.ActionStateChangedEventHandler(OnActionStateChanged);
		}
		#endregion

		#region ICommands
		public ICommand StartCommand
		{
			get
			{
				if (_startCommand == null)
				{
					// Created on first access; CanExecute returns the cached flag rather than
					// re-running the precondition.
					_startCommand = new RelayCommand(param => this.Start(), param => this.getCanStart());
				}
				return _startCommand;
			}
		}
		public ICommand AbortCommand
		{
			get
			{
				if (_abortCommand == null)
				{
					_abortCommand = new RelayCommand(param => this.Abort(), param => this.getCanAbort());
				}
				return _abortCommand;
			}
		}
		#endregion

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnActionStateChanged(object sender, EventArgs e)
		{
			// Silent, because state changes can fire often and a failed check here is expected,
			// not worth a warning.
			CheckPrecondition(true);
			(StartCommand as RelayCommand).RaiseCanExecuteChanged();
			(AbortCommand as RelayCommand).RaiseCanExecuteChanged();
		}
		#endregion

		#region methods
		/// <summary>
		/// For example, a stored false followed by result true raises PropertyChanged("CanStart"),
		/// while true followed by true raises nothing; _canStart is written in both cases.
		/// </summary>
		protected virtual void ReactOnPreconditionResult(bool result)
		{
			bool oldPrecondition = _oldPrecondition;
			_oldPrecondition = result;
			_canStart = result;
			if (oldPrecondition != result)
			{
				this.OnPropertyChanged("CanStart");
			}
		}
		/// <summary>
		/// Checks whether the data given are valid enough to start a burn process.
		/// </summary>
		/// <param name="silent">If TRUE no warnings are written to the log.
		/// Otherwise the warnings are written to the log.</param>
		/// <returns>True, if the preconditions are met.</returns>
		protected virtual bool CheckPrecondition(bool silent)
		{
			cachedTargetDevice = burnContext.TargetDevice;
			if (cachedTargetDevice == null)
			{
				if (!silent)
				{
					Logger.Warn("ActionCommon.CheckPrecondition", "No recorder selected.");
				}
				return false;
			}

			// Only one action may run per context at a time.
			if (burnContext.ActionIsRunning)
			{
				if (!silent)
				{
					Logger.Warn("ActionCommon.CheckPrecondition", "Another action is already running.");
				}
				return false;
			}

			Ellemex.Framework.Toolkit.Logger.Test("ActionCommon.CheckPrecondition",
				"CheckingPrecondition returned TRUE");

			return true;
		}
		/// <summary>
		/// Checks the precondition, but throws an exception, if something is wrong.
		/// </summary>
		protected void CheckPossibilityToStart()
		{
			// Non-silent, so the reason for a refusal reaches the log before the exception.
			if (!CheckPrecondition(false))
			{
				throw new System.InvalidOperationException("Precondition failed, see log for details");
			}
		}

		public bool CanStart
		{
			get { return _canStart; }
		}

		protected bool getCanStart()
		{
			return this.CanStart;
		}

		public virtual bool CanAbort
		{
			get
			{
				return _canAbort;
			}
			protected set
			{
				_canAbort = value;
				// Raised on every assignment, even when the value does not change.
				OnPropertyChanged("CanAbort");
			}
		}
		protected bool getCanAbort()
		{
			return this.CanAbort;
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// The Conditional attribute removes this call entirely from non-DEBUG builds.
			VerifyPropertyName(propertyName);

			if (PropertyChanged != null)
			{
				var e = new PropertyChangedEventArgs(propertyName);
				PropertyChanged(this, e);
			}
		}

		[Conditional("DEBUG"), DebuggerStepThrough]
		private void VerifyPropertyName(string propertyName)
		{
			// Verify that the property name matches a real,  
			// public, instance property on this object.
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
				string msg = "Invalid property name: " + propertyName;

				if (_throwOnInvalidPropertyName)
					throw new Exception(msg);
				else
					Logger.Error("ActionCommon:VerifyPropertyName", msg);
			}
		}

		/// <summary>
		/// Static and false, so a bad property name is only logged as an error and never throws.
		/// </summary>
		static bool _throwOnInvalidPropertyName = false;

		#endregion

		public abstract void Start();
		public abstract void Abort();
	}
}
