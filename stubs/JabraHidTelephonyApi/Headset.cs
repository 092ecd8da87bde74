// Stand-in for the Jabra HID telephony SDK, with only what JabraLibrary uses. It does no HID input or output:
// a headset is plugged in, pressed and pulled out by Headset.Plug, Press and Unplug, which raise the events
// a real headset would on each device service not yet disposed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JabraHidTelephonyApi
{
    public interface IHidTelephonyDevice
    {
        event EventHandler<ButtonInputEventArgs> ButtonInput;
        event EventHandler DeviceRemoved;
    }

    public interface IDeviceService : IDisposable
    {
        ReadOnlyCollection<IHidTelephonyDevice> AvailableDevices { get; }
        event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
    }

    public class DeviceAddedEventArgs(IHidTelephonyDevice device) : EventArgs { public IHidTelephonyDevice Device => device; }
    public class DeviceRemovedEventArgs(IHidTelephonyDevice device) : EventArgs { public IHidTelephonyDevice Device => device; }
    public class ButtonInputEventArgs(string button, bool? value) : EventArgs
    {
        public string Button => button;
        public bool? Value => value;
    }

    public static class ServiceFactory
    {
        public static IDeviceService CreateDeviceService() => new DeviceService();
    }

    class DeviceService : IDeviceService
    {
        internal static readonly List<DeviceService> Open = new List<DeviceService>();

        public DeviceService() { Open.Add(this); }
        public ReadOnlyCollection<IHidTelephonyDevice> AvailableDevices => Headset.Plugged.AsReadOnly();
        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        internal void Added(Headset headset) => DeviceAdded?.Invoke(this, new DeviceAddedEventArgs(headset));
        internal void Removed(Headset headset) => DeviceRemoved?.Invoke(this, new DeviceRemovedEventArgs(headset));
        public void Dispose() => Open.Remove(this);
    }

    public class Headset(string name) : IHidTelephonyDevice
    {
        internal static readonly List<IHidTelephonyDevice> Plugged = new List<IHidTelephonyDevice>();

        public event EventHandler<ButtonInputEventArgs> ButtonInput;
        public event EventHandler DeviceRemoved;
        public override string ToString() => name;

        public static Headset Plug(string name)
        {
            Headset headset = new Headset(name);
            Plugged.Add(headset);
            foreach (DeviceService service in DeviceService.Open.ToArray()) service.Added(headset);
            return headset;
        }

        public void Press(string button, bool? value) => ButtonInput?.Invoke(this, new ButtonInputEventArgs(button, value));

        public void Unplug()
        {
            Plugged.Remove(this);
            DeviceRemoved?.Invoke(this, EventArgs.Empty);
            foreach (DeviceService service in DeviceService.Open.ToArray()) service.Removed(this);
        }
    }
}
