/*
 * Exposes a COM-visible object that lets unmanaged code receive telephony device events through a
 * function pointer it supplies. JabraOpen turns that pointer into a delegate, creates the device
 * service, subscribes to its add and remove events, then hooks button and removal events on the
 * first available device. Each handler reports a code and a text through the same delegate: 0 for
 * status, 1 for button input, negative for failure. JabraClose detaches the handlers and disposes
 * the service, so JabraOpen must run first.
 */
using System;
using System.Runtime.InteropServices;

using System.Collections.ObjectModel;
using JabraHidTelephonyApi;

namespace JabraLibrary
{
    [Guid("b6f3c0c0-32df-41d8-9267-82038e1b81d3")]
    [ComVisible(true)]
    public class JabraClass
    {
        /// <summary>
        /// Holds the caller's delegate so every event handler can report through it after JabraOpen
        /// has returned.
        /// </summary>
        private JabraCallback callbackMethod;
        private IDeviceService deviceService;
        private IHidTelephonyDevice selectedDevice;

        public int JabraOpen(int callbackPointer, int nTrace)
        {
            IntPtr callbackPtr = new IntPtr(callbackPointer);
            // This conversion runs before the try block, so an exception here leaves JabraOpen
            // instead of being reported as code -2.
            callbackMethod = (JabraCallback)Marshal.GetDelegateForFunctionPointer
                (callbackPtr, typeof(JabraCallback));
            try
            {
                deviceService = ServiceFactory.CreateDeviceService();

                ReadOnlyCollection<IHidTelephonyDevice> devices = deviceService.AvailableDevices;
                deviceService.DeviceAdded += OnDeviceAdded;
                deviceService.DeviceRemoved += OnDeviceRemoved;

                // pick first jabra device
                foreach (var device in devices)
                {
                    // The loop keeps only the first device; an empty list leaves selectedDevice
                    // unchanged, which on a first open leads to the -1 report below.
                    selectedDevice = device;
                    break;
                }
                if (selectedDevice != null)
                {
                    selectedDevice.ButtonInput += OnButtonInput;
                    selectedDevice.DeviceRemoved += OnSelectedDeviceRemoved;
                    callbackMethod.Invoke(0, String.Format("Successfully select {0}.", selectedDevice));
                }
                else
                {
                    // The method still returns 0 here; only a caught exception makes it return -1.
                    callbackMethod.Invoke(-1, "Fail Jabra Device selected.");
                }
            }
            catch (Exception ex)
            {
                callbackMethod.Invoke(-2, String.Format("{0} ", ex.Message));
                return -1;
            }
            return 0;
        }

        public int JabraClose(int nTrace)
        {
            try
            {
                if (selectedDevice != null)
                {
                    selectedDevice.ButtonInput -= OnButtonInput;
                    selectedDevice.DeviceRemoved -= OnSelectedDeviceRemoved;
                    // Clearing the field lets a later JabraOpen select a device again.
                    selectedDevice = null;
                }
                if (deviceService != null)
                {
                    deviceService.DeviceAdded -= OnDeviceAdded;
                    deviceService.DeviceRemoved -= OnDeviceRemoved;
                    deviceService.Dispose();
                    callbackMethod.Invoke(0, "Successfully close deviceService.");
                }

            }
            catch (Exception ex)
            {
                callbackMethod.Invoke(-2, String.Format("{0} ", ex.Message));
            }
            // Returns 0 even after a caught exception, whose message goes out through code -2.
            return 0;
        }

        void OnDeviceAdded(object sender, DeviceAddedEventArgs deviceAddedEventArgs)
        {
            callbackMethod.Invoke(0,
                String.Format("add jabra device {0}", deviceAddedEventArgs.Device));
        }

        void OnDeviceRemoved(object sender, DeviceRemovedEventArgs deviceRemovedEventArgs)
        {
            callbackMethod.Invoke(0,
                String.Format("remove jabra device {0}", deviceRemovedEventArgs.Device));
        }

        void OnSelectedDeviceRemoved(object sender, EventArgs e)
        {
            callbackMethod.Invoke(0, "Jabra Device removed");
        }

        void OnButtonInput(object sender, ButtonInputEventArgs buttonInputEventArgs)
        {
            String str = String.Format("{0}, {1}",
                            buttonInputEventArgs.Button,
                            buttonInputEventArgs.Value != null ? buttonInputEventArgs.Value.ToString() : "<null>");
            callbackMethod.Invoke(1, str);
        }

    }

    /// <summary>
    /// The string crosses to unmanaged code as a null-terminated UTF-16 pointer, so the target
    /// function must accept a wide-character string.
    /// </summary>
    public delegate void JabraCallback(int intParam, [MarshalAs(UnmanagedType.LPWStr)] string strParam);

}
