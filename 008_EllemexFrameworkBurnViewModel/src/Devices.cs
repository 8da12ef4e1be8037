using System;
using System.Collections.Generic;
using System.Windows;

namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// Lists the optical drives and makes the image recorder.
    /// </summary>
    public abstract class OpticalDevicesProvider : IDisposable
    {
        private readonly List<OpticalDevice> devices = new List<OpticalDevice>();

        public IList<OpticalDevice> Devices
        {
            get { return devices; }
        }

        public abstract OpticalDevice CreateImageRecorder(object parameter);

        public virtual void Dispose()
        {
            foreach (OpticalDevice device in devices)
                device.Dispose();
        }
    }

    /// <summary>
    /// A drive and the disc in it.
    /// </summary>
    public class OpticalDevice : DependencyObject, IDisposable
    {
        public static readonly DependencyProperty CurrentDiscInDriveProperty =
            DependencyProperty.Register("CurrentDiscInDrive", typeof(OpticalMedia), typeof(OpticalDevice));

        public static readonly DependencyProperty DiscRecognitionStatusProperty =
            DependencyProperty.Register("DiscRecognitionStatus", typeof(DiscRecognitionStatus), typeof(OpticalDevice));

        public event EventHandler CurrentDiscInDriveChanged;

        public string Name { get; set; }

        public bool IsImageRecorder { get; protected set; }

        public DriveStatus CurrentDriveStatus { get; set; }

        public OpticalMedia CurrentDiscInDrive
        {
            get { return (OpticalMedia)GetValue(CurrentDiscInDriveProperty); }
            set
            {
                // No disc is the property's default (Mono's SetValue refuses null).
                if (value == null) ClearValue(CurrentDiscInDriveProperty);
                else SetValue(CurrentDiscInDriveProperty, value);
                CurrentDiscInDriveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public DiscRecognitionStatus DiscRecognitionStatus
        {
            get { return (DiscRecognitionStatus)GetValue(DiscRecognitionStatusProperty); }
            set { SetValue(DiscRecognitionStatusProperty, value); }
        }

        public override string ToString()
        {
            return Name;
        }

        public virtual void Dispose()
        {
        }
    }

    public class ReadOpticalDevice : OpticalDevice
    {
    }

    public class WriteOpticalDevice : OpticalDevice
    {
    }

    /// <summary>
    /// The virtual drive that writes image files and holds a mounted image as its disc.
    /// </summary>
    public abstract class ImageRecorder : OpticalDevice
    {
        protected ImageRecorder()
        {
            IsImageRecorder = true;
        }

        public string DestinationImageFileName { get; set; }

        public abstract void MountImage(ICompilation imageCompilation);
    }

    /// <summary>
    /// The burn engine behind the model, as the views name it.
    /// </summary>
    public class BurnEngine
    {
        public IBurnModel Model { get; set; }
    }
}
