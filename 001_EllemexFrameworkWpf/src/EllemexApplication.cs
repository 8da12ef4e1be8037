using System;
using System.Windows;
using Ellemex.Framework.Toolkit;
using System.Globalization;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Reflection;

namespace Ellemex.Framework.Wpf {
	/// <summary>
	/// Base application that enforces the order construct, Init, OnStartup, then OnExit through a
	/// single state field guarded by initlock; framework members are usable only between Usable and
	/// Failed.
	/// </summary>
	public abstract class EllemexApplication : Application, IEllemexApplicationEssential {
		/// <summary>
		/// Declaration order matters: Init and CheckInit compare states with &gt;=, so a new value
		/// must keep its place relative to NotStartedUp.
		/// </summary>
		public enum ApplicationState {
			NotConstructed,
			NotInitialized,
			NotStartedUp,
			RunningStartup,
			Failed,
			Usable,
			Ready,
			Exiting,
			Exited,
		};

		/// <summary>
		///     Is application using global watcher for language change? 
		///     Modify atomicaly please!
		/// </summary>
		public bool UseGlobalLanguageWatcher = false;

		private EllemexMiniApplication miniApplication = null;
		private LanguageChangeWatcher languageChangeWatcher = null;
		private ApplicationState applicationState = ApplicationState.NotConstructed;
		private IApplicationPolicy temporaryPolicyStorage = null;

		/// <summary>
		/// Returns null when the running Application is not derived from this class.
		/// </summary>
		public static new EllemexApplication Current {
			get {
				return Application.Current as EllemexApplication;
			}
		}

		public static EllemexApplication CurrentApp {
			get {
				return Current;
			}
		}

		/// <summary>
		/// Read in the constructor, so it must be set before the application object is created to
		/// have any effect.
		/// </summary>
		public static bool EnableAssemblyHooksProcessingByReflection = true;

		/// <summary>
		///     OnStartup of all child intializers of this application.
		///     Initializers members are called in addition to OnStartup of this class.
		///     May be lazily loaded - will not do it until accessed.
		/// </summary>
		protected IEnumerable<Lazy<IEllemexWpfInitializer>> Initializers { get; set; }

		public bool EnableLanguageMetadataOverride = true;

		protected bool UseUiElementRegistrator = true;

		/// <summary>
		///    Allow watching for system settings events within the framework.
		///    Allows reaction to culture change events. (Default: true)
		///    See: EllemexApplication.EnableLanguageMetadataOverride
		/// </summary>
		public bool EnableSystemPrefsEvents = true;

		private readonly object initlock = new object();

		/// <summary>
		/// Hooks from the entry assembly are loaded or explicitly skipped here, before any policy
		/// exists, so OnStartup can merge their dictionaries later.
		/// </summary>
		protected EllemexApplication()
			: base() {

			// Initializers shouldn't be null
			Initializers = new Lazy<IEllemexWpfInitializer>[0];

			// Registering hooks inside entry assemlby
			if (EnableAssemblyHooksProcessingByReflection) {
				AssemblyHooksProcessing.LoadHooks(Assembly.GetEntryAssembly());
			} else {
				AssemblyHooksProcessing.SkipLoadHooks();
			}

			applicationState = ApplicationState.NotInitialized;
		}

		/// <summary>
		/// Convenience form that moves straight to NotStartedUp; subclasses using the parameterless
		/// form must call Init before OnStartup runs.
		/// </summary>
		protected EllemexApplication(IApplicationPolicy policy)
			: this() {
			Init(policy);
		}

		public ApplicationState State {
			get {
				return applicationState;
			}
		}

		/// <summary>
		/// Accepts a policy only once, and only before startup; a second call, or a call after
		/// startup, throws FatalFrameworkException.
		/// </summary>
		public void Init(IApplicationPolicy policy) {
			lock (initlock) {
				if (applicationState >= ApplicationState.NotStartedUp) {
					Logger.Error("Wrong application state", applicationState);
					throw new FatalFrameworkException("Policy already assigned");
				}

				temporaryPolicyStorage = policy;
				applicationState = ApplicationState.NotStartedUp;
			}
		}

		/// <summary>
		/// Any state other than NotStartedUp throws here; each case names the ordering mistake so
		/// the caller can tell a missing Init from a double or late start.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e) {
			try {
				lock (initlock) {
					switch (applicationState) {
					case ApplicationState.NotConstructed:
					case ApplicationState.NotInitialized:
						throw new FatalFrameworkException("EllemexApplication initialization failed, policy not assigned at OnStartup() (before showing first window).");
					case ApplicationState.RunningStartup:
						throw new FatalFrameworkException("EllemexApplication.OnStartup() called recursively.");
					case ApplicationState.Failed:
					case ApplicationState.Usable:
					case ApplicationState.Ready:
						throw new FatalFrameworkException("EllemexApplication.OnStartup() called twice.");
					case ApplicationState.Exiting:
					case ApplicationState.Exited:
						throw new FatalFrameworkException("EllemexApplication.OnStartup() called after Application destroying started. Please ensure that the application doesn't exit before OnStartup is finished.");
					default:
						applicationState = ApplicationState.RunningStartup;
						break;
					}
				}

				// Still in RunningStartup state, but allow operations to actuall run

				AssemblyHooksProcessing.MergeGlobalDictionaries(); // requires the application to be initialized
				// Touching Value creates each lazy initializer now, so all of them exist before
				// startup proceeds.
				foreach (var lazy in Initializers) { // forced loading here
					lazy.Value.MergeGlobalDictionaries();
				}

				// The mini application is built from the stored policy under the lock, so state
				// readers never see Usable before miniApplication is assigned.
				lock (initlock) {
					miniApplication = EllemexMiniApplication.Create(temporaryPolicyStorage, this);

					if (UseUiElementRegistrator) {
						miniApplication.UIElementRegistrator.FirstWindowShow += (o, ev) => this.OnFirstWindowShow(ev);
						miniApplication.UIElementRegistrator.LastWindowClose += (o, ev) => this.OnLastWindowClose(ev);
					}

					// From this perspective we can enter framework API
					applicationState = ApplicationState.Usable;
				}

				// Without MUI the language watcher is forced on, overriding whatever the caller
				// set.
				if (!CommonLocations.MUIEnabled) {
					UseGlobalLanguageWatcher = true;
				}
				if (UseGlobalLanguageWatcher) {
					languageChangeWatcher = new LanguageChangeWatcher();
				}

				// The mini application starts before base.OnStartup so Startup handlers can
				// already reach the framework members, which require Usable.
				miniApplication.OnStartup();
				base.OnStartup(e); // App.Startup event is fired here

				// Entry-assembly hooks and initializers run after Startup handlers, and only then
				// does the state become Ready.
				AssemblyHooksProcessing.OnAppStart(); // here because it needs to know the application object
				foreach (var lazy in Initializers) {
					lazy.Value.OnStartup();
				}

				lock (initlock) {
					// From this perspective the framework is running.
					applicationState = ApplicationState.Ready;
				}
			} catch (FrameworkException ex) {
				// Only FrameworkException is caught; any other exception escapes OnStartup and
				// leaves the state at RunningStartup or Usable.
				lock (initlock) {
					applicationState = ApplicationState.Failed;
				}

				// NOTE - during startup we will hide this message
				if (ex is ImmediateExitException) {
					Logger.Debug("ImmediateExitException occurred, not calling OnStartupFailed");
				} else {
					Logger.Debug("Calling OnStartupFailed", ex);
					OnStartupFailed(ex);
				}

				Logger.Warn("Exception during startup, exiting asynchronously", ex);

				// Navigation is cancelled and shutdown is posted to the dispatcher instead of
				// called inline, so the exit does not happen inside OnStartup, where OnExit would
				// throw. The exit code is 1.
				Navigating += (s, ev) => ev.Cancel = true;
				Dispatcher.BeginInvoke(new Action(() => {
					Logger.Debug("Shutting down due to request");
					Shutdown(1);
				}));
			}
		}

		protected virtual void OnStartupFailed(FrameworkException ex) {

		}

		/// <summary>
		/// Exiting while still in RunningStartup or Usable throws, because the startup sequence
		/// would be cut off midway.
		/// </summary>
		protected override void OnExit(ExitEventArgs e) {
			lock (initlock) {
				switch (applicationState) {
				case ApplicationState.Usable:
				case ApplicationState.RunningStartup:
					// If entered before the startup sequence finishes OR while settings up windows
					Logger.Error("Exiting during running the startup", applicationState);
					throw new FatalFrameworkException("The application exits at the time when startup sequence is running. Please ensure that the application shutdown is not triggered before EllemexApplication.OnStartup() is finished.");
				}

				// From this place forward, API won't be accessible to concurrently running threads
				applicationState = ApplicationState.Exiting;
			}

			// Exit hooks run in the reverse of the startup layering: hooks, initializers, base
			// Exit handlers, then the mini application. A FrameworkException from any of them
			// skips the rest but still reaches Exited.
			if (languageChangeWatcher != null)
				languageChangeWatcher.Dispose();

			try {
				AssemblyHooksProcessing.OnAppExit();
				foreach (var lazy in Initializers) {
					lazy.Value.OnExit();
				}
				base.OnExit(e);
				// The mini application is null when startup failed before it was created.
				if (miniApplication != null)
					miniApplication.OnExit();
			} catch (FrameworkException ex) {
				Logger.Warn("Exception during exit sequence", ex);
			}

			lock (initlock) {
				applicationState = ApplicationState.Exited;
			}
		}

		public event EventHandler<FirstWindowShowEventArgs> FirstWindowShow;
		public event EventHandler<LastWindowCloseEventArgs> LastWindowClose;

		/// <summary>
		/// Raised from the registrator after the first window has rendered. A FrameworkException
		/// here is handled like a startup failure: state goes to Failed and the application shuts
		/// down with code 1.
		/// </summary>
		protected virtual void OnFirstWindowShow(FirstWindowShowEventArgs e) {
			try {
				var xevent = FirstWindowShow;
				if (xevent != null) xevent(this, e);
			} catch (FrameworkException ex) {
				lock (initlock) {
					applicationState = ApplicationState.Failed;
				}

				// NOTE - during startup we will hide this message
				if (ex is ImmediateExitException) {
					Logger.Debug("ImmediateExitException occurred, not calling OnStartupFailed");
				} else {
					Logger.Debug("Calling OnStartupFailed", ex);
					OnStartupFailed(ex);
				}

				Logger.Warn("Exception during OnFirstWindowShow, exiting asynchronously", ex);

				Navigating += (s, ev) => ev.Cancel = true;
				Dispatcher.BeginInvoke(new Action(() => {
					Logger.Debug("Shutting down due to request");
					Shutdown(1);
				}));
			}
		}

		/// <summary>
		/// Only records Failed and logs; the exit still goes ahead.
		/// </summary>
		protected virtual void OnLastWindowClose(LastWindowCloseEventArgs e) {
			// no matter what we do here, we won't be able to cancel the exit
			try {
				var xevent = LastWindowClose;
				if (xevent != null) xevent(this, e);
			} catch (FrameworkException ex) {
				Logger.Warn("Exception during OnLastWindowClose", ex);
				lock (initlock) {
					applicationState = ApplicationState.Failed;
				}
			}
		}

		/// <summary>
		///     Gets or sets the UI Culture for eventual user interface elements.
		/// 
		///     May throw an exception on value set, according to current Application Policy.
		/// </summary>
		/// <value>
		///     The UI culture.
		/// </value>
		public CultureInfo UICulture {
			get {
				CheckInit();
				return miniApplication.UICulture;
			}
			set {
				CheckInit();
				miniApplication.UICulture = value;
			}
		}

		/// <summary>
		///     Sets the current UI culture. 
		///     May throw an exception, according to application policy setings.
		/// </summary>
		/// <param name="ci">The value to be set.</param>
		public void SetCurrentUICulture(CultureInfo ci, bool shouldThrow) {
			// Unlike UICulture, this does not call CheckInit and throws a null reference exception
			// if called before startup.
			miniApplication.SetCurrentUICulture(ci, shouldThrow);
		}

		/// <summary>
		///     Called when UI culture changes.
		/// </summary>
		public event UICultureChangingEventHandler UICultureChanging;

		/// <summary>
		///     Called after UI culture has been changed.
		/// </summary>
		public event UICultureChangedEventHandler UICultureChanged;

		/// <summary>
		/// Handlers run synchronously on the UI thread, blocking the caller if needed, so Cancel
		/// can be read back. The return value is true when the change may proceed.
		/// </summary>
		internal virtual bool OnUICultureChanging(UICultureChangingEventArgs e) {
			UICultureChangingEventHandler tempEvent = UICultureChanging;
			if (tempEvent != null) {
				if (Dispatcher.CheckAccess()) {
					tempEvent(this, e);
				} else {
					Dispatcher.Invoke(new Action(() => tempEvent(this, e)));
				}
				return !e.Cancel;
			}
			return true;
		}

		/// <summary>
		/// When raised off the UI thread, handlers run later through BeginInvoke, so the caller
		/// does not wait for them.
		/// </summary>
		internal virtual void OnUICultureChanged(UICultureChangedEventArgs e) {
			UICultureChangedEventHandler tempEvent = UICultureChanged;
			if (tempEvent != null) {
				if (Dispatcher.CheckAccess()) {
					tempEvent(this, e);
				} else {
					Dispatcher.BeginInvoke(new Action(() => tempEvent(this, e)));
				}
			}
		}

		/// <summary>
		///     Object containing various locations of the automatically generated company-oriented directory structure.
		/// </summary>
		public CommonLocations CommonLocations {
			get {
				CheckInit();
				return miniApplication.CommonLocations;
			}
		}

		/// <summary>
		///     List of all windows
		/// </summary>
		public IEnumerable<Window> AllWindows {
			get {
				CheckInit();
				return miniApplication.AllWindows;
			}
		}

		public IApplicationPolicy ApplicationPolicy {
			get {
				CheckInit();
				return miniApplication.ApplicationPolicy;
			}
		}

		/// <summary>Gets the name of the application.</summary>
		/// <returns>The name of the application.</returns>
		public string Name {
			get {
				CheckInit();
				return miniApplication.Name;
			}
		}

		/// <summary>Gets the version of the application.</summary>
		/// <returns>The version of the application.</returns>
		public string Version {
			get {
				CheckInit();
				return miniApplication.Version;
			}
		}

		/// <summary>Gets the product name of the application.</summary>
		/// <returns>The product name of the application.</returns>
		public string ProductName {
			get {
				CheckInit();
				return miniApplication.ProductName;
			}
		}

		/// <summary>Gets the copyright string fro the application.</summary>
		/// <returns>The copyright string for the application.</returns>
		public string Copyright {
			get {
				CheckInit();
				return miniApplication.Copyright;
			}
		}

		/// <returns>An application address.</returns>
		public string CompanyAddress {
			get {
				CheckInit();
				return miniApplication.CompanyAddress;
			}
		}

		/// <returns>An application trademark disclaimer.</returns>
		public string TrademarkDisclaimer {
			get {
				CheckInit();
				return miniApplication.TrademarkDisclaimer;
			}
		}

		/// <summary>
		///     Access Control Codes replacement setting value.
		///     This setting affects if any ACC strings will be translated to newline, or tab character (or removed)
		/// </summary>
		/// <remarks>
		///     If true (default), if localized and protected string containts any ACC characters, it these characters will be replaced
		///     with a corresponding trivial value (see Access Control Characters enumerator).
		///     If false, unprintable characters will be removed.
		/// </remarks>
		public bool ReplaceControlCodes {
			get {
				CheckInit();
				return miniApplication.ReplaceControlCodes;
			}
			set {
				CheckInit();
				miniApplication.ReplaceControlCodes = value;
			}
		}

		public void OpenLicenseLink(int licenseSpecificId) {
			CheckInit();
			miniApplication.OpenLicenseLink(licenseSpecificId);
		}

		/// <summary>
		/// Failed still passes, so these members stay usable after a startup failure, for example
		/// from OnStartupFailed. RunningStartup does not, since the mini application is made only
		/// at its end.
		/// </summary>
		private void CheckInit() {
			switch (applicationState) {
			case ApplicationState.NotConstructed:
			case ApplicationState.NotInitialized:
				throw new FatalFrameworkException("Application not initialized, did you forget to call Init or supply empty Policy at the constructor?");
			case ApplicationState.NotStartedUp:
			case ApplicationState.RunningStartup:
				throw new FatalFrameworkException("Need to initialize inner components before making this functionality available. Please access it in Application.Startup event, in overloaded EllemexApplication.OnStartup() after calling base.OnStartup(), or later.");
			case ApplicationState.Exiting:
			case ApplicationState.Exited:
				throw new FatalFrameworkException("Application is already exited, cannot use this functionality.");
			}
		}
	}
}
