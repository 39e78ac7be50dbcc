// Stand-in for the monitor's command channel (DDC/CI): prints one line a write and keeps the
// writes in order in Writes. The crosshair colour list is the product's, as #AARRGGBB strings.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using IXVEVO.Omen.Core.Model.DataStructure.Enums;
using IXVEVO.Omen.Core.Model.Device.Models.AccessoryDisplay;

namespace IXVEVO.Omen.Core.Common.Monitor
{
    public static class MonitorVCPConfiguration
    {
        public static ConcurrentQueue<(string Serial, uint Code, uint Value)> Writes { get; } =
            new ConcurrentQueue<(string Serial, uint Code, uint Value)>();

        public static void SetVCPValue(IntPtr handle, uint code, uint value)
        {
            var serial = AccessoryDisplayHelper.Instance.GetSerialNumber(handle);
            Writes.Enqueue((serial, code, value));
            Console.WriteLine($"VCP {serial} 0x{code:X2} = 0x{value:X}");
        }
    }

    public static class AccessoryMonitorDefaultConfigHelper
    {
        public static List<string> CrosshairColorList(DisplayProductEnum product)
        {
            return new List<string>
            {
                "#FFFFFFFF", "#FFFF0000", "#FF00FF00", "#FF0000FF", "#FFFFFF00", "#FF00FFFF", "#FFFF00FF"
            };
        }
    }
}
