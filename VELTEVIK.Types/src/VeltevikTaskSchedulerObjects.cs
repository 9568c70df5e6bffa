/*
 * Computes when a scheduled task should next run, from a trigger kind (once, daily, weekly or
 * monthly), a start date whose time of day fixes the run time, optional delay, repetition and end
 * settings, and checkbox lists of months, day numbers and weekdays. VeltevikTaskScheduler owns
 * those lists and rebuilds them when its trigger type changes away from a non-none value.
 * GetNextActionDate validates the settings, branches by trigger type and falls back to
 * CheckForRepeatDate for repeats within a run day. GetDateList chains it to list successive runs,
 * starting each search one second after the previous result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VELTEVIK.Types
{
    #region Task Scheduler Basic Classes

    /// <summary>
    /// Holds one schedule and answers when it fires next. Settings are plain properties checked
    /// only by Validate, which every date computation reaches first, so an inconsistent schedule
    /// makes the date methods throw rather than return a date.
    /// </summary>
    [Serializable()]
    public class VeltevikTaskScheduler
    {
        private TaskSchedulerTriggerTypes _TriggerType;
        private List<VeltevikTaskSchedulerCheckedMonth> _Months;
        private List<VeltevikTaskSchedulerCheckedDay> _Days;
        private List<VeltevikTaskSchedulerCheckedDayNames> _DayNames;
        /// <summary>
        /// Defaults to midnight on the day the object is created. Its time-of-day part is the run
        /// time that every trigger branch adds to candidate dates.
        /// </summary>
        private DateTime _GlobalStartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

        /// <summary>
        /// Leaves Months, Days and DayNames null. They must be assigned before validating or
        /// computing weekly or monthly dates, because Validate and those branches dereference them.
        /// </summary>
        public VeltevikTaskScheduler() { }

        /// <summary>
        /// SetTriggerType rebuilds the lists only when the old type was not none, so they are built
        /// here explicitly. Afterwards all 12 months and 32 days are unchecked, and DayNames is
        /// shaped for the trigger type.
        /// </summary>
        public VeltevikTaskScheduler(TaskSchedulerTriggerTypes triggerType)
        {
            SetTriggerType(triggerType);
            InitMonths();
            InitDays();
            InitDayNames(triggerType);
        }

        #region Properties

        /// <summary>
        /// Assigning a different type while the current one is not none discards all month, day and
        /// weekday selections, so set the type before setting the checks.
        /// </summary>
        public TaskSchedulerTriggerTypes TriggerType
        {
            get { return _TriggerType; }
            set
            {
                SetTriggerType(value);
            }
        }

        public TaskSchedulerMonthlyDaysChoiceTypes MonthlyDayChoiceType { get; set; }

        public DateTime GlobalStartDate
        {
            get { return _GlobalStartDate; }
            set { _GlobalStartDate = value; }
        }

        /// <summary>
        /// Gives the gap between plan dates. Validate requires it to be positive, in days for daily
        /// triggers and in weeks for weekly ones; the once and monthly branches ignore it.
        /// </summary>
        public int BaseIntervall { get; set; }

        public TaskSchedulerTimeUnits BaseIntervallUnit { get; set; }

        /// <summary>
        /// Sets how long after a missed run the search start may itself be returned when allowDelay
        /// is set. The weekly branch applies no delay when it is null.
        /// </summary>
        public int? MaxDelay { get; set; }

        public TaskSchedulerTimeUnits MaxDelayUnit { get; set; }

        /// <summary>
        /// Sets the step between repeated runs on a run day. When it is set, RepetitionDuration
        /// must be set too; it bounds the window of repeats after the day's run time.
        /// </summary>
        public int? Repetition { get; set; }

        public TaskSchedulerTimeUnits RepetitionUnit { get; set; }

        public int? RepetitionDuration { get; set; }

        public TaskSchedulerTimeUnits RepetitionDurationUnit { get; set; }

        public bool FinishTasksAtRepetitionEnd { get; set; }

        public int? Runtime { get; set; }

        public TaskSchedulerTimeUnits RuntimeUnit { get; set; }

        /// <summary>
        /// Sets the last allowed moment: a search that starts after it, or a result that falls
        /// after it, yields null.
        /// </summary>
        public DateTime? GlobalEndDate { get; set; }

        public bool Active { get; set; }

        public List<VeltevikTaskSchedulerCheckedMonth> Months
        {
            get { return _Months; }
            set { _Months = value; }
        }

        public List<VeltevikTaskSchedulerCheckedDay> Days
        {
            get { return _Days; }
            set { _Days = value; }
        }

        public List<VeltevikTaskSchedulerCheckedDayNames> DayNames
        {
            get { return _DayNames; }
            set { _DayNames = value; }
        }

        #endregion

        /// <summary>
        /// Does nothing when the type is unchanged. Leaving none keeps the current lists, which may
        /// be null; leaving any other type replaces them with fresh unchecked lists shaped for the
        /// new type.
        /// </summary>
        public void SetTriggerType(TaskSchedulerTriggerTypes triggerType)
        {
            if (triggerType != _TriggerType)
            {
                if (_TriggerType != TaskSchedulerTriggerTypes.none)
                {
                    _Months = null;
                    _Days = null;
                    _DayNames = null;
                    InitMonths();
                    InitDays();
                    InitDayNames(triggerType);
                }
                _TriggerType = triggerType;
            }
        }

        private void InitMonths()
        {
            _Months = new List<VeltevikTaskSchedulerCheckedMonth>();
            for (var monthNumber = 1; monthNumber <= 12; monthNumber++)
            {
                _Months.Add(new VeltevikTaskSchedulerCheckedMonth(monthNumber, false));
            }
        }

        private void InitDays()
        {
            _Days = new List<VeltevikTaskSchedulerCheckedDay>();
            // Day 32 stands for the last day of the month: the monthly manual branch marks the
            // final date for it, whatever the month's length.
            for (var dayNumber = 1; dayNumber <= 32; dayNumber++)
            {
                _Days.Add(new VeltevikTaskSchedulerCheckedDay(dayNumber, false));
            }
        }

        /// <summary>
        /// Weekly schedules get a single weekday set under the first counter. Monthly ones get five
        /// sets for counter values 0 to 4, one per occurrence of a weekday within a month. Other
        /// types get an empty list.
        /// </summary>
        public void InitDayNames(TaskSchedulerTriggerTypes desiredTriggerType)
        {
            if(desiredTriggerType == TaskSchedulerTriggerTypes.weekly)
            {
                _DayNames = new List<VeltevikTaskSchedulerCheckedDayNames>();
                _DayNames.Add(new VeltevikTaskSchedulerCheckedDayNames(VeltevikTaskSchedulerDayCounters.first));
            }
            else if (desiredTriggerType == TaskSchedulerTriggerTypes.monthly)
            {
                _DayNames = new List<VeltevikTaskSchedulerCheckedDayNames>();
                for (var counter = 0; counter <= 4; counter++)
                {
                    _DayNames.Add(new VeltevikTaskSchedulerCheckedDayNames((VeltevikTaskSchedulerDayCounters)counter));
                }
            }
            else
            {
                _DayNames = new List<VeltevikTaskSchedulerCheckedDayNames>();
            }
        }

        /// <summary>
        /// Checks the rules in a fixed order and reports only the first violation. With
        /// throwException true the exception is rethrown, otherwise it is returned; null means the
        /// settings passed. Months, Days and DayNames must be non-null for the checks that read
        /// them.
        /// </summary>
        public Exception Validate(bool throwException)
        {
            try
            {
                #region Check General Triggering
                if (TriggerType == TaskSchedulerTriggerTypes.none)
                {
                    throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler1"));
                }
                switch (TriggerType)
                {
                    case TaskSchedulerTriggerTypes.monthly:
                        if (MonthlyDayChoiceType == TaskSchedulerMonthlyDaysChoiceTypes.none)
                        {
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler2"));
                        }
                        if (Months.Count(month => month.IsChecked == true) <= 0)
                        {
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler3"));
                        }
                        if (MonthlyDayChoiceType == TaskSchedulerMonthlyDaysChoiceTypes.manual)
                        {
                            if (Days.Count(day => day.IsChecked == true) <= 0)
                            {
                                throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler4"));
                            }
                        }
                        if (MonthlyDayChoiceType == TaskSchedulerMonthlyDaysChoiceTypes.automatic)
                        {
                            if (DayNames.Count(dn => dn.HasCheckedDays() == true) <= 0)
                            {
                                throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler4"));
                            }
                        }
                        break;
                    case TaskSchedulerTriggerTypes.weekly:
                        if (BaseIntervall <= 0)
                        {
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler5"));
                        }
                        if (BaseIntervallUnit != TaskSchedulerTimeUnits.week) //set repetitiontype fixed to weekly
                        {
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler6"));
                        }
                        // Requiring at least one checked weekday here is what lets the open-ended
                        // weekly search in GetNextActionDate terminate.
                        if (DayNames.Count(dn => dn.DayCounter == VeltevikTaskSchedulerDayCounters.first && dn.HasCheckedDays() == true) <= 0)
                        {
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler4"));
                        }
                        break;
                    case TaskSchedulerTriggerTypes.daily:
                        if (BaseIntervall <= 0)
                        {
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler7"));
                        }
                        if (BaseIntervallUnit != TaskSchedulerTimeUnits.day) //set repetitiontype fixed to daily
                        {
                            throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler8"));
                        }
                        break;
                    default: //triggertype = once
                        break;
                }

                // An amount without a unit cannot be added to a date, so each optional amount set
                // here needs its unit, and a repetition also needs a duration to bound it.
                if (MaxDelay.HasValue && MaxDelayUnit == TaskSchedulerTimeUnits.none)
                {
                    throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler9"));
                }

                if (Repetition.HasValue && RepetitionUnit == TaskSchedulerTimeUnits.none)
                {
                    throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler10"));
                }

                if (Repetition.HasValue && !RepetitionDuration.HasValue)
                {
                    throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler11"));
                }

                if (Repetition.HasValue && RepetitionDuration.HasValue && RepetitionDurationUnit == TaskSchedulerTimeUnits.none)
                {
                    throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler12"));
                }

                if (Runtime.HasValue && RuntimeUnit == TaskSchedulerTimeUnits.none)
                {
                    throw new Exception(GlobalLocalizedStrings.Localize("ERR_Scheduler13"));
                }
                #endregion
            }
            catch (Exception ex)
            {
                if (throwException == true)
                {
                    throw ex;
                }
                else
                {
                    return ex;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first repeat of a run day at or after checkStartDate. Repeats start one
        /// Repetition step after the day's run time, so the run itself is never returned, and stop
        /// at run time plus RepetitionDuration. If the steps are in minutes, with run 08:00, step
        /// 30, duration 120 and check 09:10, the candidates are 08:30, 09:00 and 09:30, and 09:30
        /// is returned; a check at 10:05 passes 10:00 and gets null.
        /// </summary>
        private DateTime? CheckForRepeatDate(DateTime checkStartDate, DateTime day)
        {
            Validate(true);
            var nextDate = new DateTime?();
            if (Repetition != null)
            {
                var repeatDate = day.Date.Add(GlobalStartDate.TimeOfDay);
                var endOfRepeat = repeatDate.AddIntervall(RepetitionDuration, RepetitionDurationUnit);
                while (repeatDate <= endOfRepeat)
                {
                    repeatDate = repeatDate.AddIntervall(Repetition, RepetitionUnit);
                    if (checkStartDate <= repeatDate && repeatDate <= endOfRepeat)
                    {
                        nextDate = repeatDate;
                        break;
                    }
                }
            }
            return nextDate;
        }

        /// <summary>
        /// Returns the latest plan date (GlobalStartDate plus whole BaseIntervall steps) that is
        /// not after startDate, or GlobalStartDate itself when startDate is earlier. With one-day
        /// steps from the 1st at 08:00, a startDate of the 5th at 10:00 gives the 5th at 08:00, and
        /// the 5th at 07:00 gives the 4th at 08:00. It steps one interval at a time, so the work
        /// grows with the distance from GlobalStartDate.
        /// </summary>
        private DateTime GetLastPlanDate(DateTime startDate)
        {
            Validate(true);
            var plandate = GlobalStartDate;
            while (plandate <= startDate.AddIntervall((-1 * BaseIntervall), BaseIntervallUnit))
            {
                plandate = plandate.AddIntervall(BaseIntervall, BaseIntervallUnit);
            }
            return plandate;
        }

        public DateTime? GetNextActionDate(bool allowDelay)
        {
            var startDate = DateTime.Now;
            if (GlobalStartDate > startDate)
            {
                startDate = new DateTime(GlobalStartDate.Ticks);
            }

            return GetNextActionDate(startDate, allowDelay);
        }

        /// <summary>
        /// Returns the next run at or after startDate, or null when there is none before
        /// GlobalEndDate. With allowDelay, a run that was due before startDate but is still inside
        /// its MaxDelay window yields startDate itself.
        /// </summary>
        public DateTime? GetNextActionDate(DateTime startDate, bool allowDelay)
        {
            Validate(true);

            if (GlobalEndDate != null && startDate > GlobalEndDate.Value)
            {
                return null;
            }

            DateTime? nextDate = null;

            switch (TriggerType)
            {
                // A single run: GlobalStartDate if it has not been reached, otherwise startDate
                // inside the delay window, otherwise a repeat on the start day.
                case TaskSchedulerTriggerTypes.once:
                    if (startDate <= GlobalStartDate)
                    {
                        nextDate = GlobalStartDate;
                    }
                    else if (allowDelay == true && startDate <= GlobalStartDate.AddIntervall(MaxDelay, MaxDelayUnit))
                    {
                        nextDate = startDate;
                    }
                    else
                    {
                        nextDate = CheckForRepeatDate(startDate, GlobalStartDate);
                    }
                    break;
                case TaskSchedulerTriggerTypes.daily:
                    // planDate is the latest plan date not after startDate, so startDate <=
                    // planDate holds only when they coincide or the schedule has not begun. If the
                    // delay window and the day's repeats both fail, the next plan day at run time
                    // follows.
                    var planDate = GetLastPlanDate(startDate);
                    if (startDate <= planDate)
                    {
                        nextDate = planDate;
                    }
                    else if (allowDelay && startDate <= planDate.AddIntervall(MaxDelay, MaxDelayUnit))
                    {
                        nextDate = startDate;
                    }
                    if (nextDate == null)
                    {
                        nextDate = CheckForRepeatDate(startDate, planDate);
                        if (nextDate == null)
                        {
                            nextDate = planDate.Date.Add(GlobalStartDate.TimeOfDay).AddIntervall(BaseIntervall, BaseIntervallUnit);
                        }
                    }
                    break;
                case TaskSchedulerTriggerTypes.weekly:
                    // Scans from Sunday up to startDate's weekday and keeps the last checked day
                    // of this week, at run time, as the anchor for the delay window. For example,
                    // a Wednesday startDate with Monday and Wednesday checked anchors on Wednesday
                    // at run time.
                    DateTime? firstWeekDate = null;
                    var weekCheckDay = startDate.AddDays(-(int)startDate.DayOfWeek); //movement to sunday of the week of startdate
                    while (weekCheckDay.DayOfWeek <= startDate.DayOfWeek)
                    {
                        if (DayNames.FirstOrDefault(dayName => dayName.DayCounter == VeltevikTaskSchedulerDayCounters.first)
                                    .HasDayChecked(weekCheckDay.DayOfWeek))
                        {
                            firstWeekDate = weekCheckDay.Date.Add(GlobalStartDate.TimeOfDay);
                        }
                        weekCheckDay = weekCheckDay.AddDays(1);
                        if (weekCheckDay.DayOfWeek == DayOfWeek.Sunday) //sunday < startdate
                        {
                            break;
                        }
                    }
                    var weekDate = startDate;
                    // Only weeks a whole number of intervals away from the start week are plan weeks.
                    var weekShift = ((weekDate.Date.AddDays(-(int)weekDate.DayOfWeek) - GlobalStartDate.Date.AddDays(-(int)GlobalStartDate.DayOfWeek)).Days / 7) % BaseIntervall;
                    // C# % keeps the sign of the dividend, so a startDate week before the start
                    // week gives a negative shift; adding BaseIntervall maps it into 0 to
                    // BaseIntervall-1.
                    if (weekShift < 0) weekShift += BaseIntervall;
                    if (weekShift != 0)
                    {
                        // In an off-week, jump to Sunday of the next plan week at run time and
                        // drop the delay anchor, because it lies in an unplanned week. With
                        // BaseIntervall 2 and startDate three weeks after the start week, the
                        // shift is 1, so the search moves one week ahead to the fourth week.
                        weekDate = weekDate.Date.AddDays(7 * (BaseIntervall - weekShift) - (int)weekDate.DayOfWeek).Add(GlobalStartDate.TimeOfDay);
                        firstWeekDate = null;
                    }
                    while (nextDate == null)
                    {
                        // Walks the rest of the current week. The first day keeps weekDate's own
                        // time and later days use the run time, so the run-time test below accepts
                        // every later checked day but accepts the first day only before its run
                        // time has passed.
                        for (var weekDay = (int)weekDate.DayOfWeek; weekDay < 7; weekDay++)
                        {
                            var diff = weekDay - (int)weekDate.DayOfWeek;
                            var check = weekDate.AddDays(diff);
                            if (diff > 0)
                            {
                                check = check.Date.Add(GlobalStartDate.TimeOfDay);
                            }
                            var isDayChecked = DayNames.FirstOrDefault(dn => dn.DayCounter == VeltevikTaskSchedulerDayCounters.first).HasDayChecked(check.DayOfWeek);

                            if (allowDelay == true)
                            {
                                // This test compares weekDate against the delay anchor regardless
                                // of whether the current day is checked. On the first pass check
                                // equals weekDate, so a start inside the window returns startDate
                                // itself.
                                if (MaxDelay != null && firstWeekDate != null && weekDate <= firstWeekDate.Value.AddIntervall(MaxDelay, MaxDelayUnit))
                                {
                                    nextDate = check;
                                    break;
                                }
                            }
                            if (isDayChecked && check.TimeOfDay <= GlobalStartDate.TimeOfDay)
                            {
                                nextDate = check.Date.Add(GlobalStartDate.TimeOfDay);
                                break;
                            }
                            if (nextDate == null && isDayChecked)
                            {
                                // Reached only for a checked first day whose run time has passed;
                                // it tries that day's repeats from the current moment.
                                nextDate = CheckForRepeatDate(check, check);
                                if (nextDate != null) break;
                            }
                        }
                        if (nextDate != null) break;
                        // Advances by BaseIntervall weeks (Validate fixes the unit) and restarts
                        // on that week's Sunday.
                        weekDate = weekDate.Date.AddIntervall(BaseIntervall, BaseIntervallUnit).Add(GlobalStartDate.TimeOfDay);
                        weekDate = weekDate.AddDays(-(int)weekDate.DayOfWeek);
                    }

                    break;
                case TaskSchedulerTriggerTypes.monthly:
                    var monthDate = startDate;
                    // The calendar repeats every 400 years, so no match within that span means none at all.
                    var monthsSearched = 0;
                    while (nextDate == null && monthsSearched++ < 400 * 12)
                    {
                        // Subtracting the day number lands on the last day of the previous month,
                        // so firstMonthday is the 1st of monthDate's month; only its year and
                        // month are used.
                        var lastMonthday = monthDate.AddDays(-monthDate.Day);
                        var firstMonthday = lastMonthday.AddDays(1);
                        if (Months.FirstOrDefault(month => month.MonthNumber == monthDate.Month).IsChecked)
                        {
                            // Lists every date of the month, flagged when chosen. SortedList keeps
                            // them in date order, so the scan below meets the earliest flagged
                            // date first and the per-weekday lists come out in order.
                            var monthDays = new SortedList<DateTime, bool>();
                            for (var day = 1; day <= DateTime.DaysInMonth(firstMonthday.Year, firstMonthday.Month); day++)
                            {
                                var date = new DateTime(firstMonthday.Year, firstMonthday.Month, day);
                                monthDays.Add(date, false);
                            }
                            // Counter C selects the DayNames entry whose counter value is C and
                            // marks the (C+1)th occurrence of each checked weekday. When the last
                            // counter's occurrence does not exist, that weekday's last occurrence
                            // is marked instead: with the five default counters, a month with four
                            // Fridays and the fifth-Friday box checked marks the fourth Friday.
                            if (MonthlyDayChoiceType == TaskSchedulerMonthlyDaysChoiceTypes.automatic && DayNames != null && DayNames.Count > 1)
                            {
                                for (var C = 0; C < DayNames.Count; C++)
                                {
                                    for (var i = 0; i < 7; i++)
                                    {
                                        var dayList = monthDays.Keys.ToList().FindAll(dt => (byte)dt.DayOfWeek == i);
                                        var check = DayNames.FirstOrDefault(dayName => (int)dayName.DayCounter == C).HasDayChecked((DayOfWeek)i);
                                        if (dayList.Count > C && check)
                                        {
                                            monthDays[dayList[C]] = true;
                                        }
                                        else if (C == DayNames.Count - 1 && check && dayList.Count > 0)
                                        {
                                            monthDays[dayList[dayList.Count - 1]] = true; //exceeds daynames list count 
                                        }
                                    }
                                }
                            }
                            if (MonthlyDayChoiceType == TaskSchedulerMonthlyDaysChoiceTypes.manual && Days != null && Days.Count > 0)
                            {
                                foreach (var day in Days)
                                {
                                    // Checked day numbers beyond the month's length are skipped,
                                    // except 32, which marks the month's last date; a checked day
                                    // 31 therefore never fires in April.
                                    if (day.IsChecked && day.DayNmuber <= DateTime.DaysInMonth(firstMonthday.Year, firstMonthday.Month))
                                    {
                                        monthDays[new DateTime(firstMonthday.Year, firstMonthday.Month, day.DayNmuber)] = true;
                                    }
                                    else if (day.DayNmuber == 32 && day.IsChecked)
                                    {
                                        var last = monthDays.Keys[monthDays.Count - 1];
                                        monthDays[last] = true;
                                    }
                                }
                            }
                            // Takes the earliest flagged date whose run time is not before
                            // startDate. An earlier flagged date can still yield startDate inside
                            // its delay window, or a repeat that has not passed yet.
                            foreach (var monthDay in monthDays.Keys)
                            {
                                if (monthDays[monthDay] == true)
                                {
                                    if (monthDay.Date.Add(GlobalStartDate.TimeOfDay) >= startDate)
                                    {
                                        nextDate = monthDay.Date.Add(GlobalStartDate.TimeOfDay);
                                        break;
                                    }
                                    if (allowDelay == true && monthDay.Date.Add(GlobalStartDate.TimeOfDay).AddIntervall(MaxDelay, MaxDelayUnit) >= startDate)
                                    {
                                        nextDate = startDate;
                                        break;
                                    }
                                    if (nextDate == null)
                                    {
                                        nextDate = CheckForRepeatDate(startDate, monthDay);
                                        if (nextDate != null)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (nextDate != null) break;

                        // AddMonths keeps the day where possible and otherwise clamps it, so
                        // January 31 becomes February 28 or 29; only the month matters on the next
                        // pass. The 4800-month cap leaves null when no date ever qualifies.
                        monthDate = monthDate.Date.AddMonths(1);
                    }
                    break;
            }

            if (GlobalEndDate != null && nextDate > GlobalEndDate.Value)
            {
                return null;
            }

            return nextDate;
        }

        public List<DateTime> GetDateList(int maxDates)
        {
            return GetDateList(DateTime.Now, maxDates);
        }

        /// <summary>
        /// Lists up to maxDates runs from startDate, which is clamped to now. Only the first search
        /// allows delay, so a missed run can appear once as the start moment but never for later
        /// entries. The list ends early when no further run exists.
        /// </summary>
        public List<DateTime> GetDateList(DateTime startDate, int maxDates)
        {
            Validate(true);
            if (startDate < DateTime.Now)
            {
                startDate = DateTime.Now;
            }
            var retList = new List<DateTime>();
            DateTime? newDate = startDate;
            for (var i = 0; i < maxDates; i++)
            {
                newDate = GetNextActionDate(newDate.Value, i == 0);
                if (newDate == null) break;

                retList.Add(newDate.Value);
                newDate = newDate.Value.AddSeconds(1); //to avoid that the latest date will be run again, generally
            }

            return retList;
        }
    }

    /// <summary>
    /// Holds seven weekday checkboxes for one counter: the single weekly set, or in monthly
    /// schedules the set for one occurrence of a weekday within a month.
    /// </summary>
    [Serializable()]
    public class VeltevikTaskSchedulerCheckedDayNames
    {
        private List<VeltevikTaskSchedulerCheckedDayName> _DayNames;

        protected VeltevikTaskSchedulerCheckedDayNames() { }
        public VeltevikTaskSchedulerCheckedDayNames(VeltevikTaskSchedulerDayCounters dayCounter)
        {
            DayCounter = dayCounter;
            InitDayNames();
        }

        public VeltevikTaskSchedulerCheckedDayNames(VeltevikTaskSchedulerDayCounters dayCounter, List<VeltevikTaskSchedulerCheckedDayName> dayNames)
        {
            DayCounter = dayCounter;
            DayNames = dayNames;
        }

        public VeltevikTaskSchedulerDayCounters DayCounter { get; set; }

        public List<VeltevikTaskSchedulerCheckedDayName> DayNames
        {
            get { return _DayNames; }
            set { _DayNames = value; }
        }

        private void InitDayNames()
        {
            _DayNames = new List<VeltevikTaskSchedulerCheckedDayName>();
            _DayNames.Add(new VeltevikTaskSchedulerCheckedDayName(DayOfWeek.Monday, false));
            _DayNames.Add(new VeltevikTaskSchedulerCheckedDayName(DayOfWeek.Tuesday, false));
            _DayNames.Add(new VeltevikTaskSchedulerCheckedDayName(DayOfWeek.Wednesday, false));
            _DayNames.Add(new VeltevikTaskSchedulerCheckedDayName(DayOfWeek.Thursday, false));
            _DayNames.Add(new VeltevikTaskSchedulerCheckedDayName(DayOfWeek.Friday, false));
            _DayNames.Add(new VeltevikTaskSchedulerCheckedDayName(DayOfWeek.Saturday, false));
            _DayNames.Add(new VeltevikTaskSchedulerCheckedDayName(DayOfWeek.Sunday, false));
        }

        /// <summary>
        /// Reads the entry for that weekday, so DayNames must contain it; the seven-entry list
        /// built by InitDayNames does.
        /// </summary>
        public bool HasDayChecked(DayOfWeek dayName)
        {
            return DayNames.FirstOrDefault(d => d.DayName == dayName).IsChecked;
        }

        public bool HasCheckedDays()
        {
            return DayNames.Count(d => d.IsChecked == true) > 0;
        }
        
        /// <summary>
        /// First throws InvalidOperationException when the weekday has no entry; it does not add
        /// one.
        /// </summary>
        public void SetDayCheck(DayOfWeek dayName, bool check)
        {
            DayNames.First(dn => dn.DayName == dayName)
                    .IsChecked = check;
        }
    }

    /// <summary>
    /// A day-of-month checkbox. Numbers run from 1 to 32, where 32 means the last day of the month.
    /// </summary>
    [Serializable()]
    public class VeltevikTaskSchedulerCheckedDay
    {
        private int _DayNmuber;

        protected VeltevikTaskSchedulerCheckedDay() { }

        public VeltevikTaskSchedulerCheckedDay(int dayNumber, bool isChecked)
        {
            SetDayNumber(dayNumber);
            IsChecked = isChecked;
        }

        public int DayNmuber
        {
            get { return _DayNmuber; }
            set { SetDayNumber(value); }
        }

        public bool IsChecked { get; set; }

        /// <summary>
        /// Both the constructor and the DayNmuber setter go through here, so assigned numbers stay
        /// within 1 to 32; the protected parameterless constructor leaves the number at 0.
        /// </summary>
        private void SetDayNumber(int dayNumber)
        {
            if (dayNumber < 1 || dayNumber > 32)
            {
                throw new ArgumentOutOfRangeException("dayNumber", "day number must be an integer from 1 to 32");
            }
            _DayNmuber = dayNumber;
        }
    }
    #endregion
}
