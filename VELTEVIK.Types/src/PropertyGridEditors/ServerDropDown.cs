using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Types.PropertyGridEditors
{
	public class ServerDropDown : UITypeEditor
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
			System.Collections.Generic.List<ServerChoice> myDataSources =
				new System.Collections.Generic.List<ServerChoice>();

			// The edited instance must implement IVeltevikProvidesServerChoice, otherwise this cast
			// throws.
			IVeltevikProvidesServerChoice iface = (IVeltevikProvidesServerChoice)context.Instance;

			// The entry with an empty GUID stands for "no server".
			myDataSources.Add(new ServerChoice("", "<keiner>"));
			foreach(GarriVioInfo cb in iface.AvailableServers)
			{
				myDataSources.Add(new ServerChoice(cb.ServerGuid, cb.Name));
			}

			lb.DisplayMember = "Name";
			lb.ValueMember = "ServerGuid";
			lb.DataSource = myDataSources;

			// Without a BindingContext the DataSource is not bound while the list is shown in the
			// dropdown.
			lb.BindingContext = new BindingContext();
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
