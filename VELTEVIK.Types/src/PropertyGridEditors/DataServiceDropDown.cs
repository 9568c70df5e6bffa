using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Types.PropertyGridEditors
{
	/// <summary>
	/// UITypeEditor used for choosing a DataService for Connections
	/// </summary>
	public class DataServiceDropDown : UITypeEditor
	{
		private IWindowsFormsEditorService _editorService;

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
            // Zero means no process filter; every available data service is listed.
            int processFilterId = 0;

			_editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            // A query schema column narrows the list to the data services of its own process.
            if (VeltevikUtils.IsTypeOrSubclassOf(context.Instance, typeof(VeltevikQuerySchemaColumn)))
            {
                VeltevikQuerySchemaColumn sqsc = (VeltevikQuerySchemaColumn)context.Instance;
                if (sqsc.ProcessId != null)
                    processFilterId = (int)sqsc.ProcessId;
            }

			ListBox listBox = new ListBox();
			listBox.SelectionMode = SelectionMode.One;
			listBox.SelectedValueChanged += new EventHandler(OnListBoxSelectedValueChanged);

            // Create datasource
            List<DataServiceChoice> myDataSources = new List<DataServiceChoice>();

            // The edited instance must implement IVeltevikProvidesDataServiceChoice, otherwise this
            // cast throws.
            IVeltevikProvidesDataServiceChoice iface = (IVeltevikProvidesDataServiceChoice)context.Instance;

            // The entry with ID -1 stands for "no data service" and is always offered first.
            myDataSources.Add(new DataServiceChoice(-1, "<keiner>"));
            foreach (DataServiceBase ds in iface.AvailableDataServices)
            {
                // With a filter set, services without a process are left out.
                if (processFilterId <= 0 || (ds.Process != null && ds.Process.ID == processFilterId))
                    myDataSources.Add(new DataServiceChoice(ds.ID, ds.ToString()));
            }

			listBox.DisplayMember = "Name";
			listBox.ValueMember = "ID";
            listBox.DataSource = myDataSources;
			// A fresh BindingContext makes the DataSource bind before the dropdown is shown.
			listBox.BindingContext = new BindingContext();
			listBox.SelectedIndex = -1;
			_editorService.DropDownControl(listBox);

			// Closing the dropdown without choosing leaves SelectedItem null, so the old value is
			// kept.
			if (listBox.SelectedItem == null)
				return value; // if no item is selected, return the unchanged value

			// Returns the DataServiceChoice itself, not its ID.
			return listBox.SelectedItem;
		}

        /// <summary>
        /// Closes the dropdown on the first selection change, so one click commits the choice.
        /// </summary>
        private void OnListBoxSelectedValueChanged(object sender, EventArgs e)
        {
            _editorService.CloseDropDown();
        }

	}
}
