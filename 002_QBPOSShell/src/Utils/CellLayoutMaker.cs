/*
 * Builds WPF DataTemplates for data-grid cells by writing XAML text into a StringBuilder and
 * parsing it with XamlReader.Load. Each template shows a read-only TextBlock, plus a collapsed
 * LinkLabel copy that is made visible only while the mouse is over the cell and its DataGridRow is
 * selected. Clicking the link runs the row's EditField command with the field name as its
 * parameter. MakeTemplate covers one field, and MakeDoubleTemplate shows two fields separated by a
 * slash. The StaticResource keys named in the markup are not defined inside the template, so they
 * must be found in resources visible where the cells are created.
 */
using System.Windows;
using System.Windows.Markup;
using System.IO;
using System.Text;

namespace QBPOSShell.Utils
{
    public static class CellLayoutMaker
    {
        /// <summary>
        /// fieldName1 and fieldName2 are binding paths. stringFormat1 and stringFormat2 are
        /// appended verbatim inside the binding braces (for example "StringFormat={StaticResource
        /// FMT_Currency}"), and an empty format leaves just the path and mode. rightAligned moves
        /// both panels to the right with a 2-pixel right margin.
        /// </summary>
        public static DataTemplate MakeDoubleTemplate(string fieldName1, string fieldName2, string stringFormat1, string stringFormat2, bool rightAligned)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<DataTemplate\n");
            // Namespaces are declared in the markup itself because the string is parsed on its own
            // with no enclosing document. vPresentation maps LinkLabel to the
            // QBPOSShell.Presentation assembly.
            sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n");
            sb.Append("xmlns:ViewModel='clr-namespace:QBPOSShell.ViewModel'\n");
            sb.Append("xmlns:vPresentation='clr-namespace:QBPOSShell.Presentation.View;assembly=QBPOSShell.Presentation'\n");
            sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>\n");
            sb.Append("<Grid>\n");

            // TextBlocks
            sb.Append("<StackPanel x:Name='panel1' Orientation='Horizontal'\n");

            if (rightAligned)
            {
                sb.Append("HorizontalAlignment='Right'\n");
                sb.Append("Margin='0,0,2,0'\n");
            }
            
            sb.Append(">\n");

            // Label 1
            sb.Append("<TextBlock\n");
            sb.Append("x:Name='textLabel1'\n");
            // Field names and formats go in as raw text, so they must not contain the apostrophe
            // that delimits the attribute. With fieldName1 "Attribute" and an empty format, this
            // produces Text='{Binding Attribute, Mode=OneWay}'.
            sb.Append("Text='{Binding " + fieldName1 + ", Mode=OneWay");
            if (string.IsNullOrEmpty(stringFormat1))
                sb.Append("}'\n");
            else
                sb.Append(", " + stringFormat1 + "}'\n");
            sb.Append("VerticalAlignment='Center'\n");
            sb.Append("TextTrimming='CharacterEllipsis'\n");
            // Font weight and style follow the row's IsGroup and IsGroupItem values through two
            // converters that must exist as static resources.
            sb.Append("FontWeight='{Binding IsGroup, Converter={StaticResource BoolToFontWeightConverter}}'\n");
            sb.Append("FontStyle='{Binding IsGroupItem, Converter={StaticResource BoolToFontStyleConverter}}'/>\n");

            // Slash
            sb.Append("<TextBlock Text='/'\n");
            sb.Append("Margin='1,0,1,0'\n");
            // The slash's visibility follows IsBothAttributeSizePresent on the row item through
            // the BVC converter resource.
            sb.Append("Visibility='{Binding IsBothAttributeSizePresent, Converter={StaticResource BVC}}'\n");
            sb.Append("VerticalAlignment='Center'\n");
            sb.Append("FontWeight='{Binding IsGroup, Converter={StaticResource BoolToFontWeightConverter}}'\n");
            sb.Append("FontStyle='{Binding IsGroupItem, Converter={StaticResource BoolToFontStyleConverter}}'/>\n");

            // Label 2
            sb.Append("<TextBlock\n");
            sb.Append("x:Name='textLabel2'\n");
            sb.Append("Text='{Binding " + fieldName2 + ", Mode=OneWay");
            if (string.IsNullOrEmpty(stringFormat2))
                sb.Append("}'\n");
            else
                sb.Append(", " + stringFormat2 + "}'\n");
            sb.Append("VerticalAlignment='Center'\n");
            sb.Append("TextTrimming='CharacterEllipsis'\n");
            sb.Append("FontWeight='{Binding IsGroup, Converter={StaticResource BoolToFontWeightConverter}}'\n");
            sb.Append("FontStyle='{Binding IsGroupItem, Converter={StaticResource BoolToFontStyleConverter}}'/>\n");
            sb.Append("</StackPanel>\n");

            // Edit Labels
            sb.Append("<StackPanel x:Name='panel2' Orientation='Horizontal'\n");

            // panel2 repeats panel1's alignment and margin but starts collapsed; only the trigger
            // below makes it visible.
            if (rightAligned)
            {
                sb.Append("HorizontalAlignment='Right'\n");
                sb.Append("Margin='0,0,2,0'\n");
            }
            
            sb.Append("Visibility='Collapsed'>\n");

            // Edit Label 1
            sb.Append("<vPresentation:LinkLabel\n");
            sb.Append("x:Name='editLabel1'\n");
            sb.Append("Foreground='White'\n");
            sb.Append("Brush='White'\n");
            sb.Append("HoverBrush='White'\n");
            sb.Append("Text='{Binding " + fieldName1 + ", Mode=OneWay");
            if (string.IsNullOrEmpty(stringFormat1))
                sb.Append("}'\n");
            else
                sb.Append(", " + stringFormat1 + "}'\n");
            sb.Append("TextTrimming='CharacterEllipsis'\n");
            // The command is resolved on the row's data item. It receives the field name, not the
            // field's value, so one EditField handler can tell which of the two values was
            // clicked.
            sb.Append("Command='{Binding EditField}'\n");
            sb.Append("CommandParameter='" + fieldName1 + "'\n");
            sb.Append("FontWeight='{Binding IsGroup, Converter={StaticResource BoolToFontWeightConverter}}'\n");
            sb.Append("FontStyle='{Binding IsGroupItem, Converter={StaticResource BoolToFontStyleConverter}}'/>\n");

            // Slash
            sb.Append("<TextBlock Text='/'\n");
            sb.Append("Margin='1,0,1,0'\n");
            sb.Append("Visibility='{Binding IsBothAttributeSizePresent, Converter={StaticResource BVC}}'\n");
            sb.Append("VerticalAlignment='Center'\n");
            sb.Append("FontWeight='{Binding IsGroup, Converter={StaticResource BoolToFontWeightConverter}}'\n");
            sb.Append("FontStyle='{Binding IsGroupItem, Converter={StaticResource BoolToFontStyleConverter}}'/>\n");

            // Edit Label 2
            sb.Append("<vPresentation:LinkLabel\n");
            sb.Append("x:Name='editLabel2'\n");
            sb.Append("Foreground='White'\n");
            sb.Append("Brush='White'\n");
            sb.Append("HoverBrush='White'\n");
            sb.Append("Text='{Binding " + fieldName2 + ", Mode=OneWay");
            if (string.IsNullOrEmpty(stringFormat2))
                sb.Append("}'\n");
            else
                sb.Append(", " + stringFormat2 + "}'\n");
            sb.Append("TextTrimming='CharacterEllipsis'\n");
            sb.Append("Command='{Binding EditField}'\n");
            sb.Append("CommandParameter='" + fieldName2 + "'\n");
            sb.Append("FontWeight='{Binding IsGroup, Converter={StaticResource BoolToFontWeightConverter}}'\n");
            sb.Append("FontStyle='{Binding IsGroupItem, Converter={StaticResource BoolToFontStyleConverter}}'/>\n");
            sb.Append("</StackPanel>\n");

            sb.Append("</Grid>\n");

            // Triggers
            sb.Append("<DataTemplate.Triggers>\n");
            // Both conditions must hold at once: the mouse is over the element, and the enclosing
            // DataGridRow is selected. When either lapses, the setters revert and panel2 collapses
            // again.
            sb.Append("<MultiDataTrigger>\n");
            sb.Append("<MultiDataTrigger.Conditions>\n");
            sb.Append("<Condition Binding='{Binding Mode=OneWay, RelativeSource={RelativeSource Self}, Path=IsMouseOver}' Value='True'/>\n");
            sb.Append("<Condition Binding='{Binding Mode=OneWay, Path=IsSelected, RelativeSource={RelativeSource FindAncestor, AncestorType={x:Type DataGridRow}}}' Value='True'/>\n");
            sb.Append("</MultiDataTrigger.Conditions>\n");
            sb.Append("<Setter TargetName='panel2' Property='Visibility' Value='Visible'/>\n");
            // These setters repeat the White values the LinkLabels already declare, so the links
            // stay white while the trigger is active.
            sb.Append("<Setter TargetName='editLabel1' Property='Brush' Value='White'/>\n");
            sb.Append("<Setter TargetName='editLabel2' Property='Brush' Value='White'/>\n");
            sb.Append("<Setter TargetName='editLabel1' Property='Foreground' Value='White'/>\n");
            sb.Append("<Setter TargetName='editLabel2' Property='Foreground' Value='White'/>\n");
            sb.Append("</MultiDataTrigger>\n");
            sb.Append("</DataTemplate.Triggers>\n");

            sb.Append("</DataTemplate>");

            // The text is encoded to bytes and parsed. XamlReader.Load throws on malformed markup,
            // for example a format string with unbalanced braces. The cast succeeds because the
            // root element is DataTemplate.
            string str = sb.ToString();
            char[] charArray = str.ToCharArray();

            MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes(charArray));
            object xamlObject = XamlReader.Load(stream);
            return (DataTemplate)xamlObject;
        }

        /// <summary>
        /// Single-field version: a TextBlock and a collapsed LinkLabel sit in the same Grid cell,
        /// and the trigger reveals only the link. Alignment is set on each element, using Padding,
        /// rather than on a surrounding panel with a Margin.
        /// </summary>
        public static DataTemplate MakeTemplate(
            string fieldName, 
            string stringFormat, 
            bool rightAligned)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<DataTemplate\n");
            sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'\n");
            sb.Append("xmlns:ViewModel='clr-namespace:QBPOSShell.ViewModel'\n");
            sb.Append("xmlns:vPresentation='clr-namespace:QBPOSShell.Presentation.View;assembly=QBPOSShell.Presentation'\n");
            sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>\n");
            sb.Append("<Grid>\n");

            // TextBlock
            sb.Append("<TextBlock\n");
            sb.Append("x:Name='textLabel'\n");
            sb.Append("Text='{Binding " + fieldName + ", Mode=OneWay");
            if (string.IsNullOrEmpty(stringFormat))
                sb.Append("}'\n");
            else
                sb.Append(", " + stringFormat + "}'\n");

            // Right alignment adds a 2-pixel right padding; otherwise no alignment is written, so
            // the TextBlock keeps its default.
            if (rightAligned)
            {
                sb.Append("HorizontalAlignment='Right'\n");
                sb.Append("Padding='0,0,2,0'\n");
            }

            sb.Append("VerticalAlignment='Center'\n");
            sb.Append("TextTrimming='CharacterEllipsis'\n");
            sb.Append("FontWeight='{Binding IsGroup, Converter={StaticResource BoolToFontWeightConverter}}'\n");
            sb.Append("FontStyle='{Binding IsGroupItem, Converter={StaticResource BoolToFontStyleConverter}}'/>\n");

            // Edit Label
            sb.Append("<vPresentation:LinkLabel\n");
            sb.Append("x:Name='editLabel'\n");
            sb.Append("Visibility='Collapsed'\n");
            sb.Append("Foreground='White'\n");
            sb.Append("Brush='White'\n");
            sb.Append("HoverBrush='White'\n");
            sb.Append("Text='{Binding " + fieldName + ", Mode=OneWay");
            if (string.IsNullOrEmpty(stringFormat))
                sb.Append("}'\n");
            else
                sb.Append(", " + stringFormat + "}'\n");

            // Unlike the TextBlock, the link is given an explicit Left alignment when rightAligned
            // is false.
            if (rightAligned)
            {
                sb.Append("HorizontalAlignment='Right'\n");
                sb.Append("Padding='0,0,2,0'\n");
            }
            else
            {
                sb.Append("HorizontalAlignment='Left'\n");
            }
            
            sb.Append("TextTrimming='CharacterEllipsis'\n");
            sb.Append("Command='{Binding EditField}'\n");
            sb.Append("CommandParameter='" + fieldName + "'\n");
            sb.Append("FontWeight='{Binding IsGroup, Converter={StaticResource BoolToFontWeightConverter}}'\n");
            sb.Append("FontStyle='{Binding IsGroupItem, Converter={StaticResource BoolToFontStyleConverter}}'/>\n");

            sb.Append("</Grid>\n");

            // Triggers
            sb.Append("<DataTemplate.Triggers>\n");
            // Same mouse-over and selected-row conditions as the double template. Here only
            // editLabel is toggled, while textLabel keeps its own visibility.
            sb.Append("<MultiDataTrigger>\n");
            sb.Append("<MultiDataTrigger.Conditions>\n");
            sb.Append("<Condition Binding='{Binding Mode=OneWay, RelativeSource={RelativeSource Self}, Path=IsMouseOver}' Value='True'/>\n");
            sb.Append("<Condition Binding='{Binding Mode=OneWay, Path=IsSelected, RelativeSource={RelativeSource FindAncestor, AncestorType={x:Type DataGridRow}}}' Value='True'/>\n");
            sb.Append("</MultiDataTrigger.Conditions>\n");
            sb.Append("<Setter TargetName='editLabel' Property='Visibility' Value='Visible'/>\n");
            sb.Append("<Setter TargetName='editLabel' Property='Brush' Value='White'/>\n");
            sb.Append("<Setter TargetName='editLabel' Property='Foreground' Value='White'/>\n");
            sb.Append("</MultiDataTrigger>\n");
            sb.Append("</DataTemplate.Triggers>\n");

            sb.Append("</DataTemplate>");

            string str = sb.ToString();
            char[] charArray = str.ToCharArray();

            MemoryStream stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(charArray));
            object xamlObject = XamlReader.Load(stream);
            return (DataTemplate)xamlObject;
        }
    }
}
