/*
 * Wires the interop layer's services into an Autofac container and supplies an IMessageBox
 * implementation that forwards every message request to the app handler. Most types are registered
 * as one shared instance per container. The view models and the message box are built anew on each
 * resolve and marked externally owned, so the container never disposes them.
 */
using System;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using Intuit.LORVIVIO.QBPOSInterop.Addons;
using Intuit.LORVIVIO.QBPOSInterop.View;

namespace Intuit.LORVIVIO.QBPOSInterop
{
	public class MessageBox : IMessageBox
	{
		readonly POSServiceAppHandler _appHandler;

		/// <summary>
		/// The container passes in its single POSServiceAppHandler, so every MessageBox instance
		/// shows its dialogs through that same handler.
		/// </summary>
		public MessageBox(POSServiceAppHandler appHandler)
		{
			_appHandler = appHandler;
		}

		public void ShowMessage(string body)
		{
			_appHandler.ShowMessageBox(body);
		}

		public IObservable<System.Windows.MessageBoxResult> ShowMessageAsync(string body, bool needsCancel)
		{
			return _appHandler.ShowMessageBoxAsync(body, needsCancel);
		}

		public IObservable<System.Windows.MessageBoxResult> ShowMessageAsync(string body, bool needsCancel, string okText, string cancelText)
		{
			return _appHandler.ShowMessageBoxAsync(body, needsCancel, okText, cancelText);
		}
	}

	public class POSServiceModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			builder.RegisterType<POSService>().SingleInstance();
			builder.RegisterType<POSServiceAppHandler>().SingleInstance();
			builder.RegisterType<OverlayManager>().SingleInstance();
			// ExternallyOwned leaves disposal to whoever resolves these objects, because the
			// container does not track them for release.
			builder.RegisterType<REPLMessageVM>().ExternallyOwned();
			builder.RegisterType<LogonVM>().ExternallyOwned();
			builder.RegisterType<REPLConsole>().SingleInstance();
			builder.RegisterType<MessageBox>().As<IMessageBox>().ExternallyOwned();
			builder.RegisterType<Jinxer>().SingleInstance();
			builder.RegisterType<AddonLoader>().SingleInstance();
			builder.RegisterType<KeyValueStorage>().SingleInstance();
			builder.RegisterType<Preferences>().SingleInstance();
			builder.RegisterType<AccessControlList>().SingleInstance();
			builder.RegisterType<POSCommands>().SingleInstance();
			builder.RegisterType<BusinessLogicProvider>().SingleInstance();
		}
	}
}
