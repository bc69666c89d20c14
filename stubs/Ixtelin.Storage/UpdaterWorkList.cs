// Stand-in for the vendor's updater client (Ixtelin.Storage). There is no update server or
// attached device here: the lists and the device table are whatever the host or a test puts in.
using System.Collections.Generic;

namespace Ixtelin.Storage
{
    public enum UpdaterWorkAction { No_Action, Update, Bring_Your_Own_Firmware }

    public enum UpdaterWorkResult { NotRun, Succeeded }

    public class UpdatePackage
    {
        public string DisplayName { get; set; }
        public string ModuleType { get; set; }
        public string Version { get; set; }
        public string PackageVersion { get; set; }
        public string ReleaseNotes { get; set; }
        public ulong USBVendorID { get; set; }
        public ulong USBProductID { get; set; }
        public ulong InstallationPriority { get; set; }
        public List<string> USBVidPidList { get; set; } = new List<string>();
    }

    public class UpdaterWorkItem
    {
        public UpdatePackage UpdateItem { get; set; }
        public UpdaterWorkAction UpdateAction { get; set; }
        public UpdaterWorkResult UpdateResult { get; set; }
    }

    public class UpdaterWorkList
    {
        /// <summary>
        /// The updater's latest list, and the list installed last.
        /// </summary>
        public static UpdaterWorkList Current { get; set; }
        public static UpdaterWorkList Previous { get; set; }

        /// <summary>
        /// Firmware versions of the attached devices, by USB vendor and product id.
        /// </summary>
        public static Dictionary<(uint vid, uint pid), string> AttachedDevices { get; } = new Dictionary<(uint vid, uint pid), string>();

        public List<UpdaterWorkItem> WorkList { get; set; } = new List<UpdaterWorkItem>();
        public int UpdatesCompleted { get; set; }
        public int UpdatesRequired { get; set; }

        /// <summary>
        /// The version an attached device reports; empty, and false, when it is not attached.
        /// </summary>
        public static bool GetFirmwareVersion(uint vid, uint pid, out string version)
        {
            if (AttachedDevices.TryGetValue((vid, pid), out version))
                return true;
            version = string.Empty;
            return false;
        }
    }
}
