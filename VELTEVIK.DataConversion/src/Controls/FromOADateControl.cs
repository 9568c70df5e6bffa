/*
 * Edits the operation's name and its list of target columns. LoadStep binds InputColumns to the
 * combo box, shows the name, and lists the target columns, colouring red any that no longer match
 * an input column. The add and remove buttons change only the list view; each item's Tag holds the
 * column name, and every duplicate check compares against it. SaveStep validates, then rebuilds
 * TargetColumns by looking each tagged name up in InputColumns. The Loading flag keeps the name
 * box from reporting changes while LoadStep fills it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;


namespace VELTEVIK.DataConversion.Controls
{
  public partial class FromOADateControl : OperationControl
  {
    public FromOADateControl()
    {
      InitializeComponent();
    }

    #region public properties...
    /// <summary>
    /// The cast throws InvalidCastException if Operation holds a different operation type.
    /// </summary>
    public Operations.FromOADateOperation ThisOperation
    {
      get { return (Operations.FromOADateOperation)Operation; }
      set { Operation = value; }
    }
    #endregion//properties

    #region Public Methods...
    public override void LoadStep()
    {
      try
      {
        // Setting tb_name.Text below fires tb_name_TextChanged, which reports a change only when
        // Loading is false.
        Loading = true;

        //read in all the input coumns
        if (InputColumns != null)
        {
          // Clearing DataSource first makes the combo rebind, even when InputColumns is the same
          // list instance as before.
          cb_inputs.DataSource = null;
          cb_inputs.DisplayMember = "Name";
          cb_inputs.ValueMember = "Name";
          cb_inputs.DataSource = InputColumns;
        }

        if (Operation != null)
        {
          tb_name.Text = Operation.Name;

          //display the selected columns
          if (Operation.TargetColumns != null)
          {
            selectedColumnList.Items.Clear();

            foreach (VeltevikSchemaColumn TargetColumn in Operation.TargetColumns)
            {
              ListViewItem lvi = new ListViewItem(TargetColumn.Name);
              lvi.Tag = TargetColumn.Name;

              //the column is no longer an input column
              if (InputColumns == null || InputColumns.FindIndex(item => item.Equals(TargetColumn)) == -1)
                lvi.ForeColor = Color.Red;

              selectedColumnList.Items.Add(lvi);
            }
          }
        }

        Loading = false;

      }
      catch (Exception Ex)
      {
        // Reset here too, so a failed load does not leave the name box unable to report changes.
        Loading = false;
        OnError(Ex);
      }
    }

    public override void SaveStep()
    {
      try
      {
        // Both checks run, so the user may see two message boxes; nothing is saved if either
        // fails.
        bool CanSave = true;

        if (tb_name.Text.Trim() == "")
        {
          CanSave = false;
          MessageBox.Show(VELTEVIK.Types.GlobalLocalizedStrings.Localize("ERR_MissingName"), VELTEVIK.Types.GlobalLocalizedStrings.Localize("Error"),MessageBoxButtons.OK);
        }
        if (selectedColumnList.Items.Count == 0)
        {
          CanSave = false;
          MessageBox.Show(VELTEVIK.Types.GlobalLocalizedStrings.Localize("ERR_MissingColumns"), VELTEVIK.Types.GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK);
        }

        if (CanSave)
        {
          ThisOperation.Name = tb_name.Text.Trim();

          //setup output columns
          ThisOperation.TargetColumns = new List<VeltevikSchemaColumn>();
          foreach (ListViewItem lvi in selectedColumnList.Items)
          {
            //get the column type from the orginal input
            VeltevikSchemaColumn InputColumn = InputColumns.Find(item => (item.Name == lvi.Tag.ToString()));

            if (InputColumn != null)
              ThisOperation.TargetColumns.Add(InputColumn);
          }

          // Edits pass true here, while a finished save passes false.
          OnChanges(false);
        }
      }
      catch (Exception Ex)
      {
        OnError(Ex);
      }
    }
    #endregion
    #region Control Event Handlers...
    private void cb_inputs_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        // Add stays enabled only if the chosen input is not already listed; with no selection, the
        // button state is left unchanged.
        if (cb_inputs.SelectedIndex != -1)
        {
          addColumn.Enabled = true;
          foreach (object item in selectedColumnList.Items)
          {
            if (((ListViewItem)item).Tag.ToString() == (cb_inputs.SelectedValue).ToString())
            {
              addColumn.Enabled = false;
              break;
            }
          }
        }
      }
      catch (Exception Ex)
      {
        OnError(Ex);
      }
    }
    private void selectedColumnList_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (selectedColumnList.SelectedIndices.Count > 0)
        removeColumn.Enabled = true;
      else
        removeColumn.Enabled = false;
    }
    private void addColumn_Click(object sender, EventArgs e)
    {
      try
      {
        if (cb_inputs.SelectedIndex != -1)
        {
          bool Exists = false;
          foreach (object item in selectedColumnList.Items)
          {
            if (((ListViewItem)item).Tag.ToString() == (cb_inputs.SelectedValue).ToString())
            {
              Exists = true;
              break;
            }
          }

          if (!Exists)
          {
            // Indexes InputColumns by the combo position, which relies on the combo being bound to
            // InputColumns in that order.
            ListViewItem x = new ListViewItem(InputColumns[cb_inputs.SelectedIndex].Name);
            x.Tag = InputColumns[cb_inputs.SelectedIndex].Name;
            selectedColumnList.Items.Add(x);

            OnChanges(true);
            addColumn.Enabled = false;
          }
        }
      }
      catch (Exception Ex)
      {
        OnError(Ex);
      }
    }
    private void addAllColumns_Click(object sender, EventArgs e)
    {
      try
      {
        // Counts the combo items but reads InputColumns by index, so the two lists must be the
        // same length and in the same order.
        for (int i = 0; i < cb_inputs.Items.Count; i++)
        {
          bool Exists = false;
          foreach (object item in selectedColumnList.Items)
          {
            if (((ListViewItem)item).Tag.ToString() == InputColumns[i].Name)
            {
              Exists = true;
              break;
            }
          }
          if (!Exists)
          {
            ListViewItem x = new ListViewItem(InputColumns[i].Name);
            x.Tag = InputColumns[i].Name;
            selectedColumnList.Items.Add(x);

            OnChanges(true);
          }
        }
      }
      catch (Exception Ex)
      {
        OnError(Ex);
      }
    }
    private void removeColumn_Click(object sender, EventArgs e)
    {
      try
      {
        if (selectedColumnList.SelectedIndices.Count != 0)
        {
          // Walking from the end means RemoveAt never shifts an item that is still to be checked.
          // For example, with selected indices {1, 3}, item 3 is removed first, then item 1.
          for (int i = selectedColumnList.Items.Count - 1; i >= 0; i--)
          {
            foreach (object index in selectedColumnList.SelectedIndices)
            {
              if ((int)index == i)
              {
                selectedColumnList.Items.RemoveAt(i);
                OnChanges(true);
              }
            }
          }

          // A removal may have freed the combo's current choice, so Add is re-enabled unless that
          // name is still listed.
          if (cb_inputs.SelectedIndex != -1)
          {
            addColumn.Enabled = true;
            foreach (object item in selectedColumnList.Items)
            {
              if (((ListViewItem)item).Tag.ToString() == (cb_inputs.SelectedValue).ToString())
              {
                addColumn.Enabled = false;
                break;
              }
            }
          }
        }
      }
      catch (Exception Ex)
      {
        OnError(Ex);
      }
    }
    private void removeAllColumns_Click(object sender, EventArgs e)
    {
      try
      {
        selectedColumnList.Items.Clear();
        OnChanges(true);

        if (cb_inputs.SelectedIndex != -1)
        {
          // The list is now empty, so any selected input can be added.
          addColumn.Enabled = true;
        }
      }
      catch (Exception Ex)
      {
        OnError(Ex);
      }
    }
    private void tb_name_TextChanged(object sender, EventArgs e)
    {
      if (!Loading)
        OnChanges(true);
    }
    #endregion//Control Event Handlers
  }
}
