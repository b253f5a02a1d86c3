/*
 * Contract for switchable views: two navigation-trace streams, home and close commands, a trace
 * area name, and Discard.
 */
namespace QBPOSShell.ViewModel.Shared
{
    using System;
    using System.Reactive;
    using System.Reactive.Subjects;
    using Intuit.LORVIVIO.Common;

    public interface ISwitchable
    {
        IObservable<NavTrace> SwitchTrace { get; }

        IObservable<NavTrace> FakeSwitchTrace { get; }

        DelegatingCommand GetGoHomeCommand();

        DelegatingCommand GetCloseCommand();

        string GetTraceArea();

        void Discard();
    }
}
