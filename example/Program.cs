/*
 * Drives the background entry from a console. Every input goes through the process-wide Instance
 * objects of the display helper, the profile manager and the device-change hook, which is how a
 * typed line reaches the entry as a profile switch or a device change. Monitors named on the
 * command line are connected before Initial runs. A monitor plugged in later is connected first
 * and only then announced, so a handler that counts the connected monitors already finds it.
 */
using System;
using IXVEVO.Omen.Background.RathBg;
using IXVEVO.Omen.Core.Common;
using IXVEVO.Omen.Core.Common.MessageHook.Enums;
using IXVEVO.Omen.Core.Model.Device.Models.AccessoryDisplay;
using IXVEVO.Omen.Features.Services.Profiles.Common.ProfileService;

namespace IXVEVO.Omen.Background.RathBg.Example
{
    /// <summary>
    /// The background service's part: connects the monitors named as arguments, loads the entry,
    /// then takes "profile NAME", "plug SERIAL" and "change TYPE" lines until standard input ends.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (var serialNumber in args)
            {
                AccessoryDisplayHelper.Instance.Connect(serialNumber);
            }

            new Entry().Initial();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits into at most two parts, so "profile My Games" keeps the name "My Games";
                // empty entries are dropped and both parts are trimmed, so "  plug   A1 " gives
                // "plug" and "A1".
                var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                // An empty line or a bare command word is skipped without showing the usage text.
                if (words.Length < 2)
                {
                    continue;
                }

                switch (words[0])
                {
                    case "profile":
                        ProfileManager.Instance.SwitchProfile(words[1]);
                        break;
                    case "plug":
                        AccessoryDisplayHelper.Instance.Connect(words[1]);
                        OmenHwndSourceHook.Instance.RaiseDeviceChange(new DeviceChangeEventObject { Type = DeviceType.HDevice });
                        break;
                    // Parsing ignores case, so "usb" gives Usb. A numeric string such as "7" also
                    // parses even though no member has that value. Anything that doesn't parse
                    // falls through to the usage text.
                    case "change" when Enum.TryParse<DeviceType>(words[1], true, out var type):
                        OmenHwndSourceHook.Instance.RaiseDeviceChange(new DeviceChangeEventObject { Type = type });
                        break;
                    default:
                        Console.WriteLine("Lines: profile NAME | plug SERIAL | change TYPE (" +
                                          string.Join(", ", Enum.GetNames<DeviceType>()) + ")");
                        break;
                }
            }
        }
    }
}
