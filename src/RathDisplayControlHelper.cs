/*
 * Turns a DisplayDataInfo into a timed sequence of VCP writes for one monitor handle.
 * SetDisplayDataInfo orders the steps and waits after each write, and the private setters map enum
 * and color values to raw codes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;
using IXVEVO.Omen.Core.Common.Monitor;
using IXVEVO.Omen.Core.Model.DataStructure.AccessoryMonitor;
using IXVEVO.Omen.Core.Model.DataStructure.AccessoryMonitor.Enums;
using IXVEVO.Omen.Core.Model.DataStructure.Enums;

namespace IXVEVO.Omen.Background.RathBg
{
    public class RathDisplayControlHelper
    {
        /// <summary>
        /// Entry stores these values for a Rath that has no DisplayInfo yet. Position_X and
        /// Position_Y are kept in storage, but SetDisplayDataInfo does not send them.
        /// </summary>
        public static DisplayDataInfo DefaultDisplayInfo = new DisplayDataInfo
        {
            // FPS Counter
            FpsCounterStatus = OnOffSwitch.Off,
            // Crosshair Overlay
            CrosshairOverlayStatus = OnOffSwitch.Off,
            // Adaptive Sync
            AdaptiveSyncStatus = OnOffSwitch.On,
            // Display Settings Mine
            FpsCounterLocation = FPSCounterLocation.TopLeft,
            ResponseTime = ResponseTime.Normal,
            CrosshairColor = Colors.White,
            CrosshairStyleTable = new Dictionary<CrosshairStyle, bool>()
            {
                { CrosshairStyle.Dot, true },
                { CrosshairStyle.Cross, true },
                { CrosshairStyle.Broadsword, true },
                { CrosshairStyle.Custom, false }
            },
            Position_X = 890,
            Position_Y = 470,
            DisplayBrightness = 80,
            DisplayContrast = 80,
        };

        /// <summary>
        /// FPS counter and crosshair are switched off before their color, style and location
        /// change, and switched back on only if stored as On. With 8 to 10 commands at 80 ms each
        /// plus 3500 ms for adaptive sync, one call takes about 4.1 to 4.3 seconds.
        /// </summary>
        public static async Task SetDisplayDataInfo(DisplayDataInfo dataInfo, IntPtr handle)
        {
            await SetFPSCounterStatus(OnOffSwitch.Off, handle);
            await SetCrosshairStatus(OnOffSwitch.Off, handle);
            await SetCrosshairColor(dataInfo.CrosshairColor, handle);
            await SetCrosshairStyle(dataInfo.CrosshairStyleTable, handle);
            await SetFPSCounterLocation(dataInfo.FpsCounterLocation, handle);
            if (dataInfo.FpsCounterStatus == OnOffSwitch.On)
            {
                await SetFPSCounterStatus(OnOffSwitch.On, handle);
            }

            if (dataInfo.CrosshairOverlayStatus == OnOffSwitch.On)
            {
                await SetCrosshairStatus(OnOffSwitch.On, handle);
            }

            await SetResponseTime(dataInfo.ResponseTime, handle);
            await SetDisplayBrightness(dataInfo.DisplayBrightness, handle);
            await SetDisplayContrast(dataInfo.DisplayContrast, handle);
            await SetAdaptiveSyncStatus(dataInfo.AdaptiveSyncStatus, handle);
        }

        private static async Task SetFPSCounterStatus(OnOffSwitch status, IntPtr handle)
        {
            // The raw switch value is sent with no offset, which sets it apart from the other 0xF4
            // commands.
            MonitorVCPConfiguration.SetVCPValue(handle, 0xF4, (uint)status);
            await Task.Delay(RathBackgroundConst.CommandDelayTime);
        }

        private static async Task SetFPSCounterLocation(FPSCounterLocation location, IntPtr handle)
        {
            var locationNumber = (int)location - 1;
            // For an enum value of 4, the number is 3 and the code is 0x200 + (1 + 1) = 0x202.
            // Values 2 and 3 both give 0x201.
            uint locationRawCode = RathBackgroundConst.FPSCounterLocation_Offset +
                                   ((uint)locationNumber / 2 + (uint)locationNumber % 2);
            MonitorVCPConfiguration.SetVCPValue(handle, 0xF4, locationRawCode);
            await Task.Delay(RathBackgroundConst.CommandDelayTime);
        }

        private static async Task SetCrosshairStatus(OnOffSwitch status, IntPtr handle)
        {
            MonitorVCPConfiguration.SetVCPValue(handle, 0xF4,
                (uint)status + RathBackgroundConst.CrosshairStatus_Offset);
            await Task.Delay(RathBackgroundConst.CommandDelayTime);
        }

        private static async Task SetCrosshairColor(Color color, IntPtr handle)
        {
            // The color's index is looked up by string in the Cyborg_27_custom color list; an
            // index of 2 would be sent as 0xB02.
            var colorNumber = (uint)(AccessoryMonitorDefaultConfigHelper
                                         .CrosshairColorList(DisplayProductEnum.Cyborg_27_custom)
                                         .FindIndex(str => str == color.ToString()) +
                                     RathBackgroundConst.CrosshairColor_Offset);
            MonitorVCPConfiguration.SetVCPValue(handle, 0xF4, colorNumber);
            await Task.Delay(RathBackgroundConst.CommandDelayTime);
        }

        private static async Task SetCrosshairStyle(Dictionary<CrosshairStyle, bool> styleTable, IntPtr handle)
        {
            var styleCode = GetStyleCode(styleTable);
            MonitorVCPConfiguration.SetVCPValue(handle, 0xF4,
                styleCode + RathBackgroundConst.CrosshairStyle_Offset);
            await Task.Delay(RathBackgroundConst.CommandDelayTime);
        }

        /// <summary>
        /// Each enabled style sets one bit: Dot is bit 0, Cross bit 1, Broadsword bit 2, Custom bit
        /// 3. For the default table, Dot, Cross and Broadsword give 7, sent by SetCrosshairStyle as
        /// 0x1107.
        /// </summary>
        protected static uint GetStyleCode(Dictionary<CrosshairStyle, bool> styleTable)
        {
            uint result = 0;
            var index = 0;
            foreach (var keyValuePair in styleTable)
            {
                switch (keyValuePair.Key)
                {
                    case CrosshairStyle.Dot:
                        index = 0;
                        break;
                    case CrosshairStyle.Cross:
                        index = 1;
                        break;
                    case CrosshairStyle.Broadsword:
                        index = 2;
                        break;
                    case CrosshairStyle.Custom:
                        index = 3;
                        break;
                    // An unrecognized key keeps the index from the previous entry, or 0 if it is
                    // the first entry.
                    default:
                        break;
                }

                if (keyValuePair.Value)
                {
                    result |= 1u << index;
                }
            }

            return result;
        }

        private static async Task SetResponseTime(ResponseTime responseTime, IntPtr handle)
        {
            // The value sent is one higher than the enum value.
            MonitorVCPConfiguration.SetVCPValue(handle, 0xEB, (uint)responseTime + 1);
            await Task.Delay(RathBackgroundConst.CommandDelayTime);
        }

        private static async Task SetDisplayBrightness(int brightness, IntPtr handle)
        {
            MonitorVCPConfiguration.SetVCPValue(handle, 0x10, (uint)brightness);
            await Task.Delay(RathBackgroundConst.CommandDelayTime);
        }

        private static async Task SetDisplayContrast(int contrast, IntPtr handle)
        {
            MonitorVCPConfiguration.SetVCPValue(handle, 0x12, (uint)contrast);
            await Task.Delay(RathBackgroundConst.CommandDelayTime);
        }

        private static async Task SetAdaptiveSyncStatus(OnOffSwitch status, IntPtr handle)
        {
            MonitorVCPConfiguration.SetVCPValue(handle, 0xEC, (uint)status);
            // Waits 3500 ms instead of the usual 80 ms.
            await Task.Delay(RathBackgroundConst.AdaptiveSyncDelayTime);
        }
    }
}
