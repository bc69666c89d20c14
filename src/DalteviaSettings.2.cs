/*
 * Wraps the MainStorage singleton and the UpdaterWorkList updater state for settings code: sign-in
 * and registration turn storage responses into a bool plus a status and message, and the update
 * queries compare the current work list with UpdaterWorkList.Previous, matched by display name or
 * USB product ID. GetUpdateInfo, both pending checks and GetPatchNotes start from
 * UpdateCurrentWorkList, which may trigger an update check before reading the current list.
 * GetUpdateInfo builds PackageUpdates rows; UpdateWorklist maps a selection of those rows back
 * onto install, upgrade or ignore actions on the current work items; GetPatchNotes then lists
 * notes for the items marked install or upgrade.
 */
using Ixtelin.Daltevia.Common;
using Ixtelin.Daltevia.Settings.Resources.Cultures;
using Ixtelin.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtelin.Daltevia.Settings
{
    public class DalteviaSettings
    {
        /// <summary>
        /// Chooses the login path by the shape of the username. A name containing '@' goes through
        /// Authenticate as a plain LoginRequest; any other name goes through AuthenticateEx as a
        /// Windows login. Returns true only when the response status is Success, and status and
        /// message are filled in either case. A null username throws at IndexOf.
        /// </summary>
        public static bool AuthenticateUser(string username, string password, ref int status, ref string message)
        {
            bool bResponse = false;

            LoginResponse objResponse;

            if (username.IndexOf('@') != -1)
            {
                LoginRequest objRequest = new LoginRequest();
                objRequest.Username = username;
                objRequest.Password = password;

                objResponse = Singleton<MainStorage>.Instance.Authenticate(objRequest);
            }
            else
            {
                LoginRequestEx objRequest = new LoginRequestEx();
                objRequest.Username = username;
                objRequest.Password = password;
                objRequest.Type = LoginTypes.WindowsLogin;

                objResponse = Singleton<MainStorage>.Instance.AuthenticateEx(objRequest);
            }
            if (objResponse.Status == Ixtelin.Storage.LoginStatus.Success)
            {
                // On success the message is the plain response message, even if error codes are
                // present.
                status = objResponse.ResponseCode;
                message = objResponse.ResponseMessage;
                
                bResponse = true;
                
            }
            else
            {
                status = objResponse.ResponseCode;
                // Error codes take precedence over the response message. For example, codes "E1"
                // and "E2" give the message "E1,E2"; an empty code list falls back to
                // ResponseMessage.
                message = objResponse.ErrorCodes.Count == 0 ? objResponse.ResponseMessage : string.Join(",", objResponse.ErrorCodes.ToArray());

                bResponse = false;
            }

            return bResponse;
        }

        /// <summary>
        /// Reads the signed-in account from the storage singleton's current user and returns its
        /// LoggedInAs value, or an empty string when no user is set.
        /// </summary>
        public static string GetLoggedInUser(string username)
        {
            IxtelinUser ixtelinUser = Singleton<MainStorage>.Instance.CurrentUser;
            if (ixtelinUser != null)
            {
                return ixtelinUser.LoggedInAs;
            }

            return String.Empty;
        }

        /// <summary>
        /// Sends one registration request with the same password in both password fields. The
        /// result is true only for RegisterUserStatus.Success. Unlike AuthenticateUser, both
        /// branches prefer joined error codes over the response message.
        /// </summary>
        public static bool RegisterUser(string username, string password, ref int status, ref string message)
        {
            bool bResponse = false;

            RegisterUserRequest objRequest = new RegisterUserRequest();
            objRequest.ID = username;
            objRequest.Password1 = password;
            objRequest.Password2 = password;

            RegisterUserResponse objResponse = Singleton<MainStorage>.Instance.RegisterUser(objRequest);
            if (objResponse.Status == RegisterUserStatus.Success)
            {
                status = objResponse.ResponseCode;
                message = objResponse.ErrorCodes.Count == 0 ? objResponse.ResponseMessage : string.Join(",", objResponse.ErrorCodes.ToArray());

                bResponse = true;
            }
            else
            {
                status = objResponse.ResponseCode;
                message = objResponse.ErrorCodes.Count == 0 ? objResponse.ResponseMessage : string.Join(",", objResponse.ErrorCodes.ToArray());
                bResponse = false;
            }

            return bResponse;
        }

        public static bool LogMeIn(string username, string password, ref string message)
        {
            bool bSuccess = false;
            // The numeric status from AuthenticateUser is kept only in this local, so callers of
            // LogMeIn see just the outcome and the message.
            int status = 0;

            if (AuthenticateUser(username, password, ref status, ref message))
            {
                bSuccess = true;
            }

            return bSuccess;
        }

        /// <summary>
        /// Appends rows to the caller's list, which must be non-null and is not cleared first. It
        /// makes three passes over the current work list: configurator packages with their patches,
        /// then framework and firmware modules, then firmware rows for peripherals not yet listed.
        /// Returns false without touching the list when either work list is unavailable.
        /// </summary>
        public static bool GetUpdateInfo(ref List<PackageUpdates> packages)
        {
            UpdaterWorkList Current = UpdateCurrentWorkList();
            UpdaterWorkList Previous = UpdaterWorkList.Previous;

            if (Previous == null || Current == null)
            {
                return false;
            }

            //Capture Mouse and Keyboard Updates
            IEnumerable<UpdaterWorkItem> products = from c in Current.WorkList
                                                    where c.UpdateItem.USBProductID > 0 && c.UpdateItem.DisplayName.Contains(Resources.Cultures.Resources.TEXT_CONFIGURATOR)
                                                    select c;
            foreach (UpdaterWorkItem item in products)
            {
                string patchVersion = String.Empty;
                // A device package's patches are the current items with the same USB product ID
                // and a lower installation priority. The query is deferred, so it is evaluated
                // again at each enumeration below.
                IEnumerable<UpdaterWorkItem> patches = from c in Current.WorkList
                                                       where c.UpdateItem.USBProductID == item.UpdateItem.USBProductID
                                                           && c.UpdateItem.InstallationPriority < item.UpdateItem.InstallationPriority
                                                       select c;
                
                //Get release notes on patches
                string patchNotes = String.Empty;
                foreach (UpdaterWorkItem patch in patches)
                {
                    patchNotes += patch.UpdateItem.ReleaseNotes;
                }

                //Get current version installed on PC
                UpdaterWorkItem currentPackageDetails = Previous.WorkList.Find(p => p.UpdateItem.DisplayName.Equals(item.UpdateItem.DisplayName));
                // The installed copy is matched by exact display name in the previous list.
                // PackageVersion is preferred, with Version used when it is empty; with no match,
                // CurrentVersion stays empty.
                if (currentPackageDetails != null)
                    patchVersion = (String.IsNullOrEmpty(currentPackageDetails.UpdateItem.PackageVersion)) ? currentPackageDetails.UpdateItem.Version : currentPackageDetails.UpdateItem.PackageVersion;

                // Installed is true when every patch reports Success. With no patches both counts
                // are 0, so the row is marked installed; three patches with two successes give 2
                // against 3, so false.
                packages.Add(new PackageUpdates()
                {
                    ProductName = item.UpdateItem.DisplayName.Replace(Resources.Cultures.Resources.TEXT_CONFIGURATOR, ""),
                    Pid = (uint)item.UpdateItem.USBProductID,
                    Installed = (patches.Count(d => d.UpdateResult == UpdaterWorkResult.Success) == patches.Count()) ? true : false,
                    CurrentVersion = patchVersion,
                    LatestVersion = item.UpdateItem.PackageVersion,
                    Priority = (uint)item.UpdateItem.InstallationPriority,
                    ReleaseLog = patchNotes
                });
            }

            //Get patches from Synapse
            IEnumerable<UpdaterWorkItem> synapse = from c in Current.WorkList
                                                   where c.UpdateItem.USBProductID == 0 || c.UpdateItem.ModuleType.Equals(Resources.Cultures.Resources.TEXT_FIRMWARE)
                                                   select c;
            // Covers items with no USB product ID plus any firmware module. An item that meets
            // both rules is still yielded once, because the where clause runs once per item.
            foreach (UpdaterWorkItem item in synapse)
            {
                // Starts from the offered version. When the live firmware read fails, this value
                // is kept, so the row compares equal below and shows as installed.
                string currentVersion = item.UpdateItem.Version;
                // Fail-safe
                if (item.UpdateItem.ModuleType.Equals(Resources.Cultures.Resources.TEXT_FIRMWARE) && item.UpdateItem.USBProductID > 0)
                {
                    string firmwareVersion = String.Empty;
                    if (GetFirmwareVersion((uint)item.UpdateItem.USBVendorID, (uint)item.UpdateItem.USBProductID, out firmwareVersion))
                    {
                        currentVersion = firmwareVersion;
                    }
                }
                else
                {
                    // Non-firmware modules take their installed version from the previous list,
                    // matched by display name ignoring case. A module with no previous entry shows
                    // "-" as its current version.
                    UpdaterWorkItem currentPackageDetails = Previous.WorkList.Find(p => p.UpdateItem.DisplayName.Equals(item.UpdateItem.DisplayName, System.StringComparison.OrdinalIgnoreCase));
                    if (currentPackageDetails != null)
                    {
                        currentVersion = currentPackageDetails.UpdateItem.Version;
                    }
                    else
                    {
                        currentVersion = "-";
                    }
                }

                // Installed here is a plain ordinal string comparison, so "1.02" and "1.2" count
                // as different versions.
                packages.Add(new PackageUpdates()
                {
                    Priority = (uint)item.UpdateItem.InstallationPriority,
                    ProductName = item.UpdateItem.DisplayName,
                    LatestVersion = item.UpdateItem.Version,
                    CurrentVersion = currentVersion,
                    ReleaseLog = item.UpdateItem.ReleaseNotes,
                    Installed = (string.CompareOrdinal(currentVersion, item.UpdateItem.Version) == 0) ? true : false
                });
            }

            //Get Firmware Versions for the Peripherals
            IEnumerable<UpdaterWorkItem> peripherals = from c in Current.WorkList
                                                       where c.UpdateItem.USBProductID > 0 && !c.UpdateItem.ModuleType.Equals(Resources.Cultures.Resources.TEXT_FIRMWARE)
                                                       select c;
            // Adds a firmware row for each peripheral module that is not itself firmware. The
            // row's name swaps the configurator text for the firmware text in the display name.
            // The Exists check skips names already added by earlier passes or earlier turns of
            // this loop, so a repeated name yields one row.
            foreach (UpdaterWorkItem item in peripherals)
            {
                string productName = item.UpdateItem.DisplayName.Replace(Resources.Cultures.Resources.TEXT_CONFIGURATOR, Resources.Cultures.Resources.TEXT_FIRMWARE);

                //Add all unique peripheral firmwares to list
                if (!packages.Exists(u => u.ProductName.Equals(productName)) && item.UpdateItem.USBProductID != 0)
                {
                    string firmwareVersion = String.Empty;
                    // When the read fails, the version stays empty. Both version fields get the
                    // same value, so every row added here is marked installed, with a fixed
                    // priority of 900.
                    GetFirmwareVersion((uint)item.UpdateItem.USBVendorID, (uint)item.UpdateItem.USBProductID, out firmwareVersion);
                    packages.Add(new PackageUpdates()
                    {
                        Priority = 900,
                        ProductName = productName,
                        LatestVersion = firmwareVersion,
                        CurrentVersion = firmwareVersion,
                        ReleaseLog = string.Empty,
                        Installed = true
                    });
                }
            }

            return true;
        }

        /// <summary>
        /// Applies a selection back onto UpdaterWorkList.Current. Each work item matched to a
        /// selected row gets Install when that row's CurrentVersion is empty, and Upgrade
        /// otherwise. Unmatched items planned for Install or Upgrade become Ignore, and other
        /// actions are left alone. A null or empty selection returns false with nothing changed.
        /// </summary>
        public static bool UpdateWorklist(List<PackageUpdates> products)
        {
            if (products == null || products.Count == 0)
            {
                return false;
            }

            foreach (UpdaterWorkItem item in UpdaterWorkList.Current.WorkList)
            {
                PackageUpdates packageDetails;

                //Remove items from the Uninstalled Products
                if (item.UpdateItem.USBProductID == 0)
                {
                    // Items without a USB product ID are matched on exact product name, the same
                    // way GetUpdateInfo names its framework rows.
                    packageDetails = products.Find(p => p.ProductName.Equals(item.UpdateItem.DisplayName));
                }
                else
                {
                    // Device items match a row with the same Pid whose Priority is above the
                    // item's own, mirroring how GetUpdateInfo gathers patches below a package. For
                    // example, a patch at priority 10 matches a package row at 50, but the package
                    // item at 50 does not match its own row.
                    packageDetails = products.Find(p =>
                         p.Pid == item.UpdateItem.USBProductID
                         && item.UpdateItem.InstallationPriority < p.Priority);
                }

                if (packageDetails == null)
                {
                    if (item.UpdateAction == UpdaterWorkAction.Install || item.UpdateAction == UpdaterWorkAction.Upgrade)
                    {
                        item.UpdateAction = UpdaterWorkAction.Ignore;
                    }
                }
                else
                {
                    item.UpdateAction = (packageDetails.CurrentVersion == "") ? UpdaterWorkAction.Install : UpdaterWorkAction.Upgrade;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports pending updates only while the current list has work left, that is, while
        /// UpdatesCompleted is below UpdatesRequired; 3 completed of 3 required returns false at
        /// once. Beyond that, it needs either a same-named item whose Version differs from the
        /// previous one, or more items in the current list than in the previous one.
        /// </summary>
        public static bool CheckforPendingUpdates()
        {
            UpdaterWorkList current = UpdateCurrentWorkList();
            UpdaterWorkList previous = UpdaterWorkList.Previous;

            if (previous == null || current == null || current.UpdatesCompleted >= current.UpdatesRequired)
            {
                return false;
            }
            // The inner join pairs each current item with every previous item of the same display
            // name. Only pairs whose version strings differ are counted.
            IEnumerable<Tuple<UpdaterWorkItem, UpdaterWorkItem>> updatable = from c in current.WorkList
                                                    .Join(previous.WorkList,
                                                        c => c.UpdateItem.DisplayName,
                                                        p => p.UpdateItem.DisplayName,
                                                        (c, p) => new Tuple<UpdaterWorkItem, UpdaterWorkItem>(c, p))
                                                    where c.Item1.UpdateItem.Version != c.Item2.UpdateItem.Version
                                                    select new Tuple<UpdaterWorkItem, UpdaterWorkItem>(c.Item1, c.Item2);

            return updatable.Count() > 0 || current.WorkList.Count > previous.WorkList.Count;
        }

        /// <summary>
        /// Returns through Pids the USB product IDs of current devices whose (display name, product
        /// ID) pair is absent from the previous list. Pids is reset to an empty array first, so a
        /// false result always leaves it empty.
        /// </summary>
        public static bool CheckforPendingInstall(ref int[] Pids)
        {
            UpdaterWorkList current = UpdateCurrentWorkList();
            UpdaterWorkList previous = UpdaterWorkList.Previous;
            Pids = new int[] { };

            if (current == null || previous == null || current.UpdatesCompleted >= current.UpdatesRequired)
            {
                return false;
            }

            IEnumerable<Tuple<string, ulong>> currentDevicesDetected = from c in current.WorkList
                                                                       where c.UpdateItem.USBProductID != 0
                                                                       select new Tuple<string, ulong>(c.UpdateItem.DisplayName, c.UpdateItem.USBProductID);

            IEnumerable<Tuple<string, ulong>> previousDevicesDetected = from p in previous.WorkList
                                                                        select new Tuple<string, ulong>(p.UpdateItem.DisplayName, p.UpdateItem.USBProductID);


            // Except compares the tuples by value and also drops duplicate pairs, so each new
            // device pair appears once.
            IEnumerable<Tuple<string, ulong>> newPackages = currentDevicesDetected.Except(previousDevicesDetected);
            
            if (newPackages == null || newPackages.Count() == 0)
            {
                return false;
            }

            // The array is sized for all new pairs, but only positive IDs are stored in order. Any
            // pair whose cast ID is not positive leaves a 0 at the end of the array.
            int[] tmp = new int[newPackages.Count()];
            int count = 0;
            foreach (Tuple<string, ulong> s in newPackages)
            {
                int Pid = (int)s.Item2;
                if(Pid > 0)
                    tmp[count++] = Pid;
            }
            Pids = tmp;

            return true;
        }

        /// <summary>
        /// Returns UpdaterWorkList.Current. When it is missing, the method first asks the storage
        /// singleton to check for updates under the "Daltevia" name and then reads it again; null
        /// means no list exists even after that check.
        /// </summary>
        static UpdaterWorkList UpdateCurrentWorkList()
        {
            UpdaterWorkList Current = UpdaterWorkList.Current;
            if (Current == null)
            {
                Singleton<MainStorage>.Instance.CheckForUpdates("Daltevia");
                Current = UpdaterWorkList.Current;
                if (Current == null)
                {
                    return null;
                }
            }

            return Current;
        }


        static bool GetFirmwareVersion(uint vid, uint pid, out string firmwareVersion)
        {
            firmwareVersion = string.Empty;

            bool bResult = UpdaterWorkList.GetFirmwareVersion(vid, pid, ref firmwareVersion);
            if (!bResult)
            {
                return false;
            }

            string buffer = string.Empty;
            foreach (string s in firmwareVersion.Split('.'))
            {
                buffer = buffer + string.Format("{0:d2}.", Convert.ToInt32(s));
            }

            buffer = buffer.TrimEnd('.');
            // Eight characters hold three two-digit parts and their dots, so a fourth part is
            // dropped.
            string chopped = buffer.Substring(0, Math.Min(8, buffer.Length));
            firmwareVersion = chopped.TrimStart('0');

            return bResult;
        }

        /// <summary>
        /// Builds display lines for items currently marked Install or Upgrade. First comes a
        /// framework block for items whose VID/PID list does not have exactly one entry, then one
        /// block per single-device item, sorted by display name and then installation priority.
        /// Each block ends with a blank line, and items with empty notes add only their header.
        /// Returns an empty list when either work list is unavailable.
        /// </summary>
        public static List<string> GetPatchNotes() 
        {
            // create the data source 
            var log = new List<string>();

            UpdaterWorkList current = UpdateCurrentWorkList();
            UpdaterWorkList previous = UpdaterWorkList.Previous;

            if (previous == null || current == null)
            {
                return log;
            }

            // Items with zero or several VID/PID entries are gathered under a single heading, with
            // their notes in work-list order.
            IEnumerable<UpdaterWorkItem> synapse = from c in current.WorkList
                                                   where c.UpdateItem.USBVidPidList.Count != 1
                                                        && (c.UpdateAction == UpdaterWorkAction.Upgrade || c.UpdateAction == UpdaterWorkAction.Install)
                                                   select c;
            if (synapse.Count() > 0)
            {
                log.Add("- Ixtelin Synapse Framework");
                foreach (UpdaterWorkItem item in synapse)
                {
                    if(!string.IsNullOrEmpty(item.UpdateItem.ReleaseNotes))
                        log.Add(string.Format("{0}", item.UpdateItem.ReleaseNotes));
                }
                log.Add(String.Empty);
            }

            // Rows are not grouped by product, so a device with several qualifying modules gets
            // its name header once per module.
            var products = from c in current.WorkList
                           where c.UpdateItem.USBVidPidList.Count() == 1
                            && (c.UpdateAction == UpdaterWorkAction.Upgrade || c.UpdateAction == UpdaterWorkAction.Install)
                           orderby c.UpdateItem.DisplayName ascending,
                                    c.UpdateItem.InstallationPriority
                            select new {productName = c.UpdateItem.DisplayName, 
                                        pidList = c.UpdateItem.USBVidPidList,
                                        action = c.UpdateAction,
                                        patchNotes = c.UpdateItem.ReleaseNotes};
                                                 
            if (products.Count() > 0)
            {
                foreach (var product in products)
                {
                    log.Add(string.Format("- {0}", product.productName));
                    if(!string.IsNullOrEmpty(product.patchNotes))
                        log.Add(string.Format("{0}", product.patchNotes));
                    log.Add(string.Empty);
                }
            }

            return log;
        }

    }
}
