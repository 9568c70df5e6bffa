using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Types.PropertyGridEditors
{
	/// <summary>
	/// UITypeEditor for setting the TargetConnection of a ProcessBase-Instance
	/// </summary>
	public class TargetConnectionDropDown : UITypeEditor
	{
		private IWindowsFormsEditorService _editorService;

		/// <summary>
		/// Gets the edit style.
		/// </summary>
		/// <param name="context">The context</param>
		/// <returns>a dropdown edit style</returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		/// <summary>
		/// Displays the DropDown-Control
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="value">The value.</param>
		/// <returns>The selection or the unchanged old value, if dropdown was canceled.</returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Get editor service.
			this._editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

			// create a listbox
			ListBox lb = new ListBox();
			lb.SelectionMode = SelectionMode.One;
			lb.SelectedValueChanged += new System.EventHandler(this.OnListBoxSelectedValueChanged);
			// Items are added directly rather than bound, so DisplayMember names the property
			// shown for each connection.
			lb.DisplayMember = "DisplayName";

			IVeltevikProvidesConnectionChoice iface = (IVeltevikProvidesConnectionChoice)context.Instance;

			// The placeholder connection with ID -1 stands for "no target connection".
			lb.Items.Add(new ConnectionBase() { Name = "<keine>", ID = -1 });

			foreach (ConnectionBase cb in iface.AvailableTargetConnections)
			{
				int index = lb.Items.Add(cb);
				// Preselects the current value. Setting SelectedIndex here fires the handler
				// before the dropdown opens, where CloseDropDown has no open dropdown to close.
				if (cb.Equals(value))
					lb.SelectedIndex = index;
			}

			_editorService.DropDownControl(lb);

			// Return the value in the listBox, if it isn't empty;
			// otherwise, just return the value as it was passed into this
			// method.
			if (lb.SelectedItem == null)
				return value;
			else
				return lb.SelectedItem;
		}

		private void OnListBoxSelectedValueChanged(object sender, System.EventArgs e)
		{
			_editorService.CloseDropDown();
		}

	}
}
