/*
 * Writes a stored picture mode, and for HPEnhance also its level, to a monitor over VCP and
 * supplies the default mode used for new storage.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Omen.Core.Common.Monitor;
using IXVEVO.Omen.Core.Model.DataStructure.AccessoryMonitor.Enums;

namespace IXVEVO.Omen.Background.RathBg
{
    public class RathPictureControlHelper
    {
        /// <summary>
        /// Raw values written to VCP code 0xDC for each picture mode.
        /// </summary>
        private static Dictionary<PictureModes, int> _pictureModeData = new Dictionary<PictureModes, int>()
        {
            { PictureModes.Cinema, 23 },
            { PictureModes.Warm, 21 },
            { PictureModes.Game, 26 },
            { PictureModes.Cool, 19 },
            { PictureModes.Standard, 20 },
            { PictureModes.Custom1, 0 },
            { PictureModes.Custom2, 16 },
            { PictureModes.HPEnhance, 29 },
        };

        public static void SetPictureData(PictureModes mode, HPEnhanceLevel level, IntPtr handle)
        {
            uint colorModeId = 0xDC;
            // A mode missing from the table throws KeyNotFoundException; in a replay, Entry logs
            // it and the display reset is skipped.
            var colorModeNumber = (uint)_pictureModeData[mode];
            MonitorVCPConfiguration.SetVCPValue(handle, colorModeId, colorModeNumber);
            // The enhance level is sent only in HPEnhance mode; in other modes the stored level is
            // kept but not applied.
            if (mode == PictureModes.HPEnhance)
            {
                SetHPEnhanceLevel(level, handle);
            }
        }

        public static void SetHPEnhanceLevel(HPEnhanceLevel level, IntPtr handle)
        {
            uint hpEnhanceId = 0xEE;
            uint hpEnhanceNumber = (uint)level;
            MonitorVCPConfiguration.SetVCPValue(handle, hpEnhanceId, hpEnhanceNumber);
        }

        /// <summary>
        /// Written to storage by Entry when a Rath has no PictureMode yet.
        /// </summary>
        public static PictureModes GetDefaultData()
        {
            return PictureModes.Warm;
        }
    }
}
