// Stand-ins for the connected monitors and the accessory check: the host connects monitors by
// serial number, and a monitor is attached while at least one is connected.
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Omen.Core.Model.Device.Models.AccessoryDisplay;

namespace IXVEVO.Omen.Core.Model.Device.Models
{
    public static class AccessoryEnums
    {
        public enum AccessoryType
        {
            Monitor
        }
    }

    public class DeviceModel
    {
        public static DeviceModel Instance { get; } = new DeviceModel();

        public bool IsAccessoryAttached(AccessoryEnums.AccessoryType type)
        {
            return AccessoryDisplayHelper.Instance.ConnectedRath.Count > 0;
        }
    }
}

namespace IXVEVO.Omen.Core.Model.Device.Models.AccessoryDisplay
{
    public class AccessoryDisplayHelper
    {
        private readonly List<string> _serialNumbers = new List<string>();

        public static AccessoryDisplayHelper Instance { get; set; } = new AccessoryDisplayHelper();

        /// <summary>
        /// A snapshot of the handles, since it is read on other threads.
        /// </summary>
        public List<IntPtr> ConnectedRath
        {
            get
            {
                lock (_serialNumbers)
                {
                    return Enumerable.Range(1, _serialNumbers.Count).Select(i => new IntPtr(i)).ToList();
                }
            }
        }

        public string GetSerialNumber(IntPtr handle)
        {
            lock (_serialNumbers)
            {
                return _serialNumbers[(int)handle - 1];
            }
        }

        public IntPtr Connect(string serialNumber)
        {
            lock (_serialNumbers)
            {
                _serialNumbers.Add(serialNumber);
                return new IntPtr(_serialNumbers.Count);
            }
        }
    }
}
