/*
 * Declares three contracts: an entity that publishes error-status and SID changes, supports
 * drill-down and back navigation, and carries add-on hooks; a document item with its natural
 * position; and a field descriptor giving id, types, name, caption, length and sortability, which
 * ServiceField in the schema code implements.
 */
using System;
using Intuit.LORVIVIO.AddonContracts.Host;
using System.Reactive.Subjects;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public interface IEntity
    {
        IObservable<bool> WhenErrorStatusChanged { get; }
        IObservable<long> WhenSIDChanged { get; }
        bool IsModified { get; }
        bool IsBrandNew { get; }
        string EntityName { get; }
        SchemaType SchemaType { get; }
        long ID { get; }
        bool DrillDown(object drillContext);
        void GoBack();
        void BackToMainView();
        Subject<bool> WhenBackToMainView { get; }
        object AddonPanels { get; set; }
        IObserver<IPOSEntity> AddonDataObserver { get; set; }
    }

    public interface IDocItem
    {
        int NaturalPos { get; }
    }

    public interface IField
    {
        int FieldId { get; }
        FieldType FieldType { get; }
        FieldExtType ExtFieldType { get; }
        string Name { get; }
        string Caption { get; }
        int FieldLength { get; }
        bool IsSortable { get; }
    }
}
