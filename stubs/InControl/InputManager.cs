// Stand-in for InControl's InputManager: the attached controllers, the active one and the input tick.
using System;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        internal static readonly object sync = new object();
        static InputDevice[] devices = new InputDevice[0];
        static int tick;
        static int frame = -1;

        public static event Action<InputDevice> OnDeviceAttached, OnDeviceDetached, OnActiveDeviceChanged;

        public static bool EnableXInput { get; set; }
        public static bool EnableNativeInput { get; set; }
        public static bool NativeInputEnableXInput { get; set; }
        public static InputDevice ActiveDevice { get; private set; } = InputDevice.Null;
        public static ReadOnlyCollection<InputDevice> Devices => Array.AsReadOnly(devices);

        /// <summary>
        /// Host side: plugs a controller in; the event fires on the calling thread.
        /// </summary>
        public static void AttachDevice(InputDevice device)
        {
            lock (sync)
            {
                if (Array.IndexOf(devices, device) >= 0)
                {
                    return;
                }
                devices = [.. devices, device];
            }
            OnDeviceAttached?.Invoke(device);
        }

        /// <summary>
        /// Host side: pulls a controller out; the event fires on the calling thread.
        /// </summary>
        public static void DetachDevice(InputDevice device)
        {
            lock (sync)
            {
                if (Array.IndexOf(devices, device) < 0)
                {
                    return;
                }
                devices = Array.FindAll(devices, d => d != device);
                if (ActiveDevice == device)
                {
                    ActiveDevice = InputDevice.Null;
                }
            }
            OnDeviceDetached?.Invoke(device);
        }

        /// <summary>
        /// Starts a new input tick: action sets recompute their state on their next read, and a
        /// controller with input becomes the active device.
        /// </summary>
        public static void Update()
        {
            InputDevice active = null;
            lock (sync)
            {
                tick++;
                frame = Time.frameCount;
                if (!ActiveDevice.HasInput)
                {
                    active = Array.Find(devices, d => d.HasInput);
                    ActiveDevice = active ?? ActiveDevice;
                }
            }
            if (active != null)
            {
                Post(() => OnActiveDeviceChanged?.Invoke(active));
            }
        }

        /// <summary>
        /// The current tick; a new frame starts a new tick even when nothing calls Update.
        /// </summary>
        internal static int Tick
        {
            get
            {
                if (frame != Time.frameCount)
                {
                    Update();
                }
                return tick;
            }
        }

        /// <summary>
        /// Runs a callback now on the main thread, else queues it for the main thread.
        /// </summary>
        internal static void Post(Action action)
        {
            if (UnityThreadHelper.IsMainThread())
            {
                action();
            }
            else
            {
                UnityThreadHelper.Dispatcher.Dispatch(action);
            }
        }
    }
}
