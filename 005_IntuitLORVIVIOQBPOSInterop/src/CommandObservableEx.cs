/*
 * Narrows a stream of REPL command progress notifications to one stage, so a subscriber sees only
 * successes, only failures, only completed commands or only progress updates. Each method is a
 * plain Where over the source, so order is kept and nothing is buffered.
 */
using System;
using System.Reactive.Linq;

// ReSharper disable CheckNamespace

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Extension methods for command observables
    /// </summary>
    public static class CommandObservableEx
    {
        public static IObservable<REPLCommandProgress> OnSuccess(this IObservable<REPLCommandProgress> source)
        {
            return source.Where(cmd => (cmd.Status == CommandStatus.Success));
        }

        public static IObservable<REPLCommandProgress> OnFailure(this IObservable<REPLCommandProgress> source)
        {
            return source.Where(cmd => (cmd.Status == CommandStatus.Fail));
        }

        public static IObservable<REPLCommandProgress> OnComplete(this IObservable<REPLCommandProgress> source)
        {
            // Tests IsComplete rather than a Status value, so what counts as complete is decided
            // by REPLCommandProgress and not by this filter.
            return source.Where(cmd => cmd.IsComplete);
        }
        
        public static IObservable<REPLCommandProgress> OnProgress(this IObservable<REPLCommandProgress> source)
        {
            return source.Where(cmd => (cmd.Status == CommandStatus.Progress));
        }
    }
}
