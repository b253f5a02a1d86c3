/*
 * Design-time sample object exposing one Items collection, which its constructor populates by
 * applying an embedded XAML resource to this instance when that resource is present.
 */
using System.ComponentModel;

namespace Expression.Blend.SampleData.SampleReceiptItems
{
    public class SampleReceiptItems : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Created once and exposed only through a getter, so loaded XAML can add rows to this
        /// instance but cannot replace it.
        /// </summary>
        private Items _Items = new Items();

        public SampleReceiptItems()
        {
            try
            {
                System.Uri resourceUri = new System.Uri("/QBPOSShell;component/SampleData/SampleReceiptItems/SampleReceiptItems.xaml", System.UriKind.Relative);
                // LoadComponent runs only when the resource stream exists, so a missing resource
                // leaves Items empty.
                if (System.Windows.Application.GetResourceStream(resourceUri) != null)
                {
                    System.Windows.Application.LoadComponent(this, resourceUri);
                }
            }
            catch (System.Exception)
            {
                // ignored because XAML might be invalid during design
            }
        }

        public Items Items
        {
            get { return this._Items; }
        }
    }
}
