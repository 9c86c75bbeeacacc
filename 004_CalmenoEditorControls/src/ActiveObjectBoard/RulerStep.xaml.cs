/*
 * Draws one step of a ruler as a Grid of ten equal columns. Each column has a tick at its
 * bottom-left corner, and the first tick is longer than the rest. A label spans all ten columns
 * and takes its font from the Ruler at construction. Whenever the label's size changes it is
 * shifted left by half its width, so its middle stays over the long first tick. ValueText,
 * FontSize and FontFamily read and write the label directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Calmeno.Editor.Controls.ActiveObjectBoard
{
    /// <summary>
    /// Ruler step
    /// </summary>
    public class RulerStep : Grid
    {
        /// <summary>
        /// Length of the first tick of each step; the label's bottom margin uses the same value so
        /// the text sits above the tallest tick.
        /// </summary>
        public const double BigLineLength = 7;
        private const double SmallLineLength = 3.5;

        /// <summary>
        /// Buffered text
        /// </summary>
        private TextBlock _text;
        private TranslateTransform _textTransform;


        /// <summary>
        /// Ruler step text
        /// </summary>
        public string ValueText
        {
            get
            {
                return this._text.Text;
            }
            set
            {
                _text.Text = value;
            }
        }


        /// <summary>
        /// Ruler step font
        /// </summary>
        public double FontSize
        {
            get
            {
                return this._text.FontSize;
            }
            set
            {
                _text.FontSize = value;
            }
        }

        /// <summary>
        /// Ruler step font
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                return this._text.FontFamily;
            }
            set
            {
                this._text.FontFamily = value;
            }
        }


        /// <summary>
        /// Public ctor
        /// </summary>
        public RulerStep(Ruler ruler)
        {
            for (int i = 0; i < 10; ++i)
            {
                var topColumn = new ColumnDefinition();

                // A negative Y2 makes the tick run upward from its start point, and bottom
                // alignment puts that start on the step's bottom edge.
                var smallLine = new Line() { Y2 = -SmallLineLength };
                smallLine.SetValue(Grid.ColumnProperty, i);
                smallLine.Stroke = new SolidColorBrush(Colors.Black);
                smallLine.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                smallLine.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                this.Children.Add(smallLine);

                // Only column 0 gets the long tick, marking where the step begins; columns 1 to 9
                // keep the short one.
                if (i == 0)
                {
                    smallLine.Y2 = -BigLineLength;
                }

                ColumnDefinitions.Add(topColumn);
            }

            _text = new TextBlock();

            _text.FontSize = ruler.FontSize;
            _text.FontFamily = ruler.FontFamily;

            // Spanning all ten columns with left alignment starts the label at column 0's left
            // edge, which is where the long tick is drawn.
            _text.SetValue(Grid.ColumnSpanProperty, 10);
            _text.Margin = new System.Windows.Thickness(0, 0, 0, BigLineLength);

            // A render transform moves the drawn text without changing layout, so recentring it
            // from SizeChanged does not trigger another measure pass.
            _textTransform = new TranslateTransform();
            _text.RenderTransform = _textTransform;

            _text.HorizontalAlignment = HorizontalAlignment.Left; 

            this._text.SizeChanged += new SizeChangedEventHandler(_text_SizeChanged);

            _text.TextAlignment = System.Windows.TextAlignment.Center;        
            
            this.Children.Add(_text);
        }


        /// <summary>
        /// Recenter text
        /// </summary>
        private void _text_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // With a label 20 wide, X becomes -10, so the label's centre lands on the left edge of
            // column 0.
            this._textTransform.X = -_text.ActualWidth / 2;
        }
    }
}
