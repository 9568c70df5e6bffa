/*
 * Builds Administrator forms and controls directly, with no server, and drives their non-public
 * handlers through reflection. The constructor sets up the display and global configuration before
 * each test, because xUnit creates a new instance of the class for every test. The Process and
 * Service helpers build objects whose schedule flags the tree code reads. Call, ConsoleText and
 * Field then reach private methods, child consoles and console fields to check several areas: tree
 * nodes, message routing, what the property dialog does on OK, schedule and mapping pages, record
 * filters and client status events. Each test disposes the forms it creates through using blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VELTEVIK.Administrator.Classes;
using VELTEVIK.Administrator.Controls;
using VELTEVIK.Administrator.Forms;
using VELTEVIK.Common;
using VELTEVIK.Common.Controls;
using VELTEVIK.DataConversion.Operations;
using VELTEVIK.DataConversion.Tests;
using VELTEVIK.Types;
using VELTEVIK.Types.Const;
using VELTEVIK.Types.DataConversion;
using VELTEVIK.Types.Interfaces;
using Xunit;

namespace VELTEVIK.Administrator.Tests
{
    /// <summary>What the Administrator decides itself: the tree nodes and pages it shows for the server's objects,
    /// where the server's messages go, and what its property dialog does on OK. No server is needed.</summary>
    public class AdministratorTests
    {
        /// <summary>
        /// Because xUnit builds a new instance for each test, these settings are applied again
        /// before every test: Display.Ensure is called, RunOnServer is set to false and
        /// LogSupressLogFiles is set.
        /// </summary>
        public AdministratorTests()
        {
            Display.Ensure();
            VeltevikGlobalConfig.Instance.RunOnServer = false;
            VeltevikGlobalConfig.Instance.LogSupressLogFiles = true;
        }

        /// <summary>
        /// The name is "Process " followed by the ID, so ID 4 gives "Process 4", which is the text
        /// the tracing page label is expected to end with. The two flags choose which image index
        /// the tree node gets.
        /// </summary>
        static ProcessBase Process(int id, bool scheduled, bool hasActions)
        {
            ProcessBase p = new ProcessBase() { ID = id, Name = "Process " + id, IsScheduled = scheduled, HasScheduledActions = hasActions };
            // Every helper-built object is passed through SetLocalObject(false) before a test uses
            // it.
            p.SetLocalObject(false);
            return p;
        }

        /// <summary>
        /// Same as the process helper, but for data services, whose nodes get their own image
        /// indexes and tracing page type.
        /// </summary>
        static DataServiceBase Service(int id, bool scheduled, bool hasActions)
        {
            DataServiceBase s = new DataServiceBase() { ID = id, Name = "Service " + id, IsScheduled = scheduled, HasScheduledActions = hasActions };
            s.SetLocalObject(false);
            return s;
        }

        /// <summary>
        /// GetMethod finds only a non-public instance method with exactly this name. If the name is
        /// wrong, Invoke is called on null; if the name is overloaded, GetMethod throws
        /// AmbiguousMatchException. Exceptions raised inside the method come back wrapped in
        /// TargetInvocationException.
        /// </summary>
        static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>
        /// OfType looks only at direct children, and Single throws unless exactly one OutputConsole
        /// sits directly on the control.
        /// </summary>
        static string ConsoleText(Control control)
        {
            return control.Controls.OfType<OutputConsole>().Single().Text;
        }

        /// <summary>
        /// Reads a private OutputConsole field of ServerForm by name and returns its text. The cast
        /// fails if the field holds any other type.
        /// </summary>
        static string Field(ServerForm form, string name)
        {
            return ((OutputConsole)typeof(ServerForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text;
        }

        [Fact]
        public void TreeNodes_ShowScheduleState_AndKeepOneTracingPagePerObject()
        {
            using (ServerForm form = new ServerForm())
            {
                // The three calls cover scheduled with queued actions, scheduled without actions,
                // and not scheduled. The test expects the image indexes 6, 10 and 7 in that order.
                TreeNode queued = (TreeNode)Call(form, "GetProcessTreeNode", Process(1, true, true));
                TreeNode noQueue = (TreeNode)Call(form, "GetProcessTreeNode", Process(2, true, false));
                TreeNode off = (TreeNode)Call(form, "GetProcessTreeNode", Process(3, false, false));
                Assert.Equal(new[] { 6, 10, 7 }, new[] { queued.ImageIndex, noQueue.ImageIndex, off.ImageIndex });
                Assert.IsType<ProcessTracingControl>(queued.Tag);
                // A rebuilt tree reuses the page of the same process, so its console is kept.
                Assert.Same(queued.Tag, ((TreeNode)Call(form, "GetProcessTreeNode", Process(1, false, false))).Tag);

                // Data services use their own pair of indexes, 8 when scheduled with actions and 9
                // when off. They also get a different tracing control type, so service 1 must not
                // share the page of process 1.
                TreeNode service = (TreeNode)Call(form, "GetDataServiceTreeNode", Service(1, true, true));
                TreeNode serviceOff = (TreeNode)Call(form, "GetDataServiceTreeNode", Service(2, false, false));
                Assert.Equal(new[] { 8, 9 }, new[] { service.ImageIndex, serviceOff.ImageIndex });
                Assert.IsType<DataServiceTracingControl>(service.Tag);
                Assert.NotSame(queued.Tag, service.Tag);
            }
        }

        [Fact]
        public void TracingPage_ShowsStatusOfTheCurrentInstance()
        {
            ProcessBase process = Process(4, false, false);
            // These counters are expected to appear together in one label, each after a colon.
            process.ProcessStatus = new VeltevikProcessStatus() { ProcessId = 4, CountTotal = 10, CountSuccessful = 7, CountFailed = 2, CountRemaining = 1 };
            // A null first argument is accepted here. The page keeps the process and exposes it as
            // Tag.
            ProcessTracingControl page = new ProcessTracingControl(null, process);
            string[] texts = page.Controls.OfType<Label>().Select(l => l.Text).ToArray();
            Assert.Contains(texts, t => t.EndsWith("Process 4 (ID=4)"));
            Assert.Contains(texts, t => t.Contains(": 10") && t.Contains(": 7") && t.Contains(": 2") && t.Contains(": 1"));

            // After a reload the page shows the instance the form holds now.
            ProcessBase reloaded = Process(4, true, true);
            reloaded.Name = "Renamed";
            // Refresh is expected to look the object up by ID through GetObjectMethod and replace
            // Tag with the result. Any other ID returns null.
            page.GetObjectMethod = id => id == 4 ? reloaded : null;
            page.Refresh();
            Assert.Same(reloaded, page.Tag);
            Assert.Contains(page.Controls.OfType<Label>(), l => l.Text.EndsWith("Renamed (ID=4)"));
        }

        [Fact]
        public void ProcessMessages_GoToTheProcessConsole_OtherwiseToTheLocalOne()
        {
            using (ServerForm form = new ServerForm())
            {
                // Building the tree node for process 5 creates the tracing page that messages with
                // ProcessId 5 are routed to.
                ProcessTracingControl page = (ProcessTracingControl)((TreeNode)Call(form, "GetProcessTreeNode", Process(5, false, false))).Tag;
                // No node exists for ProcessId 99, so that message is expected only in the form's
                // local console.
                Call(form, "Process_Messages", new List<VeltevikMessage>()
                {
                    new VeltevikMessage(MessageLevels.Message, "first of 5") { ProcessId = 5, CreatedDate = DateTime.Now },
                    new VeltevikMessage(MessageLevels.Message, "for 99") { ProcessId = 99, CreatedDate = DateTime.Now }
                });
                Assert.Contains("first of 5", ConsoleText(page));
                Assert.DoesNotContain("for 99", ConsoleText(page));
                Assert.Contains("for 99", Field(form, "localConsole"));
            }
        }

        [Fact]
        public void ServerMessages_AreFilteredByLevel_AndMarkedAsServer()
        {
            using (ServerForm form = new ServerForm())
            {
                // A Message-level entry passes the server filter and DebugInfo does not. Entries
                // that are shown carry the SERVER marker in the server console.
                Call(form, "Server_Message", new VeltevikMessage(MessageLevels.Message, "shown"));
                Call(form, "Server_Message", new VeltevikMessage(MessageLevels.DebugInfo, "too detailed"));
                string server = Field(form, "serverConsole");
                Assert.Contains("shown", server);
                Assert.Contains("SERVER", server);
                Assert.DoesNotContain("too detailed", server);
                // Up to the debug level, server messages are also written to the local output.
                Assert.Contains("shown", Field(form, "localConsole"));
                Assert.DoesNotContain("too detailed", Field(form, "localConsole"));
            }
        }

        [Fact]
        public void PropertyDialog_ValidatesThenSaves_AndKeepsTheSavedId()
        {
            // The dialog edits this object in place, so an ID returned by a save is visible on
            // user afterwards.
            VeltevikUserConfig user = new VeltevikUserConfig(new VeltevikUser() { Name = "n", Logon = "l" });
            List<string> steps = new List<string>();
            using (ClassPropertyForm<VeltevikUserConfig> form = new ClassPropertyForm<VeltevikUserConfig>(user))
            {
                // A null result from ValidateMethod means no validation error, which lets OK go on
                // to SaveMethod. steps records the order of the two calls.
                form.ValidateMethod = u => { steps.Add("validate"); return null; };
                // SaveMethod receives the edited object and a progress callback and returns an ID.
                // The 42 returned here is written into user.ID.
                form.SaveMethod = (u, progress) => { steps.Add("save " + u.Logon); progress("saving"); return 42; };
                // The private click handler is called with the form as sender and empty arguments,
                // in place of a real button click.
                Call(form, "btnOK_Click", form, EventArgs.Empty);
                Assert.Equal(new[] { "validate", "save l" }, steps);
                Assert.Equal(42, user.ID);
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }

            // A save that returns no ID (the global configuration) leaves the object's ID alone.
            using (ClassPropertyForm<VeltevikUserConfig> form = new ClassPropertyForm<VeltevikUserConfig>(user) { SaveMethod = (u, progress) => 0 })
            {
                // This save returns 0, so user.ID must still hold the 42 from the first dialog.
                Call(form, "btnOK_Click", form, EventArgs.Empty);
                Assert.Equal(42, user.ID);
            }
        }

        /// <summary>A data service on the first commit's SQL data service, with its schedule page and save hook.</summary>
        class SqlService : DataServiceSql { }

        [Fact]
        public void SchedulePage_Deactivated_SavesAsNoSchedule()
        {
            SqlService service = new SqlService();
            // GetScheduleControl returns the config interface, so it is cast to Control to search
            // its radio buttons by name.
            IVeltevikConfigControl<DataServiceBase> page = service.GetScheduleControl();
            // Find with searchAllChildren set to true also searches nested containers. Single
            // fails if the name is missing or used twice.
            Func<string, RadioButton> choice = name => (RadioButton)((Control)page).Controls.Find(name, true).Single();
            // A new service shows "Deactivated"; OK calls the page's BeforeSave as the property dialog does.
            Assert.True(choice("rbDeactivated").Checked);
            // BeforeSave writes the page's choice back to the service. With Deactivated chosen,
            // ServiceSchedule ends up null rather than holding an inactive schedule.
            page.BeforeSave();
            Assert.Null(service.ServiceSchedule);

            // Switching to daily and saving gives a schedule with a daily trigger. Switching back
            // and saving clears it again, so both directions are covered.
            choice("bRunDaily").Checked = true;
            page.BeforeSave();
            Assert.Equal(TaskSchedulerTriggerTypes.daily, service.ServiceSchedule.TriggerType);

            choice("rbDeactivated").Checked = true;
            page.BeforeSave();
            Assert.Null(service.ServiceSchedule);
        }

        [Fact]
        public void SchedulePage_ShowsEachScheduleAsItIs_AndLoadingLeavesItUnchanged()
        {
            DateTime end = new DateTime(2030, 1, 2, 3, 4, 0);
            // Every optional part is set: delay, repetition with a duration, finishing at the end
            // of the repetition, runtime and a global end. So each option box should come up
            // checked.
            VeltevikTaskScheduler full = new VeltevikTaskScheduler(TaskSchedulerTriggerTypes.once) { Active = true, MaxDelay = 5, MaxDelayUnit = TaskSchedulerTimeUnits.minute,
                Repetition = 1, RepetitionUnit = TaskSchedulerTimeUnits.hour, RepetitionDuration = 2, RepetitionDurationUnit = TaskSchedulerTimeUnits.hour, FinishTasksAtRepetitionEnd = true,
                Runtime = 3, RuntimeUnit = TaskSchedulerTimeUnits.hour, GlobalEndDate = end };
            // A new control shows "Deactivated" and holds a schedule without a trigger.
            Assert.Equal(TaskSchedulerTriggerTypes.none, new ScheduleMainControl().Schedule.TriggerType);
            // Passing the schedule to the constructor loads it into the control's boxes.
            ScheduleMainControl control = new ScheduleMainControl(full);
            Func<string, CheckBox> box = name => (CheckBox)control.Controls.Find(name, true).Single();
            // One box for each option set in the full schedule. cbActive is checked separately
            // because it follows the trigger choice.
            string[] options = { "cbDelayTask", "cbRepeatTask", "cbEndTaskOnRepetitionFinish", "cbForceFinish", "cbGlobalEnd" };
            Assert.All(options, name => Assert.True(box(name).Checked));
            Assert.Equal(end, full.GlobalEndDate);

            // Paused schedules without options, shown next in the same control, keep their state and show no option of the first.
            foreach (VeltevikTaskScheduler paused in new[] { new VeltevikTaskScheduler(TaskSchedulerTriggerTypes.once),
                new VeltevikTaskScheduler(TaskSchedulerTriggerTypes.daily) { BaseIntervall = 1, BaseIntervallUnit = TaskSchedulerTimeUnits.day } })
            {
                // Reassigning Schedule reloads the same control. The boxes ticked for the full
                // schedule must clear, and Active, which these schedules never set, must stay
                // false after the load.
                control.Schedule = paused;
                Assert.False(paused.Active);
                Assert.False(box("cbActive").Checked);
                Assert.All(options, name => Assert.False(box(name).Checked));
            }

            // Choosing a trigger activates the schedule, and the box says so.
            ((RadioButton)control.Controls.Find("rbRunOnce", true).Single()).Checked = true;
            // Picking rbRunOnce must turn on Active in the schedule the control holds and tick
            // cbActive to match.
            Assert.True(control.Schedule.Active);
            Assert.True(box("cbActive").Checked);
        }

        /// <summary>
        /// Every schema object gets one string column x, so paths such as A.x and B.x resolve
        /// against it.
        /// </summary>
        static VeltevikSchemaObject SchemaObject(string name)
        {
            return new VeltevikSchemaObject(name) { Columns = new List<VeltevikSchemaColumn>() { new VeltevikSchemaColumn("x", ColumnTypes.String) } };
        }

        [Fact]
        public void MappingPage_UpdateIsOffWhileAGroupNodeIsSelected()
        {
            ProcessBase process = new ProcessBase() { SourceObject = "A", TargetObject = "B" };
            VeltevikSchemaObject source = SchemaObject("A");
            // The source object carries the group G. Its node in the source tree is expected to
            // have a null Tag, which is how the test finds it below.
            source.ObjectGroups = new List<VeltevikSchemaObjectGroup>() { new VeltevikSchemaObjectGroup("G", SchemaObject("G")) };
            process.Source = new ConnectionBase() { SchemaObjects = new List<VeltevikSchemaObject>() { source } };
            process.Target = new ConnectionBase() { SchemaObjects = new List<VeltevikSchemaObject>() { SchemaObject("B") } };
            process.Mappings = new List<VeltevikMapping>() { new VeltevikMapping() { SourcePath = "A.x", TargetPath = "B.x" } };
            // The page is hosted in a form that is shown, so its controls have window handles when
            // items and nodes are selected.
            using (Form form = new Form())
            {
                DefaultProcessMappingControl page = new DefaultProcessMappingControl(process);
                form.Controls.Add(page);
                form.Show();
                BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                ((ListView)page.MappingList.GetType().GetField("listView1", flags).GetValue(page.MappingList)).Items[0].Selected = true;
                Button update = (Button)typeof(DefaultProcessMappingControl).GetField("btn_update", flags).GetValue(page);
                Assert.True(update.Enabled);
                // A group node carries no column, so there is nothing to point the mapping at.
                TreeView sourceTree = (TreeView)typeof(DefaultProcessMappingControl).GetField("tv_source", flags).GetValue(page);
                // Single with a null Tag picks the group node among the top-level source nodes,
                // and it requires exactly one such node.
                sourceTree.SelectedNode = sourceTree.Nodes.Cast<TreeNode>().Single(n => n.Tag == null);
                // PerformClick raises Click only when the button can be selected. A disabled
                // button therefore leaves the mapping untouched.
                update.PerformClick();
                Assert.Equal("A.x", process.Mappings[0].SourcePath);
            }
        }

        [Fact]
        public void MappingPages_TypeFixForAYesNoTarget_ParsesTheSourceAsBool()
        {
            // ChildConversionSteps starts empty, so after the child page's fix it holds only that
            // one step.
            MultiChildBase process = new MultiChildBase() { SourceObject = "A", TargetObject = "B", ChildConversionSteps = new List<OperationBase>() };
            process.Source = new ConnectionBase() { SchemaObjects = new List<VeltevikSchemaObject>() { SchemaObject("A") } };
            process.Target = new ConnectionBase() { SchemaObjects = new List<VeltevikSchemaObject>() { SchemaObject("B") } };
            // The factory gives each page its own mapping object, from string column x to boolean
            // column b.
            Func<VeltevikMapping> mapping = () => new VeltevikMapping() { SourcePath = "A.x", TargetPath = "B.b",
                SourceColumn = new VeltevikSchemaColumn("x", ColumnTypes.String), TargetColumn = new VeltevikSchemaColumn("b", ColumnTypes.Boolean) };
            // The main page is expected to add a ParsingOperation to ConversionSteps, and the
            // child page to add one to ChildConversionSteps.
            Call(new MainMappingControl(process), "SolveTypeError", mapping());
            Call(new ChildMappingControl(process), "SolveTypeError", mapping());
            Assert.Equal("bool", ((ParsingOperation)process.ConversionSteps.Single()).ParsingList.Single().ParsingType);
            Assert.Equal("bool", ((ParsingOperation)process.ChildConversionSteps.Single()).ParsingList.Single().ParsingType);
        }

        [Fact]
        public void MappingPage_TypeFixForAPointNumberTarget_GivesAPointNumberColumn()
        {
            ProcessBase process = new ProcessBase() { SourceObject = "A", TargetObject = "B" };
            process.Source = new ConnectionBase() { SchemaObjects = new List<VeltevikSchemaObject>() { SchemaObject("A") } };
            process.Target = new ConnectionBase() { SchemaObjects = new List<VeltevikSchemaObject>() { SchemaObject("B") } };
            // For a Numeric target, the parse step's new output column is expected to take the
            // Numeric type rather than stay a string.
            Call(new MainMappingControl(process), "SolveTypeError", new VeltevikMapping() { SourcePath = "A.x", TargetPath = "B.n",
                SourceColumn = new VeltevikSchemaColumn("x", ColumnTypes.String), TargetColumn = new VeltevikSchemaColumn("n", ColumnTypes.Numeric) });
            Assert.Equal(ColumnTypes.Numeric, ((ParsingOperation)process.ConversionSteps.Single()).NewOutputColumns.Single().ColumnType);
        }

        [Fact]
        public void RecordPages_FilterOnTheirProcess()
        {
            // Null is passed as the constructor argument. The where clause is built from
            // ForProcessId alone and stays empty until that is set.
            IntDataViewerControl intData = new IntDataViewerControl(null);
            DataMappingViewerControl mappings = new DataMappingViewerControl(null);
            ChangedDataViewerControl changed = new ChangedDataViewerControl(null);
            Assert.Equal("", intData.GetWhereClause());
            Assert.Equal("", mappings.GetWhereClause());
            // With ForProcessId set to 7, each page filters on its own column: internal data
            // through the mapping IDs of process 7, mappings through map_procid, and changed data
            // through chan_procid.
            intData.ForProcessId = 7;
            mappings.ForProcessId = 7;
            changed.ForProcessId = 7;
            Assert.Equal("data_mappingid IN (SELECT map_id FROM DataMapping WHERE map_procid = 7)", intData.GetWhereClause());
            Assert.Equal("map_procid = 7", mappings.GetWhereClause());
            Assert.Equal("chan_procid = 7", changed.GetWhereClause());
        }

        [Fact]
        public void Client_RaisesOneStatusEventPerState_InOrder()
        {
            VeltevikClient client = new VeltevikClient();
            List<int> seen = new List<int>();
            // The states are passed as 2 then 1, so the event order shows that the input order is
            // kept and not sorted by ID.
            client.ProcessStatusChanged += s => seen.Add(s.ProcessId);
            client.OnProcessStates(new List<VeltevikProcessStatus>() { new VeltevikProcessStatus() { ProcessId = 2 }, new VeltevikProcessStatus() { ProcessId = 1 } });
            Assert.Equal(new[] { 2, 1 }, seen);
        }
    }
}
