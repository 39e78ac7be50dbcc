/*
 * Runs Entry against the framework replacements and checks what reaches the outside: the ordered
 * monitor writes recorded per serial number, the values left in profile storage and the JSON lines
 * that arrive on the two UI pipes. Each test connects monitors and starts an entry, then drives it
 * with profile switches, raised device changes or direct helper calls. The constructor gives every
 * test fresh singletons, an empty temporary storage folder, an empty write queue and a UI name
 * that no process has. Tests never assume the work is done when a call returns: they poll until
 * the expected number of 0xEC writes has arrived, 0xEC being the last write of each expected
 * sequence.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using IXVEVO.Omen.Core.Common;
using IXVEVO.Omen.Core.Common.MessageHook.Enums;
using IXVEVO.Omen.Core.Common.Monitor;
using IXVEVO.Omen.Core.Common.Utilities;
using IXVEVO.Omen.Core.Model.DataStructure.AccessoryMonitor;
using IXVEVO.Omen.Core.Model.DataStructure.AccessoryMonitor.Enums;
using IXVEVO.Omen.Core.Model.DataStructure.Enums;
using IXVEVO.Omen.Core.Model.Device.Models.AccessoryDisplay;
using IXVEVO.Omen.Features.Services.Profiles.Common.ProfileService;
using IXVEVO.Omen.Features.Services.Profiles.Common.Storage.Monitor;
using Xunit;

// The framework's replacements hold process-wide state, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.Omen.Background.RathBg.Tests
{
    public class EntryTests : IDisposable
    {
        /// <summary>
        /// Must equal PerseusRevMsg exactly as System.Text.Json writes it by default: the declared
        /// property name, no spaces, and the value as a string.
        /// </summary>
        private const string Paused = "{\"SendParameter\":\"True\"}";
        private const string Resumed = "{\"SendParameter\":\"False\"}";
        /// <summary>
        /// Each check runs on both names, so a message that reaches only one pipe fails the test.
        /// </summary>
        private static readonly string[] PipeNames = { "IXVEVO.Omen.Background.RathPicture", "IXVEVO.Omen.Background.RathDisplay" };

        /// <summary>
        /// Warm, then the display chain of DefaultDisplayInfo: white is first in the colour list and
        /// Dot, Cross and Broadsword give style 7.
        /// </summary>
        private static readonly (uint, uint)[] DefaultWrites =
        {
            (0xDC, 21), (0xF4, 0), (0xF4, 0xA00), (0xF4, 0xB00), (0xF4, 0x1107), (0xF4, 0x200),
            (0xEB, 1), (0x10, 80), (0x12, 80), (0xEC, 1)
        };

        /// <summary>
        /// Shared by every listener this test starts; Dispose cancels it, which stops them all.
        /// </summary>
        private readonly CancellationTokenSource _stopListening = new CancellationTokenSource();

        public EntryTests()
        {
            // xUnit makes a new instance of the class for every test, so this reset runs before
            // each one and no subscriber, monitor or profile name carries over.
            ProfileManager.Instance = new ProfileManager();
            OmenHwndSourceHook.Instance = new OmenHwndSourceHook();
            AccessoryDisplayHelper.Instance = new AccessoryDisplayHelper();
            // A new folder each time, so settings saved by one test are never found by the next.
            MonitorStorageHelper.RootFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // No process has this name, so the UI counts as not running unless a test sets its own
            // process name.
            OmenSessionHelper.UiProcessName = "no-such-ui";
            // Writes is static and survives across tests, so it is emptied here as well.
            MonitorVCPConfiguration.Writes.Clear();
        }

        public void Dispose()
        {
            _stopListening.Cancel();
        }

        [Fact]
        public void Start_StoresDefaultsAndAppliesThemToEveryMonitor()
        {
            AccessoryDisplayHelper.Instance.Connect("A1");
            AccessoryDisplayHelper.Instance.Connect("A2");

            new Entry().Initial();

            // 0xEC ends the chain, so two of them mean both monitors are done.
            WaitForWrites(0xEC, 2);
            Assert.Equal(DefaultWrites, WritesOf("A1"));
            Assert.Equal(DefaultWrites, WritesOf("A2"));
            // Storage names are "Rath" plus the serial; this reads from the current profile,
            // Default.
            Assert.Equal(PictureModes.Warm, MonitorStorageHelper.GetProfileValue<PictureModes>("Picture", "PictureMode", "RathA2"));
            Assert.Equal(80, MonitorStorageHelper.GetProfileValue<DisplayDataInfo>("Display", "DisplayInfo", "RathA2").DisplayContrast);
        }

        [Fact]
        public void NoMonitor_NothingIsSent()
        {
            new Entry().Initial();
            ProfileManager.Instance.SwitchProfile("Gaming");
            OmenHwndSourceHook.Instance.RaiseDeviceChange(new DeviceChangeEventObject { Type = DeviceType.HDevice });

            // Asserted at once: with no monitor connected, none of the three calls above may lead
            // to a write.
            Assert.Empty(MonitorVCPConfiguration.Writes);
        }

        [Fact]
        public void ProfileChange_AppliesThatProfilesSavedSettings()
        {
            // Saving while Gaming is current puts these values in the Gaming folder, because the
            // storage path takes the current profile name.
            ProfileManager.Instance.SwitchProfile("Gaming");
            MonitorStorageHelper.SetProfileValue("Picture", "PictureMode", PictureModes.HPEnhance, "RathB1");
            MonitorStorageHelper.SetProfileValue("Picture", "EnhanceLevel", HPEnhanceLevel.Medium, "RathB1");
            // The colour with A 255 and B 255 prints as "#FF0000FF", the fourth entry in the
            // colour list. Location 4 has no member name, so it is saved as a plain number.
            MonitorStorageHelper.SetProfileValue("Display", "DisplayInfo", new DisplayDataInfo
            {
                FpsCounterStatus = OnOffSwitch.On,
                CrosshairOverlayStatus = OnOffSwitch.On,
                AdaptiveSyncStatus = OnOffSwitch.Off,
                FpsCounterLocation = (FPSCounterLocation)4,
                CrosshairColor = new Color { A = 255, B = 255 },
                CrosshairStyleTable = new Dictionary<CrosshairStyle, bool> { { CrosshairStyle.Cross, true }, { CrosshairStyle.Custom, true } },
                DisplayBrightness = 30,
                DisplayContrast = 40
            }, "RathB1");
            // Switches back to Default before connecting, so the start-up run reads the empty
            // Default storage and writes the defaults.
            ProfileManager.Instance.SwitchProfile("Default");
            AccessoryDisplayHelper.Instance.Connect("B1");
            new Entry().Initial();
            // Waits for the start-up run, then drops its writes, so the wait and assertion below
            // see only what the switch causes.
            WaitForWrites(0xEC, 1);
            MonitorVCPConfiguration.Writes.Clear();

            ProfileManager.Instance.SwitchProfile("Gaming");

            WaitForWrites(0xEC, 1);
            // Both overlays off, then blue (index 3), Cross and Custom (0b1010), location 4 as 0x202,
            // then both overlays back on.
            Assert.Equal(new (uint, uint)[]
            {
                (0xDC, 29), (0xEE, 0), (0xF4, 0), (0xF4, 0xA00), (0xF4, 0xB03), (0xF4, 0x110A), (0xF4, 0x202),
                (0xF4, 1), (0xF4, 0xA01), (0xEB, 1), (0x10, 30), (0x12, 40), (0xEC, 0)
            }, WritesOf("B1"));
        }

        [Fact]
        public void ProfileChangeDuringRun_CancelsItAndRunsTheDisplayChainOnce()
        {
            AccessoryDisplayHelper.Instance.Connect("C1");
            AccessoryDisplayHelper.Instance.Connect("C2");
            new Entry().Initial();

            // Returns once the cancelled run has stopped.
            ProfileManager.Instance.SwitchProfile("Gaming");
            // The count is taken after the switch returns, so the wait below looks only at writes
            // from the run that the switch started.
            var cancelledRunWrites = MonitorVCPConfiguration.Writes.Count;

            WaitFor(() => MonitorVCPConfiguration.Writes.Skip(cancelledRunWrites).Count(write => write.Code == 0xEC) == 2);
            // Exactly two 0xEC writes in the whole queue, one per monitor, shows that the
            // cancelled start-up run never reached its last write for either monitor.
            Assert.Equal(2, MonitorVCPConfiguration.Writes.Count(write => write.Code == 0xEC));
        }

        [Fact]
        public void MonitorArrival_CreatesStorageAndAppliesAfterTheDelay_OtherDeviceTypesIgnored()
        {
            // Started with no monitor connected, so the only writes come from the arrival below.
            new Entry().Initial();
            AccessoryDisplayHelper.Instance.Connect("E1");
            var storage = Path.Combine(MonitorStorageHelper.RootFolder, "Default", "RathE1.json");

            // A Usb change must leave storage untouched.
            OmenHwndSourceHook.Instance.RaiseDeviceChange(new DeviceChangeEventObject { Type = DeviceType.Usb });
            Assert.False(File.Exists(storage));

            var stopwatch = Stopwatch.StartNew();
            // The stopwatch starts just before the HDevice change. The storage file must already
            // exist when the call returns, while the writes come later.
            OmenHwndSourceHook.Instance.RaiseDeviceChange(new DeviceChangeEventObject { Type = DeviceType.HDevice });
            Assert.True(File.Exists(storage));

            WaitForWrites(0xEC, 1);
            // The first full chain may not end sooner than PlugInDelayTime milliseconds after the
            // change.
            Assert.True(stopwatch.ElapsedMilliseconds >= RathBackgroundConst.PlugInDelayTime);
            // A monitor plugged in later gets the same defaults as one that was present at start.
            Assert.Equal(DefaultWrites, WritesOf("E1"));
        }

        [Fact]
        public void PictureModes_GoThroughTheModeTable_EnhanceLevelOnlyInHPEnhance()
        {
            var handle = AccessoryDisplayHelper.Instance.Connect("P1");
            var modeTable = new Dictionary<PictureModes, uint>
            {
                { PictureModes.Cinema, 23 }, { PictureModes.Warm, 21 }, { PictureModes.Game, 26 }, { PictureModes.Cool, 19 },
                { PictureModes.Standard, 20 }, { PictureModes.Custom1, 0 }, { PictureModes.Custom2, 16 }, { PictureModes.HPEnhance, 29 }
            };

            // Each mode goes straight to the picture helper with the Medium level; no entry is
            // involved.
            foreach (var mode in modeTable.Keys)
            {
                RathPictureControlHelper.SetPictureData(mode, HPEnhanceLevel.Medium, handle);
            }

            // Expected: one 0xDC write per mode with its table value, in table order, and a single
            // 0xEE write with level 0 only after HPEnhance, the last mode. So the level goes out
            // for HPEnhance alone.
            var expected = modeTable.Select(pair => ((uint)0xDC, pair.Value)).Append(((uint)0xEE, (uint)HPEnhanceLevel.Medium));
            Assert.Equal(expected, WritesOf("P1"));
        }

        [Fact]
        public async Task Display_ColourNotInTheList_AndUnknownStylesKeepTheLastIndex()
        {
            var handle = AccessoryDisplayHelper.Instance.Connect("D1");

            // Awaited, so all writes are in place when the assertions run.
            await RathDisplayControlHelper.SetDisplayDataInfo(new DisplayDataInfo
            {
                CrosshairColor = new Color { A = 128, R = 1 },
                // The first unknown key sets bit 0, the second the bit of Broadsword before it.
                CrosshairStyleTable = new Dictionary<CrosshairStyle, bool>
                {
                    { (CrosshairStyle)9, true }, { CrosshairStyle.Broadsword, false }, { (CrosshairStyle)10, true }
                },
                FpsCounterLocation = FPSCounterLocation.TopLeft
            }, handle);

            var writes = WritesOf("D1");
            // The third write of the display chain is the colour slot, which held 0xB00 for white;
            // a colour outside the list is expected to give 0xAFF there.
            Assert.Equal(((uint)0xF4, (uint)0xAFF), writes[2]);
            // The style's low byte 5 is 0b101: bit 0 comes from the first unknown key and bit 2,
            // Broadsword's, from the second. Broadsword's own false entry adds nothing.
            Assert.Equal(((uint)0xF4, (uint)0x1105), writes[3]);
        }

        [Fact]
        public void UiRunning_PausedThenResumedOnBothPipes()
        {
            // This process's own name, so IsOmenUiRunning is true.
            OmenSessionHelper.UiProcessName = Process.GetCurrentProcess().ProcessName;
            // The listeners start before the entry. A client that finds no server yet waits up to
            // its 1000 ms connect timeout.
            var received = PipeNames.Select(Listen).ToList();
            AccessoryDisplayHelper.Instance.Connect("F1");

            new Entry().Initial();

            // Passes once every pipe has a "True" followed later by a "False": editing is paused
            // before the commands and resumed after them.
            WaitFor(() => received.All(messages =>
            {
                var list = messages.ToList();
                var paused = list.IndexOf(Paused);
                return paused >= 0 && list.Skip(paused + 1).Contains(Resumed);
            }));
        }

        [Fact]
        public void UiRunning_CommandThrows_StillResumedOnBothPipes()
        {
            OmenSessionHelper.UiProcessName = Process.GetCurrentProcess().ProcessName;
            var received = PipeNames.Select(Listen).ToList();
            // A saved mode outside the mode table makes the picture command throw.
            MonitorStorageHelper.SetProfileValue("Picture", "PictureMode", (PictureModes)99, "RathF2");
            AccessoryDisplayHelper.Instance.Connect("F2");

            // Two runs, so that a late "False" from the test before can't stand in for them.
            new Entry().Initial();
            new Entry().Initial();

            // At least one "False" per run on each pipe, even though each run's picture command
            // throws.
            WaitFor(() => received.All(messages => messages.Count(message => message == Resumed) >= 2));
        }

        [Fact]
        public void UiNotRunning_NothingIsSentOnThePipes()
        {
            var received = PipeNames.Select(Listen).ToList();
            AccessoryDisplayHelper.Instance.Connect("G1");
            new Entry().Initial();
            WaitForWrites(0xEC, 1);

            // Returns once the first run has ended; the second one is let finish its commands.
            ProfileManager.Instance.SwitchProfile("Gaming");
            // Waits until the run that the switch started has finished its writes; only then is
            // the absence of messages checked.
            WaitForWrites(0xEC, 2);

            // Every pipe's queue must still be empty.
            Assert.All(received, Assert.Empty);
        }

        private ConcurrentQueue<string> Listen(string pipeName)
        {
            var received = new ConcurrentQueue<string>();
            var token = _stopListening.Token;
            Task.Run(async () =>
            {
                // The next server is made before a connection is read, so a client that comes meanwhile
                // waits for it instead of being dropped with the one just read.
                var server = NewServer(pipeName);
                // The lambda captures the variable server, not the first object, so cancelling
                // disposes whichever server is current at that moment and ends a pending wait.
                using var stop = token.Register(() => server.Dispose());
                while (!token.IsCancellationRequested)
                {
                    await server.WaitForConnectionAsync(token);
                    // Each client writes one line and closes, so one read per connection is
                    // enough; a client that closes without writing enqueues null.
                    using var connected = server;
                    server = NewServer(pipeName);
                    received.Enqueue(await new StreamReader(connected).ReadLineAsync());
                }
            });
            return received;
        }

        private static NamedPipeServerStream NewServer(string pipeName)
        {
            // MaxAllowedServerInstances lets the instance being read and the next waiting instance
            // share the name.
            return new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
        }

        private static List<(uint, uint)> WritesOf(string serialNumber)
        {
            // Keeps the order in which writes were queued and drops the serial, so the list
            // compares directly with (code, value) tuples.
            return MonitorVCPConfiguration.Writes.Where(write => write.Serial == serialNumber)
                .Select(write => (write.Code, write.Value)).ToList();
        }

        private static void WaitForWrites(uint code, int count)
        {
            // Counts the whole queue, including writes made before the call, and accepts at least
            // count so extra writes don't stall the wait.
            WaitFor(() => MonitorVCPConfiguration.Writes.Count(write => write.Code == code) >= count);
        }

        private static void WaitFor(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            // Polls every 20 ms and fails with "timed out" after 30 seconds instead of hanging.
            while (!condition())
            {
                Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
