/*
 * Extends an editable ComboBox by taking over its PART_EditableTextBox once the template is
 * applied. It keeps the caret at the end of the text after every text change, replaces the text
 * box's paste handling with its own clipboard logic followed by the OnExecutePasteCommand
 * callback, and exposes methods that move the caret to the end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QBPOSShell.Presentation.CustomComboBox
{
    public class SangriaComboBox : ComboBox
    {
        #region Fields

        private TextBox editableTextBox;
        private int caretPosition;

        #endregion

        #region override implement
        /// <summary>
        /// Called after each paste handled by OnPasteCommand, if set.
        /// </summary>
        public Action OnExecutePasteCommand { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var template = GetTemplateChild("PART_EditableTextBox") as TextBox;
            if (template != null)
            {
                editableTextBox = template;
                editableTextBox.SelectionChanged += OnDropSelectionChanged;
                editableTextBox.TextChanged += editableTextBox_TextChanged;
                // Binding on the text box itself makes Paste always executable there and routes it
                // to OnPasteCommand.
                editableTextBox.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, OnPasteCommand, (s, e) => { e.CanExecute = true; }));
            }
        }

        public void OnPasteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // With no selection the clipboard text is appended to the end regardless of the caret;
            // with any selection the whole text is replaced, not just the selected part.
            if (editableTextBox.SelectionLength == 0)
                editableTextBox.Text += Clipboard.GetText(TextDataFormat.Text);
            else
                editableTextBox.Text = Clipboard.GetText(TextDataFormat.Text);

            if (OnExecutePasteCommand != null)
                OnExecutePasteCommand();
        }

        void editableTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editableTextBox != null
                && editableTextBox.Text != null)
            {
                // Collapses any selection to the end after every change, including changes made by
                // a paste.
                editableTextBox.Select(editableTextBox.Text.Length, 0);
            }
        }

        void OnDropSelectionChanged(object sender, RoutedEventArgs e)
        {
            var combo = (TextBox)sender;
            // While the drop-down is open, a selection in the text box is collapsed by moving the
            // caret past the end of the text; otherwise a non-zero caret index is remembered.
            if (IsDropDownOpen && combo.SelectionLength > 0)
            {
                caretPosition = combo.Text.Length + 1;
                combo.CaretIndex = this.caretPosition;
            }
            if (combo.SelectionLength == 0 && combo.CaretIndex != 0)
            {
                caretPosition = combo.CaretIndex;
            }
        }

        #endregion
        #region public methods

        public void SetCaretPosition()
        {
            if (editableTextBox != null
                && editableTextBox.Text != null)
            {
                // Selects all, then collapses to the end, leaving the caret after the last
                // character.
                editableTextBox.SelectionStart = 0;
                editableTextBox.SelectionLength = editableTextBox.Text.Length;
                editableTextBox.Select(editableTextBox.Text.Length, 0);
            }
        }

        public void SetCaretPositionToEnd()
        {
            if (editableTextBox != null
                && editableTextBox.Text != null)
            {
                editableTextBox.CaretIndex = editableTextBox.Text.Length + 1;
                editableTextBox.SelectionLength = 0;
                editableTextBox.Select(editableTextBox.Text.Length, 0);
            }
        }
        #endregion
    }
}
