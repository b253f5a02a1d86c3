/*
 * Keeps an observable list of item view models in step with a named list of service data scopes,
 * and tracks one selected item. The constructor reads the scope list and fills Items at once. Each
 * refresh reuses existing view models by position and rebinds their Data, drops invalid and
 * surplus entries, and creates missing ones through the subclass's CreateItem. When a refresh
 * makes the list longer, the last item becomes selected. Collection changes are marshalled through
 * the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Autofac;
using ZenvoVel.Logging;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Utils;

namespace QBPOSShell.ViewModel {
    // T = item class that inherits from DocItemVM
    public abstract class DocItemsVM<T> : ViewModelBase where T : DocItemVM {
        #region Fields
        private readonly IComponentContext _context;
        private readonly string _replState;
        private readonly ZenvoVel.Logging.Logger _logger;

        protected readonly ServiceData Data;
        /// <summary>
        /// Source list for Items; both refresh methods read it each time they run.
        /// </summary>
        private readonly ServiceDataScopeList _items;
        #endregion

        #region Constructors
        //- .ctor -----------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="DocItemsVM{T}"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="data">The data.</param>
        protected DocItemsVM(IComponentContext context, string replState, ServiceData data, string scopeName = "ItemList") {
            // Logger is keyed by the runtime type, so entries name the concrete subclass.
            _logger = new ZenvoVel.Logging.Logger(this.GetType());
            _context = context;
            _replState = replState;
            Data = data;
            // _items, Items and SelectionReceiver must all exist before RefreshItems, which reads
            // every one of them.
            _items = Data.GetScopeValue(scopeName);
            Items = new ObservableCollection<T>();
            SelectionReceiver = new MultiSelectReceiver();
            // Items starts empty, so every scope becomes a new item; since the count grows from
            // zero, the last one ends up selected.
            RefreshItems();
        }
        #endregion


        #region Methods

        //- Dispose -----------------------------------------------------------------------
        public override void Dispose() {
            base.Dispose();
            // Only the selected item is disposed here; other items in Items are not touched.
            if (SelectedItem != null) {
                SelectedItem.Dispose();
            }
        }

        //- RefreshItemsAsync -----------------------------------------------------------
        /// <summary>
        /// Converts ServiceData to DocItemVM obj list asynchronously.
        /// </summary>
        public async void RefreshItemsAsync() {
            try {
                // Clearing the selection first lets the setter unflag the old item before items
                // are removed or rebound.
                Application.Current.Dispatcher.Invoke(() => { SelectedItem = null; });


                int cnt = Items.Count;

                // Invalid items go first, then the tail is trimmed to the scope count; e.g. 5
                // items with 1 invalid and 3 scopes leaves 4, then 3.
                Items.Where(itm => itm.IsInvalid).ToList().ForEach(itm1 => Items.Remove(itm1));
                while (Items.Count > _items.Count) {
                    Application.Current.Dispatcher.Invoke(() => { Items.RemoveAt(Items.Count - 1); });
                }

                
                int for_i = 0;
                // The i-th scope is bound to the item at index i, and past the end a new item is
                // created, so item order follows scope order.
                foreach (ServiceDataScope sds in _items) {
                    if (Items.Count > for_i) {
                        T itmVM = Items[for_i];
                        itmVM.Data = sds;
                    }
                    else {
                        Application.Current.Dispatcher.Invoke(() => { Items.Add(CreateItem(_context, _replState, sds)); });
                    }

                    for_i++;
                }



                // cnt is the count before any removal, so selection only moves when the list ends
                // longer; e.g. 2 items refreshed against 3 scopes selects the third.
                if (Items.Count > 0 && Items.Count > cnt) {
                    Application.Current.Dispatcher.Invoke(() => { SelectedItem = Items.Last(); });
                }
            }
            catch (Exception ex) {
                _logger.Error("RefreshItems() Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Same steps as RefreshItemsAsync, except the selection is not cleared first and the
        /// removals run in a single dispatcher call.
        /// </summary>
        public void RefreshItems() {
            try
            {
                

                int cnt = Items.Count;

                Application.Current.Dispatcher.Invoke(() => {
                    Items.Where(itm => itm.IsInvalid).ToList().ForEach(itm1 => Items.Remove(itm1));
                    while (Items.Count > _items.Count)
                    {
                        Items.RemoveAt(Items.Count - 1);
                    }
                });


                int for_i = 0;
                // Iterates a snapshot of the scopes, so the loop walks a fixed copy.
                foreach (ServiceDataScope sds in _items.ToList())
                {
                    if (Items.Count > for_i)
                    {
                        T itmVM = Items[for_i];
                        itmVM.Data = sds;
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() => { Items.Add(CreateItem(_context, _replState, sds)); });
                    }

                    for_i++;
                }



                if (Items.Count > 0 && Items.Count > cnt)
                {
                    Application.Current.Dispatcher.Invoke(() => { SelectedItem = Items.Last(); });
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so Items can be left partly refreshed.
                _logger.Error("RefreshItems() Error: " + ex.Message);
            }
        }

        //- CreateItem -----------------------------------------------------------------------
        protected abstract T CreateItem(IComponentContext context, string replState, ServiceDataScope sds);
        #endregion

        #region Properties
        //- Items ------------------------------------------------------------------
        /// <summary>
        /// The collection of items
        /// </summary>
        public ObservableCollection<T> Items { get; private set; }

        //- SelectionReceiver ------------------------------------------------------------------
        /// <summary>
        /// Manages selecting and deselecting
        /// </summary>
        public MultiSelectReceiver SelectionReceiver { get; private set; }

        //- SelectedItem -----------------------------------------------------------
        private T _selectedItem;

        /// <summary>
        /// The selected item.
        /// </summary>
        public T SelectedItem {
            get { return _selectedItem; }
            set {
                // Setting the same item again raises no PropertyChanged.
                if (_selectedItem == value) return;
                // The old item is unflagged before the new one is flagged, so at most one item has
                // IsSelected set through this setter.
                if (_selectedItem != null) _selectedItem.IsSelected = false;
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");
                if (_selectedItem != null) _selectedItem.IsSelected = true;
            }
        }


        #endregion

        #region Event_Handlers

        #region SortItems
        /// <summary>
        /// Group items are taken out, the rest are sorted, then each group's items are re-added
        /// right after their group in their original relative order; e.g. [G1, a, G2, b] sorted
        /// descending gives [G2, b, G1, a].
        /// </summary>
        private void SortItems(string columnName, ListSortDirection direction) {
            try {
                List<T> lstitmVMs = new List<T>();
                List<T> lstitmVMs_GrpItms = new List<T>();
                int itm_No = 0;
                foreach (T itm in Items.OfType<T>()) {
                    // Group items before any group keep parent number 0 and are re-added only
                    // after a group whose ItemNo is 0.
                    if (itm.IsGroup) itm_No = itm.ItemNo;
                    if (itm.IsGroupItem) {
                        itm.GroupItemParentItemNo = itm_No;
                        lstitmVMs_GrpItms.Add(itm);
                    }
                    else lstitmVMs.Add(itm);
                }


                DocItemVMComparer<T> qitmVM_Comparer = new DocItemVMComparer<T>(direction, columnName);
                // Items is cleared and rebuilt in place, so bound views see the reset and the new
                // adds.
                Items.Clear();
                lstitmVMs.Sort(qitmVM_Comparer);
                foreach (T item in lstitmVMs) {
                    Items.Add(item);
                    T itm_Parent = item;
                    if (itm_Parent.IsGroup) {
                        IEnumerable<T> itms_to_Copy = lstitmVMs_GrpItms.Where(x => x.GroupItemParentItemNo == item.ItemNo);
                        foreach (T i in itms_to_Copy) {
                            Items.Add(i);
                        }
                    }
                }


            }
            catch (Exception) {
            }
        }

        #endregion

        #endregion

    }
}
