/*
 * A panel lays out note items as fixed 180-by-180 tiles in as many columns as fit the width,
 * centred horizontally and overlapping by 20 pixels. A value converter lets each list item bind
 * its z-order and rotation to its position. Both parts use GetNumCols, so they agree on the column
 * count. As a result, earlier items stack on top, and neighbouring columns tilt in opposite
 * directions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Provide a custom panel to layout notes in stickies alternatively
    /// </summary>
    public class NotesPanel : Panel
    {
        const int NOTE_WIDTH = 180;
        const int NOTE_HEIGHT = 180;

        /// <summary>
        /// An unbounded or NaN width gives 2 columns; otherwise integer division, e.g. width 500
        /// gives 2 and width 179 gives 0.
        /// </summary>
        public static int GetNumCols(Size size)
        {
            return (double.IsNaN(size.Width) || double.IsInfinity(size.Width)) ? 
                    2 : ((int)size.Width) / NOTE_WIDTH;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            int col = GetNumCols(availableSize);
            // Zero columns means the width is below 180; this check also prevents dividing by zero
            // below.
            if (col == 0) return new Size(0, 0);
            // Height uses integer math, e.g. 5 children in 2 columns gives 5*180/2 = 450, plus 150
            // = 600.
            return new Size(NOTE_WIDTH * col, (InternalChildren.Count * NOTE_WIDTH / col) + 150);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            int col = GetNumCols(finalSize);
            if (col == 0) return new Size(0, 0);

            // Centres the grid, e.g. width 500 with 2 columns gives (500 - 360) / 2 = 70.
            int leftMargin = ((int)(finalSize.Width - (NOTE_WIDTH * col))) / 2;

            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement child = InternalChildren[i];
                int row = i / col;

                child.UpdateLayout();
                // Columns step by 160 rather than 180, so adjacent notes overlap by 20 pixels;
                // e.g. i = 3 in 2 columns gives row 1, x = 160 + 70 = 230, y = 200.
                child.Arrange(new Rect((i % col) * (NOTE_WIDTH - 20) + leftMargin, row * (NOTE_HEIGHT) + 20, NOTE_WIDTH, NOTE_HEIGHT));
            }

            return finalSize;
        }
    }

    /// <summary>
    /// Provide a converter to calculate ZIndex of a list item based on its index
    /// to achieve the stacking of the notes
    /// </summary>
    public class ListIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects the bound value to be the ListBoxItem itself; parameter must be non-null
            // because ToString is called on it.
            ListBoxItem item = (ListBoxItem)value;
            ListBox listbox = ItemsControl.ItemsControlFromItemContainer(item) as ListBox;

            string para = parameter.ToString();
            if (listbox != null)
            {
                int itemIndex = listbox.ItemContainerGenerator.IndexFromContainer(item);
                int numCols = NotesPanel.GetNumCols(new Size(listbox.ActualWidth, listbox.ActualHeight));
                switch (para)
                {
                    case "ZIndex":
                        // reverse for increasing from last item
                        return listbox.Items.Count - itemIndex;
                    case "Rotate":
                        // toggle rotate angle according to position
                        return RotateAngle(itemIndex, numCols);
                }
            }

            // If the item has no owning ListBox or the parameter is not recognised, the input is
            // passed back unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert is one-way only.
            throw new NotImplementedException("can not convert back");
        }

        private static int RotateAngle(int index, int numcols)
        {
            // Position within the row; a zero column count is treated as one column, so every note
            // gets -5.
            int pos = index % (numcols == 0 ? 1 : numcols);
            // alternate rotate angle between -5 and 5
            int angle = (pos % 2 == 0) ? -5 : 5;
            // Even columns tilt -5 and odd columns tilt 5, e.g. index 5 with 2 columns gives
            // position 1 and angle 5.
            return angle;
        }
    }
}
