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
	/// UItypeeditor for displaying a dropdown-list with proces-choices
	/// </summary>
	public class ProcessDropDown : UITypeEditor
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

			// Null filters mean no restriction; an empty list excludes every process.
			List<int> sourceFilter = null;
			List<int> targetFilter = null;

			// If object is Event, display only processes that occur in the same connection as the event.
			if (VeltevikUtils.IsTypeOrSubclassOf(context.Instance, typeof(EventBase)))
			{
				EventBase eventObj = (EventBase)context.Instance;
				// For an event, a candidate's source must equal the event's source and its target
				// the event's target.
				sourceFilter = new List<int>();
				targetFilter = new List<int>();
				if (eventObj.SourceConnectionId != null)
					sourceFilter.Add((int)eventObj.SourceConnectionId);

				if (eventObj.TargetConnectionId != null)
					targetFilter.Add((int)eventObj.TargetConnectionId);
			}
			// If object is Process, display only choices that fit with the source and target connection.
			else if (VeltevikUtils.IsTypeOrSubclassOf(context.Instance, typeof(ProcessBase)))
			{
				// For a process, both ends of a candidate must lie in the set of this process's
				// source and target connections. With neither connection set, both lists stay
				// empty and only the "no process" entry remains.
				ProcessBase processObj = (ProcessBase)context.Instance;
				sourceFilter = new List<int>();
				targetFilter = new List<int>();
				if (processObj.SourceConnectionId != null)
				{
					sourceFilter.Add((int)processObj.SourceConnectionId);
					targetFilter.Add((int)processObj.SourceConnectionId);
				}
				if (processObj.TargetConnectionId != null)
				{
					sourceFilter.Add((int)processObj.TargetConnectionId);
					targetFilter.Add((int)processObj.TargetConnectionId);
				}
			}

			// create a listbox
			ListBox lb = new ListBox();
			lb.SelectionMode = SelectionMode.One;
			lb.SelectedValueChanged += new System.EventHandler(this.OnListBoxSelectedValueChanged);


			// Create datasource
			List<ProcessChoice> myDataSources = new List<ProcessChoice>();

			// The edited instance must implement IVeltevikProvidesProcessChoice, otherwise this cast
			// throws.
			IVeltevikProvidesProcessChoice iface = (IVeltevikProvidesProcessChoice)context.Instance;

			// The entry with ID -1 stands for "no process" and is always offered.
			myDataSources.Add(new ProcessChoice(-1, "<keiner>"));
			foreach (ProcessBase pb in iface.AvailableProcesses)
			{
				// A candidate without a source connection fails any active source filter.
				if (sourceFilter != null && !(pb.SourceConnectionId != null && sourceFilter.Contains((int)pb.SourceConnectionId)))
					continue;
				if (targetFilter != null && !(pb.TargetConnectionId != null && targetFilter.Contains((int)pb.TargetConnectionId)))
					continue;

				myDataSources.Add(new ProcessChoice(pb.ID, pb.ToString()));
			}

			lb.DisplayMember = "Name";
			lb.ValueMember = "ID";
			lb.DataSource = myDataSources;
			lb.BindingContext = new BindingContext();
			lb.SelectedIndex = -1;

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
