using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Expression.Blend.SampleData.SampleNewsSource
{
    // To significantly reduce the sample data footprint in your production application, you can set
    // the DISABLE_SAMPLE_DATA conditional compilation constant and disable sample data at runtime.
    #if DEBUG && !DISABLE_SAMPLE_DATA
	public class SampleNewsSource : INotifyPropertyChanged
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
		
		private Items _Items = new Items();
		public SampleNewsSource()
		{
			try
			{
				System.Uri resourceUri = new System.Uri("/QBPOSShell;component/SampleData/SampleNewsSource/SampleNewsSource.xaml", System.UriKind.Relative);
				if (System.Windows.Application.GetResourceStream(resourceUri) != null)
					System.Windows.Application.LoadComponent(this, resourceUri);
			}
			catch (Exception)
			{
			}
		}

		public Items Items
		{
			get
			{
				return this._Items;
			}
		}
	}

    public class Items: ObservableCollection<ItemsItem>
    { 
    }
	
	public class ItemsItem : INotifyPropertyChanged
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
		
		private double _NewsType;
		private string _NewsBody = string.Empty;
		private string _NewsTitle = string.Empty;

		public double NewsType
		{
			get
			{
				return this._NewsType;
			}

			set
			{
			    if (this._NewsType != value)
			    {
			        this._NewsType = value;
                    this.OnPropertyChanged("NewsType");
			    }
			}
		}

		public string NewsBody
		{
			get
			{
				return this._NewsBody;
			}

			set
			{
			    if (this._NewsBody != value)
			    {
			        this._NewsBody = value;
                    this.OnPropertyChanged("NewsBody");
			    }
			}
		}

		public string NewsTitle
		{
			get
			{
				return this._NewsTitle;
			}

			set
			{
			    if (this._NewsTitle != value)
			    {
			        this._NewsTitle = value;
                    this.OnPropertyChanged("NewsTitle");
			    }
			}
		}
	}
    #endif
}
