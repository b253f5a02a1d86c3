using System;
using Autofac;
using ZenvoVel.Logging;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Handler for <see cref="POSService"/>.
    /// </summary>
    public class POSServiceHandler : IDisposable
    {
        /// <summary>
        /// Logger.
        /// </summary>
        protected Logger Logger;

        /// <summary>
        /// POS Service.
        /// </summary>
        public POSService Service { get; set; }

        /// <summary>
        /// In-Scope AutoFac Context.
        /// </summary>
        public IComponentContext Context { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">Current in-scope context.</param>
        /// <param name="service">QB POS Service.</param>
        public POSServiceHandler(IComponentContext context, POSService service)
        {
            // The logger is created with the runtime type, so subclasses log under their own name.
            Logger = new Logger(GetType());
            Context = context;
            Service = service;

            // Subscribing here keeps the service holding this handler until Dispose runs, so a
            // handler that is never disposed keeps getting events.
            Service.StateNotify += StateNotifyHandler;
            Service.InputRequested += InputRequestedHandler;
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Dispose only unsubscribes and does not dispose Service, which belongs to the caller.
            Service.StateNotify -= StateNotifyHandler;
            Service.InputRequested -= InputRequestedHandler;
        }

        /// <summary>
        /// Handle state change.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Notify arguments.</param>
        void StateNotifyHandler(object sender, StateNotifyEventArgs args)
        {
            // Only forwards, so subclasses override StateNotify instead of handling the event
            // themselves.
            StateNotify(args);
        }

        /// <summary>
        /// Handle input request.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Input arguments.</param>
        void InputRequestedHandler(object sender, InputEventArgs args)
        {
            // Only forwards, so subclasses override InputRequested instead of handling the event
            // themselves.
            InputRequested(args);
        }

        #region Virtual Methods

        /// <summary>
        /// State notification base virtual method.
        /// 
        /// Called after a notification has been made by the <see cref="POSService"/> object.
        /// </summary>
        /// <param name="args">Notification args.</param>
        protected virtual void StateNotify(StateNotifyEventArgs args)
        {
        }

        /// <summary>
        /// Input requested base virtual method.
        /// 
        /// Called after a new input has been requested by the QBPOSAdmin client.
        /// </summary>
        /// <param name="args">Notification args.</param>
        protected virtual void InputRequested(InputEventArgs args)
        {
        }

        /// <summary>
        /// Command completed notification.
        /// 
        /// Called after a command completes.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        public virtual void CommandCompleted(object sender, EventArgs e) { }

        #endregion
    }
}
