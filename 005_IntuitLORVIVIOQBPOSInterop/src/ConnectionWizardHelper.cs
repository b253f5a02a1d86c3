/*
 * Builds connection-wizard pages from REST queries to the POS service and parses each XML reply
 * with XElement. GetRestoreFromBackupPage lists the backups for one company and the other existing
 * companies. GetLoginPage reads the application state and picks, in a fixed order, an update page,
 * a shutdown notice, a no-security login, or a login page filled with the user list. A static flag
 * shared by every wizard in the process can mask a pending application update coming from the
 * actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /* ----------------------------------------------------------------------------
    ** Contains methods that helps build login/restore from backup/new 
    ** company pages
    * --------------------------------------------------------------------------*/
    internal static class ConnectionWizardHelper
    {
        /// <summary>
        /// Static, so once set it holds for every later GetLoginPage call in the process; it masks
        /// UpdateApplication only in Actions, never in Severity.
        /// </summary>
        internal static bool _doneApplicationUpdate;

        /* ----------------------------------------------------------------------------
        ** Constructs a Restore From Backup Page using details fetched from POSCore
        * --------------------------------------------------------------------------*/
        public static WizardPage GetRestoreFromBackupPage(this ConnectionWizardVm wizard, int pageId, string companyName, bool singleUserMode)
        {
            var restorePage = new RestoreFromBackupSelectionWizardPage(pageId)
                {
                    CompanyName = companyName,
                    SingleUserMode = singleUserMode
                };

            if (!string.IsNullOrEmpty(companyName))
            {
                // Any exception from the backup query or its parsing is swallowed, keeping
                // whatever backups were already added and moving on to the company list.
                try
                {
                    var backupresponse = wizard.Service.RESTQuery(string.Format("files/backup?company={0}", Uri.EscapeDataString(companyName)));
                    var responseDoc = XElement.Parse(backupresponse);
                    foreach (var backupEntry in responseDoc.Elements("File"))
                    {
                        var fileName = backupEntry.Value;
                        var displayNameAttribute = backupEntry.Attributes("displayname").FirstOrDefault();
                        // A File element without a displayname attribute uses its file name as its
                        // description.
                        var displayName = displayNameAttribute == null ? fileName : displayNameAttribute.Value;

                        var backupFile = new BackupFile {FileName = fileName, Description = displayName};
                        restorePage.Backups.Add(backupFile);
                    }

                    if (restorePage.Backups.Count > 0)
                    {
                        // The first backup in reply order is preselected; with no backups nothing
                        // is selected.
                        restorePage.CurrentBackupFileName = restorePage.Backups[0].FileName;
                    }
                }
                catch (Exception)
                {
                }
            }

            // This query sits outside the try block, so its failures reach the caller.
            var companyReponse = wizard.Service.RESTQuery("files/real");
            var companyDoc = XElement.Parse(companyReponse);

            IEnumerable<XElement> companyEntries = companyDoc.Elements("File");
            if (companyEntries != null)
            {
                // Company names are sorted case-insensitively under the current culture.
                var existingCompanies = companyEntries.Select(e => e.Value).OrderBy(e => e, StringComparer.CurrentCultureIgnoreCase);
                restorePage.ExistingCompanies.Clear();
                restorePage.ExistingCompanies.AddRange(existingCompanies);

                if (!string.IsNullOrEmpty(restorePage.CompanyName))
                {
                    // Remove company wer are currently opening from the new company list page
                    var i = restorePage.ExistingCompanies.Count - 1;
                    // Walking from the end keeps RemoveAt from shifting entries not yet checked,
                    // so every case-insensitive match of the company being opened is removed,
                    // duplicates included.
                    while (i >= 0)
                    {
                        if (string.Compare(restorePage.ExistingCompanies[i], restorePage.CompanyName, true) == 0)
                        {
                            restorePage.ExistingCompanies.RemoveAt(i);
                        }
                        --i;
                    }
                }
            }
            return restorePage;
        }

        /* ----------------------------------------------------------------------------
        ** Gets the login page to be displayed in the ConnectionWizard
        * --------------------------------------------------------------------------*/
        public static WizardPage GetLoginPage(this ConnectionWizardVm wizard)
        {
            var applicationState = ApplicationState.ReadApplicationState(wizard.Service);
            if (applicationState != null)
            {
                // UpdateDatabase in either column is enough to set the flag; the non-short-circuit
                // | evaluates both sides.
                if (applicationState.Severity.HasFlag(ApplicationActions.UpdateDatabase) | applicationState.Actions.HasFlag(ApplicationActions.UpdateDatabase))
                {
                    wizard.isCopyPreviousEMVRecords = true;
                }
            }

            // The Severity column holds the severity for the current set of Actions.
            // Severity is a bit mask of ApplicationActions
            var severity = applicationState.Actions;

            // Check if we already did the application update, if so
            // remove the Update Application action
            if (ConnectionWizardHelper._doneApplicationUpdate)
            {
                // Example: Actions = UpdateApplication|LoginRequired, Severity = None, and the
                // flag set give LoginRequired only, so no update page appears; had Severity held
                // UpdateApplication, the OR below would bring it back.
                severity &= ~ApplicationActions.UpdateApplication;
            }

            // Retrieve a cumulation of severity and actions
            severity |= applicationState.Severity;

            // Check if we need to update the application
            if ((severity & ApplicationActions.UpdateApplication) != ApplicationActions.None)
            {
                // History is cleared only on this path, before the update page is returned.
                wizard.ClearHistory();
                return new UpdateApplicationActionPage(202);
            }

            // Check if we need to display a page telling the user the application needs to restart
            if ((applicationState.Severity & ApplicationActions.MarkedForShutdown) != ApplicationActions.None)
            {
                // The shutdown notice checks Severity alone and comes after the update check, so a
                // pending update takes precedence.
                return new MarkedForShutdownActionPage(203);
            }

            // Without LoginRequired in Actions, the no-security page is returned and no user list
            // is fetched.
            if ((applicationState.Actions & ApplicationActions.LoginRequired) == ApplicationActions.None)
            {
                return new LoginNoSecurityPage(4);
            }

            var currentUser = wizard.Service.SimpleRESTQuery("security/lastuser");
            var configResponse = wizard.Service.RESTQuery("security/userlist");
            var page = new LoginSecurityPage(4);
            var configDoc = XElement.Parse(configResponse);
            foreach (var passwordEntry in configDoc.Elements("User"))
            {
                page.UserList.Add(passwordEntry.Value);
            }

            if (!string.IsNullOrEmpty(currentUser))
            {
                foreach (var user in page.UserList)
                {
                    // The match ignores case, and UserName takes the spelling from the list rather
                    // than from the lastuser reply.
                    if (string.Compare(user, currentUser, true) == 0)
                    {
                        page.UserName = user;
                        break;
                    }
                }
            }

            // With no last-user match and exactly one listed user, that user is chosen; with
            // several users, UserName stays empty.
            if (string.IsNullOrEmpty(page.UserName) && (page.UserList.Count == 1))
            {
                page.UserName = page.UserList[0];
            }

            return page;
        }
    }
}
