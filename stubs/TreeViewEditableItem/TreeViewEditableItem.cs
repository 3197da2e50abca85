// Stand-in for the outside TreeViewEditableItem WPF control assembly, which cannot be had; written
// for this project with only the members cellAnalyst's MainWindow uses: Text, IsInEditMode and
// EditCompleted.

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TreeViewEditableItem
{
    /// <summary>
    /// Shows a text that can be edited in place. Out of edit mode the content is a TextBlock, whose
    /// DataContext is the bound item (cellAnalyst's drop handler reads it); in edit mode a TextBox.
    /// </summary>
    public class TreeViewEditableItem : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// One-way by default: the typed text is only set as the current value, so a binding to the
        /// model stays in place and the EditCompleted handler can compare Text with the model.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TreeViewEditableItem),
                new FrameworkPropertyMetadata(string.Empty, OnTextChanged));

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(TreeViewEditableItem),
                new FrameworkPropertyMetadata(false, OnIsInEditModeChanged));

        /// <summary>
        /// Raised when an edit ends: by Enter or losing focus (the typed text is in Text) or by
        /// Escape (Text is unchanged). The control stays in edit mode until IsInEditMode is false.
        /// </summary>
        public static readonly RoutedEvent EditCompletedEvent =
            EventManager.RegisterRoutedEvent("EditCompleted", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(TreeViewEditableItem));

        #endregion

        #region Private Members

        private readonly TextBlock _textBlock = new TextBlock();
        /// <summary>
        /// The box of the current edit; null out of edit mode.
        /// </summary>
        private TextBox _textBox;

        #endregion

        #region Constructors

        public TreeViewEditableItem()
        {
            _textBlock.Text = Text;
            Content = _textBlock;
        }

        #endregion

        #region Properties

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        public event RoutedEventHandler EditCompleted
        {
            add { AddHandler(EditCompletedEvent, value); }
            remove { RemoveHandler(EditCompletedEvent, value); }
        }

        #endregion

        #region Property Changed Callbacks

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TreeViewEditableItem)d)._textBlock.Text = (string)e.NewValue;
        }

        /// <summary>
        /// Swaps the TextBlock for a new TextBox holding Text, and back.
        /// </summary>
        private static void OnIsInEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeViewEditableItem item = (TreeViewEditableItem)d;
            if ((bool)e.NewValue)
            {
                item._textBox = new TextBox();
                item._textBox.Text = item.Text;
                item._textBox.Loaded += item.OnTextBoxLoaded;
                item._textBox.KeyDown += item.OnTextBoxKeyDown;
                item._textBox.LostFocus += item.OnTextBoxLostFocus;
                item.Content = item._textBox;
            }
            else
            {
                item._textBox = null;
                item.Content = item._textBlock;
            }
        }

        #endregion

        #region TextBox Event Handlers

        /// <summary>
        /// The box can take the focus only once it is in the visual tree.
        /// </summary>
        private void OnTextBoxLoaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            textBox.Focus();
            textBox.SelectAll();
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                CompleteEdit(sender, true);
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                CompleteEdit(sender, false);
            }
        }

        /// <summary>
        /// Logical focus, so switching to another program does not end the edit.
        /// </summary>
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            CompleteEdit(sender, true);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Acts only for the box of the current edit, so the focus a removed box loses after the
        /// edit has ended raises nothing.
        /// </summary>
        private void CompleteEdit(object textBox, bool keepTypedText)
        {
            if (textBox != _textBox || !IsInEditMode)
            {
                return;
            }
            if (keepTypedText)
            {
                SetCurrentValue(TextProperty, _textBox.Text);
            }
            RaiseEvent(new RoutedEventArgs(EditCompletedEvent, this));
        }

        #endregion
    }
}
