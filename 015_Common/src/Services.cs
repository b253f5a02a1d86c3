/*
 * Declares the contracts of the shell's UI services: a progress bar, message boxes whose
 * asynchronous forms return an observable of the button result, and the content of a message
 * dialog.
 */
using System;
using System.Windows;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// The shell's progress bar.
    /// </summary>
    public interface IProgressBar
    {
        bool IsVisible { get; set; }
        void ShowMessage(string body);
    }

    public interface IMessageBox
    {
        void ShowMessage(string message);
        IObservable<MessageBoxResult> ShowMessageAsync(string message, bool showCancel);
        /// <summary>
        /// Takes the captions of the OK and Cancel buttons as well.
        /// </summary>
        IObservable<MessageBoxResult> ShowMessageAsync(string message, bool showCancel, string okText, string cancelText);
    }

    public enum MessageType
    {
        OKMessage,
        /// <summary>
        /// The two kinds of message a dialog's content can declare.
        /// </summary>
        OKCancelMessage,
    }

    /// <summary>
    /// The content of a message dialog.
    /// </summary>
    public interface IMessageContent
    {
        string Message { get; set; }
        string DefaultButton { get; set; }
        MessageType MessageType { get; set; }
    }
}
