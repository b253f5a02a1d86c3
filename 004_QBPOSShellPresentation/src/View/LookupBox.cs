using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QBPOSShell.Presentation.View
{
    /// <summary>
    /// Editable combo box for lookup values in a grid cell. Keys pressed in its text box are
    /// passed on as TextBoxKeyDown before the text box handles them.
    /// </summary>
    public class LookupBox : ComboBox
    {
        private TextBox _textBox;

        public LookupBox()
        {
            IsEditable = true;
        }

        public event KeyEventHandler TextBoxKeyDown;

        /// <summary>
        /// The most characters its text box takes (the field's length); 0 for no limit.
        /// </summary>
        public int MaxLength { get; set; }

        public override void OnApplyTemplate()
        {
            if (_textBox != null)
                _textBox.PreviewKeyDown -= TextBoxPreviewKeyDown;
            base.OnApplyTemplate();
            _textBox = GetTemplateChild("PART_EditableTextBox") as TextBox;
            if (_textBox == null)
                return;
            _textBox.MaxLength = MaxLength;
            _textBox.PreviewKeyDown += TextBoxPreviewKeyDown;
        }

        /// <summary>
        /// Leaves the text unselected with the caret at its end.
        /// </summary>
        public void RemoveSelection()
        {
            if (_textBox == null)
                return;
            _textBox.SelectionLength = 0;
            _textBox.CaretIndex = _textBox.Text.Length;
        }

        private void TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var handler = TextBoxKeyDown;
            if (handler != null)
                handler(this, e);
        }
    }
}
