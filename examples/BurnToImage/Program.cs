/*
 * Builds a data compilation from one folder, burns it to the model's image recorder into a file
 * and prints the size, the progress and the final result. It returns 1 when the runtime cannot run
 * the burn action and 0 after a finished burn.
 */
using System;
using System.Linq;
using System.Threading;
using Ellemex.Framework.Burn.BurnAPIModel;
using Ellemex.Framework.Burn.BurnAPIModel.Impl;
using Ellemex.Framework.Burn.ViewModel;

// Usage: BurnToImage.exe <folder> <image.iso>
// Burns a data compilation of the folder to the image recorder and prints the progress.
static class Program
{
    static int Main(string[] args)
    {
        using (var model = new BurnAPIBurnModel())
        {
            var compilation = (IDataCompilation)model.CompilationFactory.CreateDataCompilation();
            ((VXSBurnAPITree)compilation.Tree).RootNode.AddRecursive(new[] { args[0] }, DirectoryFillMode.DirectoryFillMode_Unique);
            // First throws when no device is an image recorder.
            var recorder = model.OpticalDevicesProvider.Devices.First(d => d.IsImageRecorder);
            var context = new BurnContext(model) { TargetDevice = recorder, Compilation = compilation, ImageRecorderFileName = args[1] };
            while (!compilation.CanBurn(context)) Thread.Sleep(50);
            int size;
            compilation.GetSize(out size);
            Console.WriteLine("Compilation: " + size + " bytes");

            var finished = new ManualResetEvent(false);
            // Subscribed before Start so even a quick finish sets the event; until then the loop
            // below prints progress every 200 ms.
            context.ActionFinished += (s, e) => finished.Set();
            try
            {
                context.Actions.Burn.Prepare();
                context.Actions.Burn.Start();
            }
            catch (NotImplementedException e)
            {
                Console.WriteLine("This runtime cannot run the burn action: " + e.Message);
                return 1;
            }
            while (!finished.WaitOne(200))
                Console.WriteLine("Progress: {0:P0} ({1})", context.BurnProgress, context.CurrentBurnPhase);
            Console.WriteLine("Result: " + context.LastError.FinalResult + ", image written: " + args[1]);
            context.Actions.Burn.Done();
            return 0;
        }
    }
}
