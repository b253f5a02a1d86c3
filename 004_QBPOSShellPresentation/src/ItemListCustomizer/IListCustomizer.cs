/*
 * Declares contracts for showing a list of captioned members with a designed-in flag, with an
 * update callback and a layout reset.
 */
using System.Collections.Generic;

namespace QBPOSShell.Presentation.ItemListCustomizer
{
    public interface IListCustomizer
    {
        void Show(IList<IListMember> list, System.Action onUpdate);
    }

    public interface ILayoutReset
    {
        IList<IListMember> ResetLayout();
    }

    public interface IListMember
    {
        bool IsDesignedIn { get; set; }
        string Caption { get; }
    }
}
