using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Ellemex.Framework.Toolkit;


namespace Ellemex.Framework.Wpf
{
	// Both "executing startup actions" and "merging resource dictionaries" must happen after
	// licensing and localization are set up. So all these actions must be very last in the
	// OnStartup() override chain and hence placed in the same source file.
	internal static class AssemblyHooksProcessing
	{
		// HashSets cannot contain duplicates which makes them preferable over List
		private static HashSet<Type> appStartupActions = new HashSet<Type>();
		private static HashSet<Type> appExitActions = new HashSet<Type>();
		private static readonly HashSet<Type> GlobalDictionaryContainers = new HashSet<Type>();

		// Must never be NotStarted in normal operation. This is here merely for diagnostics
		// to distinguish between an unexpected exception on the TOP of the stack from
		// the first exception on the BOTTOM of the stack.
		private enum HooksProcessingState
		{
			NotStarted,
			HookLoadInProgressOrFailed,
			HooksLoaded,
			StartupCalled,
			Exited
		}

		private static HooksProcessingState state = HooksProcessingState.NotStarted;
		private static readonly object StateLock = new object();
	
		/// <summary>
		/// Runs once per process; a second call only logs, and a null assembly leaves the state at
		/// HookLoadInProgressOrFailed, so start, exit and merging later refuse to run.
		/// </summary>
		public static void LoadHooks(Assembly mainAssembly)
		{
		    Logger.Debug("started");

			lock (StateLock)
			{
				if (state != HooksProcessingState.NotStarted)
				{
					Logger.Error("LoadHooks is called twice, bailing out");
					return;
				}
				// Set before any work so an exception thrown below leaves a state that tells a
				// failed load apart from one that never started.
				state = HooksProcessingState.HookLoadInProgressOrFailed;
			
			    if (mainAssembly == null)
			    {
			        Logger.Warn("mainAssembly is null, bailing out");
			        return;
			    }
			    Guid hookGuid = typeof (EllemexWpfAssemblyHook).GUID;

			    AssemblyName[] referencedAssemblies = mainAssembly.GetReferencedAssemblies();

			    // Reflection-only loads do not resolve their own dependencies; this handler loads
			    // each one reflection-only too. It is removed after the loop, also when an exception
			    // escapes it.
			    AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += OnReflectionOnlyAssemblyResolve;
			    try
			    {
					foreach (AssemblyName dependentAssemblyName in referencedAssemblies)
					{
						if (dependentAssemblyName == null || dependentAssemblyName.Name == null) { continue; }

						Assembly dependentAssembly = null;

						try
						{
							var fullname = dependentAssemblyName.FullName;
							if (!string.IsNullOrEmpty(fullname))
							{
								// Reflection-only inspection lets the attributes be read without
								// running any code in assemblies that carry no hook.
								dependentAssembly = Assembly.ReflectionOnlyLoad(fullname);
							}
						}
						catch (System.IO.FileNotFoundException e)
						{
							Logger.Warn("cannot open dependent assembly for reflection", dependentAssemblyName, e);
							dependentAssembly = null;
						}
						catch (System.IO.FileLoadException e)
						{
							Logger.Warn("cannot open dependent assembly for reflection", dependentAssemblyName, e);
							dependentAssembly = null;
						}
						catch (BadImageFormatException e)
						{
							Logger.Warn("cannot open dependent assembly for reflection", dependentAssemblyName, e);
							dependentAssembly = null;
						}

					    if (dependentAssembly == null)
					    {
					        continue;
					    }

					    var cad = CustomAttributeData.GetCustomAttributes(dependentAssembly);
	                    // Attributes are matched by GUID because the reflection-only context yields
	                    // types that are not equal to the loaded hook type.
	                    if (!cad.Any(attr => attr.Constructor.DeclaringType.GUID == hookGuid))
	                    {
	                        continue;
	                    }

					    Assembly asm;
					    try
					    {
					        // The assembly is loaded for execution only once the hook attribute is
					        // confirmed, because the attribute objects must be instantiated to read
					        // their Type values.
					        asm = Assembly.Load(dependentAssemblyName);
					    }
					    catch (System.IO.FileNotFoundException e)
					    {
					        Logger.Error("cannot load dependent assembly for executing hooks", dependentAssemblyName, e);
					        asm = null;
					    }
					    catch (System.IO.FileLoadException e)
					    {
					        Logger.Error("cannot load dependent assembly for executing hooks", dependentAssemblyName, e);
					        asm = null;
					    }
					    catch (BadImageFormatException e)
					    {
					        Logger.Error("cannot load dependent assembly for executing hooks", dependentAssemblyName, e);
					        asm = null;
					    }

					    if (asm == null)
					    {
					        continue;
					    }

					    object[] hooks = asm.GetCustomAttributes(typeof (EllemexWpfAssemblyHook), true);
					    foreach (EllemexWpfAssemblyHook hook in hooks)
					    {
					        if (hook.OnAppStart != null)
					        {
					            // The sets drop duplicates, so a type named by several hooks is
					            // constructed only once; running order follows the set and is not
					            // guaranteed.
					            appStartupActions.Add(hook.OnAppStart);
					        }

					        if (hook.OnAppExit != null)
					        {
					            appExitActions.Add(hook.OnAppExit);
					        }

					        if (hook.GlobalDictionary != null)
					        {
					            GlobalDictionaryContainers.Add(hook.GlobalDictionary);
					        }
					    }
				    
				    }
			    }
			    finally
			    {
			        AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= OnReflectionOnlyAssemblyResolve;
			    }

			    state = HooksProcessingState.HooksLoaded;
			}
            Logger.Debug("finished");
		}

		/// <summary>
		/// Lets start, exit and merging run with empty sets when no assembly is scanned.
		/// </summary>
		public static void SkipLoadHooks()
		{
			lock (StateLock)
			{
				state = HooksProcessingState.HooksLoaded;
			}
		}


		private static Assembly OnReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
		{
			return Assembly.ReflectionOnlyLoad(args.Name);
		}			

		/// <summary>
		/// Runs each startup action at most once, only after hooks are loaded; any other state is
		/// logged and ignored.
		/// </summary>
		public static void OnAppStart()
		{
			lock (StateLock)
			{
				if (state != HooksProcessingState.HooksLoaded)
				{
					Logger.Error("OnAppStart hook called at the wrong state", state);
					return;
				}

				// Exchange to null to permit the garbage collector to delete the whole
				// set (if it does that after Main() exits) and also to free some memory
				HashSet<Type> tmpSet = appStartupActions;
				appStartupActions = null;

				// tmpSet is null only in tests.
				if (tmpSet != null)
				{
				    Logger.Debug("Executing start actions started");
				    ExecuteActions(tmpSet);
				    Logger.Debug("Executing start actions finished");
				}

				state = HooksProcessingState.StartupCalled;
			}
		}

		public static void OnAppExit()
		{
			lock (StateLock)
			{
				switch (state)
				{
					case HooksProcessingState.HooksLoaded:
						Logger.Warn("OnAppExit before OnAppStart");
						goto case HooksProcessingState.StartupCalled; // C# fallthrough prohibited
					case HooksProcessingState.StartupCalled:
					{
						// The exchange leaves the field null, so a repeated call finds nothing to
						// run even if the state were reset.
						HashSet<Type> tmpSet = Interlocked.Exchange(ref appExitActions, null);

						// tmpSet is null only in tests.
						if (tmpSet != null)
						{
						    Logger.Debug("Executing exit actions started");
						    ExecuteActions(tmpSet);
						    Logger.Debug("Executing exit actions finished");
						}

						state = HooksProcessingState.Exited;
						break;
					}
					default:
					{
						Logger.Error("OnAppExit called in wrong state", state);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Each action is triggered by calling its public parameterless constructor; types without
		/// one are skipped silently, and an exception from a constructor propagates to the caller.
		/// </summary>
		private static void ExecuteActions(IEnumerable<Type> actions)
		{
			foreach (Type action in actions)
			{
				if (action == null) continue;

				var constructor = action.GetConstructor(Type.EmptyTypes);
				if (constructor == null) continue;

				constructor.Invoke(null);
			}
		}


		/// <summary>
		/// Allowed before or after OnAppStart, but not after exit or a failed load.
		/// </summary>
		public static void MergeGlobalDictionaries()
		{
			lock (StateLock)
			{
				if (state != HooksProcessingState.HooksLoaded && state != HooksProcessingState.StartupCalled)
				{
					Logger.Error("MergeGlobalDictionaries called in wrong state", state);
					return;
				}

                Logger.Debug("Loading global dictionaries started");

				foreach (Type t in GlobalDictionaryContainers)
				{
					if (t == null) continue;

					// A container must expose a static, public property named Dictionary of type
					// ResourceDictionary; anything else is skipped.
					PropertyInfo pi = t.GetProperty("Dictionary", typeof(ResourceDictionary));
					if (pi == null) continue;

					var rd = pi.GetValue(null, null) as ResourceDictionary;
					
					if (rd == null) continue;

					// Inserting at index 0 puts these dictionaries first in the list, where later
					// merged dictionaries and the application's own resources take precedence over
					// them.
					EllemexApplication.Current.Resources.MergedDictionaries.Insert(0, rd);
				}

                Logger.Debug("Loading global dictionaries finished");
			}
		}
	}
}
