/*
 * Describes a user-level command that WPF can bind to and execute, with a caption, group,
 * identifier, visibility and Defaultness, and lets callers raise property-change notifications by
 * name.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Command model that represents a user-level command
    /// </summary>
    public interface IDesignableCommand: ICommand, INotifyPropertyChanged
    {
        string Caption { get; set; }
        string Group { get; set; }
        string ID { get; }
        bool IsVisible { get; }
        Defaultness Defaultness { get; }
        void RaisePropertyChanged(string name);
    }
}
