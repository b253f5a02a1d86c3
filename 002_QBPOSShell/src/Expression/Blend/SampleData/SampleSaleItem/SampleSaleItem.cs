using System;
using System.Windows;
using System.ComponentModel;

namespace Expression.Blend.SampleData.SampleSaleItem
{
    // To significantly reduce the sample data footprint in your production application, you can set
    // the DISABLE_SAMPLE_DATA conditional compilation constant and disable sample data at runtime.
    #if DEBUG && !DISABLE_SAMPLE_DATA
	public class SampleSaleItem : INotifyPropertyChanged
    {
		#region INotifyPropertyChanged Members
	
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
        {
		    PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
		
		private string _Name = string.Empty;
		private string _Attribute = string.Empty;
		private string _Size = string.Empty;
		private string _Description = string.Empty;
		private string _TaxCode = string.Empty;
		private string _UPC = string.Empty;
		private string _ALU = string.Empty;
		private string _SerialNumber = string.Empty;
		private string _Clerk = string.Empty;
		private double _CommissionPercent;
		private double _CommissionAmount;

		public SampleSaleItem()
		{
			try
			{
				System.Uri resourceUri = new System.Uri("/QBPOSShell;component/SampleData/SampleSaleItem/SampleSaleItem.xaml", System.UriKind.Relative);
				if (System.Windows.Application.GetResourceStream(resourceUri) != null)
					System.Windows.Application.LoadComponent(this, resourceUri);
			}
			catch (Exception)
			{
			}
		}

		public string Name
		{
			get
			{
				return this._Name;
			}

			set
			{
			    if (this._Name != value)
			    {
			        this._Name = value;
                    this.OnPropertyChanged("Name");
			    }
			}
		}
		
		public string Attribute
		{
			get
			{
				return this._Attribute;
			}

			set
			{
			    if (this._Attribute != value)
			    {
			        this._Attribute = value;
                    this.OnPropertyChanged("Attribute");
			    }
			}
		}
		
		public string Size
		{
			get
			{
				return this._Size;
			}

			set
			{
			    if (this._Size != value)
			    {
			        this._Size = value;
                    this.OnPropertyChanged("Size");
			    }
			}
		}
		
		public string Description
		{
			get
			{
				return this._Description;
			}

			set
			{
			    if (this._Description != value)
			    {
			        this._Description = value;
                    this.OnPropertyChanged("Description");
			    }
			}
		}

		public string TaxCode
		{
			get
			{
				return this._TaxCode;
			}

			set
			{
			    if (this._TaxCode != value)
			    {
			        this._TaxCode = value;
                    this.OnPropertyChanged("TaxCode");
			    }
			}
		}

		public string UPC
		{
			get
			{
				return this._UPC;
			}

			set
			{
			    if (this._UPC != value)
			    {
			        this._UPC = value;
                    this.OnPropertyChanged("UPC");
			    }
			}
		}
		
		public string ALU
		{
			get
			{
				return this._ALU;
			}

			set
			{
			    if (this._ALU != value)
			    {
			        this._ALU = value;
                    this.OnPropertyChanged("ALU");
			    }
			}
		}
		
		public string SerialNumber
		{
			get
			{
				return this._SerialNumber;
			}

			set
			{
			    if (this._SerialNumber != value)
			    {
			        this._SerialNumber = value;
                    this.OnPropertyChanged("SerialNumber");
			    }
			}
		}
		
		public string Clerk
		{
			get
			{
				return this._Clerk;
			}

			set
			{
			    if (this._Clerk != value)
			    {
			        this._Clerk = value;
                    this.OnPropertyChanged("Clerk");
			    }
			}
		}

        public double CommissionPercent
		{
			get
			{
				return this._CommissionPercent;
			}

			set
			{
			    if (this._CommissionPercent != value)
			    {
			        this._CommissionPercent = value;
                    this.OnPropertyChanged("CommissionPercent");
			    }
			}
		}

        public double CommissionAmount
		{
			get
			{
				return this._CommissionAmount;
			}

			set
			{
			    if (this._CommissionAmount != value)
			    {
			        this._CommissionAmount = value;
                    this.OnPropertyChanged("CommissionAmount");
			    }
			}
		}
	}
    #endif
}
