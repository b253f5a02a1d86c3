/*
 * Rebuilds the ItemsGrid columns in code each time the control receives a non-null DataContext.
 * Header texts come from the DataContext through IFieldLabels.FieldLabel, so the DataContext must
 * implement that interface or the casts throw. Most cells use CellLayoutMaker templates, which
 * show each value as text and turn it into an edit link on a hovered, selected row.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QBPOSShell.ViewModel;
using QBPOSShell.Utils;

namespace QBPOSShell.View.Receiving
{
    /// <summary>
    /// Interaction logic for VoucherItems.xaml
    /// </summary>
    public partial class VoucherItems : UserControl
    {
        public VoucherItems()
        {
            InitializeComponent();
            // Columns exist only once this handler has run, so the grid has none until a
            // DataContext arrives.
            DataContextChanged += new DependencyPropertyChangedEventHandler(VoucherItems_DataContextChanged);
        }

        private void VoucherItems_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null DataContext leaves the columns already built in place.
            if (DataContext == null)
                return;

            // Columns are rebuilt on every non-null DataContext change, so any earlier set is
            // cleared first.
            ItemsGrid.Columns.Clear();
            DataGridColumn column;

            // This column has no header and no cell template, so it shows nothing and only takes
            // 50 pixels of width.
            column = new DataGridTemplateColumn()
            {
                Width = 50
            };
            ItemsGrid.Columns.Add(column);

            // ItemNo is bound through a plain text column, so unlike the template columns its cell
            // never shows an edit link.
            column = new DataGridTextColumn()
            {
                Header = ((IFieldLabels)DataContext).FieldLabel("ItemNum"),
                Width = 90,
                ElementStyle = (Style)ItemsGrid.TryFindResource("ItemListStyle"),
                Binding = new Binding()
                {
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath("ItemNo")
                }
            };
            ItemsGrid.Columns.Add(column);

            // The header label key "Desc1" differs from the bound path "Name". The star width
            // gives this column whatever width the fixed columns leave over.
            column = new DataGridTemplateColumn()
            {
                Header = ((IFieldLabels)DataContext).FieldLabel("Desc1"),
                Width = new DataGridLength(1.0, DataGridLengthUnitType.Star),
                CellTemplate = CellLayoutMaker.MakeTemplate("Name", "", false)
            };
            ItemsGrid.Columns.Add(column);

            // Two labels are joined with a slash: if FieldLabel returns "Color" and "Size", the
            // header reads "Color/Size".
            column = new DataGridTemplateColumn()
            {
                Header = ((IFieldLabels)DataContext).FieldLabel("Attr") + "/" + ((IFieldLabels)DataContext).FieldLabel("Size"),
                Width = 100,
                CellTemplate = CellLayoutMaker.MakeDoubleTemplate("Attribute", "Size", "", "", false)
            };
            ItemsGrid.Columns.Add(column);

            // The format text is spliced into the cell binding, producing {Binding Cost,
            // Mode=OneWay, StringFormat={StaticResource FMT_Currency}}, so FMT_Currency must be
            // reachable from the grid.
            column = new DataGridTemplateColumn()
            {
                Header = ((IFieldLabels)DataContext).FieldLabel("VouItmCost"),
                HeaderStyle = (Style)TryFindResource("ColumnHeaderStyle_RightAligned"),
                Width = 90,
                CellTemplate = CellLayoutMaker.MakeTemplate("Cost", "StringFormat={StaticResource FMT_Currency}", true)
            };
            ItemsGrid.Columns.Add(column);

            column = new DataGridTemplateColumn()
            {
                Header = ((IFieldLabels)DataContext).FieldLabel("Qty"),
                HeaderStyle = (Style)TryFindResource("ColumnHeaderStyle_RightAligned"),
                Width = 90,
                CellTemplate = CellLayoutMaker.MakeTemplate("Qty", "", true)
            };
            ItemsGrid.Columns.Add(column);

            // The width comes from the ExtPrcWidth resource. TryFindResource returns null when
            // that key is missing, and unboxing null to DataGridLength then throws.
            column = new DataGridTemplateColumn()
            {
                Header = ((IFieldLabels)DataContext).FieldLabel("ExtCost"),
                HeaderStyle = (Style)TryFindResource("ColumnHeaderStyle_RightAligned"),
                Width = (DataGridLength)TryFindResource("ExtPrcWidth"),
                CellTemplate = CellLayoutMaker.MakeTemplate("ExtCost", "StringFormat={StaticResource FMT_Currency}", true)
            };
            ItemsGrid.Columns.Add(column);
        }
    }
}
