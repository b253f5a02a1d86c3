/*
 * EntityVM binds a ServiceData record to one REPL state of a POSService. Whenever the service's
 * state stream reports that state, it rereads the data, raises change notifications and publishes
 * the record's ID. Each field modification becomes a FldSetCommand sent through the service.
 * Command results are merged with the modification events into a replayed progress stream, from
 * which CmdNoError is derived. Subscriptions are added with AddToDisposer(this), so they end with
 * the view model. WrapperEnumerator adapts a non-generic enumerator to IEnumerator<T> by casting
 * each element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

using System.Diagnostics;

using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.AddonContracts.Host;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class EntityVM : RegionViewModel, IEntity, IREPLState
    {
        public string REPLState { get; set; }
        public ReactiveVM Reactive {  get; set; }
  
        readonly IObservable<string> _whenState;
        protected internal readonly POSService Service;
        protected internal readonly IObservable<REPLCommandProgress> CommandSub;
        protected internal readonly IObservable<Unit> CmdNoError;

        public OverlayManager DlgOverlay { get; protected set; }
        public IObservable<long> WhenSIDChanged
        {
            // Each read of this property builds a separate DistinctUntilChanged pipeline, so
            // duplicate suppression is tracked per subscriber.
            get { return _whenSIDChanged.DistinctUntilChanged(); }
        }
        readonly Subject<long> _whenSIDChanged = new Subject<long>();

        public Subject<bool> WhenBackToMainView { get; private set; }

        public EntityVM(POSService service, string replState, ServiceData data)
        {
            WhenBackToMainView = new Subject<bool>();

            Service = service;
            REPLState = replState;
            Reactive = new ReactiveVM(this.GetType().ToString());
            Data = data;
            Data.ReRead();
            Data.DataIsRead();

            // Only emissions equal to replState pass this filter. This stream drives both
            // ProcessMainState and the addon adapter pushes.
            _whenState = Service.StateSub.Where(state => state == replState);

            _whenState.Subscribe(ProcessMainState).AddToDisposer(this);

            // Switch keeps only the newest command, so progress from an earlier command is dropped
            // once another field changes. Publish followed by Connect gives every subscriber one
            // shared subscription, so a command is not issued once per subscriber.
            IConnectableObservable<REPLCommandProgress> commandSub = Data.NotifyFieldModify.Select(args =>
                Service.REPLCommand(new FldSetCommand(REPLState, args.FieldName, args.Value))
                ).Switch().Publish();
            CommandSub = commandSub;
            commandSub.Connect().AddToDisposer(this);
            IObservable<FldSetSetProgress> subCmdProgress = CommandSub.Step(_whenState, (x, _) => x)
                .SelectMany(x =>
                    x.Status != CommandStatus.Success
                    ? new[] { FldSetSetProgress.Failure, FldSetSetProgress.Finished }.ToObservable()
                    : Observable.Return(FldSetSetProgress.Finished));
            IObservable<FldSetSetProgress> notify = Data.NotifyFieldModify.Select(_ => FldSetSetProgress.Started);
            // Publishing with an initial Finished replays the latest progress value to each new
            // subscriber. Before any edit, that value is Finished.
            IConnectableObservable<FldSetSetProgress> subProgress = Observable.Merge(notify, subCmdProgress).Publish(FldSetSetProgress.Finished);
            // Started is ignored. If Failure arrives first, TakeWhile completes the stream with no
            // value; otherwise the first Finished yields one Unit. For example, with no edit
            // pending a subscriber gets Unit at once, but after Started and then Failure it
            // completes empty.
            this.CmdNoError = subProgress.Where(progress => progress != FldSetSetProgress.Started).TakeWhile(progress => progress != FldSetSetProgress.Failure).Take(1).Select(_ => Unit.Default);
            subProgress.Connect().AddToDisposer(this);

            WhenBackToMainView = new Subject<bool>();
            RaisePropertyChanged("Data");
        }

        public string EntityName { get; set; } 
        public SchemaType SchemaType { get { return Data.SchemaType; } }

        public long ID
        {
            get {
                object val = Data.GetFieldValue(Data.DataSchema.Key);
                // A null key field gives 0. Any other value is unboxed as long, so the key field
                // must hold a boxed long.
                return (val == null) ? 0 : (long)val;
            }
        }

        /// <summary>
        /// This panel / control is rendered in Edit entity as popup panel.
        /// </summary>
        public object AddonPanels {  get; set; }

        /// <summary>
        /// This observer. When it is set, the addons can push data onto EntityService.
        /// </summary>
        public IObserver<IPOSEntity> AddonDataObserver
        {
            get { return _addonDataObserver; }
            set
            {
                _addonDataObserver = value;

                // Every assignment creates a new adapter and adds another subscription, which
                // pushes the adapter on each matching state.
                _addonAdapter = new QBPOSInterop.Addons.EntitySvcAddonAdapter(
                    this.Data,
                    this.Service,
                    REPLState);

                _whenState.Select(_ => _addonAdapter)
                    .Subscribe(_addonDataObserver)
                    .AddToDisposer(this);

                // Also set an initial value to the observer.
                _addonDataObserver.OnNext(_addonAdapter);
            }
        }
        IObserver<IPOSEntity> _addonDataObserver;
        Addons.EntitySvcAddonAdapter _addonAdapter;

        public IObservable<bool> WhenErrorStatusChanged
        {
            get { return Data.WhenErrorStatusChanged; }
        }

        public bool IsModified { get { return Data.IsModified; } }
        public bool IsBrandNew { get { return Data.IsBrandNew; } }

        void ProcessMainState(string state)
        {
            Data.ReRead(); Data.DataIsRead();
            RefreshParts();
            RaisePropertyChanged("Data");
            RaisePropertyChanged("IsModified");
            RaisePropertyChanged("HasErrors");
            // The ID is read only after the reread, so subscribers see the key of the freshly
            // loaded record.
            _whenSIDChanged.OnNext(ID);
        }

        protected virtual void RefreshParts()
        {
        }

        public ServiceData Data { get; private set; }

        public virtual bool DrillDown(object drillContext)
        {
            return false;
        }
        public virtual void GoBack()
        {
            // The overlay is optional, so GoBack does nothing when none was set.
            if (DlgOverlay != null)
                DlgOverlay.ClearViewModel();
        }
        public virtual void BackToMainView()
        {
        }
    }



    class WrapperEnumerator<T> : IEnumerator<T>
    {
        IEnumerator _enumerator;
        public WrapperEnumerator(IEnumerator enumerator)
        {
            _enumerator = enumerator;
        }
        public void Dispose()
        {
            _enumerator = null;
        }
        public bool MoveNext()
        {
            return _enumerator.MoveNext();
        }
        public void Reset()
        {
            _enumerator.Reset();
        }
        object IEnumerator.Current { get { return _enumerator.Current; } }
        /// <summary>
        /// The cast throws InvalidCastException when the underlying element is not a T.
        /// </summary>
        T IEnumerator<T>.Current { get { return (T)_enumerator.Current; } }
    }

}
