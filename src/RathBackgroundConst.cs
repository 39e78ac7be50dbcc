/*
 * Holds the millisecond delays and command offsets used when replaying Rath settings.
 */
namespace IXVEVO.Omen.Background.RathBg
{
    public class RathBackgroundConst
    {
        public const string DeviceDoNotAvailable = "Device Do Not Available";

        /// <summary>
        /// Delays in milliseconds: 80 ms between VCP commands, 3500 ms after the adaptive sync
        /// command, and 1500 ms before a replay after plug-in.
        /// </summary>
        public const int CommandDelayTime = 80;
        public const int AdaptiveSyncDelayTime = 3500;
        public const int PlugInDelayTime = 1500;

        /// <summary>
        /// These offsets are added to a setting's value before it is written to VCP code 0xF4,
        /// which the overlay commands share.
        /// </summary>
        public const int FPSCounterLocation_Offset = 0x200;
        public const int CrosshairStatus_Offset = 0xA00;
        public const int CrosshairColor_Offset = 0xB00;
        public const int CrosshairStyle_Offset = 0x1100;

        public const int FPSCounter_Reset = 0x03;
        public const int Crosshair_Reset = 0xA05;
    }
}
