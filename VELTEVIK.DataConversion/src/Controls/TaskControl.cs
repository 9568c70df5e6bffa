/*
 * Lets a user build and edit the ordered operations held in a VeltevikDataConverter. The list view
 * shows one row per entry of Converter.Steps, and the step opened there gets its own
 * OperationControl docked in the PlaceHolder panel. Steps are added through NewStep, reordered
 * with the up and down buttons, deleted, saved and tried out in a DryRunForm. CurrentStep,
 * ChangesExists and CurrentOperationControl are the shared state. Adding, opening or moving a step
 * and starting a dry run all ask first about pending edits. Saving, moving and deleting raise
 * Save, and caught exceptions go to the Error event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.DataConversion.Operations;


namespace VELTEVIK.DataConversion.Controls
{
    public partial class TaskControl : UserControl
    {

        /// <summary>
        /// Holds the steps being edited. TaskControl_Load creates an empty one if the host has not
        /// set it. The CurrentStep setter reads its Steps count, so it must be set before a step is
        /// selected.
        /// </summary>
        [Browsable(false)]
        public VeltevikDataConverter Converter = null;
        /// <summary>
        /// Handed unchanged to the DryRunForm; this control reads nothing from it.
        /// </summary>
        [Browsable(false)]
        public VeltevikSchemaObject SourceSchema = null;
        /// <summary>
        /// Columns offered to every opened step as inputs, ahead of those the converter reports
        /// through GetNewColumns. The dry run form gets this same list.
        /// </summary>
        [Browsable(false)]
        public List<VeltevikSchemaColumn> InputColumns = new List<VeltevikSchemaColumn>();

        /// <summary>
        /// Config control of the step now shown in PlaceHolder. It is null until LoadStep first
        /// runs, and LoadStep replaces it with a new instance each time.
        /// </summary>
        private OperationControl CurrentOperationControl = null;
     
        /// <summary>
        /// Must be true for a double-click on the list to open a step.
        /// </summary>
        private bool LoadControls = true;
        /// <summary>
        /// Index into both Converter.Steps and lv_steps of the open step; -1 means none has been
        /// opened yet.
        /// </summary>
        int _CurrentStep = -1;
        

        /// <summary>
        /// Signature of the Error event, which carries exceptions caught here or forwarded from the
        /// dry run form.
        /// </summary>
        public delegate void ErrorHandler(Exception Exc);

        /// <summary>
        /// Signature of the Save event, raised without arguments.
        /// </summary>
        public delegate void SaveHandler();

        public TaskControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clamps any value into the valid step range. With three steps, 5 becomes 2 and -3 becomes
        /// 0.
        /// </summary>
        int CurrentStep
        {
            get { return _CurrentStep; }
            set
            {
                _CurrentStep = value;
                if (_CurrentStep < 0)
                {
                    _CurrentStep = 0;
                }
                // Runs after the lower clamp, so with an empty list the 0 set above turns into
                // Count-1, which is -1.
                if (_CurrentStep >= Converter.Steps.Count)
                {
                    _CurrentStep = Converter.Steps.Count-1;
                }
                // Uses the value as passed rather than the clamped one, so only a negative request
                // disables deleting.
                if (value >= 0)
                {
                    menu_delete.Enabled = true;
                }
                else
                {
                    menu_delete.Enabled = false;
                }
            }
        }

        /// <summary>
        /// True while the shown config control has edits not yet saved to its step. It is set
        /// through ConfigControl_Changes and cleared after saving or deleting.
        /// </summary>
        [Browsable(false)]
        public bool ChangesExists
        {
            get;set;
        }

        public event ErrorHandler Error = null;
        public event SaveHandler Save = null;

        /// <summary>
        /// Raised after a step is saved, moved or deleted, so the host can react to the changed
        /// Steps; with no handler attached nothing happens.
        /// </summary>
        public void OnSave()
        {
            if (Save != null)
            {
                Save();
            }
        }

        /// <summary>
        /// Common exit for caught exceptions; when no handler is attached they go nowhere.
        /// </summary>
        public void OnError(Exception Exc)
        {
            if (Error != null)
            {
                Error(Exc);
            }
        }

        /// <summary>
        /// Forwards converter errors to the Error event.
        /// </summary>
        private void Converter_Error(Exception Exc)
        {
            OnError(Exc);
        }

        /// <summary>
        /// Handler for a config control's Changes event, also called directly by NewStep. It
        /// mirrors the flag into ChangesExists and enables the save menu only while there is
        /// something to save.
        /// </summary>
        private void ConfigControl_Changes(bool changes)
        {
            try
            {
                ChangesExists = changes;
                if (changes == true)
                {
                    menu_save.Enabled = true;
                }
                else
                {
                    menu_save.Enabled = false;
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        /// <summary>
        /// Errors from a step's config control are shown right here in a message box rather than
        /// going through the Error event.
        /// </summary>
        private void ConfigControl_Error(Exception Exc)
        {

            MessageBox.Show(VeltevikUtils.FormatException(Exc), GlobalLocalizedStrings.Localize("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);

        }

        /// <summary>
        /// Makes sure Converter and InputColumns are not null once the control is shown. Values the
        /// host set before loading are kept.
        /// </summary>
        private void TaskControl_Load(object sender, EventArgs e)
        {
            if (Converter == null)
            {
                Converter = new VeltevikDataConverter();
            }
            if (InputColumns == null)
            {
                InputColumns = new List<VeltevikSchemaColumn>();
            }
         
        }

        /// <summary>
        /// Forwards errors from the dry run form to this control's Error event.
        /// </summary>
        void drf_Error(Exception Exc)
        {
            OnError(Exc);
        }

        /// <summary>
        /// Appends a step of the given type to the end of Converter.Steps and opens it. Pending
        /// edits in the open step are handled first: Yes saves them, No drops them, and Cancel adds
        /// nothing.
        /// </summary>
        private void NewStep(OperationTypes OperationType)
        {
            try
            {
                bool createnew = true;
                if (ChangesExists)
                {
                    DialogResult dr = MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_SaveTransformationChanges"), GlobalLocalizedStrings.Localize("CONF_SaveChanges"), MessageBoxButtons.YesNoCancel);
                    if (dr == DialogResult.Yes)
                    {
                        SaveCurrentStep();
                    }
                    if (dr == DialogResult.Cancel)
                    {
                        createnew = false;
                    }
                }
                if (createnew == true)
                {
                    // Each menu type maps to one operation class. A type with no case leaves op
                    // null, and the exception raised on the next use is reported through OnError.
                    OperationBase op = null;
                    switch (OperationType)
                    {
                        case OperationTypes.ValueMapping:
                            op = new MappingOperation();
                            break;
                        case OperationTypes.ChangeEncoding:
                            op = new ChangeEncodingOperation();
                            break;
                        case OperationTypes.FromOADate:
                            op = new FromOADateOperation();
                            break;
                        case OperationTypes.Merge:
                            op = new MergeOperation();
                            break;
                        case OperationTypes.Parameter:
                            op = new ParameterOperation();
                            break;
                        case OperationTypes.UpperLowerCase:
                            op = new UpperLowerCaseOperation();
                            break;
                        case OperationTypes.Trim:
                            op = new TrimOperation();
                            break;
                        case OperationTypes.SplitPhone:
                            op = new SplitPhoneOperation();
                            break;
                        case OperationTypes.TypeParsing:
                            op = new ParsingOperation();
                            break;
                        case OperationTypes.RtfExtract:
                            op = new RtfExtractOperation();
                            break;
                        case OperationTypes.Replace:
                            op = new ReplaceOperation();
                            break;
                        case OperationTypes.PatternMatching:
                            op = new PatternOperation();
                            break;
                        case OperationTypes.Copy:
                            op = new CopyOperation();
                            break;
                        case OperationTypes.RegEx:
                            op = new RegExOperation();
                            break;
                        case OperationTypes.FieldDecision:
                            op = new FieldDecisionOperation();
                            break;
                        case OperationTypes.SplitName:
                            op = new SplitNameOperation();
                            break;
                        case OperationTypes.GetData:
                            op = new GetDataOperation();
                            break;
                        case OperationTypes.CaptionCode:
                            op = new CaptionCodeOperation();
                            break;
                        case OperationTypes.CSScript:
                            op = new CSScriptOperation();
                            break;
                    }
                    // Order is what LoadStep compares with 1 and Steps.Count to enable the move
                    // buttons.
                    op.Order = Converter.NextOrder;
                    // A single space, so the name column of the new row shows blank.
                    op.Name = " ";
                    op.OperationType = OperationType;
                    Converter.Steps.Add(op);
                    // The list is rebuilt before selecting, because the new row only exists after
                    // LoadTask; the new step is the last row since it was appended.
                    LoadTask();
                    lv_steps.Items[lv_steps.Items.Count - 1].Selected = true;
                    this.CurrentStep = lv_steps.Items.Count-1;
                    LoadStep(lv_steps.Items.Count - 1);
                    // A fresh step counts as unsaved. This enables the save menu and makes the
                    // next switch ask about saving it.
                    ConfigControl_Changes(true);
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        /// <summary>
        /// Rebuilds the list view from Converter.Steps in list order, so row i always shows
        /// Steps[i]. Clearing the rows drops the selection, so callers select again afterwards. Dry
        /// run is enabled only while at least one step exists.
        /// </summary>
        public void LoadTask()
        {
            try
            {
                lv_steps.Items.Clear();
                foreach (OperationBase op in Converter.Steps)
                {

                    ListViewItem lvitem = new ListViewItem(Helper.GetTypeCaption(op.OperationType));
                    lvitem.SubItems.Add(op.Name);
                    lv_steps.Items.Add(lvitem);
                }
                if (lv_steps.Items.Count != 0)
                {
                    menu_dryrun.Enabled = true;
                }
                else
                {
                    menu_dryrun.Enabled = false;
                }

            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        /// <summary>
        /// Removes the shown config control without touching the steps or ChangesExists.
        /// </summary>
        public void ResetControl()
        {
            PlaceHolder.Controls.Clear();
        }

        /// <summary>
        /// Does nothing without pending changes. Otherwise it calls SaveStep on the shown config
        /// control, raises Save and rebuilds the list so a changed name shows up.
        /// </summary>
        public void SaveCurrentStep()
        {
            if (ChangesExists == true)
            {
                CurrentOperationControl.SaveStep();
                ChangesExists = false;
                OnSave();
                LoadTask();
            }
        }

        /// <summary>
        /// Shows step Index in the right pane. The move buttons treat Order as a 1-based position:
        /// with three steps, Order 1 disables up, Order 3 disables down, and Order 2 enables both.
        /// </summary>
        void LoadStep(int Index)
        {
            try
            {
                if (Converter.Steps[Index].Order > 1)
                {
                    btn_stepup.Enabled = true;
                }
                else
                {
                    btn_stepup.Enabled = false;
                }
                if (Converter.Steps[Index].Order < Converter.Steps.Count)
                {
                    btn_stepdown.Enabled = true;
                }
                else
                {
                    btn_stepdown.Enabled = false;
                }
                // A new config control is built on each load. Its Error and Changes events are
                // wired to this control before it receives its operation and the converter's
                // source and target.
                CurrentOperationControl = Converter.Steps[Index].GetConfigControl();
                CurrentOperationControl.Error += new OperationControl.ErrorHandler(ConfigControl_Error);
                CurrentOperationControl.Changes += new OperationControl.ChangesHandler(ConfigControl_Changes);
                CurrentOperationControl.Operation = Converter.Steps[Index];
                CurrentOperationControl.Source = Converter.Source;
                CurrentOperationControl.Target = Converter.Target;

                // The input list is rebuilt from scratch: first the task's own InputColumns, then
                // whatever GetNewColumns yields for Index + 1 (for the first row, 1).
                CurrentOperationControl.InputColumns = new List<VeltevikSchemaColumn>();
                foreach (VeltevikSchemaColumn input in InputColumns)
                {
                    CurrentOperationControl.AddInputs(input);
                }
                foreach (VeltevikSchemaColumn input in Converter.GetNewColumns(Index + 1))
                {
                    CurrentOperationControl.AddInputs(input);
                }
                

                // The old control is cleared from PlaceHolder only after the new one has loaded,
                // so if anything above throws, the previous step stays visible.
                CurrentOperationControl.LoadStep();
                PlaceHolder.Controls.Clear();
                CurrentOperationControl.Dock = DockStyle.Fill;
                PlaceHolder.Controls.Add(CurrentOperationControl);
            }
            catch (Exception exc)
            {
                OnError(exc);
            }

        }

        private void menu_save_Click(object sender, EventArgs e)
        {
            SaveCurrentStep();
        }

        /// <summary>
        /// With unsaved changes in the open step, asks whether to save them: Yes saves the step, No
        /// goes on without it, and Cancel gives false, so the caller stops.
        /// </summary>
        private bool AskToSaveChanges()
        {
            if (ChangesExists)
            {
                DialogResult dr = MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_SaveTransformationChanges"), GlobalLocalizedStrings.Localize("CONF_SaveChanges"), MessageBoxButtons.YesNoCancel);
                if (dr == DialogResult.Cancel)
                {
                    return false;
                }
                if (dr == DialogResult.Yes)
                {
                    SaveCurrentStep();
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the open step one place earlier. The button is only enabled when Order is above 1.
        /// It calls Converter.MoveDown with the step's Order, rebuilds the list, and then opens the
        /// row one above, so the selection follows the step.
        /// </summary>
        private void btn_stepup_Click(object sender, EventArgs e)
        {
            try
            {
                // Cancel leaves the order as it is. With Yes the edits are saved before LoadStep
                // below replaces the config control; with No they are lost.
                if (!AskToSaveChanges())
                {
                    return;
                }
                Converter.MoveDown(Converter.Steps[CurrentStep].Order);
                OnSave();
                LoadTask();
                // The setter keeps the index at 0 or more.
                CurrentStep--;
                lv_steps.Items[CurrentStep].Selected = true;
                LoadStep(CurrentStep);

            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        /// <summary>
        /// Mirror of btn_stepup_Click: Converter.MoveUp is called with the step's Order, then the
        /// row one below is opened, and the setter caps the index at the last step.
        /// </summary>
        private void btn_stepdown_Click(object sender, EventArgs e)
        {
            try
            {
                if (!AskToSaveChanges())
                {
                    return;
                }
                Converter.MoveUp(Converter.Steps[CurrentStep].Order);
                OnSave();
                LoadTask();
                CurrentStep++;
                lv_steps.Items[CurrentStep].Selected = true;
                LoadStep(CurrentStep);
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        /// <summary>
        /// Each New menu entry only passes its operation type to NewStep, which does all the work.
        /// </summary>
        private void menu_new_mapping_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.ValueMapping);
        }

        private void menu_new_encoding_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.ChangeEncoding);
        }

        private void menu_new_merge_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.Merge);
        }

        private void menu_new_fromoadate_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.FromOADate);
        }

        private void menu_new_parameter_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.Parameter);
        }
        private void menu_new_case_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.UpperLowerCase);
        }

        private void menu_new_trim_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.Trim);
        }

        private void menu_new_phone_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.SplitPhone);
        }

        private void menu_new_parsing_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.TypeParsing);
        }

        private void menu_new_rtf_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.RtfExtract);
        }

        private void menu_new_regex_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.RegEx);
        }

        private void menu_new_replace_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.Replace);
        }

        private void menu_new_pattern_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.PatternMatching);
        }

        /// <summary>
        /// Wired to menu_new_copy in the designer; adds a Copy step.
        /// </summary>
        private void toolStripMenuItem23_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.Copy);
        }

        private void menu_new_fielddecision_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.FieldDecision);
        }

        private void menu_new_splitname_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.SplitName);
        }

        private void menu_new_getdata_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.GetData);
        }
        /// <summary>
        /// Opens the double-clicked step when exactly one row is selected. If the user cancels the
        /// save prompt, the selection goes back to the step still shown, so the list and the right
        /// pane stay matched.
        /// </summary>
        private void lv_steps_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                if (LoadControls == true && lv_steps.SelectedIndices != null &&
             lv_steps.SelectedIndices.Count == 1)
                {
                    bool createnew = true;
                    int index = lv_steps.SelectedIndices[0];
                    if (ChangesExists)
                    {
                        DialogResult dr = MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_SaveTransformationChanges"), GlobalLocalizedStrings.Localize("CONF_SaveChanges"), MessageBoxButtons.YesNoCancel);
                        if (dr == DialogResult.Yes)
                        {
                            SaveCurrentStep();
                        }
                        if (dr == DialogResult.Cancel)
                        {
                            createnew = false;
                            lv_steps.SelectedIndices.Clear();
                            lv_steps.SelectedIndices.Add(this.CurrentStep);
                            lv_steps.Items[this.CurrentStep].Selected = true;
                        }
                    }
                    if (createnew)
                    {
                        this.CurrentStep = index;
                        LoadStep(index);
                    }
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }

        }

        /// <summary>
        /// Deletes the open step after an OK/Cancel confirmation that names it by name and type
        /// caption. Pending edits are discarded without a save prompt: ChangesExists is cleared,
        /// the pane emptied and the move buttons disabled until another step is opened.
        /// </summary>
        private void menu_delete_Click(object sender, EventArgs e)
        {
            try
            {
                // Guards against -1 (nothing opened) and an index past the end of the list.
                if (this.CurrentStep >= 0 && this.CurrentStep < Converter.Steps.Count)
                {
                    if (MessageBox.Show(string.Format(GlobalLocalizedStrings.Localize("CONF_DeleteTransformationStep"), Converter.Steps[this.CurrentStep].Name + " (" + Helper.GetTypeCaption(Converter.Steps[this.CurrentStep].OperationType) + ")"), GlobalLocalizedStrings.Localize("CONF_DeleteStep"), MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        // Converter.ReOrder runs after the removal and before Save is raised and
                        // the list rebuilt.
                        Converter.Steps.RemoveAt(this.CurrentStep);
                        Converter.ReOrder();
                        OnSave();
                        LoadTask();
                        ChangesExists = false;
                        PlaceHolder.Controls.Clear();
                        btn_stepup.Enabled = false;
                        btn_stepdown.Enabled = false;

                    }
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }

        }

        /// <summary>
        /// Runs the converter in a modal DryRunForm. Unlike the other prompts, both No and Cancel
        /// stop here, so the dry run only starts when there are no unsaved edits or they have just
        /// been saved.
        /// </summary>
        private void menu_dryrun_Click(object sender, EventArgs e)
        {
            try
            {
                bool createnew = true;
                if (ChangesExists)
                {
                    DialogResult dr = MessageBox.Show(GlobalLocalizedStrings.Localize("CONF_SaveChanges"), GlobalLocalizedStrings.Localize("CONF_SaveChanges"), MessageBoxButtons.YesNoCancel);
                    if (dr == DialogResult.Yes)
                    {
                        SaveCurrentStep();
                    }
                    if (dr == DialogResult.Cancel || dr==DialogResult.No)
                    {
                        createnew = false;
                    }
                }
                if (createnew == true)
                {
                    // The form gets the converter, the source schema and this control's own
                    // InputColumns list rather than a new one; its errors come back through
                    // drf_Error.
                    DryRunForm drf = new DryRunForm();
                    drf.Converter = Converter;
                    drf.SourceSchema = SourceSchema;
                    drf.Error += new DryRunForm.ErrorHandler(drf_Error);
                    drf.InputColumns = this.InputColumns;
                    drf.ShowDialog();
                }
            }
            catch (Exception exc)
            {
                OnError(exc);
            }
        }

        /// <summary>
        /// Adds a CaptionCode step through NewStep.
        /// </summary>
        private void menu_new_captioncode_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.CaptionCode);
        }

        /// <summary>
        /// Adds a CSScript step through NewStep, the same way as the other New entries.
        /// </summary>
        private void menu_new_csscript_Click(object sender, EventArgs e)
        {
            this.NewStep(OperationTypes.CSScript);
        }

       
    }
}
