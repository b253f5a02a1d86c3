using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop.ACL;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /* ----------------------------------------------------------------------------
    ** A base class for the view model used in edit/view content handled
    ** by EntityWindow.  This would include the view and edit windows.
    * --------------------------------------------------------------------------*/
    public class EntityContentVM : RegionViewModel
    {
        /* ----------------------------------------------------------------------------
        ** Construct a new instance of an EntityContentVM class
        * --------------------------------------------------------------------------*/
        public EntityContentVM( AccessControlList acl, ServiceData entity)
        {
            Acl = acl;
            // The ACL is fixed at construction, but the entity can be reassigned later.
            DetailEntry = entity;
        }

        /* ----------------------------------------------------------------------------
        ** Determines whether this edit can commit edits.
        * --------------------------------------------------------------------------*/
        public virtual bool CanEdit()
        {
            // Derived views return false to disable the dialog's OK (Edit) button.
            return true;
        }

        /* ----------------------------------------------------------------------------
        ** A reference to the local security list for this entity
        * --------------------------------------------------------------------------*/
        public AccessControlList Acl { get; private set; }

        /* ----------------------------------------------------------------------------
        ** A reference to the entity for editing or viewing
        * --------------------------------------------------------------------------*/
        public ServiceData DetailEntry { get; set; }

        /* ----------------------------------------------------------------------------
        ** A reference to the dialog overlay, used  to reset for going back
        * --------------------------------------------------------------------------*/
        public OverlayManager DlgOverlay { get; set; }

        public virtual bool DrillDown(object drillContext)
        {
            // Returning true puts the owning EntityViewVM into drill mode; the base never does.
            return false;
        }


        public virtual void GoBack()
        {
            // With no overlay assigned, going back only leaves drill mode in the owning dialog.
            if (DlgOverlay != null)
                DlgOverlay.ClearViewModel();
        }
    }
}
