/*
 * Shows a property-grid drop-down of column names taken from the query of the edited object's
 * drill service, and returns the picked name. The list is bound to plain strings, so the result is
 * a string, not a choice object; a selection change closes the drop-down.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Types.PropertyGridEditors
{
	public class VeltevikQuerySchemaColumnDropDown : UITypeEditor
	{
		private IWindowsFormsEditorService _editorService;

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			// Get editor service.
			this._editorService = (IWindowsFormsEditorService)provider.GetService(typeof
				(IWindowsFormsEditorService));

			// create a listbox
			ListBox lb = new ListBox();
			lb.SelectionMode = SelectionMode.One;
			lb.SelectedValueChanged += new System.EventHandler(this.OnListBoxSelectedValueChanged);

			// Create datasource
			List<string> myColumns = new List<string>();

			// The edited instance must implement IVeltevikProvidesDataServiceChoice, otherwise
			// this cast throws.
			IVeltevikProvidesDataServiceChoice iface = (IVeltevikProvidesDataServiceChoice)context.Instance;
			foreach (DataServiceBase ds in iface.AvailableDataServices)
			{
				// Only the service whose ID equals the drill service's ID supplies columns; a null
				// drill service or no match leaves the list empty.
				if (iface.DrillService != null && ds.ID == iface.DrillService.ID)
				{
					if (ds.Query == null || ds.Query.Columns == null)
						break;
					ds.Query.Columns.ForEach(c => myColumns.Add(c.Name));
					break;
				}
			}

			lb.DataSource = myColumns;
			lb.BindingContext = new BindingContext();
			// With no preselection, closing without a pick leaves SelectedItem null, so the old
			// value is returned.
			lb.SelectedIndex = -1;
			this._editorService.DropDownControl(lb);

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
			this._editorService.CloseDropDown();
		}
	}
}
