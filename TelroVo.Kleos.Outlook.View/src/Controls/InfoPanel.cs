/*
 * Shows a templated information panel whose Header and Description texts appear in two TextBlock
 * parts, and collapses each part when its text is empty. Visibility is set from two places: a
 * property-changed callback runs when a value changes, and OnApplyTemplate looks up the parts and
 * applies the current values. This lets the properties be set before or after the template exists.
 * Context and Status are only stored here, so any effect they have comes from the control's style
 * or template. The static constructor registers all four properties and points the default style
 * key at this type.
 */
using System.Windows;
using TelroVo.Kleos.Outlook.View.UserControls;
using Control = System.Windows.Controls.Control;
using TextBlock = System.Windows.Controls.TextBlock;

namespace TelroVo.Kleos.Outlook.View.Controls
{
	public class InfoPanel : Control
	{
		#region ===== Declaration =====
		//dependency properties declaration
		public static DependencyProperty ContextProperty;
		public static DependencyProperty StatusProperty;
		public static DependencyProperty HeaderProperty;
		public static DependencyProperty DescriptionProperty;

		//controls declaration
		private VectorImage iconPanel;
		/// <summary>
		/// Null until OnApplyTemplate finds the named part, so every method that touches these
		/// fields must check for null first.
		/// </summary>
		private TextBlock tbHeader;
		private TextBlock tbDescr;

		//controls of template and named part
		private const string PART_ICON = "PART_Icon";
		/// <summary>
		/// These strings must match the x:Name of elements in the control's template.
		/// </summary>
		private const string PART_HEADER = "PART_Header";
		private const string PART_DESCR = "PART_Descr";

		public InfoPanel()
		{
			// Aligns rendering to whole device pixels so that edges and text are not blurred
			// across pixel boundaries.
			this.SnapsToDevicePixels = true;
		}
		#endregion ===== Declaration =====

		#region ========== Dependency Properties ========== 
		public InfoPanelContextEnum Context
		{
			get { return (InfoPanelContextEnum)GetValue(ContextProperty); }
			set { SetValue(ContextProperty, value); }
		}

		public InfoPanelStateEnum Status
		{
			get { return (InfoPanelStateEnum)GetValue(StatusProperty); }
			set { SetValue(StatusProperty, value); }
		}

		public string Header
		{
			get { return (string)GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		private static void OnHeaderChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var infoPanel = (InfoPanel)obj;

			// Only non-null values reach the visibility logic, so assigning null leaves the header
			// part's visibility as it was.
			if (e.NewValue != null)
				infoPanel.ManageHeaderVisibility(e.NewValue.ToString());
		}

		private void ManageHeaderVisibility(string header)
		{
			// Before the template is applied the part does not exist. Returning here loses
			// nothing, because OnApplyTemplate calls this again with the current Header.
			if (tbHeader == null)
				return;

			// For example, "Saved" makes the part Visible and an empty string makes it Collapsed,
			// which also frees its layout space.
			tbHeader.Visibility = !string.IsNullOrEmpty(header) ? Visibility.Visible : Visibility.Collapsed;
		}

		public string Description
		{
			get { return (string)GetValue(DescriptionProperty); }
			set { SetValue(DescriptionProperty, value); }
		}

		private static void OnDescriptionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var infoPanel = (InfoPanel)obj;
			if (e.NewValue != null)
				infoPanel.ManageDescriptionVisibility(e.NewValue.ToString());
		}

		private void ManageDescriptionVisibility(string description)
		{
			if (tbDescr == null)
				return;

			tbDescr.Visibility = !string.IsNullOrEmpty(description) ? Visibility.Visible : Visibility.Collapsed;
		}
		#endregion ========== Dependency Properties ========== 

		#region ===== Constructor =====
		static InfoPanel()
		{
			ContextProperty = DependencyProperty.Register("Context", typeof(InfoPanelContextEnum), typeof(InfoPanel));
			StatusProperty = DependencyProperty.Register("Status", typeof(InfoPanelStateEnum), typeof(InfoPanel));
			// The callback fires only when the value actually changes. Leaving Header at its empty
			// default therefore never runs it, and OnApplyTemplate covers that case.
			HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(InfoPanel), new PropertyMetadata(string.Empty, OnHeaderChanged));
			DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(InfoPanel), new PropertyMetadata(string.Empty, OnDescriptionChanged));

			// Makes WPF look up the default style keyed by InfoPanel, which is where the template
			// and its PART_ elements come from.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Controls.InfoPanel), new FrameworkPropertyMetadata(typeof(Controls.InfoPanel)));
		}
		#endregion ===== Constructor =====

		#region ===== OnApplyTemplate =====
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			//re-wiring xaml template to part control
			iconPanel = (VectorImage)GetTemplateChild(PART_ICON);
			// GetTemplateChild returns null when no element has that name, and the cast throws if
			// the element is of another type.
			tbHeader = (TextBlock)GetTemplateChild(PART_HEADER);
			tbDescr = (TextBlock)GetTemplateChild(PART_DESCR);
			// Header and Description set before the parts existed, or left empty, take effect now.
			ManageHeaderVisibility(Header);
			ManageDescriptionVisibility(Description);
		}
		#endregion ===== OnApplyTemplate =====
	}
}
