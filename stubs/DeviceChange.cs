// Stand-in for the framework's window-message hook, which reports device changes from the
// operating system: here the host's side raises them through RaiseDeviceChange.
using System;
using System.Collections.Generic;
using IXVEVO.Omen.Core.Common.MessageHook.Enums;

namespace IXVEVO.Omen.Core.Common.MessageHook.Enums
{
    public enum DeviceType
    {
        HDevice,
        Usb
    }
}

namespace IXVEVO.Omen.Core.Common
{
    public class DeviceChangeEventObject
    {
        public DeviceType Type { get; set; }
    }

    public class OmenHwndSourceHook
    {
        private readonly List<Action<DeviceChangeEventObject>> _handlers = new List<Action<DeviceChangeEventObject>>();

        public static OmenHwndSourceHook Instance { get; set; } = new OmenHwndSourceHook();

        public void RegisterDeviceChangeEvent(Action<DeviceChangeEventObject> handler)
        {
            lock (_handlers)
            {
                _handlers.Add(handler);
            }
        }

        public void RaiseDeviceChange(DeviceChangeEventObject change)
        {
            Action<DeviceChangeEventObject>[] handlers;
            lock (_handlers)
            {
                handlers = _handlers.ToArray();
            }

            foreach (var handler in handlers)
            {
                handler(change);
            }
        }
    }
}
