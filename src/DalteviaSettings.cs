/*
 * Exposes static helpers that a login, register and update UI can call to reach the shared
 * MainStorage singleton and the updater's current and previous work lists. Login and registration
 * build a request, call storage, and copy the response code, message or terms-of-service scope
 * into ref parameters. The update methods all start from UpdateCurrentWorkList, which asks storage
 * to check for updates when no current list exists yet, and they compare it with
 * UpdaterWorkList.Previous. GetUpdateInfo builds PackageUpdates rows that UpdateWorklist later
 * maps back onto the current list's work items as actions, which GetPatchNotes then reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixtelin.Storage;
using Ixtelin.Daltevia.Settings.Resources.Cultures;
using Ixtelin.Daltevia.Common;

namespace Ixtelin.Daltevia.Settings
{
    public class DalteviaSettings
    {

        //******** Login Page ******************************//
        public static bool AuthenticateUser(string username, string password, ref int status, ref string message, ref string tosScope)
        {
            bool ret = false;

            LoginRequest request = new LoginRequest();
            request.Username = username;
            request.Password = password;

            LoginResponse loginResponse = Singleton<MainStorage>.Instance.Authenticate(request);
            if (loginResponse.Status == LoginStatus.Success)
            {
                status = loginResponse.ResponseCode;
                message = loginResponse.ResponseMessage;
                ret = true;
            }
            else if (loginResponse.Status == LoginStatus.TOSConsentRequired)//TOS
            {
                tosScope = loginResponse.TosScope;
                status = loginResponse.ResponseCode;
                message = loginResponse.ResponseMessage;
                ret = false;
            }
            else
            {
                status = loginResponse.ResponseCode;
                // On failure, error codes take priority over the response message; for example,
                // codes "E1" and "E2" produce "E1,E2", and an empty code list falls back to
                // ResponseMessage.
                message = loginResponse.ErrorCodes.Count == 0 ? loginResponse.ResponseMessage : string.Join(",", loginResponse.ErrorCodes.ToArray());
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// The consentToken and readTokens inputs match what DalteviaGetIxtelinTOS returns for a
        /// scope, and that scope is the tosScope that AuthenticateUser reports. Unlike
        /// AuthenticateUser, no status code is returned here.
        /// </summary>
        public static bool AuthenticateUserWithTOS(string username, string password, string consentToken, List<string> readTokens, ref string message, ref string tosScope)
        {
            bool ret = false;


            LoginRequestWithTOS request = new LoginRequestWithTOS(username, password, consentToken, readTokens);

            LoginResponse loginResponse = Singleton<MainStorage>.Instance.AuthenticateWithTOS(request);
            if (loginResponse.Status == LoginStatus.Success)
            {
                message = loginResponse.ResponseMessage;
                ret = true;
            } else if (loginResponse.Status == LoginStatus.TOSConsentRequired) {
                tosScope = loginResponse.TosScope;
                message = loginResponse.ResponseMessage;
                ret = false;
            } else 
            {
                message = loginResponse.ErrorCodes.Count == 0 ? loginResponse.ResponseMessage : string.Join(",", loginResponse.ErrorCodes.ToArray());
                ret = false;
            }
            
            return ret;
        }


        /// <summary>
        /// The result comes from the storage singleton's current user rather than from the
        /// argument, and an empty string means no user is logged in.
        /// </summary>
        public static string GetLoggedInUser(string username)
        {
            IxtelinUser user = Singleton<MainStorage>.Instance.CurrentUser;
            return user == null ? string.Empty : user.LoggedInAs;
        }
        //******** Login Page ******************************//

        //******** Register Page ******************************//
        public static bool RegisterUser(string username, string password, ref int status, ref string message)
        {
            bool ret = false;
            // The same password fills both Password1 and Password2, so callers supply it only
            // once.
            RegisterUserRequest request = new RegisterUserRequest();
            request.ID = username;
            request.Password1 = password;
            request.Password2 = password;

            RegisterUserResponse registerResponse = Singleton<MainStorage>.Instance.RegisterUser(request);
            status = registerResponse.ResponseCode;
            message = registerResponse.ErrorCodes.Count == 0 ? registerResponse.ResponseMessage : string.Join(",", registerResponse.ErrorCodes.ToArray());
            // Status and message are written on every outcome, but true is returned only for
            // RegisterUserStatus.Success.
            ret = registerResponse.Status == RegisterUserStatus.Success;
            return ret;
        }
        //******** Register Page ******************************//


        public static bool LogMeIn(string username, string password, ref string message, ref string tosScope)
        {
            bool ret = false;
            int status = 0;
            if (AuthenticateUser(username, password, ref status, ref message, 
                    ref tosScope))
            {
                ret = true;
            }
            return ret;
        }



        //******** Update Page ******************************//

        public static bool GetUpdateInfo(ref List<PackageUpdates> packages)
        {
            UpdaterWorkList workList = UpdateCurrentWorkList();
            UpdaterWorkList prevWorkList = UpdaterWorkList.Previous;

            if (prevWorkList != null && workList != null)
            {
                // check configurator first
                var configurator = workList.WorkList.Where(c => c.UpdateItem.USBProductID > 0 && c.UpdateItem.DisplayName.Contains(Resources.Cultures.Resources.TEXT_CONFIGURATOR));
                foreach (var item in configurator)
                {
                    // Modules of a configurator share its product ID and have a lower installation
                    // priority; for example, a configurator at priority 50 groups items at 10 and
                    // 20. The query is deferred, so each later use filters the list again.
                    var modules = workList.WorkList.Where(c =>
                        c.UpdateItem.USBProductID == item.UpdateItem.USBProductID
                        && c.UpdateItem.InstallationPriority < item.UpdateItem.InstallationPriority);
                        
                    string releaseLog = string.Empty;
                    foreach (UpdaterWorkItem module in modules)
                        releaseLog += module.UpdateItem.ReleaseNotes;

                    string version = string.Empty;
                    var previousItem = prevWorkList.WorkList.Find(p => p.UpdateItem.DisplayName.Equals(item.UpdateItem.DisplayName));
                    // PackageVersion is preferred, and the plain Version is used when it is empty.
                    // A package new since the previous list keeps an empty version.
                    if (previousItem != null)
                        version = string.IsNullOrEmpty(previousItem.UpdateItem.PackageVersion) ? previousItem.UpdateItem.Version : previousItem.UpdateItem.PackageVersion;

                    packages.Add(new PackageUpdates()
                    {
                        ProductName = item.UpdateItem.DisplayName.Replace(Resources.Cultures.Resources.TEXT_CONFIGURATOR, ""),
                        Pid = (uint)item.UpdateItem.USBProductID,
                        Installed = modules.Count(d => d.UpdateResult == UpdaterWorkResult.Succeeded) == modules.Count(),
                        CurrentVersion = version,
                        LatestVersion = item.UpdateItem.PackageVersion,
                        Priority = (uint)item.UpdateItem.InstallationPriority,
                        ReleaseLog = releaseLog
                    });
                }

                // This pass takes items with no product ID (framework-level) plus firmware items,
                // which may also have appeared in the configurator pass above.
                var all = workList.WorkList.Where(c => c.UpdateItem.USBProductID == 0 || c.UpdateItem.ModuleType.Equals(Resources.Cultures.Resources.TEXT_FIRMWARE));

                foreach (var item in all)
                {
                    string version = item.UpdateItem.Version;
                    // Firmware on a real device reports its version from the hardware, reformatted
                    // by GetFirmwareVersion; if that read fails, the item's own Version stays in
                    // place, so the row shows as installed.
                    if (item.UpdateItem.ModuleType.Equals(Resources.Cultures.Resources.TEXT_FIRMWARE) && item.UpdateItem.USBProductID != 0)
                    {
                        string tmpFirmwareVersion = string.Empty;

                        if (GetFirmwareVersion((uint)item.UpdateItem.USBVendorID, (uint)item.UpdateItem.USBProductID, out tmpFirmwareVersion))
                            version = tmpFirmwareVersion;
                    }
                    else
                    {
                        // Here, unlike the configurator pass, the name match with the previous
                        // list ignores case, and a missing previous entry shows "-" as the current
                        // version.
                        var previousItem = prevWorkList.WorkList.Find(p => p.UpdateItem.DisplayName.Equals(item.UpdateItem.DisplayName, StringComparison.OrdinalIgnoreCase));
                        if (previousItem != null)
                            version = previousItem.UpdateItem.Version;
                        else
                            version = "-";
                    }
                    packages.Add(new PackageUpdates()
                    {
                        Priority = (uint)item.UpdateItem.InstallationPriority,
                        ProductName = item.UpdateItem.DisplayName,
                        LatestVersion = item.UpdateItem.Version,
                        CurrentVersion = version,
                        ReleaseLog = item.UpdateItem.ReleaseNotes,
                        Installed = string.CompareOrdinal(version, item.UpdateItem.Version) == 0,
                    });
                }

                // find the unavailable
                var modulesNotAvailable = workList.WorkList.Where(c => c.UpdateItem.USBProductID > 0 && !c.UpdateItem.ModuleType.Equals(Resources.Cultures.Resources.TEXT_FIRMWARE));
                foreach (var item in modulesNotAvailable)
                {
                    string productName = item.UpdateItem.DisplayName.Replace(Resources.Cultures.Resources.TEXT_CONFIGURATOR, Resources.Cultures.Resources.TEXT_FIRMWARE);

                    // A row already present under the swapped name is left as it is, so each
                    // device adds at most one row by name.
                    if (packages.Exists(u => u.ProductName.Equals(productName)))
                    {
                    }
                    else
                    {
                        if (item.UpdateItem.USBProductID == 0)
                        {
                            continue;
                        }
                        string tmpFirmwareVersion = string.Empty;
                        // The read result is ignored; on failure the version stays empty, and the
                        // row still reports as installed at fixed priority 900.
                        GetFirmwareVersion((uint)item.UpdateItem.USBVendorID, (uint)item.UpdateItem.USBProductID, out tmpFirmwareVersion);
                        packages.Add(new PackageUpdates()
                        {
                            Priority = 900,
                            ProductName = productName,
                            LatestVersion = tmpFirmwareVersion,
                            CurrentVersion = tmpFirmwareVersion,
                            ReleaseLog = string.Empty,
                            Installed = true,
                        });
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the user's selected rows back onto UpdaterWorkList.Current, changing each work
        /// item's UpdateAction in place; null or empty input changes nothing and returns false.
        /// </summary>
        public static bool UpdateWorklist(List<PackageUpdates> products)
        {
            if (products == null)
                return false;
            if (products.Count == 0)
                return false;

            PackageUpdates selectedPackage;

            foreach (UpdaterWorkItem item in UpdaterWorkList.Current.WorkList)
            {
                // Items without a product ID match rows by exact display name; device items match
                // by product ID where the item's priority is below the row's. For example, a
                // module at priority 10 matches a configurator row at priority 50, the same
                // grouping GetUpdateInfo used.
                if (item.UpdateItem.USBProductID == 0)
                    selectedPackage = products.Find(p => p.ProductName.Equals(item.UpdateItem.DisplayName));
                else
                    selectedPackage = products.Find(p => p.Pid == item.UpdateItem.USBProductID && item.UpdateItem.InstallationPriority < p.Priority);

                if (selectedPackage == null)
                {
                    // Unselected items lose a pending Update or Bring_Your_Own_Firmware action,
                    // while other actions they carry are kept.
                    if (item.UpdateAction == UpdaterWorkAction.Bring_Your_Own_Firmware ||
                        item.UpdateAction == UpdaterWorkAction.Update)
                        item.UpdateAction = UpdaterWorkAction.No_Action;
                    continue;
                }
                // An empty CurrentVersion, which GetUpdateInfo gives a configurator with no
                // previous entry, selects Bring_Your_Own_Firmware instead of Update.
                item.UpdateAction = selectedPackage.CurrentVersion == "" ? UpdaterWorkAction.Bring_Your_Own_Firmware : UpdaterWorkAction.Update;
            }
            return true;
        }

        public static bool CheckforPendingUpdates()
        {
            UpdaterWorkList workList = UpdateCurrentWorkList();
            UpdaterWorkList prevWorkList = UpdaterWorkList.Previous;

            // No pending updates are reported when either list is missing or the completed count
            // has already reached the required count.
            if (workList == null || prevWorkList == null || workList.UpdatesCompleted >= workList.UpdatesRequired)
            {
                return false;
            }


            // Pairs current and previous items by exact display name and keeps the pairs whose
            // Version differs; names found in only one list produce no pair.
            var itemInstalled = workList.WorkList.Join(
                                    prevWorkList.WorkList,
                                    c => c.UpdateItem.DisplayName,
                                    p => p.UpdateItem.DisplayName,
                                    (c, p) => new { c, p }).Where(c => c.c.UpdateItem.Version != c.p.UpdateItem.Version)
                            .Select(w => new { w.c, w.p });


            // The current list being longer than the previous one also counts as pending, even if
            // every paired version matches.
            return itemInstalled.Count() > 0 || workList.WorkList.Count > prevWorkList.WorkList.Count;
        }

        /// <summary>
        /// Pids is reset to an empty array first, so on every false return the caller sees no
        /// product IDs.
        /// </summary>
        public static bool CheckforPendingInstall(ref int[] Pids)
        {
            UpdaterWorkList workList = UpdateCurrentWorkList();
            UpdaterWorkList prevWorkList = UpdaterWorkList.Previous;

            Pids = new int[0];

            if (workList == null || prevWorkList == null || workList.UpdatesCompleted >= workList.UpdatesRequired)
            {
                return false;
            }

            // Only items with a product ID are compared, as name and ID pairs; anonymous types
            // compare by value, so Except keeps the pairs absent from the previous list.
            var currentCollection = workList.WorkList.Where(c => c.UpdateItem.USBProductID != 0).Select(c => new
            {
                productName = c.UpdateItem.DisplayName,
                pid = c.UpdateItem.USBProductID
            });

            var prevCollection = prevWorkList.WorkList.Select(p => new
            {
                productName = p.UpdateItem.DisplayName,
                pid = p.UpdateItem.USBProductID
            });

            var itemsToInstall = currentCollection.Except(prevCollection);

            // Except never returns null, so only the empty result actually leads to false here.
            if (itemsToInstall == null || itemsToInstall.Count() == 0)
                return false;

            int[] pids = new int[itemsToInstall.Count()];

            int index = 0;
            foreach (var item in itemsToInstall)
            {
                int p = (int)item.pid;
                // Entries whose product ID is not positive stay 0 in the array rather than being
                // removed, so the array length always equals the number of new pairs.
                if (p > 0)
                    pids[index] = p;
                index++;
            }

            Pids = pids;

            return true;
        }

        /// <summary>
        /// Returns the current work list, and if none exists yet, asks storage to check for updates
        /// once and then reads Current again. Null means there is still no list after that call.
        /// </summary>
        private static UpdaterWorkList UpdateCurrentWorkList()
        {
            UpdaterWorkList workList = UpdaterWorkList.Current;

            if (workList == null)
            {
                //retreive them here
                Singleton<MainStorage>.Instance.CheckForUpdates("Daltevia");
                workList = UpdaterWorkList.Current;
                if (null == workList)
                {
                    return null;
                }
            }
            return workList;
        }

        private static bool GetFirmwareVersion(uint vid, uint pid, out string firmwareVersion)
        {
            firmwareVersion = string.Empty;

            bool ret = UpdaterWorkList.GetFirmwareVersion(vid, pid, out firmwareVersion);
            if (!ret)
                return false;

            string tmpVersion = string.Empty;
            string[] versions = firmwareVersion.Split('.');
            foreach (var version in versions)
            {
                // Convert.ToInt32 throws on any part that is not numeric, so only purely numeric
                // dotted versions pass through. Parts of 100 or more keep all their digits.
                tmpVersion += string.Format("{0:d2}.", Convert.ToInt32(version));
            }
            tmpVersion = tmpVersion.TrimEnd('.');
            firmwareVersion = tmpVersion.Substring(0, Math.Min(8, tmpVersion.Length)).TrimStart('0');

            return ret;
        }

        /// <summary>
        /// Builds display lines that the update page can show as they are. Headings start with "- "
        /// and each block ends with an empty line, and an empty list is returned only when a work
        /// list is missing.
        /// </summary>
        public static List<string> GetPatchNotes()
        {
            List<string> patchNotes = new List<string>();

            UpdaterWorkList workList = UpdateCurrentWorkList();
            UpdaterWorkList prevWorkList = UpdaterWorkList.Previous;

            if(workList == null || prevWorkList == null)
            {
                return patchNotes;
            }

            // Items whose vid/pid list does not hold exactly one entry are grouped under the
            // framework heading, but only if their action is Update or Bring_Your_Own_Firmware.
            var items = workList.WorkList.Where(c => c.UpdateItem.USBVidPidList.Count != 1 &&
                                                     (c.UpdateAction == UpdaterWorkAction.Update || c.UpdateAction == UpdaterWorkAction.Bring_Your_Own_Firmware));
            if(items.Count() > 0)
            {
                // The heading is added whenever such items exist, even if none of them has release
                // notes.
                patchNotes.Add("- Ixtelin Synapse Framework");
                foreach(UpdaterWorkItem frameworkItem in items)
                {
                    if(!string.IsNullOrEmpty(frameworkItem.UpdateItem.ReleaseNotes))
                        patchNotes.Add(frameworkItem.UpdateItem.ReleaseNotes);
                }
                patchNotes.Add(string.Empty);
            }


            // Single-device items are sorted by name and then by priority, so modules of one
            // product come out together in install order.
            var deviceItems = workList.WorkList.Where(c => c.UpdateItem.USBVidPidList.Count == 1 &&
                                                     (c.UpdateAction == UpdaterWorkAction.Update || c.UpdateAction == UpdaterWorkAction.Bring_Your_Own_Firmware)).
                                                     OrderBy(c => c.UpdateItem.DisplayName).ThenBy(c => c.UpdateItem.InstallationPriority).Select(c => new
                                                     {
                                                         productName = c.UpdateItem.DisplayName,
                                                         vidPid = c.UpdateItem.USBVidPidList,
                                                         action = c.UpdateAction,
                                                         patchNotes = c.UpdateItem.ReleaseNotes
                                                     });
            if (deviceItems.Count() > 0)
            {
                foreach (var item in deviceItems)
                {
                    // Devices without release notes are left out completely, including their
                    // heading line.
                    if (!string.IsNullOrEmpty(item.patchNotes))
                    {
                        patchNotes.Add(string.Format("- {0}", item.productName));
                        patchNotes.Add(item.patchNotes);
                        patchNotes.Add(string.Empty);
                    }
                }
            }


            // When nothing was added, one generic framework line is returned so the list is never
            // empty.
            if (patchNotes.Count == 0)
            {
                patchNotes.Add("- Ixtelin Synapse Framework updates");
            }
            return patchNotes;
        }

        /// <summary>
        /// On any failure, readTokens and consentToken are left as the caller passed them, and only
        /// message is set.
        /// </summary>
        public static bool DalteviaGetIxtelinTOS(string scope, ref List<string> readTokens, ref string consentToken, ref string message)
        {
            bool ret = false;

            GetTosResponse tosResponse;

            tosResponse = Singleton<MainStorage>.Instance.GetIxtelinTOS(scope, TosFormat.Plaintext);

            // A reported exception or any error text counts as failure, and the error text is
            // passed on as the message.
            if (tosResponse.HasException || !String.IsNullOrEmpty(tosResponse.ErrorMessage))
            {
                message = tosResponse.ErrorMessage;

                return ret;
            }

            // Success needs both a non-empty consent token and at least one read token; the token
            // list is passed to the caller by reference.
            if (!String.IsNullOrEmpty(tosResponse.ConsentToken) && tosResponse.ReadTokens.Count > 0)
            {
                consentToken = tosResponse.ConsentToken;
                readTokens = tosResponse.ReadTokens;
                ret = true;

            }
            else
            {
                message = "Failed to retrieve user info from ToS api";
                ret = false;
            }
            return ret;
        }
    }
}
