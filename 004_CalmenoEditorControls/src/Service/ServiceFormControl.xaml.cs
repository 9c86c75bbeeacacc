/*
 * Shows a service's XML markup as a generated WPF form and writes the edited values back into that
 * same markup. On load, HtmlTextBlockService renders the markup into controls, and
 * LoadDataToControls fills them from the "var" and "list" children of the markup's "struct"
 * element. On OK, SaveDataFromControls rebuilds those children from the control values, and then
 * the shared EditService command runs. The control list in _listControls is read from
 * HtmlTextBlock.ListControls during load, so rendering must come first, and saving depends on load
 * having run. Picking a file writes the file's Base64 content into the markup at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;
using Calmeno.Api;
using Calmeno.Browser;
using Calmeno.Browser.HtmlNodes;
using Calmeno.Editor.Commands.Service;
using Calmeno.Editor.ViewModel.Service;
using UserControl = System.Windows.Controls.UserControl;

namespace Calmeno.Editor.Controls.Service
{
    using Service = Calmeno.Editor.ViewModel.Service.Service;

    public partial class ServiceFormControl : UserControl
    {
        #region Private fields
        /// <summary>
        /// One command instance shared by every form. The OK button runs it with a null parameter
        /// after the markup has been updated.
        /// </summary>
        private static readonly EditService _createService;

        /// <summary>
        /// Renders the markup into controls. The constructor puts it inside the scroll viewer.
        /// </summary>
        private HtmlTextBlockService _html;
        /// <summary>
        /// Descriptors of the rendered controls, taken during load. It stays null until
        /// UserControl_Loaded runs, so SaveDataFromControls needs load to have happened first.
        /// </summary>
        private List<ControlInfo> _listControls;
        #endregion

        #region Constructor
        static ServiceFormControl()
        {
            _createService = new EditService();
        }

        public ServiceFormControl()
        {
            InitializeComponent();
            _html = new HtmlTextBlockService();
            ScrollViewerServiceProperty.Content = _html;
        }
        #endregion

        #region Controls methods
        /// <summary>
        /// Both buttons stay disabled while CurrentServiceData.IsRequestCompleted is false.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Set binding
            buttomOk.SetBinding(IsEnabledProperty, new Binding("IsRequestCompleted") { Source = ServiceData.CurrentServiceData });
            buttomCancel.SetBinding(IsEnabledProperty, new Binding("IsRequestCompleted") { Source = ServiceData.CurrentServiceData });
            //Create controls and load data
            Service selectedService = (Service)DataContext;
            // The markup must be rendered before LoadDataToControls, because that method reads the
            // control list the rendering produces.
            _html.UpdateControlContentMarkup(selectedService.Markup.ToString());
            LoadDataToControls();
        }

        private void buttomOk_Click(object sender, RoutedEventArgs e)
        {
            // Control values are copied into the markup first, so the command sees the current
            // edits.
            SaveDataFromControls();
            _createService.Execute(null);
        }

        private void buttomCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the editor without copying control values back. A file picked earlier has
            // already been written into the markup.
            ApiHelper.ServiceEditor.Close();
        }
        #endregion

        #region Fill controls with service data
        /// <summary>
        /// Include load paraperties and service list properties
        /// </summary>
        private void LoadDataToControls()
        {
            // The control list is kept in a field so SaveDataFromControls can use the same
            // instances, including any combo boxes that SetControlValue replaced.
            _listControls = HtmlTextBlock.ListControls;

            var selectedService = (Service)DataContext;
            if (selectedService != null)
            {
                var markup = selectedService.Markup;
                // SingleOrDefault throws if the markup has more than one "struct" child. If it has
                // none, the form stays empty.
                var param = markup.Elements().SingleOrDefault(x => x.Name == "struct");
                if (param != null)
                {
                    var xParams = param.Elements().Where(x => x.Name == "var");
                    foreach (var xParam in xParams)
                    {
                        // Controls are matched on the value of each element's first attribute,
                        // whatever that attribute is called. An unmatched var yields null, and
                        // SetControlValue ignores null. Duplicate names make SingleOrDefault
                        // throw.
                        var control = _listControls.SingleOrDefault(x => x.Name == xParam.FirstAttribute.Value);

                        SetControlValue(xParam, control, false);

                    }
                    var xlist = param.Elements().Where(x => x.Name == "list");
                    if (xlist != null)
                    {
                        foreach (var paramList in xlist)
                        {
                            // Only a control whose node is an HtmlSet is filled as a repeating
                            // list. Other list entries are skipped.
                            var control = _listControls.SingleOrDefault(x => x.Name == paramList.FirstAttribute.Value && x.HtmlNode is HtmlSet);
                            if (control != null)
                            {
                                var xlistStruct = paramList.Elements().Where(x => x.Name == "struct");
                                var i = 0;
                                foreach (var xStruct in xlistStruct)
                                {
                                    // Each stored struct adds one item to the set. The code then
                                    // reads ListControls[i] as that item's controls, so the third
                                    // struct fills ListControls[2].
                                    var set = (HtmlSet) control.HtmlNode;
                                    set.AddItem(control.HtmlControl);
                                    var currentControl = control.ListControls[i];
                                    var xVarValue = xStruct.Elements().Where(x => x.Name == "var");
                                    if (xVarValue != null)
                                    {
                                        foreach (var VarValue in xVarValue)
                                        {
                                            var subControl = currentControl.ListControls.SingleOrDefault(x => x.Name == VarValue.FirstAttribute.Value);
                                            // isSet is true here, which skips the default width
                                            // and margin that top-level fields get.
                                            SetControlValue(VarValue, subControl, true);
                                        }
                                    }
                                    i++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts one markup value into one control. isSet marks controls inside a set item, which
        /// keep their own layout.
        /// </summary>
        private void SetControlValue(XElement param, ControlInfo control, bool isSet)
        {
            if (control != null)
            {
                // A file input gets the picker handler and fixed sizing. Its value is not taken
                // from the markup here.
                if (control.HtmlControl is InputLocalFile)
                {
                    var inpFile = (InputLocalFile)control.HtmlControl;
                    inpFile.OpenFileButton.Click += OpenFileButton_Click;
                    inpFile.Width = 350;
                    inpFile.Margin = new Thickness(0, 0, 2, 20);
                }
                if (control.HtmlControl is TextBox)
                {
                    var textBox = (TextBox)control.HtmlControl;
                    textBox.Text = param.Value;

                    // Top-level text boxes get a 350-wide, 22-high default only where no size was
                    // set, since NaN means the size is automatic.
                    if (!isSet)
                    {
                        if (textBox.Width.Equals(double.NaN))
                        {
                            textBox.Width = 350;
                        }
                        textBox.Margin = new Thickness(0, 0, 2, 20);
                        if (textBox.Height.Equals(double.NaN))
                        {
                            textBox.Height = 22;
                        }
                    }
                }
                // Finds the item whose TextBlock text equals the stored value. If nothing matches,
                // the original combo box stays as it is with no selection change.
                if (control.HtmlControl is ComboBox)
                {
                    var comboBox = (ComboBox)control.HtmlControl;
                    for (int i = 0; i < comboBox.Items.Count; i++)
                    {
                        if (((ComboBoxItem)comboBox.Items[i]).Content is TextBlock)
                        {
                            var text = (TextBlock)((ComboBoxItem)comboBox.Items[i]).Content;
                            if (text.Text == param.Value)
                            {
                                var combo = (ComboBox)control.HtmlControl;
                                // The matching combo box is replaced by a new one that holds the
                                // same texts as plain strings. For example, with items "Low" and
                                // "High" and stored value "High", i is 1, and the new box shows
                                // "High" as its selected index 1.
                                var comboBoxDisabled = new ComboBox();
                                if (!isSet)
                                {
                                    comboBoxDisabled.Width = 350;
                                    comboBoxDisabled.Margin = new Thickness(0, 0, 2, 20);
                                }

                                for (int j = 0; j < combo.Items.Count; j++)
                                {
                                    // Each item's content is cast to TextBlock here, unlike the
                                    // check above, which looks only at item i.
                                    comboBoxDisabled.Items.Add(((TextBlock)((ComboBoxItem)combo.Items[j]).Content).Text);
                                }
                                // The original box is swapped out inside its parent, which must be
                                // a Panel. The new box is added as the last child.
                                var panel = (Panel)combo.Parent;
                                panel.Children.Remove(combo);
                                panel.Children.Add(comboBoxDisabled);
                                comboBoxDisabled.SelectedIndex = i;

                                ((ComboBox)control.HtmlControl).SelectedIndex = i;
                                // The descriptor is pointed at the new box, so saving reads its
                                // selection. Its items are strings, so GetComboBoxValue returns
                                // them through ToString.
                                control.HtmlControl = comboBoxDisabled;
                                break;
                            }

                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Include save parameters data and service list data
        /// </summary>
        private void SaveDataFromControls()
        {
            var selectedService = (Service)DataContext;
            var markup = selectedService.Markup;
            var param = markup.Elements().SingleOrDefault(x => x.Name == "struct");
            if (param != null)
            {
                // Names without "[]" are single values. Text boxes and combo boxes are written as
                // id-keyed var elements, and other control types are ignored.
                var listControls = _listControls.Where(x => x.Name.IndexOf("[]") == -1).ToList();
                if (listControls.Count > 0)
                {
                    foreach (var control in listControls)
                    {
                        if (control.HtmlControl is TextBox)
                        {
                            SetValueInMarkup(param, control.Name, ((TextBox)control.HtmlControl).Text);
                        }
                        if (control.HtmlControl is ComboBox)
                        {
                            var comboValue = GetComboBoxValue((ComboBox)control.HtmlControl);
                            // A combo box with no selection leaves the stored value unchanged.
                            if (comboValue != null) SetValueInMarkup(param, control.Name, comboValue);
                        }
                    }
                }

                // Names containing "[]" are treated as checkbox groups.
                var listItems = _listControls.Where(x => x.Name.IndexOf("[]") > -1).ToList();
                foreach (var group in listItems.GroupBy(x => x.Name.Remove(x.Name.IndexOf("[]"))))
                {
                    // Items are grouped by list name, one list per group. For example, "colors[]"
                    // gives "colors".
                    var nameList = group.Key;
                    // Any existing child whose first attribute matches the group name is dropped
                    // and rebuilt. Only checked boxes contribute a var holding the box's Value, so
                    // three boxes with two checked give a list of two vars, and none checked gives
                    // an empty list.
                    var xlist = param.Elements().SingleOrDefault(x => x.FirstAttribute.Value == nameList);
                    if (xlist != null) xlist.Remove();
                    var xItems = new XElement("list");
                    xItems.SetAttributeValue("id", nameList);
                    foreach (var item in group)
                    {
                        if (item.HtmlControl is CheckBox)
                        {
                            if (((CheckBox)item.HtmlControl).IsChecked == true)
                            {
                                var xItem = new XElement("var");
                                xItem.Value = item.Value;
                                xItems.Add(xItem);
                            }
                        }
                    }
                    param.Add(xItems);
                }

                // Each set is rebuilt in full: one struct per item, and one id-keyed var per
                // control in that item, in control order.
                var xListControls = _listControls.Where(x => x.HtmlNode is HtmlSet);
                foreach (var item in xListControls)
                {
                    var xlist = param.Elements().SingleOrDefault(x => x.Name == "list" && x.FirstAttribute.Value == item.Name);
                    if (xlist != null) xlist.Remove();
                    var xItems = new XElement("list");
                    xItems.SetAttributeValue("id", item.Name);

                    for (var counterStruct = 0; counterStruct < item.ListControls.Count; counterStruct++)
                    {
                        var xStruct = new XElement("struct");

                        for (var counterVar = 0; counterVar < item.ListControls[counterStruct].ListControls.Count; counterVar++)
                        {
                            var xVar = new XElement("var");
                            var varControl = item.ListControls[counterStruct].ListControls[counterVar];
                            xVar.SetAttributeValue("id", varControl.Name);
                            if (varControl.HtmlControl is TextBox)
                            {
                                xVar.Value = ((TextBox)varControl.HtmlControl).Text;
                            }
                            if (varControl.HtmlControl is ComboBox)
                            {
                                var comboValue = GetComboBoxValue((ComboBox)varControl.HtmlControl);
                                // If nothing is selected, the var is still written, but with empty
                                // content.
                                if (comboValue != null) xVar.Value = comboValue;
                            }

                            xStruct.Add(xVar);

                        }
                        xItems.Add(xStruct);

                    }
                    param.Add(xItems);
                }
            }
            // Markup is the same XElement that was edited in place above. It is assigned back
            // through the property.
            selectedService.Markup = markup;
        }

        /// <summary>
        /// Returns the TextBlock text of a ComboBoxItem, otherwise its content as a string. For a
        /// plain item, such as the strings in the replacement boxes, it returns that item as a
        /// string. With nothing selected it returns null.
        /// </summary>
        private static string GetComboBoxValue(ComboBox comboBox)
        {
            var item = comboBox.SelectedItem;
            var comboItem = item as ComboBoxItem;
            if (comboItem != null)
            {
                var text = comboItem.Content as TextBlock;
                if (text != null) return text.Text;
                return comboItem.Content != null ? comboItem.Content.ToString() : null;
            }
            return item != null ? item.ToString() : null;
        }

        private void SetValueInMarkup(XElement xmlProperty, string name, string value)
        {
            // Removes any child, of any element kind, whose first attribute equals the name, then
            // appends a fresh var at the end. Editing therefore moves the value to the end of the
            // struct. Two matching children make SingleOrDefault throw.
            var xElement = xmlProperty.Elements().SingleOrDefault(x => x.FirstAttribute.Value == name);
            if (xElement != null) xElement.Remove();
            var xVar = new XElement("var");
            xVar.SetAttributeValue("id", name);
            xVar.Value = value;
            xmlProperty.Add(xVar);
        }

        private void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            // A null stream means the dialog was cancelled, and nothing changes.
            var fileStream = ApiHelper.OpenFileDialogStream.ShowDialog();
            if (fileStream != null)
            {
                var fileBytes = ReadFile(fileStream);
                var fileBase64 = System.Convert.ToBase64String(fileBytes);
                // The button is expected to sit in a Grid directly inside the InputLocalFile. Its
                // Name is used as the var id.
                var inpFile = (InputLocalFile)((Grid)((Button)sender).Parent).Parent;
                inpFile.InputFileTextBox.Text = ApiHelper.OpenFileDialogStream.FileName;
                var service = (Service)DataContext;
                // The extension is taken from the chosen path, for example ".pdf" for
                // "report.pdf".
                service.Extension = System.IO.Path.GetExtension(inpFile.InputFileTextBox.Text);
                var markup = service.Markup;
                var param = markup.Elements().SingleOrDefault(x => x.Name == "struct");
                if (param != null)
                {
                    var xItems = param.Elements().SingleOrDefault(x => x.FirstAttribute.Value == inpFile.Name);
                    if (xItems != null) xItems.Remove();
                    var xVar = new XElement("var");
                    xVar.SetAttributeValue("id", inpFile.Name);
                    // The Base64 text is stored as CDATA and written straight into the markup,
                    // without waiting for OK.
                    xVar.Add(new XCData(fileBase64));
                    param.Add(xVar);
                }
            }
        }

        /// <summary>
        /// Reads the whole stream into one array and always closes it, even if a read throws.
        /// </summary>
        public byte[] ReadFile(System.IO.FileStream fileStream)
        {
            byte[] source;
            try
            {
                var length = (int)fileStream.Length;
                source = new byte[length];
                int bytesRead;
                var index = 0;
                while ((bytesRead = fileStream.Read(source, index, length - index)) > 0) index += bytesRead;
            }
            finally
            {
                fileStream.Close();
            }
            return source;
        }
    }
}
