/*
 * Covers an element with a read-only, wrapping TextBox that shows the localized not-installed
 * message. The box is the adorner's only visual child: the constructor attaches it, the child
 * count and lookup report it, and ArrangeOverride sizes it to cover the adorned element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace SupportCollector
{
    public class TextBoxAdorner : Adorner
    {
        private readonly TextBox _textBox;

        public TextBoxAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            _textBox = new TextBox
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                FontSize = 10,
                Background = Brushes.LightGray,
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.DarkGray,
                Text = SupportCollector.Resources.en.TextBoxAdorner_TextBoxAdorner_This_product_isn_t_installed_on_this_device,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                IsReadOnly = true,
                Cursor = Cursors.Arrow,
                TextWrapping = TextWrapping.Wrap
            };

            // Add TextBox to adorner's visual tree
            AddVisualChild(_textBox);
        }

        // Override so the adorner knows how many children it has
        protected override Visual GetVisualChild(int index)
        {
            // Any index returns the TextBox; with a count of 1, WPF only asks for index 0.
            return _textBox;
        }

        protected override int VisualChildrenCount => 1;


        protected override Size ArrangeOverride(Size finalSize)
        {
            // A Rect built from a size starts at 0,0, so the box fills the adorner's whole area.
            _textBox.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
