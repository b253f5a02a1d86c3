/*
 * Represents one record of an entity, built from a schema and read from a storage service. It
 * layers read state, change flags, error-status and read-completion streams, and edit hooks on top
 * of the field storage in ServiceDataScope. The root schema scope supplies the field layout, and a
 * storage service is passed to ServiceHelper when the record is re-read.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Subjects;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ServiceData : ServiceDataScope, IEditableObject
    {
        protected readonly IServiceStorage _storage;
        private readonly ServiceSchema _dataSchema;
        public ServiceSchema DataSchema { get { return _dataSchema; } }

        public bool IsRead { get; set; }

        public bool IsModified { get; set; }

        public bool IsBrandNew { get; set; }

        /// <summary>
        /// False when no AccentFunc is set; otherwise the function decides for this record.
        /// </summary>
        public bool IsAccented { get { return AccentFunc != null && AccentFunc(this); } }

        public long? Id { get; set; }

        public string Entity { get; internal set; }
          
        private readonly Subject<Unit> _readSub = new Subject<Unit>();

        public IObservable<Unit> NotifyRead { get { return _readSub; } }

        // ReSharper disable once MemberCanBePrivate.Global
        protected internal readonly Subject<bool> ErrStatusSub = new Subject<bool>();
        public IObservable<bool> WhenErrorStatusChanged { get { return ErrStatusSub; } }

        public IServiceDataEditor Editor { get; set; }

        public Func<ServiceData, bool> AccentFunc { get; set; }

        public ServiceData(long? id, ServiceSchema schema, IServiceStorage storage)
            : base(schema.Root)
        {
            Id = id;
            Entity = schema.Entity;
            _dataSchema = schema;
            _storage = storage;
        }

        // ReSharper disable once VirtualMemberNeverOverridden.Global
        public virtual void NotifyReset()
        {
            // An empty property name tells bound views that every property changed; each child
            // list then gets a Reset so list views rebuild too.
            RaisePropertyChanged(string.Empty);
            if (_dataSchema.Root.GetChildCount() > 0)
                foreach (var scope in _dataSchema.Root.Scopes)
                {
                    var list = GetScopeValue(scope.Name);
                    if (list != null)
                        list.InvokeCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }

        }

        /// <summary>
        /// Loads fresh values from storage first, then signals views, so listeners see the new data
        /// rather than the old.
        /// </summary>
        public virtual void ReRead()
        {
            ServiceHelper.ReadServiceData(_storage, this);
            NotifyReset();
        }

        internal void ReadCompleted()
        {
            // Signals NotifyRead subscribers that a read finished; no value is carried.
            _readSub.OnNext(new Unit());
        }

        // ReSharper disable once VirtualMemberNeverOverridden.Global
        public virtual void DataIsRead()
        {
        }

        /// <summary>
        /// Turns text into a SID, treating empty, unparsable or zero input as no SID: "123" gives
        /// 123, while "abc" fails TryParse, leaving 0, and so gives null, as does "0".
        /// </summary>
        public static long? ToSid(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            long sid;
            long.TryParse(value, out sid);

            return sid == 0L ? null : (long?)sid;
        }


        // ReSharper disable once ConvertPropertyToExpressionBody
        public SchemaType SchemaType { get { return SchemaHelper.GetEntityType(ScopeSchema.Name); } }

        /// <summary>
        /// The IEditableObject calls are forwarded to Editor and do nothing when no editor is set.
        /// </summary>
        public void BeginEdit()
        {
            if (Editor != null)
                Editor.BeginEdit(this);
        }

        public void EndEdit()
        {
            if (Editor != null)
                Editor.EndEdit(this);
        }

        public void CancelEdit()
        {
            if (Editor != null)
                Editor.CancelEdit(this);
        }

    }
}
