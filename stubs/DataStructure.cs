// Replacements for the framework's monitor data structures: only the members that the entry names.
using System.Collections.Generic;
using System.Windows.Media;
using IXVEVO.Omen.Core.Model.DataStructure.AccessoryMonitor.Enums;
using IXVEVO.Omen.Core.Model.DataStructure.Enums;

namespace IXVEVO.Omen.Core.Model.DataStructure.Enums
{
    public enum OnOffSwitch
    {
        Off = 0,
        On = 1
    }

    public enum DisplayProductEnum
    {
        Cyborg_27_custom
    }
}

namespace IXVEVO.Omen.Core.Model.DataStructure.AccessoryMonitor.Enums
{
    public enum PictureModes
    {
        Cinema,
        Warm,
        Game,
        Cool,
        Standard,
        Custom1,
        Custom2,
        HPEnhance
    }

    public enum HPEnhanceLevel
    {
        Medium
    }

    public enum FPSCounterLocation
    {
        TopLeft = 1
    }

    public enum ResponseTime
    {
        Normal
    }

    public enum CrosshairStyle
    {
        Dot,
        Cross,
        Broadsword,
        Custom
    }
}

namespace IXVEVO.Omen.Core.Model.DataStructure.AccessoryMonitor
{
    public class DisplayDataInfo
    {
        public OnOffSwitch FpsCounterStatus { get; set; }
        public OnOffSwitch CrosshairOverlayStatus { get; set; }
        public OnOffSwitch AdaptiveSyncStatus { get; set; }
        public FPSCounterLocation FpsCounterLocation { get; set; }
        public ResponseTime ResponseTime { get; set; }
        public Color CrosshairColor { get; set; }
        public Dictionary<CrosshairStyle, bool> CrosshairStyleTable { get; set; }
        public int Position_X { get; set; }
        public int Position_Y { get; set; }
        public int DisplayBrightness { get; set; }
        public int DisplayContrast { get; set; }
    }
}
