/*
 * Keeps each connected Rath monitor's stored picture and display settings applied to the hardware.
 * Initial and the device-change handler first make sure every Rath has a profile storage named
 * "Rath" plus its serial number. Profile changes, start-up and plug-in events all lead to
 * OnProfileChanged. Under a static lock, OnProfileChanged cancels and waits for any earlier run,
 * then starts a background task. That task tells two pipe listeners to block, replays picture
 * settings and then display settings to every Rath, and finally tells them to unblock.
 */
using IXVEVO.Omen.Background.RathBg.Event;
using IXVEVO.Omen.Core.Background.Basic;
using IXVEVO.Omen.Core.Common;
using IXVEVO.Omen.Core.Common.Extensions;
using IXVEVO.Omen.Core.Common.MessageHook.Enums;
using IXVEVO.Omen.Core.Common.PipeUtility;
using IXVEVO.Omen.Core.Common.Utilities;
using IXVEVO.Omen.Core.Model.Device.Models;
using IXVEVO.Omen.Core.Model.Device.Models.AccessoryDisplay;
using IXVEVO.Omen.Features.Services.Profiles.Common.ProfileService;
using IXVEVO.Omen.Features.Services.Profiles.Common.Storage.Monitor;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Omen.Background.RathBg
{
    public class Entry : BaseEntry
    {
        /// <summary>
        /// Each of these pipes gets its own client and receives the same block or unblock message
        /// from SendBlockMessage.
        /// </summary>
        private readonly List<string> _pipeNameList = new List<string>
        {
            "IXVEVO.Omen.Background.RathPicture",
            "IXVEVO.Omen.Background.RathDisplay"
        };

        /// <summary>
        /// Profile events, Initial and the delayed plug-in task can all call OnProfileChanged, so
        /// this lock makes them replace _profileTask and _tokenSource one at a time.
        /// </summary>
        private static readonly object _profileLocker = new object();

        /// <summary>
        /// Always replaced together with _tokenSource inside the lock, so the running replay and
        /// the source that can cancel it stay paired.
        /// </summary>
        private Task _profileTask;
        private CancellationTokenSource _tokenSource;
        private PipeClientV2 _pipeClient;

       
        /// <summary>
        /// Storage is created before the first replay so that ResetPicture and ResetDisplay find a
        /// storage for every Rath; the replay runs only when a monitor accessory is attached.
        /// </summary>
        public override bool Initial()
        {
            ProfileManager.Instance.SubscribeProfileChanged(OnProfileChanged);
            OmenHwndSourceHook.Instance.RegisterDeviceChangeEvent(DeviceChanged);
            foreach (var handle in AccessoryDisplayHelper.Instance.ConnectedRath)
            {
                MonitorStorageHelper.CreateProfileStorage("Rath" + AccessoryDisplayHelper.Instance.GetSerialNumber(handle));
            }

            if (DeviceModel.Instance.IsAccessoryAttached(AccessoryEnums.AccessoryType.Monitor))
            {
                OnProfileChanged();
            }
            return base.Initial();
        }

        /// <summary>
        /// Only HDevice events are handled, and each one repeats the storage creation so a newly
        /// plugged Rath gets its storage before any replay reads it.
        /// </summary>
        private void DeviceChanged(DeviceChangeEventObject obj)
        {
            if (obj.Type != DeviceType.HDevice)
            {
                return;
            }

            foreach (var handle in AccessoryDisplayHelper.Instance.ConnectedRath)
            {
                MonitorStorageHelper.CreateProfileStorage("Rath" + AccessoryDisplayHelper.Instance.GetSerialNumber(handle));
            }

            if (DeviceModel.Instance.IsAccessoryAttached(AccessoryEnums.AccessoryType.Monitor))
            {
                // The replay starts 1500 ms after the event on a thread-pool task, so the hook
                // callback returns without waiting for it.
                Task.Run(async () =>
                {
                    await Task.Delay(RathBackgroundConst.PlugInDelayTime);
                    OnProfileChanged();
                });
            }
        }


        public Entry()
        {
        }

        private void OnProfileChanged()
        {
            this.LogInfo("----------[RATH_BACKGROUND] OnProfileChanged----------");

            // Checked again here because the plug-in path arrives 1500 ms late, when the monitor
            // may already be gone.
            if (!DeviceModel.Instance.IsAccessoryAttached(AccessoryEnums.AccessoryType.Monitor))
            {
                return;
            }

            lock (_profileLocker)
            {
                try
                {
                    // Wait blocks the caller, while it holds the lock, until the old run ends. The
                    // old run checks its token only before each reset step, so it may first finish
                    // a step already in progress. If the old task was cancelled before it started,
                    // Wait throws, and the exception is logged here.
                    if (_profileTask != null && !_profileTask.IsCompleted && _tokenSource != null)
                    {
                        _tokenSource.Cancel();
                        _profileTask.Wait();
                    }
                }
                catch (Exception e)
                {
                    this.LogError("Rath background error: " + e.Message);
                }

                _tokenSource = new CancellationTokenSource();
                var token = _tokenSource.Token;
                // The token is also passed to Task.Run, so a run cancelled before it starts sends
                // nothing at all, not even the block message.
                _profileTask = Task.Run(async () =>
                {
                    // bool.ToString sends "True" here and "False" at the end.
                    if (OmenSessionHelper.IsOmenUiRunning)
                    {
                        SendBlockMessage(true.ToString());
                    }

                    try
                    {
                        if (!token.IsCancellationRequested)
                        {
                            ResetPicture();
                            await Task.Delay(RathBackgroundConst.CommandDelayTime);
                        }
                        else
                        {
                            // Returning on cancellation skips the unblock message below; the run
                            // that replaced this one sends its own block and unblock pair.
                            return;
                        }

                        if (!token.IsCancellationRequested)
                        {
                            ResetDisplay();
                        }
                        else
                        {
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed command ends the run but still reaches the unblock message below.
                        this.LogError("Rath background error: " + e.Message);
                    }

                    if (OmenSessionHelper.IsOmenUiRunning)
                    {
                        SendBlockMessage(false.ToString());
                    }
                }, token);
            }
        }

        /// <summary>
        /// PictureMode and EnhanceLevel are written together, using Warm and Medium, only when
        /// PictureMode is missing. The stored values are then read back and applied, so defaults
        /// and saved profiles take the same path. Each monitor is handled in turn.
        /// </summary>
        private void ResetPicture()
        {
            this.LogInfo("----------[RATH_BACKGROUND] ResetPicture----------");
            foreach (var handle in AccessoryDisplayHelper.Instance.ConnectedRath)
            {
                var storageName = "Rath" + AccessoryDisplayHelper.Instance.GetSerialNumber(handle);
                if (!MonitorStorageHelper.CheckKeyExist("Picture", "PictureMode", storageName))
                {
                    MonitorStorageHelper.SetProfileValue("Picture", "PictureMode",
                        RathPictureControlHelper.GetDefaultData(), storageName);
                    MonitorStorageHelper.SetProfileValue("Picture", "EnhanceLevel",
                        Core.Model.DataStructure.AccessoryMonitor.Enums.HPEnhanceLevel.Medium, storageName);
                }
                var mode = MonitorStorageHelper.GetProfileValue<Core.Model.DataStructure.AccessoryMonitor.Enums
                    .PictureModes>("Picture", "PictureMode", storageName);
                var enhanceLevel = MonitorStorageHelper.GetProfileValue<Core.Model.DataStructure.AccessoryMonitor.Enums
                    .HPEnhanceLevel>("Picture", "EnhanceLevel", storageName);
                RathPictureControlHelper.SetPictureData(mode, enhanceLevel, handle);
            }
        }

        /// <summary>
        /// Each Rath's command sequence starts without being awaited, so the monitors are
        /// configured in parallel. WaitAll then blocks this thread-pool thread until all of them
        /// finish. If any sequence fails, WaitAll throws an AggregateException, which the catch in
        /// OnProfileChanged logs.
        /// </summary>
        private void ResetDisplay()
        {
            this.LogInfo("----------[RATH_BACKGROUND] ResetDisplay----------");
            var resetTasks = new List<Task>();
            foreach (var handle in AccessoryDisplayHelper.Instance.ConnectedRath)
            {
                var storageName = "Rath" + AccessoryDisplayHelper.Instance.GetSerialNumber(handle);
                if (!MonitorStorageHelper.CheckKeyExist("Display", "DisplayInfo", storageName))
                {
                    MonitorStorageHelper.SetProfileValue("Display", "DisplayInfo",
                        RathDisplayControlHelper.DefaultDisplayInfo, storageName);
                }
                var resetTask = RathDisplayControlHelper.SetDisplayDataInfo(MonitorStorageHelper.GetProfileValue<Core.Model.DataStructure.AccessoryMonitor.DisplayDataInfo>("Display", "DisplayInfo", storageName), handle);
                resetTasks.Add(resetTask);
            }

            Task.WaitAll(resetTasks.ToArray());
        }

        /// <summary>
        /// A new client is made for each pipe and the send is not awaited, so the replay does not
        /// wait for delivery; _pipeClient ends up holding the client of the last pipe.
        /// </summary>
        private void SendBlockMessage(string needBlock)
        {
            var obj = new PerseusRevMsg { SendParameter = needBlock };
            foreach (var pipeNameItem in _pipeNameList)
            {
                _pipeClient = new PipeClientV2(pipeNameItem, null, false);
                _pipeClient.SendMsgAsync(obj);
            }
        }
    }
}
