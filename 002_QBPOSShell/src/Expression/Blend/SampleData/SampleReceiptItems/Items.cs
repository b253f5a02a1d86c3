/*
 * Sample item rows for a receipt list. Items is an observable collection of ItemsItem rows, and
 * each row holds five values. A row raises PropertyChanged only when a setter receives a value
 * different from the one it holds. A bound list therefore refreshes in two ways: through the
 * collection when rows are added or removed, and through the row's event when a single field
 * changes.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Expression.Blend.SampleData.SampleReceiptItems
{
    /// <summary>
    /// Adds nothing to ObservableCollection; the subclass only gives the collection a non-generic
    /// type name.
    /// </summary>
    public class Items : ObservableCollection<ItemsItem>
    {
    }

    public class ItemsItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers this does nothing. Each setter passes its own property name as a
        /// string, which must match the property exactly for bindings to pick up the change.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private double _ItemNo;
        public double ItemNo
        {
            get { return this._ItemNo; }
            set
            {
                // Equal values are skipped, so setting ItemNo to 3 twice raises one notification,
                // not two; the doubles are compared exactly.
                if (this._ItemNo != value)
                {
                    this._ItemNo = value;
                    this.OnPropertyChanged("ItemNo");
                }
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so Desc1 reads as empty before any value is
        /// set.
        /// </summary>
        private string _Desc1 = string.Empty;
        public string Desc1
        {
            get { return this._Desc1; }
            set
            {
                if (this._Desc1 != value)
                {
                    this._Desc1 = value;
                    this.OnPropertyChanged("Desc1");
                }
            }
        }

        private double _Price;
        public double Price
        {
            get { return this._Price; }
            set
            {
                if (this._Price != value)
                {
                    this._Price = value;
                    this.OnPropertyChanged("Price");
                }
            }
        }

        private double _Qty;
        public double Qty
        {
            get { return this._Qty; }
            set
            {
                if (this._Qty != value)
                {
                    this._Qty = value;
                    this.OnPropertyChanged("Qty");
                }
            }
        }

        private double _ExtPrice;
        public double ExtPrice
        {
            get { return this._ExtPrice; }
            set
            {
                if (this._ExtPrice != value)
                {
                    this._ExtPrice = value;
                    this.OnPropertyChanged("ExtPrice");
                }
            }
        }
    }
}
