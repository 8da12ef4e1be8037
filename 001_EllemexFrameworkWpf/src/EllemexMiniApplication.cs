/*
 * Holds the application-wide essentials as a single instance: the application policy, the common
 * locations, the localizer and the UI element registrator. Create builds it under a lock, refuses
 * a second creation, and runs Init, which initializes the policy, then the common locations, then
 * the localizer, and turns any framework failure into a FrameworkException after calling CleanUp.
 * OnStartup attaches the optional language override and subscribes to the policy's Changed event.
 * OnExit removes that subscription and calls CleanUp, which disposes the localizer and
 * uninitializes the policy. Most properties read through the policy or the localizer, so they need
 * a successful Init and no CleanUp yet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using Nfx = Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Wpf
{
	// This class is used to initialize a basic EllemexApplicationEssential
	class EllemexMiniApplication : IEllemexApplicationEssential, IEllemexApplicationEssentialInternal
	{
		// ==================== Singleton pattern ====================

		static volatile EllemexMiniApplication instance = null;
		/// <summary>
		/// Shared by Create and Current, so two concurrent Create calls cannot both pass the null
		/// check on instance.
		/// </summary>
		static object lockcreate = new Object();

		UIElementRegistrator uiElementRegistrator;
		OverrideLanguageMetadata overrideLanguageMetadata;

		private EllemexMiniApplication()
		{
		}

		private void Init(Nfx.IApplicationPolicy policy, bool useUiElementRegistrator)
		{
			// A null policy goes through InitFailed, which always throws, so the steps below never
			// run with null; Create already rejects null before reaching here.
			if (policy == null)
			{
				InitFailed(new Nfx.FrameworkException("Invalid license"));
			}

			applicationPolicy = policy;

			// The policy is initialized before CommonLocations is built, because CommonLocations
			// is constructed from that policy.
			try
			{
				// Init application policy
				applicationPolicy.Initialize();
			}
			catch (Nfx.FrameworkException e)
			{
				InitFailed(new Nfx.FrameworkException("Cannot initialize license", e));
			}

			try
			{
				// Init common locations
				commonLocations = new Nfx.CommonLocations(policy);
			}
			catch (Nfx.FrameworkException e)
			{
				InitFailed(new Nfx.FrameworkException("Cannot initialize common locations", e));
			}

			// Init localization
			try
			{
				localizer = new Localizer();
			}
			catch (Nfx.FrameworkException e)
			{
				InitFailed(new Nfx.FrameworkException("Cannot initialize localization", e));
			}

			// When registration is off, the do-nothing NullUiElementRegistrator stands in, so
			// callers can use UIElementRegistrator without a null check.
			uiElementRegistrator = useUiElementRegistrator ? (UIElementRegistrator)new RealUIElementRegistrator() : new NullUiElementRegistrator();
		}

		/// <summary>
		/// Releases whatever Init has set up so far and then throws, so it never returns; Init
		/// relies on this and uses it like a throw statement.
		/// </summary>
		private void InitFailed(Exception e)
		{
			CleanUp();
			throw new Nfx.FrameworkException("Ellemex Application Essentials initialization failed", e);
		}

		public static EllemexMiniApplication Create(Nfx.IApplicationPolicy policy) 
		{
			return Create(policy, null, true);
		}

		public static EllemexMiniApplication Create(Nfx.IApplicationPolicy policy, bool useUiElementRegistrator)
		{
			return Create(policy, null, useUiElementRegistrator);
		}

		public static EllemexMiniApplication Create(Nfx.IApplicationPolicy policy, EllemexApplication ellemexApplication)
		{
			return Create(policy, ellemexApplication, true);
		}

		/// <summary>
		/// The other three overloads all land here, passing a null application and/or turning
		/// registration on.
		/// </summary>
		public static EllemexMiniApplication Create(Nfx.IApplicationPolicy policy, EllemexApplication ellemexApplication, bool useUiElementRegistrator)
		{
			if (policy == null)
				throw new Nfx.FrameworkException("No valid policy");

			lock (lockcreate)
			{
				// Only one instance may exist per process: a second Create throws, even after
				// OnExit has run CleanUp.
				if (instance != null)
					throw new Nfx.FrameworkException("Double creation of application essentials");

				instance = new EllemexMiniApplication();
				instance.Init(policy, useUiElementRegistrator);


			}

			return instance;
		}


		/// <summary>
		/// Throws instead of returning null when Create has not run yet.
		/// </summary>
		public static EllemexMiniApplication Current
		{
			get
			{
				lock (lockcreate)
				{
					if (instance == null)
						throw new Nfx.FrameworkException("Application essentials not created");

					return instance;
				}
			}
		}


		// ==================== Workbench stuff ====================


		public Ellemex.Framework.Toolkit.CommonLocations CommonLocations
		{
			get { return commonLocations; }
		}


		public IEnumerable<Window> AllWindows
		{
			get
			{
				return ApplicationObjects.GetAllWindows();
			}
		}

        Ellemex.Framework.Toolkit.IApplicationPolicy applicationPolicy;

        public Ellemex.Framework.Toolkit.IApplicationPolicy ApplicationPolicy
        {
            get { return applicationPolicy; }        
        }

		Localizer localizer;

		public Localizer Localizer
		{
			get
			{
				return localizer;
			}
		}

        Ellemex.Framework.Toolkit.CommonLocations commonLocations;


		public UIElementRegistrator UIElementRegistrator
		{
			get
			{
				return uiElementRegistrator;
			}
		}

		public CultureInfo UICulture
		{
			get
			{
				return localizer.CurrentUICulture;
			}
			set
			{
				localizer.CurrentUICulture = value;
			}
		}

		public string Name
		{
			get
			{
				return applicationPolicy.GetApplicationName();
			}
		}


		public string Version
		{
			get 
			{
				return applicationPolicy.GetApplicationVersion();
			}
		}

		public string ProductName
		{
			get
			{
				return applicationPolicy.GetProductName();
			}
		}

		public string Copyright
		{
			get
			{
				return applicationPolicy.GetCopyright(UICulture);
			}
		}

		public string CompanyAddress
		{
			get
			{
				return applicationPolicy.GetCompanyAddress(UICulture);
			}
		}

		public string TrademarkDisclaimer
		{
			get
			{
				return applicationPolicy.GetTrademarkDisclaimer(UICulture);
			}
		}

		/// <summary>
		/// Returns early when the policy gives no link for this id. Otherwise it starts the browser
		/// on a background thread so the caller does not wait, and a Win32Exception from
		/// Process.Start is dropped.
		/// </summary>
		public void OpenLicenseLink(int licenseSpecificId)
		{
			var url = applicationPolicy.GetLicenseWeblink(licenseSpecificId, UICulture);
			if (url == null)
				return;
			// Start browser
			Thread t = new Thread(new ThreadStart(() =>
			{
				try
				{
					Process.Start(url.ToString());
				}
				catch (Win32Exception) // Cannot start, ignore
				{ }
				}));

			t.IsBackground = true;
			t.Start();
		}

		public void SetCurrentUICulture(CultureInfo ci, bool shouldThrow)
		{
			localizer.SetCurrentUICulture(ci, shouldThrow);
		}


		/// <summary>
		/// Defaults to false; nothing in this class reads it.
		/// </summary>
		public bool ReplaceControlCodes
		{
			get;
			set;
		}

		/// <summary>
		/// The language override is created only when an EllemexApplication exists and enables it.
		/// The Changed subscription made here is removed again in OnExit.
		/// </summary>
		public void OnStartup()
		{
			// Binding initialize for XmlLangauge Manipulation
			if (EllemexApplication.Current != null && EllemexApplication.Current.EnableLanguageMetadataOverride)
			{
				overrideLanguageMetadata = new OverrideLanguageMetadata();
			}

			// Hook up ILicense's Changed event
			if (applicationPolicy != null)
				applicationPolicy.Changed += OnLicenseUpdate;
		}


		public void OnLicenseUpdate(object sender, EventArgs e)
		{
		}

		public void OnExit()
		{
			// Unhook ILicense's Changed event
			if (applicationPolicy != null)
				applicationPolicy.Changed -= OnLicenseUpdate;

			CleanUp();
		}

		/// <summary>
		/// Each step swallows FrameworkException, so one failing release does not stop the next.
		/// Both fields are nulled afterward, which makes a second call do nothing.
		/// </summary>
		void CleanUp()
		{
			try
			{
				// Free localizer
				if (localizer != null)
					localizer.Dispose();
			}
			catch (Nfx.FrameworkException)
			{ }

			try
			{
				// Exit application policy
				if (applicationPolicy != null)
					applicationPolicy.Uninitialize();
			}
			catch (Nfx.FrameworkException)
			{ }

			localizer = null;
			applicationPolicy = null;
		}
	}
}
