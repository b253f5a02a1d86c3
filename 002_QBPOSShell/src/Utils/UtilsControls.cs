/*
 * Defines two DataGrid column types, one for check boxes and one for text, that take their cell
 * display and editing styles from an assigned ColumnDefinition and report width changes through a
 * WidthChanged event. Each type overrides the Width property metadata once, in its static
 * constructor, so every width change on an instance goes through a static callback that casts the
 * sender back and raises the instance event. The styles are sealed and kept in static fields, so
 * columns share them rather than building their own.
 */
using System;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Properties;
using System.Windows;
using System.Windows.Controls;
using Intuit.LORVIVIO.OAuthHelper;
using Intuit.LORVIVIO.Common;
using System.Windows.Threading;
using System.Windows.Markup;

namespace QBPOSShell.Utils
{
   public class TaggedDataGridCheckBoxColumn : DataGridCheckBoxColumn, ITaggedDataGridColumn
   {
      /// <summary>
      /// Built once and sealed in the static constructor, so one immutable instance serves as both
      /// the display and the editing style of every check box column.
      /// </summary>
      public static readonly Style BoolStyle;

      static TaggedDataGridCheckBoxColumn()
      {
         BoolStyle = new Style(typeof(CheckBox));

         // Thickness runs left, top, right, bottom, giving 2 units on the left and 4 on the right
         // around the centered box.
         BoolStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty,
            new Thickness(2, 0, 4, 0)));
         BoolStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty,
            HorizontalAlignment.Center));
         BoolStyle.Seal();

         // WPF lets a type override a property's metadata only once, which is why this sits in the
         // static constructor; the callback then fires for width changes on any instance of this
         // type.
         WidthProperty.OverrideMetadata(typeof(TaggedDataGridCheckBoxColumn),
            new FrameworkPropertyMetadata(OnWidthChanged));
      }

      private ColumnDefinition _columnDef;
      public ColumnDefinition ColumnDef
      {
         get { return _columnDef; }
         set
         {
            _columnDef = value;
            // A null definition is stored, but the styles set earlier are left in place.
            if (_columnDef == null)
               return;
            
            ElementStyle = BoolStyle;
            EditingElementStyle = BoolStyle;
         }
      }

      private static void OnWidthChanged(DependencyObject d,
         DependencyPropertyChangedEventArgs e)
      {
         var hyperLinkColumn = (TaggedDataGridCheckBoxColumn)d;
         hyperLinkColumn.RaiseWidthChanged();
      }

      public event EventHandler<EventArgs> WidthChanged;

      private void RaiseWidthChanged()
      {
         // Copying the delegate to a local first means an unsubscribe between the null check and
         // the call cannot leave a null to invoke.
         var handler = this.WidthChanged;
         if (handler != null)
            handler(this, new EventArgs());
      }

      public bool IsHyperLink { get; set; }
   }

   public class TaggedDataGridTextColumn : DataGridTextColumn, ITaggedDataGridColumn
   {
      /// <summary>
      /// These are shared by all text columns, and each constructor call replaces all four with
      /// newly sealed styles. A column therefore picks up whichever styles are current when its
      /// ColumnDef is assigned.
      /// </summary>
      public static Style NumericStyle;
      public static Style TextStyle;
      public static Style EditingTextStyle;
      public static Style EditingNumericStyle;

      static TaggedDataGridTextColumn()
      {
         WidthProperty.OverrideMetadata(typeof(TaggedDataGridTextColumn),
            new FrameworkPropertyMetadata(OnWidthChanged));
      }

      /// <summary>
      /// maxLength becomes the TextBox MaxLength in both editing styles; for example, 20 lets the
      /// editor accept at most 20 characters.
      /// </summary>
      public TaggedDataGridTextColumn(int maxLength)
      {
         // Numbers are right aligned and, like text, cut off with an ellipsis when the cell is too
         // narrow.
         NumericStyle = new Style(typeof(TextBlock));
         NumericStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty,
            new Thickness(2, 0, 4, 0)));
         NumericStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty,
            TextAlignment.Right));
         NumericStyle.Setters.Add(new Setter(TextBlock.TextTrimmingProperty,
            TextTrimming.CharacterEllipsis));
         NumericStyle.Seal();

         TextStyle = new Style(typeof(TextBlock));
         TextStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty,
            new Thickness(2, 0, 4, 0)));
         TextStyle.Setters.Add(new Setter(TextBlock.TextTrimmingProperty,
            TextTrimming.CharacterEllipsis));
         TextStyle.Seal();

         EditingTextStyle = new Style(typeof(TextBox));
         EditingTextStyle.Setters.Add(new Setter(TextBox.MaxLengthProperty,
            maxLength));
         EditingTextStyle.Seal();

         EditingNumericStyle = new Style(typeof(TextBox));
         EditingNumericStyle.Setters.Add(new Setter(TextBox.TextAlignmentProperty,
            TextAlignment.Right));
         EditingNumericStyle.Setters.Add(new Setter(TextBox.MaxLengthProperty,
            maxLength));
         EditingNumericStyle.Seal();
      }

      private ColumnDefinition _columnDef;
      public ColumnDefinition ColumnDef
      {
         get { return _columnDef; }
         set
         {
            _columnDef = value;
            if (_columnDef == null)
               return;

            // FieldType.Number gets the right-aligned display and editing pair; every other field
            // type gets the left-aligned text pair.
            FieldType ft = _columnDef.FieldType;

            if (ft == FieldType.Number)
            {
               ElementStyle = NumericStyle;
               EditingElementStyle = EditingNumericStyle;
            }
            else
            {
               ElementStyle = TextStyle;
               EditingElementStyle = EditingTextStyle;
            }
         }
      }

      private static void OnWidthChanged(DependencyObject d,
         DependencyPropertyChangedEventArgs e)
      {
         // The metadata was overridden only for this type, so the sender here is always a
         // TaggedDataGridTextColumn.
         var hyperLinkColumn = (TaggedDataGridTextColumn)d;
         hyperLinkColumn.RaiseWidthChanged();
      }

      public event EventHandler<EventArgs> WidthChanged;

      private void RaiseWidthChanged()
      {
         var handler = this.WidthChanged;
         if (handler != null)
            handler(this, new EventArgs());
      }

      public bool IsHyperLink { get; set; }
   }
}
