/*
 * Erase progress tracking that polls the engine's progress object on a background worker and
 * passes scaled values to the burn context. Polling waits in one-second steps for the engine
 * thread to end, reporting after each wait and once more afterwards. UpdateProgress divides the
 * reported integer back into the context's EraseProgress.
 */
using System.ComponentModel;
using BurnAPILib;
using System;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Burn.BurnAPIModel.Actions;

namespace Ellemex.Framework.Burn.BurnAPIModel
{

	internal sealed class EraseProcess : AbstractProcess<ISimpleProgress>
	{

		/// <summary>
		/// ReportProgress carries an int, so multiplying by 100000 keeps five decimal digits: an
		/// engine value of 0.42317 travels as 42317 and is divided back to 0.42317.
		/// </summary>
		private const double scaleFactor = 100000L;
		private ISimpleProgress burnEngineEraseProgress;

		public EraseProcess(BurnContext parent, EraseAction action)
			: base(parent, action)
		{
		}

		protected override void Polling(object sender, DoWorkEventArgs e)
		{
			burnEngineEraseProgress = this.BurnEngineProgress;
		
			if (burnEngineEraseProgress == null)
			{
				throw new InvalidOperationException("No burnEngineEraseProgress given");
			}
			
			BackgroundWorker worker = sender as BackgroundWorker;
			double percent = 0;
			double oldPercent = 0;
			
			while (!burnEngineEraseProgress.WaitForThreadEnd(1000))
			{
				if (worker.CancellationPending == true)
				{
					break;
				}

				percent = (double)burnEngineEraseProgress.GetProgress();
				percent = percent * scaleFactor;
				worker.ReportProgress((int)percent);
				// A drop below the previous value is logged as a new erase phase, for example 0.95
				// followed by 0.02.
				if (oldPercent > percent)
				{
					Logger.Warn(String.Format("New erase phase started {0}", (percent / scaleFactor)));
				}
				oldPercent = percent;
				Logger.Debug(String.Format("Erase progress {0}", (percent / scaleFactor)));

			}

			// Reading once more after the loop reports the final value even when the loop ended
			// through cancellation.
			percent = (double)burnEngineEraseProgress.GetProgress();
			percent = percent * scaleFactor;
			worker.ReportProgress((int)percent);
			Logger.Debug(String.Format("Erase progress {0}", (percent/scaleFactor)));
		}

		protected override void UpdateProgress(object sender, ProgressChangedEventArgs e)
		{
			parentContext.EraseProgress = e.ProgressPercentage / scaleFactor;
		}
	}

}
