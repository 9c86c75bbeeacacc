/*
 * Keeps a set of side panels, each paired with a button, with at most one panel open at a time.
 * AddPanel appends a button to ButtonsCanvas, the panel to PanelsCanvas and an entry to closed, so
 * all three share one index and a button finds its panel by its own position. A left click runs
 * Execute, which toggles that panel after closing any other open one through ClickPanel;
 * OpenSelectPanel and CloseSelectPanel do the same from code. Hovering a button previews its
 * panel, and leaving it brings the open panel back.
 */
namespace Calmeno.Editor.Controls.Wpf.SidePanel
{
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;

	/// <summary>
	/// Логика взаимодействия для PanelSet.xaml
	/// </summary>
	public partial class PanelSet : UserControl
	{
		/// <summary>
		/// Registered without a default value, so it starts at the enum's default and the callback
		/// runs only when a different value is set.
		/// </summary>
		public static DependencyProperty PositionProperty = DependencyProperty.Register(
		 "Position",
		 typeof(PanelPosition),
         typeof(PanelSet),
		new PropertyMetadata(OnPositionChanged));

		public PanelPosition Position
		{
			get { return (PanelPosition)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}
		/// <summary>
		/// Right puts the buttons in grid column 1 and the panels in column 0, Left the reverse;
		/// any other value changes neither column.
		/// </summary>
		private static void OnPositionChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
            if ((PanelPosition)e.NewValue == PanelPosition.Right)
            {
                (depObj as PanelSet).ButtonsCanvas.SetValue(Grid.ColumnProperty, 1);
                (depObj as PanelSet).PanelsCanvas.SetValue(Grid.ColumnProperty, 0);
            }
            else if ((PanelPosition)e.NewValue == PanelPosition.Left)
            {
                (depObj as PanelSet).ButtonsCanvas.SetValue(Grid.ColumnProperty, 0);
                (depObj as PanelSet).PanelsCanvas.SetValue(Grid.ColumnProperty, 1);
            }
		}


        /// <summary>
        /// Defaults to 0.0, and the callback runs only on a change, so PanelsCanvas keeps its own
        /// width until WidthPanel is set to something else.
        /// </summary>
        public static DependencyProperty WidthPanelProperty = DependencyProperty.Register(
			 "WidthPanel",
			 typeof(double),
             typeof(PanelSet),
			 new PropertyMetadata(
				 0.0,
				 new PropertyChangedCallback(OnWidthPanelChanged)
				 )
			 );
		public double WidthPanel
		{
			get { return (double)GetValue(WidthPanelProperty); }
			set { SetValue(WidthPanelProperty, value); }
		}
		private static void OnWidthPanelChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
            (depObj as PanelSet).PanelsCanvas.Width = (double)e.NewValue;
		}

		#region Public Methods

		/// <summary>
		/// Holds one entry per added panel, true when closed; entry i describes
		/// ButtonsCanvas.Children[i] and PanelsCanvas.Children[i]. The code here keeps at most one
		/// entry false.
		/// </summary>
		List<bool> closed = new List<bool>();
		LinearGradientBrush _brushNormalState;
		LinearGradientBrush _brushDownState;

		public PanelSet()
		{
			// Required to initialize variables
			InitializeComponent();

			_brushNormalState = new LinearGradientBrush();
			_brushNormalState.StartPoint = new Point(0.0, 0.0);
			_brushNormalState.EndPoint = new Point(0.0, 1.0);
			_brushNormalState.GradientStops.Add(new GradientStop(Color.FromRgb(36, 53, 163), 1.0));
			_brushNormalState.GradientStops.Add(new GradientStop(Color.FromRgb(35, 40, 73), 0.0));

			_brushDownState = new LinearGradientBrush();
			_brushDownState.StartPoint = new Point(0.0, 0.0);
			_brushDownState.EndPoint = new Point(0.0, 1.0);
			// The pressed brush uses the same two colours as the normal one with their offsets
			// swapped, so the gradient flips while the button is held.
			_brushDownState.GradientStops.Add(new GradientStop(Color.FromRgb(36, 53, 163), 0.0));
			_brushDownState.GradientStops.Add(new GradientStop(Color.FromRgb(35, 40, 73), 1.0));
		}

		public void AddPanel(string name, UserControl panel, bool showButtonPanel)
		{
			PanelButton btn = new PanelButton();
			btn.TextBlockBtn.Text = name;
            btn.TextBlockBtn.Foreground = Brushes.White;
			btn.TextBlockBtn.Background = _brushNormalState;
			btn.MouseLeftButtonDown += new MouseButtonEventHandler(btn_MouseLeftButtonDown);
			btn.MouseLeftButtonUp += new MouseButtonEventHandler(btn_MouseLeftButtonUp);
			btn.MouseEnter += new MouseEventHandler(btn_MouseEnter);
			btn.MouseLeave += new MouseEventHandler(btn_MouseLeave);
			this.ButtonsCanvas.Children.Add(btn);
			panel.Visibility = System.Windows.Visibility.Hidden;
			this.PanelsCanvas.Children.Add(panel);
			// A new panel starts hidden and is recorded as closed, so the first click opens it.
			closed.Add(true);

			// This hides the whole button column, not just this button, and nothing here shows it
			// again.
			if (!showButtonPanel)
			{
				this.ButtonsCanvas.Visibility = Visibility.Hidden;
			}
		}
        /// <summary>
        /// Does nothing if panel is not in PanelsCanvas. The loop closes every open panel, this one
        /// included if it was already open, and then reopens it; unlike a click, it also greys the
        /// button border, which CloseSelectPanel turns back to white.
        /// </summary>
        public void OpenSelectPanel(System.Windows.Controls.UserControl panel)
        {
            foreach (UserControl child in PanelsCanvas.Children)
            {
                if (child == panel)
                {
                    int index = PanelsCanvas.Children.IndexOf(child);
                    PanelButton btn = (PanelButton)ButtonsCanvas.Children[index];

                    for (int i = 0; i < closed.Count; i++)
                    {
                        if (!closed[i])
                        {
                            // ClickPanel re-enters Execute on an open index, which takes its close
                            // branch and hides PanelsCanvas; it is shown again below.
                            this.ClickPanel(i);
                            closed[i] = true;
                        }
                    }
                    closed[index] = false;
                    child.Visibility = System.Windows.Visibility.Visible;
                    PanelsCanvas.Visibility = Visibility.Visible;
                    btn.TextBlockBorder.Fill = new SolidColorBrush(Colors.DarkGray);
                }
            }
        }
        public void CloseSelectPanel(System.Windows.Controls.UserControl panel)
        {
            foreach (UserControl child in PanelsCanvas.Children)
            {
                if (child == panel)
                {
                    int index = PanelsCanvas.Children.IndexOf(child);
                    PanelButton btn = (PanelButton)ButtonsCanvas.Children[index];

                    closed[index] = true;
                    child.Visibility = System.Windows.Visibility.Hidden;
                    PanelsCanvas.Visibility = Visibility.Hidden;
                    child.SetValue(Panel.ZIndexProperty, 0);
                    btn.TextBlockBorder.Fill = new SolidColorBrush(Colors.White);
                }
            }
        }

		/// <summary>
		/// Hides the hovered panel even if it is the open one, then re-shows the panel closed marks
		/// as open; with panel 2 open and button 0 left, panel 0 hides and panel 2 shows.
		/// </summary>
		void btn_MouseLeave(object sender, MouseEventArgs e)
		{
			int index = this.ButtonsCanvas.Children.IndexOf((UIElement)sender);
			if (index < 0)
			{
				return;
			}
			UserControl panel = (UserControl)this.PanelsCanvas.Children[index];
			panel.Visibility = System.Windows.Visibility.Hidden;
			// The open panel, hidden while another button was hovered, shows again.
			for (int i = 0; i < closed.Count; i++)
			{
				if (!closed[i])
					((UIElement)this.PanelsCanvas.Children[i]).Visibility = System.Windows.Visibility.Visible;
			}
		}

		/// <summary>
		/// Hides every panel and shows only the hovered one without touching closed, so
		/// btn_MouseLeave can restore the open panel. The preview renders only while PanelsCanvas
		/// itself is visible.
		/// </summary>
		void btn_MouseEnter(object sender, MouseEventArgs e)
		{
			int index = this.ButtonsCanvas.Children.IndexOf((UIElement)sender);
			if (index < 0)
			{
				return;
			}
			foreach (UserControl panel in this.PanelsCanvas.Children)
			{
				panel.Visibility = System.Windows.Visibility.Hidden;
			}
			UserControl hoveredPanel = (UserControl)this.PanelsCanvas.Children[index];
			hoveredPanel.Visibility = System.Windows.Visibility.Visible;
		}

		/// <summary>
		/// The toggle happens on press; release only restores the normal brush.
		/// </summary>
		void btn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			((PanelButton)sender).TextBlockBtn.Background = _brushDownState;
			Execute(sender);
		}
		void btn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			((PanelButton)sender).TextBlockBtn.Background = _brushNormalState;
		}
		/// <summary>
		/// A negative index means sender is not in ButtonsCanvas, for example after Clear, and
		/// nothing happens. Opening first closes the open panel; closing hides PanelsCanvas as a
		/// whole.
		/// </summary>
		void Execute(object sender)
		{
			int index = this.ButtonsCanvas.Children.IndexOf((UIElement)sender);
			if (index < 0)
			{
				return;
			}
			UserControl panel = (UserControl)this.PanelsCanvas.Children[index];
			if (closed[index])
			{
				for (int i = 0; i < closed.Count; i++)
				{
					if (!closed[i])
					{
						this.ClickPanel(i);
						closed[i] = true;
					}
				}
				closed[index] = false;
				panel.Visibility = System.Windows.Visibility.Visible;
				PanelsCanvas.Visibility = Visibility.Visible;
			}
			else
			{
				closed[index] = true;
				panel.Visibility = System.Windows.Visibility.Hidden;
                PanelsCanvas.Visibility = Visibility.Hidden;
				panel.SetValue(Panel.ZIndexProperty, 0);
			}
		}
		public void ClickPanel(int index)
		{
			this.Execute(this.ButtonsCanvas.Children[index]);
		}
		/// <summary>
		/// The cast requires every panel to be a PanelContent; any other UserControl at i throws.
		/// </summary>
		public Grid this[int i]
		{
			get
			{
				return ((PanelContent)this.PanelsCanvas.Children[i]).ContentPanelGrid;
			}
		}
		public int Count
		{
			get
			{
				return this.closed.Count;
			}
		}
		/// <summary>
		/// Clears the three parallel lists together so their indexes stay aligned.
		/// </summary>
		public void Clear()
		{
			this.closed.Clear();
			this.ButtonsCanvas.Children.Clear();
			this.PanelsCanvas.Children.Clear();

		}
		#endregion
	}
}
