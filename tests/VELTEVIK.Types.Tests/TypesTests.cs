using System;
using System.Collections.Generic;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using Xunit;

namespace VELTEVIK.Types.Tests
{
    public class TypesTests
    {
        [Fact]
        public void WhereClause_OrListAndedToProcessFilter_KeepsItsMeaning()
        {
            // As the processes build it: an OR list of ids, ANDed to the configured filter.
            string ids = "";
            foreach (string id in new[] { "A'1", "B2" })
                ids = ids.AddOrWhereClause("Nummer eq '" + id.ToEscapedSql() + "'");
            Assert.Equal("(Nummer eq 'A''1') OR (Nummer eq 'B2')", ids);
            Assert.Equal("(x = 1 or y = 2) AND ((Nummer eq 'A''1') OR (Nummer eq 'B2'))", "x = 1 or y = 2".AddAndWhereClause(ids));
            Assert.Equal(ids, "".AddAndWhereClause(ids));
        }

        [Fact]
        public void QueryFilter_TextIsEscapedInLike()
        {
            var column = new VeltevikQuerySchemaColumn("Name", ColumnTypes.String);
            Assert.Equal("data.Name LIKE '%O''Brien%'", VeltevikUtils.GetQueryFilterStatement(column, QueryFilterOperatorTypes.CONTAINS, "O'Brien", OdbcTypes.SQL));
        }

        [Fact]
        public void Process_XmlRoundTrip_AsStoredByServer()
        {
            var process = new MultiChildBase { Name = "P1", SourceObject = "Adressen" };
            process.ChildMappings.Add(new VeltevikMapping());
            process.SetParam("Version", "42");
            Type[] known = { typeof(MultiChildBase) };
            var copy = VeltevikUtils.DeserializeFromXml<ProcessBase>(VeltevikUtils.SerializeIntoXml<ProcessBase>(process, known), known);
            var child = Assert.IsType<MultiChildBase>(copy);
            Assert.Equal("Adressen", child.SourceObject);
            Assert.Single(child.ChildMappings);
            Assert.Equal("42", child.GetParam("Version"));
            Assert.Equal(42, child.GetParam<int?>("Version"));
        }

        class NamedA { public string Name { get; set; } public int Count; }
        class NamedB { public string Name { get; set; } public int Count; }

        [Fact]
        public void SynchObjects_CopiesSameNamedMembersBetweenTypes()
        {
            var target = new NamedB();
            VeltevikUtils.SynchObjects(new NamedA { Name = "Alpha", Count = 3 }, target);
            Assert.Equal("Alpha", target.Name);
            Assert.Equal(3, target.Count);
        }

        [Fact]
        public void ObjectGroup_Copy_IsDeep()
        {
            var group = new VeltevikObjectGroup("Contact");
            group.Objects.Add(new VeltevikObject("Contact") { LinkType = "Owner" });
            var copy = group.Copy();
            copy.Objects[0].LinkType = "Billing";
            Assert.Equal("Owner", group.Objects[0].LinkType);

            var schemaGroup = new VeltevikSchemaObjectGroup("Contact", new VeltevikSchemaObject("Contact")) { LinkTypes = { "Owner" } };
            var schemaCopy = schemaGroup.Copy();
            schemaCopy.LinkTypes[0] = "Billing";
            Assert.Equal(new[] { "Contact", "Contact", "Owner" }, new[] { schemaCopy.Name, schemaCopy.SchemaObject.Name, schemaGroup.LinkTypes[0] });
        }

        [Fact]
        public void RepeatIds_CountUpAndStayUnique()
        {
            var repeat = new List<VeltevikParam> { new VeltevikParam("Account".SetRepeatCount(), "7") };
            repeat.AddRangeUnique(new[] { new VeltevikParam("ACCOUNT|1", "7"), new VeltevikParam(repeat[0].Name.SetRepeatCount(), "8") });
            Assert.Equal(2, repeat.Count);
            Assert.Equal(2, repeat[1].Name.GetRepeatCount());
        }

        [Fact]
        public void MappingDate_ComparedToTheSecond()
        {
            var stored = new DateTime(2026, 3, 1, 10, 0, 5);
            Assert.Equal(0, stored.AddMilliseconds(997).DateTimeCompareTo(stored));
            Assert.True(stored.AddSeconds(1).DateTimeCompareTo(stored) > 0);
        }

        [Fact]
        public void DailySchedule_NextRunAndDelay()
        {
            var schedule = new VeltevikTaskScheduler(TaskSchedulerTriggerTypes.daily)
            {
                GlobalStartDate = new DateTime(2026, 1, 1, 8, 0, 0),
                BaseIntervall = 1,
                BaseIntervallUnit = TaskSchedulerTimeUnits.day,
                MaxDelay = 2,
                MaxDelayUnit = TaskSchedulerTimeUnits.hour
            };
            var late = new DateTime(2026, 1, 5, 9, 0, 0);
            Assert.Equal(new DateTime(2026, 1, 6, 8, 0, 0), schedule.GetNextActionDate(late, false));
            Assert.Equal(late, schedule.GetNextActionDate(late, true));
            var dayBeforeStart = new DateTime(2025, 12, 31, 7, 0, 0);
            Assert.Equal(schedule.GlobalStartDate, schedule.GetNextActionDate(dayBeforeStart, true));
            Assert.Equal(schedule.GlobalStartDate, schedule.GetNextActionDate(dayBeforeStart, false));
        }

        [Fact]
        public void OnceAndMonthlySchedule_NoRunWhenNoneIsLeft()
        {
            // One run at 08:00, repeated every 2 hours up to 14:00.
            var once = new VeltevikTaskScheduler(TaskSchedulerTriggerTypes.once)
            {
                GlobalStartDate = new DateTime(2026, 1, 1, 8, 0, 0),
                Repetition = 2,
                RepetitionUnit = TaskSchedulerTimeUnits.hour,
                RepetitionDuration = 6,
                RepetitionDurationUnit = TaskSchedulerTimeUnits.hour
            };
            Assert.Equal(new DateTime(2026, 1, 1, 10, 0, 0), once.GetNextActionDate(new DateTime(2026, 1, 1, 9, 0, 0), false));
            Assert.Null(once.GetNextActionDate(new DateTime(2026, 1, 1, 15, 0, 0), false));
            Assert.Null(once.GetNextActionDate(new DateTime(2026, 1, 2, 9, 0, 0), false));

            // Day 31 only, in months of 30 days only.
            var monthly = new VeltevikTaskScheduler(TaskSchedulerTriggerTypes.monthly)
            {
                GlobalStartDate = new DateTime(2026, 1, 1, 8, 0, 0),
                MonthlyDayChoiceType = TaskSchedulerMonthlyDaysChoiceTypes.manual
            };
            monthly.Months.ForEach(month => month.IsChecked = DateTime.DaysInMonth(2026, month.MonthNumber) == 30);
            monthly.Days.Find(day => day.DayNmuber == 31).IsChecked = true;
            Assert.Null(monthly.GetNextActionDate(new DateTime(2026, 1, 1), false));
        }

        [Fact]
        public void WeeklySchedule_PlanWeeksAndSaturdayDelay()
        {
            // Mondays every two weeks from Monday 2026-01-05: the week of the 12th is off.
            var mondays = new VeltevikTaskScheduler(TaskSchedulerTriggerTypes.weekly)
            {
                GlobalStartDate = new DateTime(2026, 1, 5, 8, 0, 0),
                BaseIntervall = 2,
                BaseIntervallUnit = TaskSchedulerTimeUnits.week
            };
            mondays.DayNames[0].SetDayCheck(DayOfWeek.Monday, true);
            Assert.Equal(new DateTime(2026, 1, 19, 8, 0, 0), mondays.GetNextActionDate(new DateTime(2026, 1, 13, 9, 0, 0), false));

            // Saturdays, a run may start up to 2 hours late.
            var saturdays = new VeltevikTaskScheduler(TaskSchedulerTriggerTypes.weekly)
            {
                GlobalStartDate = new DateTime(2026, 1, 3, 8, 0, 0),
                BaseIntervall = 1,
                BaseIntervallUnit = TaskSchedulerTimeUnits.week,
                MaxDelay = 2,
                MaxDelayUnit = TaskSchedulerTimeUnits.hour
            };
            saturdays.DayNames[0].SetDayCheck(DayOfWeek.Saturday, true);
            var late = new DateTime(2026, 1, 10, 9, 0, 0);
            Assert.Equal(late, saturdays.GetNextActionDate(late, true));
            Assert.Equal(new DateTime(2026, 1, 17, 8, 0, 0), saturdays.GetNextActionDate(late, false));
        }
    }
}
