/*
 * Base dialog view model that pairs a POSService with the entity shown in the dialog. It adds a
 * notifying Caption, a PartID for subclasses to set, and a ReactiveVM. Because the base
 * constructor creates the ReactiveVM first, subclasses can subscribe to its command streams in
 * their own constructors.
 */
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class CombinedDlgVM: ViewModelDlgBase
    {
        protected readonly POSService Service;
        /* ----------------------------------------------------------------------------
        ** The entity being edited or viewed
        * --------------------------------------------------------------------------*/
        public object Entity { get; private set; }

        /* ----------------------------------------------------------------------------
        ** The caption of the dialog
        * --------------------------------------------------------------------------*/
        private string _caption;
        public string Caption
        {
            get { return _caption; }
            set
            { 
                _caption = value;
                // The change event is raised on every assignment, even when the value is
                // unchanged.
                RaisePropertyChanged("Caption");
            }
        }

        /* ----------------------------------------------------------------------------
        ** The URI to add to the view in the ViewModelDlg class
        * --------------------------------------------------------------------------*/
        public string PartID { get; protected set; }

        /* ----------------------------------------------------------------------------
        ** Construct a new instance of the CombinedDlgVM class
        * --------------------------------------------------------------------------*/
        public CombinedDlgVM(POSService service, object entity, bool dontDisposeEntity = false)
        {
            Service = service;
            Entity = entity;
            // Named by the runtime type, so each subclass gets its own name rather than this
            // class's.
            Reactive = new ReactiveVM(GetType().ToString());
            // Unless asked not to, an entity that is a ViewModelBase is given this dialog through
            // AddToDisposer; a null entity or any other type passes the as-cast and
            // null-conditional untouched.
            if (dontDisposeEntity) return;
            ((Entity as ViewModelBase))?.AddToDisposer(this);
        }
        
        public ReactiveVM Reactive{get;private set;}
    }
}
