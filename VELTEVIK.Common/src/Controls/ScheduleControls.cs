/*
 * Provides the schedule page: a ScheduleMainControl shows the selected object's
 * VeltevikTaskScheduler, and each change is written back through SetSchedule and reported. The
 * daily, weekly and monthly choice controls bind check boxes to the schedule's fields by keeping
 * each box's getter in its Tag. RefreshValues reads all getters under the Refreshing flag, while
 * user edits go through Changed, which applies the setter and calls Main.OnChanged. Activate
 * switches the schedule's trigger type and unit and fills in defaults before refreshing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using VELTEVIK.Types;
using VELTEVIK.Types.Interfaces;

namespace VELTEVIK.Common.Controls
{
    /// <summary>The schedule of a process or data service in a ScheduleMainControl</summary>
    public class DefaultScheduleControl<T> : ConfigControlBase<T> where T : class, IVeltevikConfigurable<T>
    {
        private readonly Func<T, VeltevikTaskScheduler> GetSchedule;
        private readonly Action<T, VeltevikTaskScheduler> SetSchedule;
        private readonly ScheduleMainControl MainControl = new ScheduleMainControl() { Dock = DockStyle.Fill };

        public DefaultScheduleControl(T SelectedObject, Func<T, VeltevikTaskScheduler> GetSchedule, Action<T, VeltevikTaskScheduler> SetSchedule)
        {
            this.GetSchedule = GetSchedule;
            this.SetSchedule = SetSchedule;
            DisplayName = GlobalLocalizedStrings.Localize("CAPT_Schedule");
            Controls.Add(MainControl);
            // "Deactivated" (trigger type none) reaches the object as no schedule, which the save hooks skip.
            MainControl.Changed += () => { SetSchedule(this.SelectedObject, MainControl.Schedule.TriggerType == TaskSchedulerTriggerTypes.none ? null : MainControl.Schedule); OnValueChanged("Schedule", MainControl.Schedule); };
            // Assigning the object calls ShowObject, which loads its schedule into MainControl.
            this.SelectedObject = SelectedObject;
        }

        protected override void ShowObject()
        {
            if (SelectedObject == null)
                return;
            // An object with no schedule is shown a new schedule whose trigger type is none; the
            // object receives it only once the user changes something.
            MainControl.Schedule = GetSchedule(SelectedObject) ?? new VeltevikTaskScheduler(TaskSchedulerTriggerTypes.none);
        }
    }

    public class DefaultProcessScheduleControl : DefaultScheduleControl<ProcessBase>
    {
        public DefaultProcessScheduleControl(ProcessBase Process) : base(Process, p => p.ProcessSchedule, (p, s) => p.ProcessSchedule = s) { }
    }

    public class DefaultDataServiceScheduleControl : DefaultScheduleControl<DataServiceBase>
    {
        public DefaultDataServiceScheduleControl(DataServiceBase DataService) : base(DataService, d => d.ServiceSchedule, (d, s) => d.ServiceSchedule = s) { }
    }

    /// <summary>The part of the ScheduleMainControl for one trigger type: Activate sets it on the schedule, RefreshValues shows the schedule's values</summary>
    public abstract class ScheduleChoiceBase : UserControl
    {
        protected readonly ScheduleMainControl Main;
        protected readonly FlowLayoutPanel Panel = new FlowLayoutPanel() { Dock = DockStyle.Fill, AutoScroll = true };
        /// <summary>
        /// The interval is limited to 1 through 999. Each choice control has its own instance,
        /// which only the daily and weekly choices add to their panel.
        /// </summary>
        protected readonly NumericUpDown Intervall = new NumericUpDown() { Minimum = 1, Maximum = 999, Width = 60 };
        /// <summary>
        /// Refreshing is true while RefreshValues sets the controls, so Changed ignores the events
        /// those assignments fire.
        /// </summary>
        private bool Refreshing;

        protected ScheduleChoiceBase(ScheduleMainControl Main, TaskSchedulerTriggerTypes TriggerType, TaskSchedulerTimeUnits Unit)
        {
            this.Main = Main;
            this.TriggerType = TriggerType;
            this.Unit = Unit;
            Controls.Add(Panel);
            // Each change of the interval writes BaseIntervall and notifies Main, unless values
            // are being refreshed.
            Intervall.ValueChanged += (s, e) => Changed(() => Main.Schedule.BaseIntervall = (int)Intervall.Value);
        }

        protected TaskSchedulerTriggerTypes TriggerType { get; private set; }
        protected TaskSchedulerTimeUnits Unit { get; private set; }

        /// <summary>
        /// While refreshing, neither the setter nor Main.OnChanged runs, so loading values never
        /// writes them back.
        /// </summary>
        protected void Changed(Action Change)
        {
            if (Refreshing)
                return;
            Change();
            Main.OnChanged();
        }

        protected CheckBox AddCheckBox(string Text, Func<bool> Get, Action<bool> Set)
        {
            // The getter is kept in Tag for RefreshValues, which casts the Tag of every check box
            // on Panel to Func<bool>; any check box added to Panel without one would break that
            // cast.
            var box = new CheckBox() { Text = Text, AutoSize = true, Tag = Get };
            box.CheckedChanged += (s, e) => Changed(() => Set(box.Checked));
            Panel.Controls.Add(box);
            return box;
        }

        public void Activate()
        {
            Main.Schedule.TriggerType = TriggerType;
            // A unit of none marks the monthly choice, which has no interval and sets the day
            // choice type instead.
            if (Unit != TaskSchedulerTimeUnits.none)
            {
                Main.Schedule.BaseIntervallUnit = Unit;
                // An interval of zero or less is raised to 1, for example when switching from a
                // schedule whose trigger type was none.
                if (Main.Schedule.BaseIntervall <= 0)
                    Main.Schedule.BaseIntervall = 1;
            }
            else if (Main.Schedule.MonthlyDayChoiceType == TaskSchedulerMonthlyDaysChoiceTypes.none)
                Main.Schedule.MonthlyDayChoiceType = TaskSchedulerMonthlyDaysChoiceTypes.manual;
            RefreshValues();
        }

        public void RefreshValues()
        {
            Refreshing = true;
            // The shown value is clamped without changing the schedule: 0 shows 1 and 1500 shows
            // 999, and Refreshing keeps the clamped value from being written back.
            Intervall.Value = Math.Max(1, Math.Min(999, Main.Schedule.BaseIntervall));
            foreach (var box in Panel.Controls.OfType<CheckBox>())
                box.Checked = ((Func<bool>)box.Tag)();
            Refreshing = false;
        }

        protected void AddDayNames(VeltevikTaskSchedulerDayCounters Counter, string Prefix)
        {
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                // Copying the loop variable gives each closure its own day.
                DayOfWeek d = day;
                // The entry is looked up on every call, so the current schedule's DayNames is
                // always used. First requires an entry for the counter, and throws if there is
                // none.
                Func<VeltevikTaskSchedulerCheckedDayNames> names = () => Main.Schedule.DayNames.First(n => n.DayCounter == Counter);
                // The label is the prefix followed by the current culture's abbreviated day name,
                // in DayOfWeek order starting with Sunday.
                AddCheckBox(Prefix + CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(d), () => names().HasDayChecked(d), v => names().SetDayCheck(d, v));
            }
        }
    }

    public class ScheduleControlDailyChoice : ScheduleChoiceBase
    {
        public ScheduleControlDailyChoice(ScheduleMainControl Main) : base(Main, TaskSchedulerTriggerTypes.daily, TaskSchedulerTimeUnits.day)
        {
            Panel.Controls.Add(new Label() { Text = GlobalLocalizedStrings.Localize("SchedulerDays"), AutoSize = true });
            Panel.Controls.Add(Intervall);
        }
    }

    public class ScheduleControlWeeklyChoice : ScheduleChoiceBase
    {
        public ScheduleControlWeeklyChoice(ScheduleMainControl Main) : base(Main, TaskSchedulerTriggerTypes.weekly, TaskSchedulerTimeUnits.week)
        {
            Panel.Controls.Add(new Label() { Text = GlobalLocalizedStrings.Localize("SchedulerWeeks"), AutoSize = true });
            Panel.Controls.Add(Intervall);
            // The flow break puts the weekday boxes on a new row below the interval.
            Panel.SetFlowBreak(Intervall, true);
            // The weekly choice uses only the DayNames entry for the first counter, with no
            // prefix.
            AddDayNames(VeltevikTaskSchedulerDayCounters.first, "");
        }
    }

    /// <summary>Months, and either days of the month or weekdays of the first to fifth week</summary>
    public class ScheduleControlMonthlyChoice : ScheduleChoiceBase
    {
        public ScheduleControlMonthlyChoice(ScheduleMainControl Main) : base(Main, TaskSchedulerTriggerTypes.monthly, TaskSchedulerTimeUnits.none)
        {
            // Month m maps to Months[m - 1], so the schedule needs at least 12 month entries.
            for (int month = 1; month <= 12; month++)
            {
                int m = month;
                AddCheckBox(CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(m), () => Main.Schedule.Months[m - 1].IsChecked, v => Main.Schedule.Months[m - 1].IsChecked = v);
            }
            // Unchecking sets manual, never none, so the day choice type stays set after any edit.
            AddCheckBox(TaskSchedulerMonthlyDaysChoiceTypes.automatic.ToString(), () => Main.Schedule.MonthlyDayChoiceType == TaskSchedulerMonthlyDaysChoiceTypes.automatic,
                v => Main.Schedule.MonthlyDayChoiceType = v ? TaskSchedulerMonthlyDaysChoiceTypes.automatic : TaskSchedulerMonthlyDaysChoiceTypes.manual);
            // Day boxes 1 through 32 map to Days[0] through Days[31], so the schedule needs at
            // least 32 day entries.
            for (int day = 1; day <= 32; day++)
            {
                int d = day;
                AddCheckBox(d.ToString(), () => Main.Schedule.Days[d - 1].IsChecked, v => Main.Schedule.Days[d - 1].IsChecked = v);
            }
            // Each counter value gets seven weekday boxes labelled with the counter's name, for
            // example "first Mon" under an English culture. Each needs a DayNames entry for that
            // counter.
            foreach (VeltevikTaskSchedulerDayCounters counter in Enum.GetValues(typeof(VeltevikTaskSchedulerDayCounters)))
                AddDayNames(counter, counter + " ");
        }
    }
}
