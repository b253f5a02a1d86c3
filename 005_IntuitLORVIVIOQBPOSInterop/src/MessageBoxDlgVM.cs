/*
 * Message dialog showing either OK alone or all base buttons. Each OK or Cancel is reported as a
 * MessageBoxResult on WhenMessageResult after the base handling runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class MessageBoxDlgVM: CombinedDlgVM
    {
        private readonly bool _needsCancel;
        /// <summary>
        /// A plain Subject, so results pushed before anyone subscribes are not replayed.
        /// </summary>
        private readonly Subject<MessageBoxResult> _whenMessageResult = new Subject<MessageBoxResult>();

        public MessageBoxDlgVM(string message, bool needsCancel)
            : base(null, new MessageVM { Message = message })
        {
            _needsCancel = needsCancel;
        }

        public override void OKExecute(object obj)
        {
            base.OKExecute(obj);
            _whenMessageResult.OnNext(MessageBoxResult.OK);
        }

        public override void CancelExecute(object obj)
        {
            base.CancelExecute(obj);
            _whenMessageResult.OnNext(MessageBoxResult.Cancel);
        }

        protected override IEnumerable<CommandElement> GetCommandElements()
        {
            // Without needsCancel, every button other than OK is removed.
            return base.GetCommandElements().Where(ce => _needsCancel || ce.Command == OK);
        }

        public IObservable<MessageBoxResult> WhenMessageResult { get { return _whenMessageResult; } }

        /// <summary>
        /// Derived from the constructor flag; the MessageVM's own MessageType plays no part here.
        /// </summary>
        public MessageType MessageType { get { return _needsCancel ? MessageType.OKCancelMessage : MessageType.OKMessage; } }
    }
}
