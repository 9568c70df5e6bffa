/*
 * Lets a user try the converter on a single hand-made record: column values are edited in the
 * inputs list or loaded from the source, then either the whole conversion runs at once or its
 * steps run one per click, and the resulting column values appear in the outputs list. InputValues
 * feeds both run modes, CurrentStep tracks the stepwise position, and OutputValues is rebuilt
 * after each run for Refresh to display. Converter work goes through RunAsynch, which shows the
 * progress bar, refreshes afterwards and routes failures to the Error event. Converter and
 * InputColumns must be set before the form loads, since Refresh reads both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using VELTEVIK.Types;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace VELTEVIK.DataConversion.Controls
{
    public partial class DryRunForm : Form
    {
        #region "Events"
        /// <summary>
        /// Signature for listeners that receive failures caught in handlers and background work;
        /// raised through OnError.
        /// </summary>
        public delegate void ErrorHandler(Exception Exc);
        public event ErrorHandler Error;
        #endregion

        /// <summary>
        /// Index of the next converter step to execute in stepwise mode, from 0 up to
        /// Converter.Steps.Count; ResetRun sets it back to 0.
        /// </summary>
        int CurrentStep;
        /// <summary>
        /// Input values keyed by column name, set from the edit dialog or from fetched source data;
        /// kept across resets.
        /// </summary>
        Dictionary<string, object> InputValues = new Dictionary<string, object>();
        /// <summary>
        /// Column values of the first data row after the latest full run or step, keyed by column
        /// name; replaced, not merged, each time.
        /// </summary>
        Dictionary<string, object> OutputValues = new Dictionary<string, object>();

        #region "Properties"
        /// <summary>
        /// Must be assigned before the form is shown, together with InputColumns: Refresh reads
        /// Converter.Steps and InputColumns without null checks.
        /// </summary>
        public VeltevikDataConverter Converter { get; set; }
        public List<VeltevikSchemaColumn> InputColumns { get; set; }
        /// <summary>
        /// When null, the get-data button is disabled on load.
        /// </summary>
        public VeltevikSchemaObject SourceSchema { get; set; }
        #endregion

        #region "Constructor"
        public DryRunForm()
        {
            InitializeComponent();


        }
        #endregion

        #region "Methods"

        /// <summary>
        /// Rebuilds both lists from the dictionaries. Each input column gets a row whose Tag holds
        /// the column name for later lookup, with an empty value cell when no value is stored.
        /// </summary>
        public override void Refresh()
        {
            //REFRESH INPUTS
            lv_inputs.Items.Clear();
            foreach (VeltevikSchemaColumn item in InputColumns)
            {
                ListViewItem it = new ListViewItem(item.Name);
                it.Tag = item.Name;
                if (InputValues.ContainsKey(item.Name))
                {
                    it.SubItems.Add(InputValues[item.Name].ToVeltevikString());
                }
                else
                {
                    it.SubItems.Add("");
                }
                lv_inputs.Items.Add(it);
            }

            //REFRESH OUTPUTS
            lv_outputs.Items.Clear();
            foreach (var item in OutputValues)
            {
                ListViewItem it = new ListViewItem(item.Key);
                it.SubItems.Add(item.Value.ToVeltevikString());
                lv_outputs.Items.Add(it);
            }


            // Once every step has run, e.g. CurrentStep 3 with 3 steps, stepping stays disabled
            // until ResetRun enables it again.
            if (CurrentStep == Converter.Steps.Count)
            {
                bt_step.Enabled = false;
            }

            base.Refresh();

        }

        /// <summary>
        /// Raises Error only when a handler is attached; otherwise the exception is dropped. From
        /// RunAsynch it is called on the worker thread, so handlers run there too.
        /// </summary>
        public void OnError(Exception Exc)
        {
            if (Error != null)
            {
                Error(Exc);
            }
        }

        private void DryRunForm_Load(object sender, EventArgs e)
        {

            // Hides the progress bar, which is shown only while background work runs.
            SetEnabledTo(false);

            if (SourceSchema == null)
            {
                btn_getdata.Enabled = false;
            }

            Refresh();

        }

        /// <summary>
        /// Returns stepwise mode to its start; inputs are kept, so the next step click rebuilds the
        /// data table from them.
        /// </summary>
        private void ResetRun()
        {
            OutputValues = new Dictionary<string, object>();
            lb_currentStep.Text = "";
            CurrentStep = 0;
            bt_step.Enabled = true;
            Refresh();
        }

        /// <summary>
        /// Pressing Enter on a selected input row opens the edit dialog prefilled with the row's
        /// current value; on OK the value is stored under the column name and the lists redraw.
        /// Cancelling changes nothing.
        /// </summary>
        private void lv_inputs_KeyPress(object sender, KeyPressEventArgs e)
        {

            try
            {
                if (e.KeyChar == '\r' && lv_inputs.SelectedIndices != null && lv_inputs.SelectedIndices.Count != 0)
                {

                    // Taken before the dialog: under Mono, showing it refreshes (rebuilds) the list.
                    ListViewItem selected = lv_inputs.Items[lv_inputs.SelectedIndices[0]];
                    InsertInputForm frm = new InsertInputForm();
                    frm.Value = selected.SubItems[1].Text;

                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        // The Tag, not the displayed text, is the key, so the value lands under
                        // the column name set in Refresh.
                        if (InputValues.ContainsKey(selected.Tag.ToVeltevikString()))
                        {
                            InputValues[selected.Tag.ToVeltevikString()] = frm.Value;
                        }
                        else
                        {
                            InputValues.Add(selected.Tag.ToVeltevikString(), frm.Value);
                        }
                        Refresh();
                    }

                }
            }
            catch (Exception Exc)
            {
                this.OnError(Exc);
            }
        }
        /// <summary>
        /// Same editing flow as the Enter key handler, started by a double click.
        /// </summary>
        private void lv_inputs_DoubleClick(object sender, EventArgs e)
        {

            try
            {
                if (lv_inputs.SelectedIndices != null && lv_inputs.SelectedIndices.Count != 0)
                {

                    // Taken before the dialog: under Mono, showing it refreshes (rebuilds) the list.
                    ListViewItem selected = lv_inputs.Items[lv_inputs.SelectedIndices[0]];
                    InsertInputForm frm = new InsertInputForm();
                    frm.Value = selected.SubItems[1].Text;

                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        if (InputValues.ContainsKey(selected.Tag.ToVeltevikString()))
                        {
                            InputValues[selected.Tag.ToVeltevikString()] = frm.Value;
                        }
                        else
                        {
                            InputValues.Add(selected.Tag.ToVeltevikString(), frm.Value);
                        }
                        Refresh();
                    }

                }
            }
            catch (Exception Exc)
            {
                this.OnError(Exc);
            }


        }

        /// <summary>
        /// Runs the whole conversion in the background on a fresh one-row table built from the
        /// current inputs.
        /// </summary>
        private void bt_start_Click(object sender, EventArgs e)
        {

            RunAsynch(() =>
                        {
                            DataTable dt = new DataTable();
                            foreach (var item in InputColumns)
                            {
                                // Every input column is typed as string, so each value is stored
                                // in its string form.
                                DataColumn col = new DataColumn() { ColumnName = item.Name, DataType = typeof(string) };
                                dt.Columns.Add(col);
                            }

                            DataRow row = dt.NewRow();

                            foreach (var item in InputValues)
                            {
                                // Values whose key is not an input column, such as extra fields
                                // from fetched source data, are skipped; columns with no value
                                // stay DBNull.
                                if (dt.Columns.Contains(item.Key))
                                {
                                    row[item.Key] = item.Value.ToVeltevikString();
                                }
                            }

                            dt.Rows.Add(row);
                            Converter.Data = dt;


                            Converter.Run();

                            OutputValues = new Dictionary<string, object>();

                            foreach (DataColumn Col in Converter.Data.Columns)
                            {

                                // Outputs take, for each column of Converter.Data after the run,
                                // the value in the first row.
                                OutputValues.Add(Col.ColumnName, dt.Rows[0][Col]);

                            }


                        });



        }

        private void bt_reset_Click(object sender, EventArgs e)
        {

            try
            {
                ResetRun();

            }
            catch (Exception Exc)
            {
                this.OnError(Exc);
            }
        }

        /// <summary>
        /// Executes one converter step per click. On the first click the table is built from the
        /// displayed list cells, so inputs without a value become empty strings rather than DBNull
        /// as in the full run.
        /// </summary>
        private void bt_step_Click(object sender, EventArgs e)
        {

            try
            {
                if (CurrentStep == 0)
                {
                    DataTable dt = new DataTable();
                    foreach (var item in InputColumns)
                    {
                        DataColumn col = new DataColumn() { ColumnName = item.Name, DataType = typeof(string) };
                        dt.Columns.Add(col);
                    }

                    DataRow row = dt.NewRow();

                    foreach (ListViewItem item in lv_inputs.Items)
                    {
                        if (dt.Columns.Contains(item.SubItems[0].Text))
                        {
                            row[item.SubItems[0].Text] = item.SubItems[1].Text;
                        }
                    }

                    dt.Rows.Add(row);
                    Converter.Data = dt;
                }



                // The button is disabled while the step runs; the continuation, scheduled on the
                // UI thread, enables it again only if steps remain.
                if (CurrentStep < Converter.Steps.Count)
                {
                    bt_step.Enabled = false;
                    RunAsynch(() =>
                    {
                        // Invoke blocks until the label shows the step name on the UI thread,
                        // before the worker goes on using CurrentStep.
                        this.Invoke(new MethodInvoker(() =>
                        {
                            SetCurrentStep(Converter.Steps[CurrentStep].Name);
                        }));

                        // Each step works on the converter's shared table and connections, so
                        // changes from earlier steps carry into later ones.
                        Converter.Steps[CurrentStep].Data = Converter.Data;
                        Converter.Steps[CurrentStep].Source = Converter.Source;
                        Converter.Steps[CurrentStep].Target = Converter.Target;
                        Converter.Steps[CurrentStep].Execute();
                        // Advanced only after Execute succeeds; if the step throws, RunAsynch
                        // reports it and the same step runs again on the next click.
                        CurrentStep++;

                        OutputValues = new Dictionary<string, object>();

                        foreach (DataColumn Col in Converter.Data.Columns)
                        {

                            OutputValues.Add(Col.ColumnName, Converter.Data.Rows[0][Col]);

                        }


                    }).ContinueWith(t => bt_step.Enabled = CurrentStep < Converter.Steps.Count, TaskScheduler.FromCurrentSynchronizationContext());


                }
                else
                {
                    bt_step.Enabled = false;
                }
            }
            catch(Exception Exc)
            {
                this.OnError(Exc);
            }


        }

        /// <summary>
        /// Asks for values of the source schema's id columns, turns them into a filter matching the
        /// source's connection type, and loads the first matching object's columns as the inputs.
        /// </summary>
        private void btn_getdata_Click(object sender, EventArgs e)
        {

            if (SourceSchema != null)
            {

                List<VeltevikColumn> KeyColumns = new List<VeltevikColumn>();
                foreach (VeltevikSchemaColumn col in SourceSchema.IdColumns)
                {
                    KeyColumns.Add(col.ToVeltevikColumn());
                }


                ParameterPrompt frm = new ParameterPrompt(KeyColumns);


                if (frm.ShowDialog() == DialogResult.OK)
                {
                    string myWhereClause = "";
                    // CSV sources receive the key column list as a string rather than a where
                    // clause.
                    if (Converter.Source.ConnectionType == ConnectionTypes.CSV)
                    {
                        myWhereClause = VeltevikUtils.ColumnListToString(KeyColumns);
                    }
                    else if (Converter.Source.ConnectionType == ConnectionTypes.NONE)
                    {
                        // With connection type NONE each condition compares against the value in
                        // hex string form; other sources get quoted, escaped values. Conditions
                        // are chained with AddAndWhereClause.
                        KeyColumns.ForEach(c => myWhereClause = myWhereClause.AddAndWhereClause(c.Name + " = " + c.Value.ToVeltevikString().ToHexString()));
                    }
                    else
                    {
                        KeyColumns.ForEach(c => myWhereClause = myWhereClause.AddAndWhereClause(c.Name + " = '" + c.Value.ToVeltevikString().ToEscapedSql() + "'"));
                    }


                    RunAsynch(() =>
                    {
                        List<VeltevikObject> obList = Converter.Source.GetData(SourceSchema, new List<VeltevikParam>() { new VeltevikParam(DefaultParamNames.GETDATA_WHERE, myWhereClause) });
                        // When nothing matches, the previous inputs are left unchanged; otherwise
                        // they are replaced entirely by the first object's columns.
                        if (obList.Count >= 1)
                        {
                            InputValues = new Dictionary<string, object>();
                            VeltevikUtils.GetAllObjectDataColumns(obList[0]).ForEach(c => InputValues.Add(c.Name, c.Value));
                        }
                    });


                }
            }

        }
        #endregion

        #region "Private methods"

        private void SetCurrentStep(string Name)
        {
            lb_currentStep.Text = Name;
        }

        /// <summary>
        /// Runs an action on a task, showing the progress bar before and hiding it after, and
        /// refreshing the lists on success. Exceptions are not rethrown but reach the Error event
        /// wrapped with a localized message, so the returned task completes normally and
        /// continuations still run.
        /// </summary>
        private Task RunAsynch(Action action, bool disableDialog = true)
        {
            return Task.Factory.StartNew(() =>
            {

                this.Invoke(new MethodInvoker(() =>
                {
                    this.SetEnabledTo(true);
                }));
                try
                {
                    action();
                    this.Invoke(new MethodInvoker(() => this.Refresh()));
                }
                catch (Exception ex)
                {
                    // Greedy match from the first '<' to the last '>' of the delegate's method
                    // name; empty when the name has no brackets.
                    string methodName = Regex.Match(action.Method.Name, "<.*>").Value;
                    this.OnError(new Exception(string.Format(GlobalLocalizedStrings.Localize("ERR_Method"), methodName), ex));
                }
                finally
                {
                    // Hiding the bar is best effort; a failed Invoke, for instance once the form
                    // is closed, is ignored.
                    try
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            this.SetEnabledTo(false);
                        }));
                    }
                    catch { }
                }


            });

        }

        /// <summary>
        /// Controls only the progress bar's visibility; true means background work is running.
        /// </summary>
        private void SetEnabledTo(bool enabled)
        {
            this.RunProgressBar.Visible = enabled;
        }



        #endregion
    }

}
