/*
 * Customer lookup built on the generic lookup. It loads all customers through the customer
 * business logic instead of REST paging, in chunks on the task pool, and adds them on the
 * dispatcher. It keeps the base class's change handling and search. LoadData and LoadChange both
 * change Entries and _lookupList on the main dispatcher, so the two never run at once. Entries are
 * sorted by a key built from last and first name.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Threading;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.Customers;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.Lookup
{
    public class CustomerLookup : LookupBase<CustomerLookupEntry>
    {
        public CustomerLookup(POSService posService)
            : base(posService)
        {
            Fields = "CustSID%2CFName%2CLName%2CIsCompany%2CCompany";
            SchemaType = SchemaType.Customer;
            // LastName returns the company name for company entries, so companies sort by company
            // name.
            OrderSelector = i => MiscUtils.StringsToKey(i.LastName, i.FirstName);
        }

        /// <summary>
        /// Used by the base class when a single customer is re-read after a change. Unknown element
        /// names are ignored. A bad SID or IsCompany value throws, and LoadChange catches and logs
        /// it.
        /// </summary>
        protected override void ReadXMLProperty(CustomerLookupEntry entry, String name, String value)
        {
            switch (name)
            {
                case "CustSID":
                    entry.SID = Int64.Parse(value);
                    break;
                case "FName":
                    entry.FirstName = value;
                    break;
                case "LName":
                    entry.LastName = value;
                    break;
                case "Company":
                    entry.Company = value;
                    break;
                case "IsCompany":
                    entry.IsCompany = Boolean.Parse(value);
                    break;
            }
        }

        public override void LoadData()
        {
            // Both earlier subscriptions are dropped before the collections are cleared, so an
            // older load or change stream cannot add to the new data.
            if (_currentSub != null)
                _currentSub.Dispose();

            if (_changes != null)
                _changes.Dispose();

            SchemaType schemaType = SchemaHelper.GetEntityType(_schema.Entity);
            _changes =
                _posService.ChangeSub.Where(ch => ch.EntityType == schemaType).
                            ObserveOn(_posService.MainDispatcher, DispatcherPriority.Background).Subscribe(LoadChange);
            Entries.Clear();
            _lookupList.Clear();
            _logger.Debug(String.Format("{0} loading started", EntryName));
            // The business-logic provider is resolved from the shared Autofac context on each
            // load.
            var customerLoader = Autofac.ResolutionExtensions.Resolve<BusinessLogicProvider>(ComponentContextProvider.Context).CustomerLogic;
            int chunkSize = 10000;

            _currentSub = CustomerLoaderObservable(customerLoader, chunkSize)
                .SubscribeOn(Scheduler.TaskPool)
                .ObserveOn(_posService.MainDispatcher, DispatcherPriority.Background)
                .Subscribe(x =>
                               {
                                   // The list takes every entry in the chunk, while the dictionary
                                   // keeps only the first entry for each SID.
                                   _lookupList.AddRange(x);
                                   foreach (CustomerLookupEntry entry in x)
                                   {
                                       if (!Entries.ContainsKey(entry.SID))
                                           Entries.Add(entry.SID, entry);                                       
                                   }
                                   // Subscribers are signalled once per chunk, before the list is
                                   // sorted, and again on completion.
                                   _whenChunkLoaded.OnNext(Unit.Default);
                                   _logger.Debug(String.Format("{0} {1} entries loaded", Entries.Count, EntryName));
                               }, ex =>
                                      {
                                          _logger.Error(ex);
                                          throw ex;
                                      }, () =>
                                             {
                                                 // The list is sorted only once, after the last
                                                 // chunk, so during loading it is in load order.
                                                 _lookupList.Sort(_entrySortComparision);
                                                 _whenChunkLoaded.OnNext(Unit.Default);
                                                 _logger.Debug(String.Format("{0} loading complete", EntryName));
                                             });
        }

        /// <summary>
        /// Null names become empty strings, so the sort key never sees null parts.
        /// </summary>
        public CustomerLookupEntry CreateEntry(Customer cust)
        {
            CustomerLookupEntry entry = new CustomerLookupEntry
                                            {
                                                SID = cust.SID,
                                                FirstName = cust.FName ?? String.Empty,
                                                LastName = cust.LName ?? String.Empty,
                                                IsCompany = Convert.ToBoolean(cust.IsCompany),
                                                Company = cust.Company ?? String.Empty
                                            };
            return entry;
        }

        private IObservable<List<CustomerLookupEntry>> CustomerLoaderObservable(ICustomerBusinessLogic customerLoader,
                                                                                int chunkSize)
        {
            // The whole enumeration runs inside the subscribe call, which SubscribeOn moves onto
            // the task pool. The returned dispose action does nothing.
            return Observable.Create<List<CustomerLookupEntry>>(o =>
                {
                    try
                    {
                        var customers = customerLoader.GetAllCustomers(0);
                        var batch = new List<CustomerLookupEntry>();
                        long uploadCount = 0;
                        foreach (var customer in customers)
                        {
                            var entry = CreateEntry(customer);
                            batch.Add(entry);
                            uploadCount++;
                            // Batches are emitted each time the running count reaches a multiple
                            // of chunkSize. With chunkSize 10000, 25000 customers give batches of
                            // 10000, 10000 and 5000.
                            if (uploadCount % chunkSize == 0)
                            {
                                o.OnNext(batch);
                                batch = new List<CustomerLookupEntry>();
                            }
                        }
                        // The remainder is always emitted, so an exact multiple such as 20000 ends
                        // with an empty batch, and no customers gives a single empty batch.
                        o.OnNext(batch);
                    }
                    catch (Exception ex)
                    {
                        // Any failure while reading or converting customers ends the stream with
                        // an error and no completion, so the final sort is skipped.
                        o.OnError(ex);
                        return () => { };
                    }
                    o.OnCompleted();
                    return () => { };
                });
        }
    }
}
