/*
 * Edits a parsing operation that turns source columns into new, typed output columns. LoadStep
 * binds the input combo box to InputColumns and rebuilds the list view from the operation's
 * ParsingList; each row holds source name (also in Tag), type keyword, format and new column name,
 * in that sub-item order. The add and remove handlers change only the list view and raise
 * OnChanges(true). SaveStep checks the inputs, rebuilds the operation's lists from the rows and
 * raises OnChanges(false). The Loading flag keeps LoadStep's own edits from counting as user
 * changes.
 */
namespace VELTEVIK.DataConversion.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;

	using VELTEVIK.Types;
	using VELTEVIK.Types.DataConversion;
	using VELTEVIK.DataConversion.Operations;

	/// <summary>
	/// Control for editing a parsing operation.
	/// </summary>
	public partial class ParsingControl : OperationControl
	{
		/// <summary> Constructor. </summary>
		public ParsingControl() 
		{
			InitializeComponent();

			// Index 0 maps to the "datetime" keyword in the add handlers, and setting it raises
			// cb_datatype_SelectedIndexChanged, which leaves tb_format enabled.
			cb_datatype.SelectedIndex = 0;
		}

		/// <summary>
		/// Operation.
		/// </summary>
		public ParsingOperation ThisOperation
		{
			// The cast assumes Operation holds a ParsingOperation; any other type throws
			// InvalidCastException.
			get { return (ParsingOperation) Operation; }
			set	{ Operation = value; }
		}

		/// <summary> Initial step for control. </summary>
		public override void LoadStep()
		{
			try
			{
				// Loading stays true while the controls are filled so tb_name_TextChanged does not
				// report a change; the catch block resets it as well.
				Loading = true;

				if (InputColumns != null)
				{
					// Unbinding first lets DisplayMember and ValueMember be set before rebinding,
					// so SelectedValue yields the column Name that the handlers compare with row
					// tags.
					cb_inputs.DataSource = null;
					cb_inputs.DisplayMember = "Name";
					cb_inputs.ValueMember = "Name";

					// Assignment our local list
					cb_inputs.DataSource = InputColumns;
				}

				if (Operation != null)
				{
					tb_name.Text = Operation.Name;
			
					if (Operation.TargetColumns != null)
					{			
						selectedColumnList.Items.Clear();
					
						// Rows are rebuilt in NewOutputColumns order; each output column is
						// matched to its ParsingSet by NewName, and a column with no match gets no
						// row.
						foreach (VeltevikSchemaColumn NewColumn in Operation.NewOutputColumns)
						{
							ParsingOperation.ParsingSet Parsing = ThisOperation.ParsingList
								.Find(delegate (ParsingOperation.ParsingSet item) {return item.NewName == NewColumn.Name;} );

							if (Parsing != null)
							{							   				
								ListViewItem lvi = new ListViewItem(Parsing.Name);
								lvi.Tag = Parsing.Name;

								if (InputColumns == null || InputColumns.FindIndex(delegate (VeltevikSchemaColumn item) 
									{return item.Equals(Parsing.Name);} ) == -1)
								{
									lvi.ForeColor = Color.Red;
								}

								// Sub-items 1 to 3 are type keyword, format and new name; SaveStep
								// reads them back by these indexes.
								lvi.SubItems.Add(Parsing.ParsingType);
								lvi.SubItems.Add(Parsing.ParsingFormat);
								lvi.SubItems.Add(Parsing.NewName);

								selectedColumnList.Items.Add(lvi);
							}
						}
					}
				}
			
				Loading = false;
			}
			catch (Exception e) { Loading = false; OnError(e); } 
		}

		/// <summary> A step for save data in control. </summary>
		public override void SaveStep()
		{
			try
			{
				// Both checks run before deciding, so a missing name and an empty list each show
				// their own message.
				bool Save = true;

				if (tb_name.Text.Trim() == "")
				{
					Save = false;		
					MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingName"),
						GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
				}
			
				if (selectedColumnList.Items.Count == 0)
				{
					Save = false;		
					MessageBox.Show(GlobalLocalizedStrings.Localize("ERR_MissingColumns"),
						GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
				}

				if (Save)
				{
					ThisOperation.Name = tb_name.Text.Trim();
					// The three lists are replaced rather than appended to, so the saved operation
					// holds only the current rows, and each matched row adds one entry to each
					// list.
					ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
					ThisOperation.ParsingList = new List<ParsingOperation.ParsingSet>();
					ThisOperation.NewOutputColumns = new List<VeltevikSchemaColumn>();

					foreach (ListViewItem lvi in selectedColumnList.Items)
					{
						// A row whose Tag names no current input column is left out of the saved
						// operation without a message.
						VeltevikSchemaColumn s = InputColumns.Find(delegate (VeltevikSchemaColumn item) {return item.Name == lvi.Tag.ToString();});

						if (s != null)
						{
							// Here only Name, ColumnType and, for bool, MaxLength are set on the
							// copy; a keyword outside the five cases, such as the empty string
							// stored for an unknown index, keeps the copy's type.
							VeltevikSchemaColumn newCol = s.Copy();
							newCol.Name = lvi.SubItems[3].Text;
							
							switch(lvi.SubItems[1].Text)
							{
								case "datetime":
								{
									newCol.ColumnType = ColumnTypes.Date;
									break;
								}
								case "double":
								{ 
									newCol.ColumnType = ColumnTypes.Numeric; 
									break;
								}
								case "int":
								{
									newCol.ColumnType = ColumnTypes.Integer;
									break;
								}
								case "bool":
								{
									newCol.ColumnType = ColumnTypes.Boolean;
									newCol.MaxLength = 2;
									break;
								}
								case "string":
								{ 
									newCol.ColumnType = ColumnTypes.String;
									break;
								}
							}
						
							ThisOperation.NewOutputColumns.Add(newCol);
							ThisOperation.TargetColumns.Add(s);
							
							// ParsingSet takes source name, new name, type keyword, format: not
							// the row's sub-item order.
							ThisOperation.ParsingList.Add
							(
								new ParsingOperation.ParsingSet(lvi.Tag.ToString(), lvi.SubItems[3].Text,
								lvi.SubItems[1].Text, lvi.SubItems[2].Text)
							);
						}	
					}

					// Reached only when validation passes; a refused save leaves the
					// pending-change state as it was.
					OnChanges(false);
				}
			}
			catch (Exception e) { OnError(e); }
		}

		/// <summary> Name changed event. </summary>
		private void tb_name_TextChanged(object sender, System.EventArgs e)
		{
			if (!Loading)
				OnChanges(true);
		}	

		/// <summary> Combox input SelectedIndexChanged. </summary>
		private void cb_inputs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// With no selection the button state is left untouched; otherwise the button is
				// enabled only if the selected input is not already a row.
				if (cb_inputs.SelectedIndex != -1)
				{					
					addColumn.Enabled = true;

					// Verify if this column is already in the select column list.
					foreach (ListViewItem lvi in selectedColumnList.Items)
						if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
						{
							addColumn.Enabled = false;
							break;
						}
				}
			}
			catch (Exception exc) { OnError(exc); }
		}

		/// <summary> Selected Column ItemSelectionChanged. </summary>
		private void selectedColumnList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (selectedColumnList.SelectedIndices.Count > 0)
				removeColumn.Enabled = true;
			else
				removeColumn.Enabled = false;
		}	

		/// <summary> Inserts a selected new column. </summary>
		private void addColumn_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Nothing happens without a selected input and a non-empty new column name; the
				// duplicate check is repeated because the button state may be stale.
				if ((cb_inputs.SelectedIndex != -1) && (!String.IsNullOrEmpty(tb_newcolumn.Text)))
				{							
					bool bFound = false;

					// Verify if this column is already in the select column list.
					foreach (ListViewItem lvi in selectedColumnList.Items)
						if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
						{
							bFound = true;
							break;
						}

					if (!bFound)
					{
						// SelectedIndex indexes InputColumns directly, which holds because
						// cb_inputs is bound to that list.
						ListViewItem item = new ListViewItem(InputColumns[cb_inputs.SelectedIndex].Name);
						item.Tag = InputColumns[cb_inputs.SelectedIndex].Name; 

						// Index 0 to 4 maps to datetime, double, int, bool, string; these strings
						// must match the cases in SaveStep's switch.
						if (cb_datatype.SelectedIndex == 0)
							item.SubItems.Add("datetime");
						else if (cb_datatype.SelectedIndex == 1)
							item.SubItems.Add("double");
						else if (cb_datatype.SelectedIndex == 2)
							item.SubItems.Add("int");
						else if (cb_datatype.SelectedIndex == 3)
							item.SubItems.Add("bool");
						else if (cb_datatype.SelectedIndex == 4)
							item.SubItems.Add("string");
						else
							item.SubItems.Add("");
					
						item.SubItems.Add(tb_format.Text);
						item.SubItems.Add(tb_newcolumn.Text);
                    
						selectedColumnList.Items.Add(item);

						OnChanges(true);

						addColumn.Enabled = false;
					}
				}
			}
			catch (Exception exc) { OnError(exc); }
		}

		/// <summary> Inserts all columns from input list. </summary>
		private void addAllColumns_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Every added row gets the same type, format and new name; with inputs A and B and
				// new name X, both rows get X as new name.
				if (!String.IsNullOrEmpty(tb_newcolumn.Text))
				{
					// Verify each column from input list.
					for (int i = 0 ; i < cb_inputs.Items.Count; i++)
					{ 
						// Check if this is already in the select column list.
						bool bFound = false;
						foreach (ListViewItem lvi in selectedColumnList.Items)
							if (lvi.Tag.ToString() == InputColumns[i].Name)
							{
								bFound = true;
								break;
							}

						if (!bFound)
						{
							ListViewItem item = new ListViewItem(InputColumns[i].Name);
							item.Tag = InputColumns[i].Name; 

							if (cb_datatype.SelectedIndex == 0)
								item.SubItems.Add("datetime");
							else if (cb_datatype.SelectedIndex == 1)
								item.SubItems.Add("double");
							else if (cb_datatype.SelectedIndex == 2)
								item.SubItems.Add("int");
							else if (cb_datatype.SelectedIndex == 3)
								item.SubItems.Add("bool");
							else if (cb_datatype.SelectedIndex == 4)
								item.SubItems.Add("string");
							else
								item.SubItems.Add("");
					
							item.SubItems.Add(tb_format.Text);
							item.SubItems.Add(tb_newcolumn.Text);

							selectedColumnList.Items.Add(item);

							// Raised once per added row, so adding three columns notifies three
							// times.
							OnChanges(true);
						}
					}
				}
			}
			catch (Exception exc) { OnError(exc); }
		}

		/// <summary> Removes a selected column. </summary>
		private void removeColumn_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (selectedColumnList.SelectedIndices.Count != 0)
				{
					// We are working backwards since the collection is adjusting too
					for (int i = selectedColumnList.Items.Count - 1; i >= 0 ; i--)
					{
						foreach (int j in selectedColumnList.SelectedIndices)
						{
							if (j == i)
							{
								selectedColumnList.Items.RemoveAt(i);
								OnChanges(true);
							}
						}
					}

					// The removed row may have been the selected input, so the add button is
					// re-evaluated as in cb_inputs_SelectedIndexChanged.
					if (cb_inputs.SelectedIndex != -1)
					{
						addColumn.Enabled = true;

						// Verify if this column is already in the select column list.
						foreach (ListViewItem lvi in selectedColumnList.Items)
							if (lvi.Tag.ToString() == cb_inputs.SelectedValue.ToString())
							{
								addColumn.Enabled = false;
								break;
							}
					}
				}
			}
			catch (Exception exc) { OnError(exc); }
		}
	
		/// <summary> Removes all columns. </summary>
		private void removeAllColumns_Click(object sender, System.EventArgs e)
		{
			try
			{
				selectedColumnList.Items.Clear();

				OnChanges(true);

				// No duplicate check is needed here because the list is now empty.
				if (cb_inputs.SelectedIndex != -1)
					addColumn.Enabled = true;
			}
			catch (Exception exc) { OnError(exc); }
		}

		/// <summary> DataType SelectedIndexChanged. </summary>
		private void cb_datatype_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
			// Indexes 3 and 4 (bool and string) take no format, so the box is disabled; its text
			// is still copied into new rows.
			if ((cb_datatype.SelectedIndex == 3) || (cb_datatype.SelectedIndex == 4))
				tb_format.Enabled = false;
			else
				tb_format.Enabled = true;
		}
	}
}
