/*
 * Declares four shared routed commands for flipping, resizing, reordering and changing the star
 * condition of columns. It also defines an equality comparer that identifies column definitions by
 * FieldId alone.
 */
using System.Windows;
using System.Windows.Input;
using QBPOSShell.Utils;
using System.Collections.Generic;

namespace QBPOSShell.ViewModel.Shared
{
    /// <summary>
    /// Makes hash-based collections and set operations treat two definitions with the same FieldId
    /// as duplicates, whatever their other properties.
    /// </summary>
    class ColDefIDComparer : IEqualityComparer<ColumnDefinition>
    {
        public bool Equals(ColumnDefinition x, ColumnDefinition y)
        {
            // Both arguments must be non-null, since each is dereferenced.
            return x.FieldId == y.FieldId;
        }

        public int GetHashCode(ColumnDefinition obj)
        {
            // A null definition hashes to the comparer instance's own hash code instead of
            // throwing.
            if (obj == null)
                return base.GetHashCode();
            return obj.FieldId.GetHashCode();
        }
    }

    public static class ColumnsCustomizerCommands
    {
        /// <summary>
        /// Each command is a single static instance, so bindings and handlers refer to the same
        /// object. Each carries a display name and uses this class as its owner type.
        /// </summary>
        private static readonly RoutedCommand CmdFlip = new RoutedCommand("Flip Column", typeof(ColumnsCustomizerCommands));
        private static readonly RoutedCommand CmdWidth = new RoutedCommand("Change Width", typeof(ColumnsCustomizerCommands));
        private static readonly RoutedCommand CmdOrder = new RoutedCommand("Change Order", typeof(ColumnsCustomizerCommands));
        private static readonly RoutedCommand CmdStarCondition = new RoutedCommand("Change StarCondition", typeof(ColumnsCustomizerCommands));

        /// <summary>
        /// The get-only static properties let XAML and code reach the commands without being able
        /// to replace them.
        /// </summary>
        public static RoutedCommand Flip
        {
            get
            {
                return CmdFlip;
            }
        }

        public static RoutedCommand Width
        {
            get
            {
                return CmdWidth;
            }
        }

        public static RoutedCommand Order
        {
            get
            {
                return CmdOrder;
            }
        }

        public static RoutedCommand StarCondition
        {
            get
            {
                return CmdStarCondition;
            }
        }
    }
}
