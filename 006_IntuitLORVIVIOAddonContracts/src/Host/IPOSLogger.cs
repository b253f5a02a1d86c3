/*
 * Declares a logging contract with six severity levels, Verbose through Fatal, each offered as a
 * pair of overloads: one takes a plain message and the other takes an exception.
 */
namespace Intuit.LORVIVIO.AddonContracts.Host
{
    using System;

    /// <summary>
    /// Helper for log trace of addons and extension development.
    /// </summary>
    public interface IPOSLogger
    {
        void Verbose(string message);

        void Verbose(Exception ex);

        void Debug(string message);

        void Debug(Exception ex);

        void Inform(string message);

        void Inform(Exception ex);

        void Warn(string message);

        void Warn(Exception ex);

        void Error(string message);

        void Error(Exception ex);

        void Fatal(string message);

        void Fatal(Exception ex);
    }
}
