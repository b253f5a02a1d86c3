using System;
using System.ComponentModel;
using System.Reactive.Linq;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// One part of the document the engine is editing (its cashier, store, shipping, discount, …),
    /// shown in an EntityPartEditVM dialog over the document's data.
    /// </summary>
    public class EntityPartVM : ViewModelBase
    {
        public EntityPartVM(ServiceData data)
        {
            Data = data;
        }

        public ServiceData Data { get; private set; }

        public EntityPartEditVM Parent { get; set; }

        /// <summary>Sets the part's starting values once the dialog shows it.</summary>
        public virtual void FieldValueInitialization()
        {
        }

        /// <summary>Refreshes the part after the engine has changed the document.</summary>
        public virtual void UpdateEntityParts()
        {
            RaisePropertyChanged(string.Empty);
        }
    }

    /// <summary>
    /// The dialog of an entity part over the document of the state: the fields the part changes go
    /// to the engine at once (Direct) or on OK (Dialog); the document is reread whenever the engine
    /// comes back to the state.
    /// </summary>
    public class EntityPartEditVM : CombinedDlgVM
    {
        public EntityPartEditVM(POSService service, string state, ServiceData data, string partName, EntityPartMode mode, Func<ServiceData, EntityPartVM> createPart)
            : base(service, createPart(data))
        {
            PartID = partName;
            var part = (EntityPartVM)Entity;
            part.Parent = this;
            var changes = data.NotifyFieldModify.Select(args => new FldSetCommand(state, args.FieldName, args.Value));
            if (mode == EntityPartMode.Dialog)
                changes = changes.Buffer(Observable.FromEventPattern(this, "RequestOK")).Take(1).SelectMany(sets => sets);
            changes.Subscribe(set => service.REPLCommand(set)).AddToDisposer(this);
            StateSubscription = service.StateSub.Where(s => s == state).Subscribe(_ =>
            {
                data.ReRead();
                part.UpdateEntityParts();
            });
            StateSubscription.AddToDisposer(this);
            part.FieldValueInitialization();
        }

        public IDisposable StateSubscription { get; private set; }
    }

    /// <summary>
    /// The dialog editing one document line: an editable line (IEditableObject) is opened for
    /// editing in the engine, posted on OK and cancelled on Cancel.
    /// </summary>
    public class DocItemEditVM : CombinedDlgVM
    {
        public DocItemEditVM(POSService service, IDocItem item, string layoutName)
            : base(service, item, true)
        {
            PartID = layoutName;
            var edit = item as IEditableObject;
            if (edit == null)
                return;
            edit.BeginEdit();
            RequestOK += (s, e) => edit.EndEdit();
            RequestCancel += (s, e) => edit.CancelEdit();
        }

        /// <summary>The value being typed (Enter presses OK) reaches the line before it is posted.</summary>
        public override void OKExecute(object obj)
        {
            Reactive.UpdateBinding().Subscribe();
            base.OKExecute(obj);
        }
    }
}
