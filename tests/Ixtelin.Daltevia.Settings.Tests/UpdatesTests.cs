/*
 * Sets the updater's static Current and Previous lists and its attached-device table by hand, then
 * checks what DalteviaSettings and Dialogs make of them: update rows, chosen actions, pending
 * updates and installs, and patch notes. Item builds one work item; a pid of zero also gives a
 * vendor id of zero, meaning no device. List wraps items with UpdatesRequired set to 1 and
 * UpdatesCompleted left at 0. Each test sets the lists it reads, because they are static and
 * outlive the test.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtelin.Storage;
using Xunit;

namespace Ixtelin.Daltevia.Settings.Tests
{
    public class UpdatesTests
    {
        /// <summary>
        /// USB vendor id of every device item, and the vendor half of the AttachedDevices keys.
        /// </summary>
        private const uint Vendor = 0x2A1B;

        /// <summary>
        /// The optional arguments default to no notes, a result of NotRun and an empty package
        /// version.
        /// </summary>
        private static UpdaterWorkItem Item(string name, string moduleType, ulong pid, ulong priority, string version,
            string notes = "", UpdaterWorkResult result = UpdaterWorkResult.NotRun, string packageVersion = "")
        {
            return new UpdaterWorkItem
            {
                UpdateItem = new UpdatePackage
                {
                    DisplayName = name,
                    ModuleType = moduleType,
                    USBVendorID = pid == 0 ? 0 : Vendor,
                    USBProductID = pid,
                    InstallationPriority = priority,
                    Version = version,
                    PackageVersion = packageVersion,
                    ReleaseNotes = notes
                },
                UpdateResult = result
            };
        }

        private static UpdaterWorkList List(params UpdaterWorkItem[] items)
        {
            return new UpdaterWorkList { WorkList = items.ToList(), UpdatesRequired = 1 };
        }

        [Fact]
        public void GetUpdateInfo_BuildsConfiguratorFirmwareNewAndUnavailableRows()
        {
            // Clearing first keeps device versions set by another test out of these rows.
            UpdaterWorkList.AttachedDevices.Clear();
            // Device 42 reports a four-part version and device 44 a two-part one; device 43 is not
            // attached.
            UpdaterWorkList.AttachedDevices[(Vendor, 42)] = "1.2.3.4";
            UpdaterWorkList.AttachedDevices[(Vendor, 44)] = "2.1";
            // The previous list knows devices 42 and 43 but not 44, which makes the headset new.
            UpdaterWorkList.Previous = List(
                Item("Mouse Configurator", "Configurator", 42, 100, "1.0", packageVersion: "1.5"),
                Item("Keyboard Configurator", "Configurator", 43, 100, "2.0"));
            UpdaterWorkList.Current = List(
                Item("Mouse Configurator", "Configurator", 42, 100, "2.0", packageVersion: "2.0"),
                Item("Mouse Firmware", "Firmware", 42, 50, "1.02.04", "Fixes clicks. ", UpdaterWorkResult.Succeeded),
                Item("Mouse Dongle Firmware", "Firmware", 42, 60, "1.02.04", "Fixes pairing."),
                Item("Keyboard Configurator", "Configurator", 43, 100, "2.1"),
                Item("Audio Plugin", "Plugin", 0, 10, "1.0"),
                Item("Headset Configurator", "Configurator", 44, 100, "1.0"),
                Item("Headset Firmware", "Firmware", 44, 50, "2.02"));
            List<PackageUpdates> packages = new List<PackageUpdates>();

            Assert.True(DalteviaSettings.GetUpdateInfo(ref packages));

            // The configurator row is expected under its display name without "Configurator",
            // trailing space included.
            PackageUpdates mouse = packages.Single(p => p.ProductName == "Mouse ");
            // The current version comes from the previous list's PackageVersion, 1.5, and the
            // latest version is the current list's 2.0.
            Assert.Equal("1.5", mouse.CurrentVersion);
            Assert.Equal("2.0", mouse.LatestVersion);
            Assert.Equal(42u, mouse.Pid);
            Assert.False(mouse.Installed);
            // The release log joins the notes of both firmware items for device 42; the first note
            // already ends in a space.
            Assert.Equal("Fixes clicks. Fixes pairing.", mouse.ReleaseLog);
            Assert.True(packages.Single(p => p.ProductName == "Keyboard ").Installed);

            PackageUpdates firmware = packages.Single(p => p.ProductName == "Mouse Firmware");
            Assert.Equal("1.02.03", firmware.CurrentVersion);
            Assert.False(firmware.Installed);

            // An item without a device shows "-" as its current version.
            Assert.Equal("-", packages.Single(p => p.ProductName == "Audio Plugin").CurrentVersion);

            // Device 43 has a configurator but no firmware item, yet a firmware row is expected
            // for it: priority 900, marked installed, with no version.
            PackageUpdates unavailable = packages.Single(p => p.ProductName == "Keyboard Firmware");
            Assert.Equal(900u, unavailable.Priority);
            Assert.True(unavailable.Installed);
            Assert.Equal(string.Empty, unavailable.CurrentVersion);

            // A device new since the previous list has no installed version; a two-part
            // firmware version is shown padded like the others.
            Assert.Equal(string.Empty, packages.Single(p => p.ProductName == "Headset ").CurrentVersion);
            // The attached 2.1 becomes 2.01 by the same padding.
            Assert.Equal("2.01", packages.Single(p => p.ProductName == "Headset Firmware").CurrentVersion);
        }

        [Fact]
        public void GetUpdateInfo_WithoutPreviousListReportsNothing()
        {
            // With no previous list, GetUpdateInfo returns false and adds no rows.
            UpdaterWorkList.Previous = null;
            UpdaterWorkList.Current = List(Item("Audio Plugin", "Plugin", 0, 10, "1.0"));
            List<PackageUpdates> packages = new List<PackageUpdates>();

            Assert.False(DalteviaSettings.GetUpdateInfo(ref packages));
            Assert.Empty(packages);
        }

        [Fact]
        public void UpdateWorklist_MarksChosenItemsAndClearsOthers()
        {
            UpdaterWorkItem framework = Item("Framework", "Core", 0, 10, "3.1");
            UpdaterWorkItem firmware = Item("Mouse Firmware", "Firmware", 42, 50, "1.02.04");
            UpdaterWorkItem other = Item("Audio Plugin", "Plugin", 0, 10, "1.0");
            UpdaterWorkItem configurator = Item("Mouse Configurator", "Configurator", 42, 100, "2.0");
            other.UpdateAction = UpdaterWorkAction.Update;
            configurator.UpdateAction = UpdaterWorkAction.Bring_Your_Own_Firmware;
            // The plugin starts at Update and the configurator at Bring_Your_Own_Firmware, to show
            // that items left unchosen are reset.
            UpdaterWorkList.Current = List(framework, firmware, other, configurator);

            // The framework is chosen by name alone; the mouse row is chosen by pid 42 and
            // priority 100, with an empty current version.
            Assert.True(DalteviaSettings.UpdateWorklist(new List<PackageUpdates>
            {
                new PackageUpdates { ProductName = "Framework", CurrentVersion = "3.0" },
                new PackageUpdates { ProductName = "Mouse ", Pid = 42, Priority = 100, CurrentVersion = "" }
            }));

            Assert.Equal(UpdaterWorkAction.Update, framework.UpdateAction);
            // Device 42's firmware has priority 50, below the chosen 100, so it is selected, and
            // with Bring_Your_Own_Firmware rather than Update.
            Assert.Equal(UpdaterWorkAction.Bring_Your_Own_Firmware, firmware.UpdateAction);
            Assert.Equal(UpdaterWorkAction.No_Action, other.UpdateAction);
            // Only lower-priority items of the chosen device are selected with it.
            Assert.Equal(UpdaterWorkAction.No_Action, configurator.UpdateAction);

            other.UpdateAction = UpdaterWorkAction.Update;
            // An empty choice returns false and changes nothing, so the plugin stays at Update.
            Assert.False(DalteviaSettings.UpdateWorklist(new List<PackageUpdates>()));
            Assert.Equal(UpdaterWorkAction.Update, other.UpdateAction);
        }

        [Fact]
        public void CheckForPendingUpdates_ChangedVersionOrGrownListUnlessCompleted()
        {
            UpdaterWorkList.Previous = List(Item("Framework", "Core", 0, 10, "3.0"));

            UpdaterWorkList.Current = List(Item("Framework", "Core", 0, 10, "3.1"));
            // Previous holds Framework 3.0; the version changed to 3.1, so updates are pending.
            Assert.True(Dialogs.CheckForPendingUpdates());

            UpdaterWorkList.Current = List(Item("Framework", "Core", 0, 10, "3.0"), Item("Audio Plugin", "Plugin", 0, 10, "1.0"));
            // Same version but one more item than before: still pending.
            Assert.True(Dialogs.CheckForPendingUpdates());

            UpdaterWorkList.Current = List(Item("Framework", "Core", 0, 10, "3.0"));
            // Same single item at the same version: nothing pending.
            Assert.False(Dialogs.CheckForPendingUpdates());

            UpdaterWorkList.Current = List(Item("Framework", "Core", 0, 10, "3.1"));
            // UpdatesCompleted now equals the UpdatesRequired of 1 that List sets, and the changed
            // version is no longer pending.
            UpdaterWorkList.Current.UpdatesCompleted = 1;
            Assert.False(Dialogs.CheckForPendingUpdates());
        }

        [Fact]
        public void CheckForPendingInstall_GivesDevicesNewSincePreviousList()
        {
            UpdaterWorkList.Previous = List(Item("Mouse Configurator", "Configurator", 42, 100, "2.0"));
            UpdaterWorkList.Current = List(
                Item("Mouse Configurator", "Configurator", 42, 100, "2.0"),
                Item("Keyboard Configurator", "Configurator", 43, 100, "1.0"),
                Item("Audio Plugin", "Plugin", 0, 10, "1.0"));
            int[] pids = null;

            // Device 42 was already in the previous list and the plugin has pid 0, so only 43 is
            // expected.
            Assert.True(DalteviaSettings.CheckforPendingInstall(ref pids));
            Assert.Equal(new[] { 43 }, pids);
            Assert.True(Dialogs.CheckForPendingInstall());

            UpdaterWorkList.Current = List(Item("Mouse Configurator", "Configurator", 42, 100, "2.0"));
            // With no new device, the call returns false and replaces the earlier array with an
            // empty one.
            Assert.False(DalteviaSettings.CheckforPendingInstall(ref pids));
            Assert.Empty(pids);
            Assert.False(Dialogs.CheckForPendingInstall());
        }

        [Fact]
        public void GetPatchNotes_FrameworkNotesThenEachDeviceInNameAndPriorityOrder()
        {
            UpdaterWorkItem core = Item("Core", "Core", 0, 10, "3.1", "Core fix.");
            UpdaterWorkItem shared = Item("Shared", "Core", 0, 11, "1.1");
            UpdaterWorkItem mouseLater = Item("Mouse", "Firmware", 42, 2, "1.1", "Mouse two.");
            UpdaterWorkItem keyboard = Item("Keyboard", "Firmware", 43, 1, "1.1", "Keyboard one.");
            UpdaterWorkItem mouseFirst = Item("Mouse", "Firmware", 42, 1, "1.1", "Mouse one.");
            UpdaterWorkItem skipped = Item("Headset", "Firmware", 44, 1, "1.1", "Not chosen.");
            // Items are added out of name and priority order, so the expected output shows the
            // sorting; the headset gets a vid:pid string but is never chosen.
            foreach (UpdaterWorkItem device in new[] { mouseLater, keyboard, mouseFirst, skipped })
                device.UpdateItem.USBVidPidList.Add("2A1B:00" + device.UpdateItem.USBProductID);
            foreach (UpdaterWorkItem chosen in new[] { core, mouseLater, keyboard, mouseFirst })
                chosen.UpdateAction = UpdaterWorkAction.Update;
            // Shared is chosen with Bring_Your_Own_Firmware and has no notes, and no line of its
            // own is expected.
            shared.UpdateAction = UpdaterWorkAction.Bring_Your_Own_Firmware;
            UpdaterWorkList.Previous = List();
            UpdaterWorkList.Current = List(core, shared, mouseLater, keyboard, mouseFirst, skipped);

            List<string> notes = DalteviaSettings.GetPatchNotes();

            // The framework heading's text is not checked, only that it starts with "- " like the
            // device headings.
            string frameworkHeading = notes[0];
            Assert.StartsWith("- ", frameworkHeading);
            // Expected order: the framework heading, its notes and a blank line, then each chosen
            // device's heading, notes and blank line. Keyboard comes before mouse, and mouse
            // priority 1 before priority 2; the unchosen headset is left out.
            Assert.Equal(new[] { frameworkHeading, "Core fix.", "",
                                 "- Keyboard", "Keyboard one.", "",
                                 "- Mouse", "Mouse one.", "",
                                 "- Mouse", "Mouse two.", "" }, notes);

            foreach (UpdaterWorkItem item in UpdaterWorkList.Current.WorkList)
                item.UpdateAction = UpdaterWorkAction.No_Action;
            // With nothing chosen, the result is the framework heading followed by " updates", and
            // nothing else.
            Assert.Equal(new[] { frameworkHeading + " updates" }, DalteviaSettings.GetPatchNotes());
        }
    }
}
