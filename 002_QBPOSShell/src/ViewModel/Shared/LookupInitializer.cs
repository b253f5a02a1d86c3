/*
 * Registers the value lists for lookup fields as functions, so values are fetched when a list is
 * asked for, not at registration. InitializeLookups must run first, because the lazy lookups and
 * the tag query use the context and service it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Lookup;

namespace QBPOSShell.ViewModel.Shared
{
    public static class LookupInitializer
    {
        /// <summary>
        /// Each is resolved from _context on first use, so none may be read before
        /// InitializeLookups sets it; after that, the same instance serves every later call.
        /// </summary>
        private static readonly Lazy<Preferences> Prefs = new Lazy<Preferences>(() => _context.Resolve<Preferences>());
        private static readonly Lazy<DepartmentLookup> DeptLookup = new Lazy<DepartmentLookup>(() => _context.Resolve<DepartmentLookup>());
        private static readonly Lazy<VendorLookup> VndrLookup = new Lazy<VendorLookup>(() => _context.Resolve<VendorLookup>());

        private static IComponentContext _context;
        private static POSService _service;

        public static void InitializeLookups(IComponentContext context)
        {
            _context = context;
            _service = context.Resolve<POSService>();

            LookupHelper.RegisterLookup(SchemaType.BackOffice, "DCSName", () => DeptLookup.Value.LookupList.Select(x => x.Name));
            LookupHelper.RegisterLookup(SchemaType.BackOffice, "VendorName", () => VndrLookup.Value.LookupList.Select(x => x.Company));
            LookupHelper.RegisterLookup(SchemaType.BackOffice, "UnitOfMeasure", () => Prefs.Value.Inventory.MeasureUnits);
            LookupHelper.RegisterLookup(SchemaType.BackOffice, "TaxCd", () => Prefs.Value.Taxes.TaxCodes.Select(x => x.Code));
            LookupHelper.RegisterLookup(SchemaType.BackOffice, "COGSAccount", QBAccounts);
            LookupHelper.RegisterLookup(SchemaType.BackOffice, "IncomeAccount", QBAccounts);
            LookupHelper.RegisterLookup(SchemaType.BackOffice, "AssetAccount", QBAccounts);
            LookupHelper.RegisterLookup(SchemaType.BackOffice, "Tags", Tags);
            LookupHelper.RegisterLookup(SchemaType.Deployment, "TaxArea", () => Prefs.Value.Taxes.TaxLocations.Select(x => x.Name));
        }

        private static IEnumerable<string> Tags()
        {
            // Each call sends a REST query and parses the reply as XML, taking the text of every
            // QuickPickGroupName element at any depth.
            return XElement.Parse(_service.RESTQuery("quickpick/search?preset=all&fields=QuickPickGroupName")).Descendants("QuickPickGroupName").Select(x => x.Value);
        }

        private static IEnumerable<string> QBAccounts()
        {
            // A single-space entry comes first, then the full names of shown accounts sorted
            // ignoring case, so the list offers a blank choice.
            return Prefs.Value.Accounting.QBFSAccounts
                .Where(ShowQbAccount)
                .OrderBy(a => a.FullName, StringComparer.InvariantCultureIgnoreCase)
                .Select(account => account.FullName).StartWith(" ");
        }

        private static bool ShowQbAccount(QBFSAccountItem item)
        {
            // Payable, receivable, credit card and other income accounts are left out; all other
            // types are listed.
            switch (item.QBFSType)
            {
                case QBFSAccountType.Accounts_Payable:
                case QBFSAccountType.Accounts_Receivable:
                case QBFSAccountType.Credit_Card:
                case QBFSAccountType.Other_Income:
                    return false;
            }
            return true;
        }
    }
}
