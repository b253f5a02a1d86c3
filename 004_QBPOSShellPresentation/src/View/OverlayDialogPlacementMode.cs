/*
 * Enumerates the placements of an overlay dialog: corners, edge midpoints and center.
 */
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.Presentation.View
{
    public enum OverlayDialogPlacementMode
    {
        TopRight,
        BottomRight,
        BottomLeft,
        TopLeft,
        TopCenter,
        RightCenter,
        BottomCenter,
        LeftCenter,
        Center,
        TopLeftCorner
    }
}
