#pragma warning disable 1591

namespace Calmeno.Editor.Controls.ActiveObjectPropertyBoard {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    
    
    /// <summary>
    /// ActiveObjectPropertyPopup
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class ActiveObjectPropertyPopup : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 119 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBlock TextBlockTypePopup;
        
        #line default
        #line hidden
        
        
        #line 120 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.ComboBox ComboBoxPopupMouseBehaviour;
        
        #line default
        #line hidden
        
        
        #line 123 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.Grid PropertyPopup;
        
        #line default
        #line hidden
        
        
        #line 124 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBlock TextBlockIsLink;
        
        #line default
        #line hidden
        
        
        #line 126 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.ComboBox ComboBoxTypeLink;
        
        #line default
        #line hidden
        
        
        #line 129 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBlock TextBlockServices;
        
        #line default
        #line hidden
        
        
        #line 130 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal Calmeno.Editor.Controls.Service.SimpleServiceList ServiceControlList;
        
        #line default
        #line hidden
        
        
        #line 137 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBlock TextBlockContent;
        
        #line default
        #line hidden
        
        
        #line 138 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.Button ButtonEditPopupContent;
        
        #line default
        #line hidden
        
        
        #line 147 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBox TextBoxPopupContent;
        
        #line default
        #line hidden
        
        
        #line 148 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBox TextBoxContent;
        
        #line default
        #line hidden
        
        
        #line 154 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBlock TextBlockVisualTypePopup;
        
        #line default
        #line hidden
        
        
        #line 155 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.ComboBox ComboBoxTypePopup;
        
        #line default
        #line hidden
        
        
        #line 158 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBlock TextBlockLeftTopPopup;
        
        #line default
        #line hidden
        
        
        #line 171 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.Button btnSetPosition;
        
        #line default
        #line hidden
        
        
        #line 190 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.StackPanel StackPanelLeftTopPopup;
        
        #line default
        #line hidden
        
        
        #line 191 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal NumericTextBox TextBoxLeftTopPopupX;
        
        #line default
        #line hidden
        
        
        #line 195 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal NumericTextBox TextBoxLeftTopPopupY;
        
        #line default
        #line hidden
        
        
        #line 200 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBlock TextBlockWidthHeightPopup;
        
        #line default
        #line hidden
        
        
        #line 201 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal NumericTextBox TextBoxPopupWidth;
        
        #line default
        #line hidden
        
        
        #line 204 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal NumericTextBox TextBoxPopupHeight;
        
        #line default
        #line hidden
        
        
        #line 207 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.ComboBox ComboBoxPopupSizType;
        
        #line default
        #line hidden
        
        
        #line 213 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBlock TextBlockStartPoint;
        
        #line default
        #line hidden
        
        
        #line 215 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.StackPanel StackPanelStartPoint;
        
        #line default
        #line hidden
        
        
        #line 216 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBox TextBoxStartPointX;
        
        #line default
        #line hidden
        
        
        #line 217 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBox TextBoxStartPointY;
        
        #line default
        #line hidden
        
        
        #line 221 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBlock TextBlockColor;
        
        #line default
        #line hidden
        
        
        #line 222 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.StackPanel StackPanelColor;
        
        #line default
        #line hidden
        
        
        #line 223 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal ColorPickerControl ColorPiker;
        
        #line default
        #line hidden
        
        
        #line 228 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.TextBlock TextBlockCloseButtom;
        
        #line default
        #line hidden
        
        
        #line 230 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
        internal System.Windows.Controls.CheckBox CheckBoxCloseButtom;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Calmeno.Editor.Controls;component/activeobjectpropertyboard/activeobjectpropertypopup.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.TextBlockTypePopup = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 2:
            this.ComboBoxPopupMouseBehaviour = ((System.Windows.Controls.ComboBox)(target));
            
            #line 120 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
            this.ComboBoxPopupMouseBehaviour.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBoxPopupMouseBehaviour_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 3:
            this.PropertyPopup = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.TextBlockIsLink = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.ComboBoxTypeLink = ((System.Windows.Controls.ComboBox)(target));
            
            #line 126 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
            this.ComboBoxTypeLink.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBoxTypeLinkSelectionChanged);
            
            #line default
            #line hidden
            return;
            case 6:
            this.TextBlockServices = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 7:
            this.ServiceControlList = ((Calmeno.Editor.Controls.Service.SimpleServiceList)(target));
            return;
            case 8:
            this.TextBlockContent = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 9:
            this.ButtonEditPopupContent = ((System.Windows.Controls.Button)(target));
            
            #line 138 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
            this.ButtonEditPopupContent.Click += new System.Windows.RoutedEventHandler(this.ButtonEditPopupContent_Click);
            
            #line default
            #line hidden
            return;
            case 10:
            this.TextBoxPopupContent = ((System.Windows.Controls.TextBox)(target));
            return;
            case 11:
            this.TextBoxContent = ((System.Windows.Controls.TextBox)(target));
            return;
            case 12:
            this.TextBlockVisualTypePopup = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 13:
            this.ComboBoxTypePopup = ((System.Windows.Controls.ComboBox)(target));
            
            #line 155 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
            this.ComboBoxTypePopup.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBoxTypePopup_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 14:
            this.TextBlockLeftTopPopup = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 15:
            this.btnSetPosition = ((System.Windows.Controls.Button)(target));
            
            #line 171 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
            this.btnSetPosition.Click += new System.Windows.RoutedEventHandler(this.BtnSetPositionClick);
            
            #line default
            #line hidden
            return;
            case 16:
            this.StackPanelLeftTopPopup = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 17:
            this.TextBoxLeftTopPopupX = ((NumericTextBox)(target));
            return;
            case 18:
            this.TextBoxLeftTopPopupY = ((NumericTextBox)(target));
            return;
            case 19:
            this.TextBlockWidthHeightPopup = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 20:
            this.TextBoxPopupWidth = ((NumericTextBox)(target));
            return;
            case 21:
            this.TextBoxPopupHeight = ((NumericTextBox)(target));
            return;
            case 22:
            this.ComboBoxPopupSizType = ((System.Windows.Controls.ComboBox)(target));
            
            #line 207 "..\..\..\ActiveObjectPropertyBoard\ActiveObjectPropertyPopup.xaml"
            this.ComboBoxPopupSizType.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBoxPopupSizeTypeSelectionChanged);
            
            #line default
            #line hidden
            return;
            case 23:
            this.TextBlockStartPoint = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 24:
            this.StackPanelStartPoint = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 25:
            this.TextBoxStartPointX = ((System.Windows.Controls.TextBox)(target));
            return;
            case 26:
            this.TextBoxStartPointY = ((System.Windows.Controls.TextBox)(target));
            return;
            case 27:
            this.TextBlockColor = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 28:
            this.StackPanelColor = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 29:
            this.ColorPiker = ((ColorPickerControl)(target));
            return;
            case 30:
            this.TextBlockCloseButtom = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 31:
            this.CheckBoxCloseButtom = ((System.Windows.Controls.CheckBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
