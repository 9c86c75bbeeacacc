/*
 * Renders a repeatable group of child nodes as a vertical panel of rows. Each row has a "+" and a
 * "-" button followed by the rendered children. Render only builds the empty panel and reads the
 * name, min and max attributes. Rows are added by AddItem or by the "+" button. Every row has a
 * ControlInfo at the same index in _controlInfo.ListControls. While a row renders,
 * HtmlTextBlock.ListControls is pointed at that row's own list, so the controls it registers land
 * there.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlSet : HtmlNode
    {
        /// <summary>
        /// Replaced by a registered one when a Name attribute is applied; the button handlers and AddItem use it.
        /// </summary>
        private ControlInfo _controlInfo = new ControlInfo { ListControls = new List<ControlInfo>() };
        public int Min { get; protected set; }
        public int Max { get; protected set; }

        /// <summary>
        /// A Max of -1 means the set has no upper row limit. Min starts at 0, so rows can be
        /// removed down to none.
        /// </summary>
        public HtmlSet()
        {
            Max = -1;
        }

        /// <summary>
        /// The returned panel holds no rows yet. Callers must pass it to AddItem to create them.
        /// </summary>
        public override UIElement Render()
        {
            var childContent = new StackPanel();
            childContent.Orientation = Orientation.Vertical;

            foreach (var attr in Attributes)
            {
                ApplySetAttribute(childContent, attr);
            }

            return childContent;
        }
        
        /// <summary>
        /// Rendering the children again for each row gives every row its own fresh controls. The
        /// children are rendered under whichever HtmlTextBlock.ListControls the caller set.
        /// Children that render to null are dropped.
        /// </summary>
        public UIElement RenderItem()
        {
            var stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;

            var btnAdd = new Button
            {
                Width = 15,
                Height = 15,
                Margin = new Thickness(2),
                VerticalAlignment = VerticalAlignment.Bottom
            };
            btnAdd.Click += btnAdd_Click;
            btnAdd.Content = new TextBlock
            {
                Text = "+", Margin = new Thickness(0, -5, 0, 0),
                FontWeight = FontWeights.Bold
            };
            var btnRemove = new Button
            {
                Width = 15,
                Height = 15,
                Margin = new Thickness(2),
                VerticalAlignment = VerticalAlignment.Bottom
            };
            btnRemove.Click += btnRemove_Click;
            btnRemove.Content = new TextBlock
            {
                Text = "-", Margin = new Thickness(0, -5, 0, 0),
                FontWeight = FontWeights.Bold
            };

            stackPanel.Children.Add(btnAdd);
            stackPanel.Children.Add(btnRemove);

            var renderedChildren = Children.Select(c => c.Render()).Where(c => c != null).ToList();
            foreach (var item in renderedChildren)
            {
                stackPanel.Children.Add(item);
            }

            return stackPanel;
        }

        //Находим контрол
        private ControlInfo FindControlInListControls(UIElement control)
        {
            // Compares by reference against HtmlControl and returns the first match, or null when
            // the element was never registered.
            for (var i = 0; i < HtmlTextBlock.ListControls.Count; i++)
            {
                if (HtmlTextBlock.ListControls[i].HtmlControl == control)
                {
                    return HtmlTextBlock.ListControls[i];
                }
            }

            return null;
        }

        //Удаляем вложенные контролы
        private void RemoveInListControls(StackPanel control)
        {
            // Depth first: controls inside nested stack panels are unregistered before the panel
            // that holds them.
            foreach (var item in control.Children)
            {
                if ((item is StackPanel) && ((StackPanel) item).Children.Count > 0)
                    RemoveInListControls((StackPanel) item);//Удаляем контролы, расположенные на контроле,
                //если они присутствуют
                var controlInfo = FindControlInListControls((UIElement)item);
                if (controlInfo != null) HtmlTextBlock.ListControls.Remove(controlInfo);
            }
        }
        //Кнопка удаледния
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // The button's parent is its row and the row's parent is the set panel, which is the
            // layout RenderItem and AddItem build.
            var deleteButton = (Button)sender;
            var deleteContainer = (StackPanel)deleteButton.Parent;
            var parentPanel = (StackPanel)deleteContainer.Parent;

            // A row is removed only while the panel has more rows than Min, e.g. with Min 1 and
            // one row the click does nothing. Its ControlInfo is removed at the same index to keep
            // both lists aligned.
            if (parentPanel.Children.Count > Min)
            {
                var foundIndex = parentPanel.Children.IndexOf(deleteContainer);
                _controlInfo.ListControls.RemoveAt(foundIndex);
                parentPanel.Children.Remove(deleteContainer);
            }
        }
        //Кнопка добавления
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var addButton = (Button)sender;
            var addContainer = (StackPanel)addButton.Parent;
            var parentPanel = (StackPanel)addContainer.Parent;
            // With Max 3, a row can be added while the panel holds 0, 1 or 2 rows.
            if (parentPanel.Children.Count < Max || Max == -1)
            {

                // The previous list must be restored after RenderItem, or controls rendered later
                // would register into this row's list.
                var oldListControls = HtmlTextBlock.ListControls;
                var controlInfo = new ControlInfo { ListControls = new List<ControlInfo>() };
                HtmlTextBlock.ListControls = controlInfo.ListControls;

                // The new row goes directly below the clicked row. Its ControlInfo is inserted at
                // the same index.
                var foundIndex = parentPanel.Children.IndexOf(addContainer) + 1;
                _controlInfo.ListControls.Insert(foundIndex, controlInfo);
                parentPanel.Children.Insert(foundIndex, RenderItem());

                HtmlTextBlock.ListControls = oldListControls;
            }
        }

        /// <summary>
        /// Appends a row at the end under the same Max limit as the "+" button. The ControlInfo is
        /// appended before rendering, so indexes stay aligned.
        /// </summary>
        public void AddItem(UIElement panel)
        {
            var p = (StackPanel)panel;
            if (p.Children.Count < Max || Max == -1)
            {

                var oldListControls = HtmlTextBlock.ListControls;
                var controlInfo = new ControlInfo { ListControls = new List<ControlInfo>() };
                _controlInfo.ListControls.Add(controlInfo);
                HtmlTextBlock.ListControls = controlInfo.ListControls;
                p.Children.Add(RenderItem());
                HtmlTextBlock.ListControls = oldListControls;
            }
        }

        private void ApplySetAttribute(UIElement element, HtmlAttribute attr)
        {
            if (attr.Meta == HtmlMetaAttributes.Name)
            {
                Name = attr.Value;
                // The set panel is registered under its name. From then on the rows' ControlInfo
                // entries are stored in this registered object.
                _controlInfo = new ControlInfo(this, element, Name) {ListControls = new List<ControlInfo>()};
                HtmlTextBlockService.AddControlInfo(_controlInfo);

            }
            // Min or max text that is not a number, or that is out of int range, falls back to Min
            // 1 or unlimited Max.
            if (attr.Meta == HtmlMetaAttributes.Min)
            {
                try
                {
                    Min = System.Convert.ToInt32(attr.Value);
                }
                catch (System.FormatException)
                {
                    Min = 1;
                }
                catch (System.OverflowException)
                {
                    Min = 1;
                }
            }
            if (attr.Meta == HtmlMetaAttributes.Max)
            {
                try
                {
                    Max = System.Convert.ToInt32(attr.Value);
                }
                catch (System.FormatException)
                {
                    Max = -1;
                }
                catch (System.OverflowException)
                {
                    Max = -1;
                }
            }
        }

    }
}
