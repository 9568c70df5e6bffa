using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using VELTEVIK.Types;
using System.Collections.Generic;

namespace VELTEVIK.Common.Controls
{
    public class ScheduleMainControl : System.Windows.Forms.UserControl
    {
        #region Variables
        ScheduleControlDailyChoice myDailyChoice;
        ScheduleControlWeeklyChoice myWeeklyChoice;
        ScheduleControlMonthlyChoice myMonthlyChoice;

        VeltevikTaskScheduler _Schedule = new VeltevikTaskScheduler(TaskSchedulerTriggerTypes.none);

        bool IsInitializing = false;
        #endregion

        #region Designer Variables
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.DateTimePicker dtpGlobalStartTime;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.DateTimePicker dtpGlobalStartDate;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RadioButton rbRunMonthly;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.RadioButton rbRunWeekly;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.RadioButton bRunDaily;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.RadioButton rbRunOnce;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Panel panel20;
        private System.Windows.Forms.CheckBox cbActive;
        private System.Windows.Forms.Panel panel17;
        private System.Windows.Forms.Panel panel18;
        private System.Windows.Forms.CheckBox cbGlobalEnd;
        private System.Windows.Forms.Panel panel15;
        private System.Windows.Forms.Panel panel16;
        private System.Windows.Forms.CheckBox cbForceFinish;
        private System.Windows.Forms.Panel panel13;
        private System.Windows.Forms.Panel panel14;
        private System.Windows.Forms.CheckBox cbEndTaskOnRepetitionFinish;
        private System.Windows.Forms.Panel panel11;
        private System.Windows.Forms.Panel panel12;
        private System.Windows.Forms.CheckBox cbRepeatTask;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox cbDelayTask;
        private System.Windows.Forms.DateTimePicker dtpGlobalEndTime;
        private System.Windows.Forms.Panel panel19;
        private System.Windows.Forms.DateTimePicker dtpGlobalEndDate;
        private System.Windows.Forms.ComboBox comboForceFinishUnit;
        private System.Windows.Forms.Panel panel23;
        private System.Windows.Forms.NumericUpDown numForceFinish;
        private System.Windows.Forms.ComboBox comboRepetitionDurationUnit;
        private System.Windows.Forms.Panel panel25;
        private System.Windows.Forms.NumericUpDown numRepetitionDuration;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel24;
        private System.Windows.Forms.ComboBox comboRepetitionUnit;
        private System.Windows.Forms.Panel panel22;
        private System.Windows.Forms.NumericUpDown numRepetition;
        private System.Windows.Forms.ComboBox comboMaxDelayUnit;
        private System.Windows.Forms.Panel panel21;
        private System.Windows.Forms.NumericUpDown numMaxDelay;
        private System.Windows.Forms.Panel panel26;
        private System.Windows.Forms.Panel panel27;
        private System.Windows.Forms.RadioButton rbDeactivated;
        #endregion

        #region Properties
        public List<KeyValuePair<TaskSchedulerTimeUnits, string>> TimeUnitNames
        {
            get
            {
                List<KeyValuePair<TaskSchedulerTimeUnits, string>> retVal = new List<KeyValuePair<TaskSchedulerTimeUnits, string>>()
                {
                    new KeyValuePair<TaskSchedulerTimeUnits,string>(TaskSchedulerTimeUnits.minute, GlobalLocalizedStrings.Localize("SchedulerMinutes")),
                    new KeyValuePair<TaskSchedulerTimeUnits,string>(TaskSchedulerTimeUnits.hour, GlobalLocalizedStrings.Localize("SchedulerHours")),
                    new KeyValuePair<TaskSchedulerTimeUnits,string>(TaskSchedulerTimeUnits.day, GlobalLocalizedStrings.Localize("SchedulerDays")),
                    new KeyValuePair<TaskSchedulerTimeUnits,string>(TaskSchedulerTimeUnits.week, GlobalLocalizedStrings.Localize("SchedulerWeeks")),
                    new KeyValuePair<TaskSchedulerTimeUnits,string>(TaskSchedulerTimeUnits.month, GlobalLocalizedStrings.Localize("SchedulerMonths"))
                };
                return retVal;
            }
        }

        public VeltevikTaskScheduler Schedule
        {
            get { return _Schedule; }
            set { SetSchedule(value); }
        }
        #endregion

        #region Events
        public event VELTEVIK.Types.Delegates.VoidDelegate Changed;

        public void OnChanged()
        {
            if (!IsInitializing && Changed != null)
                Changed();
        }
        #endregion

        #region Constructor and Initialization
        public ScheduleMainControl() {
            InitializeComponent();

            myDailyChoice = new ScheduleControlDailyChoice(this)
            {
                Visible = false,
                Dock = DockStyle.Fill
            };
            myWeeklyChoice = new ScheduleControlWeeklyChoice(this)
            {
                Visible = false,
                Dock = DockStyle.Fill
            };
            myMonthlyChoice = new ScheduleControlMonthlyChoice(this)
            {
                Visible = false,
                Dock = DockStyle.Fill
            };
            groupBox2.Controls.Add(myDailyChoice);
            groupBox2.Controls.Add(myWeeklyChoice);
            groupBox2.Controls.Add(myMonthlyChoice);

            InitComboBoxes();
        }

        public ScheduleMainControl(VeltevikTaskScheduler schedule): this() {
            SetSchedule(schedule);
        }


        void SetSchedule(VeltevikTaskScheduler schedule) {
            _Schedule = schedule;
            SuspendLayout();
            IsInitializing = true;

            DateTime manipDate = _Schedule.GlobalStartDate;
            dtpGlobalStartDate.Value = manipDate.Date;
            dtpGlobalStartTime.Value = manipDate;

            rbDeactivated.Checked = _Schedule.TriggerType == TaskSchedulerTriggerTypes.none;
            rbRunOnce.Checked = _Schedule.TriggerType == TaskSchedulerTriggerTypes.once;
            bRunDaily.Checked = _Schedule.TriggerType == TaskSchedulerTriggerTypes.daily;
            rbRunWeekly.Checked = _Schedule.TriggerType == TaskSchedulerTriggerTypes.weekly;
            rbRunMonthly.Checked = _Schedule.TriggerType == TaskSchedulerTriggerTypes.monthly;
            cbActive.Checked = _Schedule.Active;

            if (_Schedule.MaxDelay.HasValue) {
                numMaxDelay.Value = _Schedule.MaxDelay.Value;
                comboMaxDelayUnit.SelectedValue = _Schedule.MaxDelayUnit;
                cbDelayTask.Checked = true;
            }
            else cbDelayTask.Checked = false;

            if (_Schedule.Repetition.HasValue) {
                numRepetition.Value = _Schedule.Repetition.Value;
                comboRepetitionUnit.SelectedValue = _Schedule.RepetitionUnit;

                numRepetitionDuration.Value = _Schedule.RepetitionDuration.Value;
                comboRepetitionDurationUnit.SelectedValue = _Schedule.RepetitionDurationUnit;

                cbRepeatTask.Checked = true;
            }
            else cbRepeatTask.Checked = false;
            cbEndTaskOnRepetitionFinish.Checked = _Schedule.FinishTasksAtRepetitionEnd;

            if (_Schedule.Runtime.HasValue) {
                numForceFinish.Value = _Schedule.Runtime.Value;
                comboForceFinishUnit.SelectedValue = _Schedule.RuntimeUnit;
                cbForceFinish.Checked = true;
            }
            else cbForceFinish.Checked = false;

            if (_Schedule.GlobalEndDate.HasValue) {
                DateTime endDate = _Schedule.GlobalEndDate.Value;
                dtpGlobalEndTime.Value = endDate;
                dtpGlobalEndDate.Value = endDate.Date;
                cbGlobalEnd.Checked = true;
            }
            else cbGlobalEnd.Checked = false;

            switch (_Schedule.TriggerType) {
                case TaskSchedulerTriggerTypes.daily:
                    myDailyChoice.RefreshValues();
                    break;
                case TaskSchedulerTriggerTypes.weekly:
                    myWeeklyChoice.RefreshValues();
                    break;
                case TaskSchedulerTriggerTypes.monthly:
                    myMonthlyChoice.RefreshValues();
                    break;
            }

            IsInitializing = false;
            ResumeLayout(true);
        }


        void InitComboBoxes() {
            comboMaxDelayUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            comboMaxDelayUnit.DisplayMember = "Value";
            comboMaxDelayUnit.ValueMember = "Key";
            comboMaxDelayUnit.DataSource = TimeUnitNames;
            comboMaxDelayUnit.BindingContext = new System.Windows.Forms.BindingContext();


            comboRepetitionUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            comboRepetitionUnit.DisplayMember = "Value";
            comboRepetitionUnit.ValueMember = "Key";
            comboRepetitionUnit.DataSource = TimeUnitNames;
            comboRepetitionUnit.BindingContext = new System.Windows.Forms.BindingContext();


            comboForceFinishUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            comboForceFinishUnit.DisplayMember = "Value";
            comboForceFinishUnit.ValueMember = "Key";
            comboForceFinishUnit.DataSource = TimeUnitNames;
            comboForceFinishUnit.BindingContext = new System.Windows.Forms.BindingContext();


            comboRepetitionDurationUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            comboRepetitionDurationUnit.DisplayMember = "Value";
            comboRepetitionDurationUnit.ValueMember = "Key";
            comboRepetitionDurationUnit.DataSource = TimeUnitNames;
            comboRepetitionDurationUnit.BindingContext = new System.Windows.Forms.BindingContext();
        }
        void CheckScreen() {
            panel6.Enabled = !rbDeactivated.Checked;
            groupBox3.Enabled = !rbDeactivated.Checked;

            numMaxDelay.Enabled = cbDelayTask.Checked;
            comboMaxDelayUnit.Enabled = cbDelayTask.Checked;

            numRepetition.Enabled = cbRepeatTask.Checked;
            comboRepetitionUnit.Enabled = cbRepeatTask.Checked;
            numRepetitionDuration.Enabled = cbRepeatTask.Checked;
            comboRepetitionDurationUnit.Enabled = cbRepeatTask.Checked;
            cbEndTaskOnRepetitionFinish.Enabled = cbRepeatTask.Checked;

            numForceFinish.Enabled = cbForceFinish.Checked;
            comboForceFinishUnit.Enabled = cbForceFinish.Checked;

            dtpGlobalEndTime.Enabled = cbGlobalEnd.Checked;
            dtpGlobalEndDate.Enabled = cbGlobalEnd.Checked;
        }
        #endregion

        #region Events Code

        private void anyRadionButton_CheckedChanged(object sender, EventArgs e) {

            //hide all custom panels
            foreach (var item in groupBox2.Controls)
            {
                (item as Control).Visible = false;
            }

            if (sender == rbDeactivated && rbDeactivated.Checked) {
                Schedule.TriggerType = TaskSchedulerTriggerTypes.none;
                Schedule.Active = false;
            }
            else if (sender == rbRunOnce && rbRunOnce.Checked) {
                Schedule.TriggerType = TaskSchedulerTriggerTypes.once;
                if (!IsInitializing) Schedule.Active = true;
            }
            else if (sender == bRunDaily && bRunDaily.Checked) {
                myDailyChoice.Activate();
                myDailyChoice.Visible = true;
                if (!IsInitializing) Schedule.Active = true;
            }


            if (sender == rbRunWeekly && rbRunWeekly.Checked) {
                myWeeklyChoice.Activate();
                myWeeklyChoice.Visible = true;
                if (!IsInitializing) Schedule.Active = true;
            }

            if (sender == rbRunMonthly && rbRunMonthly.Checked) {
                myMonthlyChoice.Activate();
                myMonthlyChoice.Visible = true;
                if (!IsInitializing) Schedule.Active = true;
            }

            cbActive.Checked = Schedule.Active;
            OnChanged();
            //checking components enabled state in function of switches
            CheckScreen();
        }

        private void dtpGlobalStartDate_ValueChanged(object sender, EventArgs e) {
            Schedule.GlobalStartDate = dtpGlobalStartDate.Value.Date.Add(dtpGlobalStartTime.Value.TimeOfDay);
            OnChanged();
        }

        private void cbDelayTask_CheckedChanged(object sender, EventArgs e) {
            if (cbDelayTask.Checked) {
                numMaxDelay_ValueChanged(null, null);
                comboMaxDelayUnit_SelectedValueChanged(null, null);
            }
            else {
                _Schedule.MaxDelay = null;
                _Schedule.MaxDelayUnit = TaskSchedulerTimeUnits.none;
                OnChanged();
            }
            CheckScreen();
        }

        private void numMaxDelay_ValueChanged(object sender, EventArgs e) {
            _Schedule.MaxDelay = (int)numMaxDelay.Value;
            OnChanged();
        }

        private void comboMaxDelayUnit_SelectedValueChanged(object sender, EventArgs e) {
            object val = comboMaxDelayUnit.SelectedValue;
            if (val != null && val.GetType() == typeof(TaskSchedulerTimeUnits)) {
                _Schedule.MaxDelayUnit = (TaskSchedulerTimeUnits)val;
                OnChanged();
            }
        }



        private void cbRepeatTask_CheckedChanged(object sender, EventArgs e) {
            if (cbRepeatTask.Checked) {
                numRepetition_ValueChanged(null, null);
                comboRepetitionUnit_SelectedValueChanged(null, null);

                numRepetitionDuration_ValueChanged(null, null);
                comboRepetitionDurationUnit_SelectedValueChanged(null, null);
            }
            else {
                Schedule.Repetition = null;
                Schedule.RepetitionUnit = TaskSchedulerTimeUnits.none;
                Schedule.RepetitionDuration = null;
                Schedule.RepetitionDurationUnit = TaskSchedulerTimeUnits.none;
                OnChanged();
            }
            CheckScreen();
        }

        private void numRepetition_ValueChanged(object sender, EventArgs e) {
            Schedule.Repetition = (int)numRepetition.Value;

            OnChanged();
        }

        private void comboRepetitionUnit_SelectedValueChanged(object sender, EventArgs e) {
            object val = comboRepetitionUnit.SelectedValue;
            if (val != null && val.GetType() == typeof(TaskSchedulerTimeUnits)) {
                _Schedule.RepetitionUnit = (TaskSchedulerTimeUnits)val;
                OnChanged();
            }
        }

        private void numRepetitionDuration_ValueChanged(object sender, EventArgs e) {
            Schedule.RepetitionDuration = (int)numRepetitionDuration.Value;

            OnChanged();
        }
        private void comboRepetitionDurationUnit_SelectedValueChanged(object sender, EventArgs e) {
            object val = comboRepetitionDurationUnit.SelectedValue;
            if (val != null && val.GetType() == typeof(TaskSchedulerTimeUnits)) {
                _Schedule.RepetitionDurationUnit = (TaskSchedulerTimeUnits)val;
                OnChanged();
            }
        }

        private void cbEndTaskOnRepetitionFinish_CheckedChanged(object sender, EventArgs e) {
            _Schedule.FinishTasksAtRepetitionEnd = cbEndTaskOnRepetitionFinish.Checked;
            OnChanged();
            
        }


        private void cbForceFinish_CheckedChanged(object sender, EventArgs e) {
            if (cbForceFinish.Checked) {
                numForceFinish_ValueChanged(null, null);
                comboForceFinishUnit_SelectedIndexChanged(null, null);
            }
            else {
                Schedule.Runtime = null;
                Schedule.RuntimeUnit = TaskSchedulerTimeUnits.none;
                OnChanged();
            }
            CheckScreen();
        }

        private void numForceFinish_ValueChanged(object sender, EventArgs e) {
            Schedule.Runtime = (int)numForceFinish.Value;
            OnChanged();
        }
        
        private void comboForceFinishUnit_SelectedIndexChanged(object sender, EventArgs e) {
            object val = comboForceFinishUnit.SelectedValue;
            if (val != null && val.GetType() == typeof(TaskSchedulerTimeUnits)) {
                _Schedule.RuntimeUnit = (TaskSchedulerTimeUnits)val;
                OnChanged();
            }
        }



        private void cbGlobalEnd_CheckedChanged(object sender, EventArgs e) {
            if (cbGlobalEnd.Checked) {
                dtpGlobalEndDate_ValueChanged(null, null);
            }
            else {
                Schedule.GlobalEndDate = null;
                OnChanged();
            }
            CheckScreen();
        }

        private void dtpGlobalEndDate_ValueChanged(object sender, EventArgs e) {
            Schedule.GlobalEndDate = dtpGlobalEndDate.Value.Date.Add(dtpGlobalEndTime.Value.TimeOfDay);
            OnChanged();
        }


        private void cbActive_CheckedChanged(object sender, EventArgs e) {
            Schedule.Active = cbActive.Checked;
            OnChanged();
            CheckScreen();
        }

        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScheduleMainControl));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panel6 = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.panel9 = new System.Windows.Forms.Panel();
            this.panel7 = new System.Windows.Forms.Panel();
            this.dtpGlobalStartTime = new System.Windows.Forms.DateTimePicker();
            this.panel8 = new System.Windows.Forms.Panel();
            this.dtpGlobalStartDate = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.rbRunMonthly = new System.Windows.Forms.RadioButton();
            this.panel5 = new System.Windows.Forms.Panel();
            this.rbRunWeekly = new System.Windows.Forms.RadioButton();
            this.panel4 = new System.Windows.Forms.Panel();
            this.bRunDaily = new System.Windows.Forms.RadioButton();
            this.panel3 = new System.Windows.Forms.Panel();
            this.rbRunOnce = new System.Windows.Forms.RadioButton();
            this.panel27 = new System.Windows.Forms.Panel();
            this.rbDeactivated = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.panel20 = new System.Windows.Forms.Panel();
            this.cbActive = new System.Windows.Forms.CheckBox();
            this.panel17 = new System.Windows.Forms.Panel();
            this.panel18 = new System.Windows.Forms.Panel();
            this.dtpGlobalEndTime = new System.Windows.Forms.DateTimePicker();
            this.panel19 = new System.Windows.Forms.Panel();
            this.dtpGlobalEndDate = new System.Windows.Forms.DateTimePicker();
            this.cbGlobalEnd = new System.Windows.Forms.CheckBox();
            this.panel15 = new System.Windows.Forms.Panel();
            this.panel16 = new System.Windows.Forms.Panel();
            this.comboForceFinishUnit = new System.Windows.Forms.ComboBox();
            this.panel23 = new System.Windows.Forms.Panel();
            this.numForceFinish = new System.Windows.Forms.NumericUpDown();
            this.cbForceFinish = new System.Windows.Forms.CheckBox();
            this.panel13 = new System.Windows.Forms.Panel();
            this.panel14 = new System.Windows.Forms.Panel();
            this.cbEndTaskOnRepetitionFinish = new System.Windows.Forms.CheckBox();
            this.panel11 = new System.Windows.Forms.Panel();
            this.panel12 = new System.Windows.Forms.Panel();
            this.comboRepetitionDurationUnit = new System.Windows.Forms.ComboBox();
            this.panel25 = new System.Windows.Forms.Panel();
            this.numRepetitionDuration = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.panel24 = new System.Windows.Forms.Panel();
            this.comboRepetitionUnit = new System.Windows.Forms.ComboBox();
            this.panel22 = new System.Windows.Forms.Panel();
            this.numRepetition = new System.Windows.Forms.NumericUpDown();
            this.cbRepeatTask = new System.Windows.Forms.CheckBox();
            this.panel10 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.comboMaxDelayUnit = new System.Windows.Forms.ComboBox();
            this.panel21 = new System.Windows.Forms.Panel();
            this.numMaxDelay = new System.Windows.Forms.NumericUpDown();
            this.cbDelayTask = new System.Windows.Forms.CheckBox();
            this.panel26 = new System.Windows.Forms.Panel();
            this.groupBox1.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel7.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.panel20.SuspendLayout();
            this.panel18.SuspendLayout();
            this.panel16.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numForceFinish)).BeginInit();
            this.panel14.SuspendLayout();
            this.panel12.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRepetitionDuration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRepetition)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxDelay)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.panel6);
            this.groupBox1.Controls.Add(this.panel2);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.groupBox2);
            this.panel6.Controls.Add(this.panel9);
            this.panel6.Controls.Add(this.panel7);
            resources.ApplyResources(this.panel6, "panel6");
            this.panel6.Name = "panel6";
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // panel9
            // 
            resources.ApplyResources(this.panel9, "panel9");
            this.panel9.Name = "panel9";
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.dtpGlobalStartTime);
            this.panel7.Controls.Add(this.panel8);
            this.panel7.Controls.Add(this.dtpGlobalStartDate);
            this.panel7.Controls.Add(this.label1);
            resources.ApplyResources(this.panel7, "panel7");
            this.panel7.Name = "panel7";
            // 
            // dtpGlobalStartTime
            // 
            resources.ApplyResources(this.dtpGlobalStartTime, "dtpGlobalStartTime");
            this.dtpGlobalStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtpGlobalStartTime.Name = "dtpGlobalStartTime";
            this.dtpGlobalStartTime.ShowUpDown = true;
            this.dtpGlobalStartTime.ValueChanged += new System.EventHandler(this.dtpGlobalStartDate_ValueChanged);
            // 
            // panel8
            // 
            resources.ApplyResources(this.panel8, "panel8");
            this.panel8.Name = "panel8";
            // 
            // dtpGlobalStartDate
            // 
            resources.ApplyResources(this.dtpGlobalStartDate, "dtpGlobalStartDate");
            this.dtpGlobalStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpGlobalStartDate.Name = "dtpGlobalStartDate";
            this.dtpGlobalStartDate.ValueChanged += new System.EventHandler(this.dtpGlobalStartDate_ValueChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rbRunMonthly);
            this.panel2.Controls.Add(this.panel5);
            this.panel2.Controls.Add(this.rbRunWeekly);
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Controls.Add(this.bRunDaily);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Controls.Add(this.rbRunOnce);
            this.panel2.Controls.Add(this.panel27);
            this.panel2.Controls.Add(this.rbDeactivated);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // rbRunMonthly
            // 
            resources.ApplyResources(this.rbRunMonthly, "rbRunMonthly");
            this.rbRunMonthly.Name = "rbRunMonthly";
            this.rbRunMonthly.UseVisualStyleBackColor = true;
            this.rbRunMonthly.CheckedChanged += new System.EventHandler(this.anyRadionButton_CheckedChanged);
            // 
            // panel5
            // 
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Name = "panel5";
            // 
            // rbRunWeekly
            // 
            resources.ApplyResources(this.rbRunWeekly, "rbRunWeekly");
            this.rbRunWeekly.Name = "rbRunWeekly";
            this.rbRunWeekly.UseVisualStyleBackColor = true;
            this.rbRunWeekly.CheckedChanged += new System.EventHandler(this.anyRadionButton_CheckedChanged);
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // bRunDaily
            // 
            resources.ApplyResources(this.bRunDaily, "bRunDaily");
            this.bRunDaily.Name = "bRunDaily";
            this.bRunDaily.UseVisualStyleBackColor = true;
            this.bRunDaily.CheckedChanged += new System.EventHandler(this.anyRadionButton_CheckedChanged);
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // rbRunOnce
            // 
            resources.ApplyResources(this.rbRunOnce, "rbRunOnce");
            this.rbRunOnce.Name = "rbRunOnce";
            this.rbRunOnce.UseVisualStyleBackColor = true;
            this.rbRunOnce.CheckedChanged += new System.EventHandler(this.anyRadionButton_CheckedChanged);
            // 
            // panel27
            // 
            resources.ApplyResources(this.panel27, "panel27");
            this.panel27.Name = "panel27";
            // 
            // rbDeactivated
            // 
            resources.ApplyResources(this.rbDeactivated, "rbDeactivated");
            this.rbDeactivated.Checked = true;
            this.rbDeactivated.Name = "rbDeactivated";
            this.rbDeactivated.TabStop = true;
            this.rbDeactivated.UseVisualStyleBackColor = true;
            this.rbDeactivated.CheckedChanged += new System.EventHandler(this.anyRadionButton_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.panel20);
            this.groupBox3.Controls.Add(this.panel17);
            this.groupBox3.Controls.Add(this.panel18);
            this.groupBox3.Controls.Add(this.panel15);
            this.groupBox3.Controls.Add(this.panel16);
            this.groupBox3.Controls.Add(this.panel13);
            this.groupBox3.Controls.Add(this.panel14);
            this.groupBox3.Controls.Add(this.panel11);
            this.groupBox3.Controls.Add(this.panel12);
            this.groupBox3.Controls.Add(this.panel10);
            this.groupBox3.Controls.Add(this.panel1);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // panel20
            // 
            this.panel20.Controls.Add(this.cbActive);
            resources.ApplyResources(this.panel20, "panel20");
            this.panel20.Name = "panel20";
            // 
            // cbActive
            // 
            this.cbActive.Checked = true;
            this.cbActive.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.cbActive, "cbActive");
            this.cbActive.Name = "cbActive";
            this.cbActive.UseVisualStyleBackColor = true;
            this.cbActive.CheckedChanged += new System.EventHandler(this.cbActive_CheckedChanged);
            // 
            // panel17
            // 
            resources.ApplyResources(this.panel17, "panel17");
            this.panel17.Name = "panel17";
            // 
            // panel18
            // 
            this.panel18.Controls.Add(this.dtpGlobalEndTime);
            this.panel18.Controls.Add(this.panel19);
            this.panel18.Controls.Add(this.dtpGlobalEndDate);
            this.panel18.Controls.Add(this.cbGlobalEnd);
            resources.ApplyResources(this.panel18, "panel18");
            this.panel18.Name = "panel18";
            // 
            // dtpGlobalEndTime
            // 
            resources.ApplyResources(this.dtpGlobalEndTime, "dtpGlobalEndTime");
            this.dtpGlobalEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtpGlobalEndTime.Name = "dtpGlobalEndTime";
            this.dtpGlobalEndTime.ShowUpDown = true;
            this.dtpGlobalEndTime.ValueChanged += new System.EventHandler(this.dtpGlobalEndDate_ValueChanged);
            // 
            // panel19
            // 
            resources.ApplyResources(this.panel19, "panel19");
            this.panel19.Name = "panel19";
            // 
            // dtpGlobalEndDate
            // 
            resources.ApplyResources(this.dtpGlobalEndDate, "dtpGlobalEndDate");
            this.dtpGlobalEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpGlobalEndDate.Name = "dtpGlobalEndDate";
            this.dtpGlobalEndDate.ValueChanged += new System.EventHandler(this.dtpGlobalEndDate_ValueChanged);
            // 
            // cbGlobalEnd
            // 
            resources.ApplyResources(this.cbGlobalEnd, "cbGlobalEnd");
            this.cbGlobalEnd.Name = "cbGlobalEnd";
            this.cbGlobalEnd.UseVisualStyleBackColor = true;
            this.cbGlobalEnd.CheckedChanged += new System.EventHandler(this.cbGlobalEnd_CheckedChanged);
            // 
            // panel15
            // 
            resources.ApplyResources(this.panel15, "panel15");
            this.panel15.Name = "panel15";
            // 
            // panel16
            // 
            this.panel16.Controls.Add(this.comboForceFinishUnit);
            this.panel16.Controls.Add(this.panel23);
            this.panel16.Controls.Add(this.numForceFinish);
            this.panel16.Controls.Add(this.cbForceFinish);
            resources.ApplyResources(this.panel16, "panel16");
            this.panel16.Name = "panel16";
            // 
            // comboForceFinishUnit
            // 
            resources.ApplyResources(this.comboForceFinishUnit, "comboForceFinishUnit");
            this.comboForceFinishUnit.FormattingEnabled = true;
            this.comboForceFinishUnit.Name = "comboForceFinishUnit";
            this.comboForceFinishUnit.SelectedIndexChanged += new System.EventHandler(this.comboForceFinishUnit_SelectedIndexChanged);
            // 
            // panel23
            // 
            resources.ApplyResources(this.panel23, "panel23");
            this.panel23.Name = "panel23";
            // 
            // numForceFinish
            // 
            resources.ApplyResources(this.numForceFinish, "numForceFinish");
            this.numForceFinish.Name = "numForceFinish";
            this.numForceFinish.Value = new decimal(new int[] { 3, 0, 0, 0 });
            this.numForceFinish.ValueChanged += new System.EventHandler(this.numForceFinish_ValueChanged);
            // 
            // cbForceFinish
            // 
            resources.ApplyResources(this.cbForceFinish, "cbForceFinish");
            this.cbForceFinish.Name = "cbForceFinish";
            this.cbForceFinish.UseVisualStyleBackColor = true;
            this.cbForceFinish.CheckedChanged += new System.EventHandler(this.cbForceFinish_CheckedChanged);
            // 
            // panel13
            // 
            resources.ApplyResources(this.panel13, "panel13");
            this.panel13.Name = "panel13";
            // 
            // panel14
            // 
            this.panel14.Controls.Add(this.cbEndTaskOnRepetitionFinish);
            resources.ApplyResources(this.panel14, "panel14");
            this.panel14.Name = "panel14";
            // 
            // cbEndTaskOnRepetitionFinish
            // 
            resources.ApplyResources(this.cbEndTaskOnRepetitionFinish, "cbEndTaskOnRepetitionFinish");
            this.cbEndTaskOnRepetitionFinish.Name = "cbEndTaskOnRepetitionFinish";
            this.cbEndTaskOnRepetitionFinish.UseVisualStyleBackColor = true;
            this.cbEndTaskOnRepetitionFinish.CheckedChanged += new System.EventHandler(this.cbEndTaskOnRepetitionFinish_CheckedChanged);
            // 
            // panel11
            // 
            resources.ApplyResources(this.panel11, "panel11");
            this.panel11.Name = "panel11";
            // 
            // panel12
            // 
            this.panel12.Controls.Add(this.comboRepetitionDurationUnit);
            this.panel12.Controls.Add(this.panel25);
            this.panel12.Controls.Add(this.numRepetitionDuration);
            this.panel12.Controls.Add(this.label2);
            this.panel12.Controls.Add(this.panel24);
            this.panel12.Controls.Add(this.comboRepetitionUnit);
            this.panel12.Controls.Add(this.panel22);
            this.panel12.Controls.Add(this.numRepetition);
            this.panel12.Controls.Add(this.cbRepeatTask);
            resources.ApplyResources(this.panel12, "panel12");
            this.panel12.Name = "panel12";
            // 
            // comboRepetitionDurationUnit
            // 
            resources.ApplyResources(this.comboRepetitionDurationUnit, "comboRepetitionDurationUnit");
            this.comboRepetitionDurationUnit.FormattingEnabled = true;
            this.comboRepetitionDurationUnit.Name = "comboRepetitionDurationUnit";
            this.comboRepetitionDurationUnit.SelectedValueChanged += new System.EventHandler(this.comboRepetitionDurationUnit_SelectedValueChanged);
            // 
            // panel25
            // 
            resources.ApplyResources(this.panel25, "panel25");
            this.panel25.Name = "panel25";
            // 
            // numRepetitionDuration
            // 
            resources.ApplyResources(this.numRepetitionDuration, "numRepetitionDuration");
            this.numRepetitionDuration.Name = "numRepetitionDuration";
            this.numRepetitionDuration.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numRepetitionDuration.ValueChanged += new System.EventHandler(this.numRepetitionDuration_ValueChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // panel24
            // 
            resources.ApplyResources(this.panel24, "panel24");
            this.panel24.Name = "panel24";
            // 
            // comboRepetitionUnit
            // 
            resources.ApplyResources(this.comboRepetitionUnit, "comboRepetitionUnit");
            this.comboRepetitionUnit.FormattingEnabled = true;
            this.comboRepetitionUnit.Name = "comboRepetitionUnit";
            this.comboRepetitionUnit.SelectedValueChanged += new System.EventHandler(this.comboRepetitionUnit_SelectedValueChanged);
            // 
            // panel22
            // 
            resources.ApplyResources(this.panel22, "panel22");
            this.panel22.Name = "panel22";
            // 
            // numRepetition
            // 
            resources.ApplyResources(this.numRepetition, "numRepetition");
            this.numRepetition.Name = "numRepetition";
            this.numRepetition.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numRepetition.ValueChanged += new System.EventHandler(this.numRepetition_ValueChanged);
            // 
            // cbRepeatTask
            // 
            resources.ApplyResources(this.cbRepeatTask, "cbRepeatTask");
            this.cbRepeatTask.Name = "cbRepeatTask";
            this.cbRepeatTask.UseVisualStyleBackColor = true;
            this.cbRepeatTask.CheckedChanged += new System.EventHandler(this.cbRepeatTask_CheckedChanged);
            // 
            // panel10
            // 
            resources.ApplyResources(this.panel10, "panel10");
            this.panel10.Name = "panel10";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.comboMaxDelayUnit);
            this.panel1.Controls.Add(this.panel21);
            this.panel1.Controls.Add(this.numMaxDelay);
            this.panel1.Controls.Add(this.cbDelayTask);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // comboMaxDelayUnit
            // 
            resources.ApplyResources(this.comboMaxDelayUnit, "comboMaxDelayUnit");
            this.comboMaxDelayUnit.FormattingEnabled = true;
            this.comboMaxDelayUnit.Name = "comboMaxDelayUnit";
            this.comboMaxDelayUnit.SelectedValueChanged += new System.EventHandler(this.comboMaxDelayUnit_SelectedValueChanged);
            // 
            // panel21
            // 
            resources.ApplyResources(this.panel21, "panel21");
            this.panel21.Name = "panel21";
            // 
            // numMaxDelay
            // 
            resources.ApplyResources(this.numMaxDelay, "numMaxDelay");
            this.numMaxDelay.Name = "numMaxDelay";
            this.numMaxDelay.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numMaxDelay.ValueChanged += new System.EventHandler(this.numMaxDelay_ValueChanged);
            // 
            // cbDelayTask
            // 
            resources.ApplyResources(this.cbDelayTask, "cbDelayTask");
            this.cbDelayTask.Name = "cbDelayTask";
            this.cbDelayTask.UseVisualStyleBackColor = true;
            this.cbDelayTask.CheckedChanged += new System.EventHandler(this.cbDelayTask_CheckedChanged);
            // 
            // panel26
            // 
            resources.ApplyResources(this.panel26, "panel26");
            this.panel26.Name = "panel26";
            // 
            // ScheduleMainControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.panel26);
            this.Controls.Add(this.groupBox1);
            this.Name = "ScheduleMainControl";
            this.groupBox1.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.panel20.ResumeLayout(false);
            this.panel18.ResumeLayout(false);
            this.panel16.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numForceFinish)).EndInit();
            this.panel14.ResumeLayout(false);
            this.panel12.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numRepetitionDuration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRepetition)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numMaxDelay)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

    }
}
