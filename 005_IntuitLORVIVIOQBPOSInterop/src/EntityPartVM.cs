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
    /// The dialog of an entity part: reads the document of the state, sends each field the part
    /// changes to the engine and rereads the document whenever the engine comes back to the state.
    /// </summary>
    public class EntityPartEditVM : CombinedDlgVM
    {
        public EntityPartEditVM(POSService service, string state, ServiceData data, string partName, Func<ServiceData, EntityPartVM> createPart)
            : base(service, createPart(data))
        {
            PartID = partName;
            var part = (EntityPartVM)Entity;
            part.Parent = this;
            data.NotifyFieldModify.Subscribe(args => service.REPLCommand(new FldSetCommand(state, args.FieldName, args.Value))).AddToDisposer(this);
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
    }
}
