/*
 * Runs data-conversion steps through VeltevikDataConverter over small in-memory DataTables and
 * checks the values it rewrites or the columns it adds. Run names each step, settles its order and
 * passes one connection as both source and target. FakeConnection stands in for a database: it
 * answers company and caption lookups and records every where clause, so tests can count queries.
 * WinForms tests call Display.Ensure first, then drive the dry-run form and every operation's
 * editor directly. Further tests cover error messages and step reordering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VELTEVIK.DataConversion;
using VELTEVIK.DataConversion.Operations;
using VELTEVIK.Types;
using VELTEVIK.Types.DataConversion;
using Xunit;

namespace VELTEVIK.DataConversion.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// Builds a string schema column; order matters only to operations that sort their columns,
        /// such as merge and field decision.
        /// </summary>
        static VeltevikSchemaColumn Col(string name, int order = 0) => new VeltevikSchemaColumn(name, ColumnTypes.String) { Order = order };

        /// <summary>
        /// Every column is typed string, so each row's values must be strings in column order.
        /// </summary>
        static DataTable Table(string[] columns, params object[][] rows)
        {
            DataTable t = new DataTable();
            foreach (string c in columns) t.Columns.Add(c, typeof(string));
            foreach (object[] r in rows) t.Rows.Add(r);
            return t;
        }

        static DataTable Run(DataTable data, params OperationBase[] steps) => Run(data, null, steps);

        /// <summary>
        /// Changes data in place and returns that same table, so asserts read the converted rows.
        /// </summary>
        static DataTable Run(DataTable data, ConnectionBase con, params OperationBase[] steps)
        {
            // Step names become step1, step2 and so on, which error messages quote. Any step whose
            // Order is 1 gets its 1-based list position instead, so steps left at order 1 run in
            // the order they are listed, while other orders are kept.
            for (int i = 0; i < steps.Length; i++) { steps[i].Name = "step" + (i + 1); if (steps[i].Order == 1) steps[i].Order = i + 1; }
            // The same connection serves as Source and Target, so GetDataOperation can resolve
            // either name.
            new VeltevikDataConverter(steps.ToList()) { Data = data, Source = con, Target = con }.Run();
            return data;
        }

        [Fact]
        public void CaseAndTrim_RunInStepOrder()
        {
            // The trim step has the lower order, so it runs first although it is listed second.
            var upper = new UpperLowerCaseOperation { Order = 2, TargetColumns = { Col("a"), Col("b"), Col("c") } };
            upper.CaseList.AddRange(new[] { new UpperLowerCaseOperation.CaseSet("a", "upper"), new UpperLowerCaseOperation.CaseSet("b", "lower"), new UpperLowerCaseOperation.CaseSet("c", "capital") });
            var trim = new TrimOperation { Order = 1, TargetColumns = { Col("a"), Col("d") } };
            trim.TrimList.AddRange(new[] { new TrimOperation.TrimSet("a", "both", "spaces"), new TrimOperation.TrimSet("d", "start", "0") });
            var t = Run(Table(new[] { "a", "b", "c", "d" }, new object[] { "  abc ", "XyZ", "  hELLO ", "00120" }, new object[] { "", "", "   ", "" }), upper, trim);
            // Worked through row 0: "  abc " is trimmed and then upper-cased to "ABC", and "00120"
            // loses its leading zeros to become "120".
            Assert.Equal(new object[] { "ABC", "xyz", "HELLO", "120" }, t.Rows[0].ItemArray);
            // A blank value in a "capital" column is left as it is.
            Assert.Equal("   ", t.Rows[1]["c"]);
        }

        [Fact]
        public void ReplaceAndMapping()
        {
            var replace = new ReplaceOperation { TargetColumns = { Col("a") } };
            // This pair holds a backslash and an n, and the assertion shows it matches the real
            // line break in the input.
            replace.Matching.Add(new ReplaceOperation.MatchingPair("'ß'", "'ss'"));
            replace.Matching.Add(new ReplaceOperation.MatchingPair("'\\n'", "' '"));
            var map = new MappingOperation { TargetColumns = { Col("b") } };
            // " DE " still maps to Germany, so the lookup ignores the surrounding spaces and the
            // case.
            map.AddMapping("de", "Germany");
            // "*" catches every value no other mapping matches, such as "fr".
            map.AddMapping("*", "other");
            var t = Run(Table(new[] { "a", "b" }, new object[] { "Straße\nNord", " DE " }, new object[] { "", "fr" }), replace, map);
            Assert.Equal("Strasse Nord", t.Rows[0]["a"]);
            Assert.Equal("Germany", t.Rows[0]["b"]);
            Assert.Equal("", t.Rows[1]["a"]);
            Assert.Equal("other", t.Rows[1]["b"]);
        }

        [Fact]
        public void RegExAndPattern_SplitIntoNewColumns()
        {
            var regex = new RegExOperation { TargetColumns = { Col("a"), Col("b") }, NewOutputColumns = { Col("a_match1"), Col("a_match2"), Col("b_split1"), Col("b_split2") } };
            // Match keeps the first two digit runs of "x12y345z6", which are "12" and "345", and
            // drops the "6".
            regex.RegExList.Add(new RegExOperation.RegExSet("a", "[0-9]+", "Match", 2));
            // Split with count 2 cuts "a,b,c" only at its first comma, so the rest stays together
            // as "b,c".
            regex.RegExList.Add(new RegExOperation.RegExSet("b", ",", "Split", 2));
            // The text between the placeholders, "-" and "/", splits "DE-12/abc" into three parts.
            var pattern = new PatternOperation { Pattern = "#part1#-#part2#/#part3#", TargetColumns = { Col("c") }, NewOutputColumns = { Col("c_part1"), Col("c_part2"), Col("c_part3") } };
            var t = Run(Table(new[] { "a", "b", "c" }, new object[] { "x12y345z6", "a,b,c", "DE-12/abc" }), regex, pattern);
            var r = t.Rows[0];
            Assert.Equal(new[] { "12", "345", "a", "b,c" }, new[] { r["a_match1"], r["a_match2"], r["b_split1"], r["b_split2"] });
            Assert.Equal(new[] { "DE", "12", "abc" }, new[] { r["c_part1"], r["c_part2"], r["c_part3"] });
        }

        [Fact]
        public void MergeFieldDecisionCopyParameter_BuildColumns()
        {
            // Columns are joined by their Order, not their listed position, so first comes before
            // last. An empty first name leaves "Babbage" with no leading separator.
            var merge = new MergeOperation { Separator = " ", TargetColumns = { Col("last", 2), Col("first", 1) }, NewOutputColumns = { Col("full") } };
            // Takes the first non-empty value in column order: row 0 has an empty mobile, so its
            // phone is used.
            var decide = new FieldDecisionOperation { TargetColumns = { Col("mobile", 1), Col("phone", 2) }, NewOutputColumns = { Col("tel") } };
            var copy = new CopyOperation { TargetColumns = { Col("t.first") }, NewOutputColumns = { Col("t_first_copy1"), Col("t_first_copy2") } };
            // Two copies of t.first fill the two output columns in turn.
            copy.CopyCountList.Add(new CopyOperation.CopyCount("t.first", 2));
            // The new column takes its value from its Parameter, not from the row.
            var param = new ParameterOperation { NewOutputColumns = { new VeltevikSchemaColumn("source", ColumnTypes.String) { Parameter = "import" } } };
            var t = Run(Table(new[] { "first", "last", "mobile", "phone", "t.first" }, new object[] { "Ada", "Lovelace", "", "0301", "A" }, new object[] { "", "Babbage", "0170", "0302", "B" }),
                merge, decide, copy, param);
            Assert.Equal(new object[] { "Ada Lovelace", "Babbage" }, t.Rows.Cast<DataRow>().Select(r => r["full"]).ToArray());
            Assert.Equal(new object[] { "0301", "0170" }, t.Rows.Cast<DataRow>().Select(r => r["tel"]).ToArray());
            Assert.Equal(new object[] { "A", "A", "import" }, new[] { t.Rows[0]["t_first_copy1"], t.Rows[0]["t_first_copy2"], t.Rows[0]["source"] });
        }

        [Fact]
        public void SplitPhoneAndName()
        {
            var phone = new SplitPhoneOperation { TargetColumns = { Col("tel") }, NewOutputColumns = { Col("tel_country"), Col("tel_countrycode"), Col("tel_areacode"), Col("tel_number") } };
            var name = new SplitNameOperation { NameSchema = SplitNameOperation.NameSchemas.AUTO, TargetColumns = { Col("n") },
                NewOutputColumns = { Col("n_salutation"), Col("n_firstname"), Col("n_lastname") } };
            var t = Run(Table(new[] { "tel", "n" }, new object[] { "+49 (30) 1234-567", "Herr Hans Meier" }, new object[] { "089/12345", "Meier, Hans" }), phone, name);
            var r0 = t.Rows[0]; var r1 = t.Rows[1];
            Assert.Equal(new[] { "Germany", "+49", "30", "1234-567" }, new[] { r0["tel_country"], r0["tel_countrycode"], r0["tel_areacode"], r0["tel_number"] });
            // With no country code, the number still resolves to Germany, and its area code keeps
            // the leading zero.
            Assert.Equal(new[] { "Germany", "", "089", "12345" }, new[] { r1["tel_country"], r1["tel_countrycode"], r1["tel_areacode"], r1["tel_number"] });
            Assert.Equal(new[] { "Herr", "Hans", "Meier" }, new[] { r0["n_salutation"], r0["n_firstname"], r0["n_lastname"] });
            // The "last, first" form is recognised, and no salutation is found.
            Assert.Equal(new[] { "", "Hans", "Meier" }, new[] { r1["n_salutation"], r1["n_firstname"], r1["n_lastname"] });
        }

        [Fact]
        public void ParsingOADateAndEncoding()
        {
            var parse = new ParsingOperation { NewOutputColumns = { Col("d2"), Col("i2"), Col("b2") } };
            // Each set names a source column, an output column, a target type and a format.
            parse.ParsingList.AddRange(new[] { new ParsingOperation.ParsingSet("d", "d2", "double", "0.00"), new ParsingOperation.ParsingSet("i", "i2", "int", "000"), new ParsingOperation.ParsingSet("b", "b2", "bool", "") });
            var oa = new FromOADateOperation { TargetColumns = { Col("oa") } };
            var enc = new ChangeEncodingOperation { SourceEncoding = "utf-8", TargetEncoding = "us-ascii", TargetColumns = { Col("e") } };
            var t = Run(Table(new[] { "d", "i", "b", "oa", "e" }, new object[] { "1.5", "7", "TRUE", "2", "Müll" }, new object[] { "x", "", "1", "abc", "" }), parse, oa, enc);
            // The double is compared through ToString so the decimal separator matches the current
            // culture. OA date 2 is 1 January 1900, and ü has no ASCII form, so it becomes "?".
            Assert.Equal(new object[] { 1.5.ToString("0.00"), "007", "True", new DateTime(1900, 1, 1).ToString(), "M?ll" }, new[] { t.Rows[0]["d2"], t.Rows[0]["i2"], t.Rows[0]["b2"], t.Rows[0]["oa"], t.Rows[0]["e"] });
            // Values that fail to parse give the type's default: "x" becomes 0.00, "" becomes
            // "000", and "1" is not read as a bool, so it gives False. Non-numeric "abc" is not
            // converted to a date.
            Assert.Equal(new object[] { 0.0.ToString("0.00"), "000", "False", "abc" }, new[] { t.Rows[1]["d2"], t.Rows[1]["i2"], t.Rows[1]["b2"], t.Rows[1]["oa"] });
        }

        [Fact]
        public void RtfExtract_KeepsPlainText()
        {
            // Makes sure an X display exists before any WinForms control is created.
            Display.Ensure();
            var rtf = new RtfExtractOperation { TargetColumns = { Col("a") } };
            var t = Run(Table(new[] { "a" }, new object[] { @"{\rtf1\ansi Hello \b World\b0}" }, new object[] { "plain" }), rtf);
            // Trailing whitespace is trimmed before comparing, so only the extracted text is
            // checked.
            Assert.Equal(new object[] { "Hello World", "plain" }, t.Rows.Cast<DataRow>().Select(r => r["a"].ToString().TrimEnd()).ToArray());
        }

        [Fact]
        public void CSScript_CompilesAndRunsPerRow()
        {
            // The script class implements ICSScript. InputValues holds the current row's values by
            // column name, and writing to it changes the row.
            var script = new CSScriptOperation { CSScriptCode = @"using System.Collections.Generic; using VELTEVIK.DataConversion.Operations;
public class S : ICSScript { public Dictionary<string, object> InputValues { get; set; }
  public void Execute() { InputValues[""b""] = InputValues[""a""] + ""!""; } }" };
            var t = Run(Table(new[] { "a", "b" }, new object[] { "x", "" }, new object[] { "y", "" }), script);
            Assert.Equal(new object[] { "x!", "y!" }, t.Rows.Cast<DataRow>().Select(r => r["b"]).ToArray());
        }

        [Fact]
        public void GetDataAndCaptionCode_QueryTheConnection()
        {
            var con = new FakeConnection();
            // #record id# is filled from each row's value, and its single quote is doubled in the
            // query.
            var getData = new GetDataOperation { Connection = "Source", SchemaObject = "company", WhereClause = "comp_id = '#record id#'", NewOutputColumns = { Col("GD_comp_name") } };
            var caption = new CaptionCodeOperation { Language = "US;drop", TargetColumns = { Col("t.status"), Col("list") } };
            // All three rows share the same id, which is what the cached-lookup check below relies
            // on.
            var t = Run(Table(new[] { "record id", "t.status", "list" }, new object[] { "O'1", "Active", ",Active,Gone," }, new object[] { "O'1", "", "" }, new object[] { "O'1", "", ",x|;|y,Active," }), con, getData, caption);
            Assert.Equal("Acme O'1", t.Rows[0]["GD_comp_name"]);
            // The column name's prefix up to the dot is dropped for the caption query, so t.status
            // is looked up as status.
            Assert.Equal("A", t.Rows[0]["t.status"]);
            // In a comma-delimited list each item is translated on its own; Gone has no caption
            // and stays as it is.
            Assert.Equal(",A,Gone,", t.Rows[0]["list"]);
            // An item holding an escaped comma keeps it escaped.
            Assert.Equal(",x|;|y,A,", t.Rows[2]["list"]);
            // Equal rows reuse the cached result; the language falls back to DE.
            Assert.Equal(new[] { "comp_id = 'O''1'" }, con.Queries.Where(q => q.StartsWith("comp_id")).ToArray());
            Assert.Contains(con.Queries, q => q.Contains("capt_DE") && q.Contains("colp_colname = 'status'"));
        }

        [Fact]
        public void GetData_UnknownConnectionOrObject_SkipsTheLookup()
        {
            // A connection other than Source/Target, or an object the connection lacks: the output column stays empty.
            var con = new FakeConnection();
            var noConnection = new GetDataOperation { Connection = "source", SchemaObject = "company", WhereClause = "comp_id = '#id#'", NewOutputColumns = { Col("GD_comp_name") } };
            var noObject = new GetDataOperation { Connection = "Source", SchemaObject = "person", WhereClause = "pers_id = '#id#'", NewOutputColumns = { Col("GD_pers_name") } };
            var t = Run(Table(new[] { "id" }, new object[] { "1" }), con, noConnection, noObject);
            Assert.Equal(DBNull.Value, t.Rows[0]["GD_comp_name"]);
            Assert.Equal(DBNull.Value, t.Rows[0]["GD_pers_name"]);
            // Neither lookup reached GetData.
            Assert.Empty(con.Queries);
        }

        [Fact]
        public void FailingRow_ReportsStepNameAndRowData()
        {
            // The match column is missing from NewOutputColumns, so writing it fails for the row.
            var regex = new RegExOperation { TargetColumns = { Col("a") } };
            regex.RegExList.Add(new RegExOperation.RegExSet("a", "[0-9]+", "Match", 1));
            // The failure is wrapped in a plain Exception that names the step and lists the row's
            // values.
            var ex = Assert.Throws<Exception>(() => Run(Table(new[] { "a" }, new object[] { "x1" }), regex));
            Assert.StartsWith("Fehler in 'step1':", ex.Message);
            Assert.EndsWith("Daten:" + Environment.NewLine + "x1", ex.Message);
        }

        [Fact]
        public void CSScript_CompileErrorStopsTheStep()
        {
            var script = new CSScriptOperation { CSScriptCode = "public class S : NoSuchType { }" };
            // A compile error is not wrapped like a row failure; the library's CompilerException
            // reaches the caller.
            Assert.Throws<CSScriptLibrary.CompilerException>(() => Run(Table(new[] { "a" }, new object[] { "x" }), script));
        }

        [Fact]
        public void ChangeEncoding_UnknownEncodingFailsTheRow()
        {
            var enc = new ChangeEncodingOperation { SourceEncoding = "utf-8", TargetEncoding = "no-such-encoding", TargetColumns = { Col("e") } };
            // The bad encoding name surfaces as the plain Exception of a failed row.
            Assert.Throws<Exception>(() => Run(Table(new[] { "e" }, new object[] { "x" }), enc));
        }

        [Fact]
        public void MoveAndReOrder_KeepOrdersConsecutive()
        {
            var a = new TrimOperation { Order = 1 }; var b = new TrimOperation { Order = 2 }; var c = new TrimOperation { Order = 5 };
            // Steps is listed by Order whatever the order of the list passed in: a, b, c.
            var conv = new VeltevikDataConverter(new List<OperationBase> { c, b, a });
            // The assertion shows a and b trading places.
            conv.MoveUp(1);
            Assert.Equal(new OperationBase[] { b, a, c }, conv.Steps);
            conv.MoveUp(2);  // no step has order 3: nothing moves
            conv.ReOrder();
            Assert.Equal(new[] { 1, 2, 3 }, conv.Steps.Select(s => s.Order));
            // After ReOrder, c holds order 3; moving it down swaps it with a, which holds order 2.
            conv.MoveDown(3);
            Assert.Equal(new OperationBase[] { b, c, a }, conv.Steps);
        }

        [Fact]
        public void DryRun_EditedInputIsListedAndRunComputesFromIt()
        {
            Display.Ensure();
            var upper = new UpperLowerCaseOperation { Name = "s", Order = 1, TargetColumns = { Col("a") } };
            upper.CaseList.Add(new UpperLowerCaseOperation.CaseSet("a", "upper"));
            var errors = new List<Exception>();
            using (var form = new VELTEVIK.DataConversion.Controls.DryRunForm { Converter = new VeltevikDataConverter(new List<OperationBase> { upper }), InputColumns = new List<VeltevikSchemaColumn> { Col("a") } })
            {
                form.Error += errors.Add;
                form.Show();
                var inputs = (ListView)form.Controls.Find("lv_inputs", true)[0];
                var outputs = (ListView)form.Controls.Find("lv_outputs", true)[0];
                inputs.Items[0].Selected = true;
                // The user types the new value into the dialog as soon as it shows, then OK.
                var timer = new Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    var dialog = Application.OpenForms.OfType<VELTEVIK.DataConversion.Controls.InsertInputForm>().FirstOrDefault(f => f.Visible);
                    if (dialog == null) return;
                    timer.Stop();
                    dialog.Value = "abc";
                    dialog.DialogResult = DialogResult.OK;
                };
                timer.Start();
                // OnDoubleClick is protected, so it is called through reflection to open the input
                // dialog as a real double-click would.
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(inputs, new object[] { EventArgs.Empty });
                Assert.Empty(errors);
                // The edited value shows in the input list's second column.
                Assert.Equal("abc", inputs.Items[0].SubItems[1].Text);
                ((Button)form.Controls.Find("bt_start", true)[0]).PerformClick();
                // Pumps messages for at most 100 × 50 ms, about five seconds, until the run fills
                // the output list.
                for (int i = 0; i < 100 && outputs.Items.Count == 0; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
                Assert.Equal("ABC", outputs.Items[0].SubItems[1].Text);
            }
        }

        [Fact]
        public void EveryOperation_OpensItsEditorAndSavesUnchanged()
        {
            Display.Ensure();
            // Collects every OperationBase subclass from both assemblies; Activator needs each one
            // to have a public parameterless constructor.
            var ops = typeof(OperationBase).Assembly.GetTypes().Concat(typeof(CSScriptOperation).Assembly.GetTypes())
                .Where(x => x.IsSubclassOf(typeof(OperationBase))).Select(x => (OperationBase)Activator.CreateInstance(x)).ToList();
            // 19 distinct operation types are expected across the two assemblies.
            Assert.Equal(19, ops.Select(o => o.OperationType).Distinct().Count());
            var errors = new List<Exception>();
            foreach (var op in ops)
            {
                op.Name = "n";
                var editor = op.GetConfigControl();
                editor.Error += errors.Add;
                editor.Operation = op;
                editor.Source = editor.Target = new FakeConnection();
                editor.InputColumns = new List<VeltevikSchemaColumn> { Col("a") };
                editor.LoadStep();
                // Every operation type must also have a non-empty caption.
                Assert.False(string.IsNullOrEmpty(Helper.GetTypeCaption(op.OperationType)));
            }
            Assert.Empty(errors);
            // A saved column that is no longer among the inputs (shown in red) is left out on save.
            foreach (var op in new OperationBase[] { new MergeOperation(), new FieldDecisionOperation(), new SplitNameOperation() })
            {
                op.Name = "n";
                op.TargetColumns.AddRange(new[] { Col("a"), Col("gone") });
                op.NewOutputColumns.Add(Col("x"));
                var editor = op.GetConfigControl();
                editor.Error += errors.Add;
                editor.Operation = op;
                editor.InputColumns = new List<VeltevikSchemaColumn> { Col("a") };
                editor.LoadStep();
                editor.SaveStep();
                Assert.Equal(new[] { "a" }, op.TargetColumns.Select(c => c.Name));
            }
            Assert.Empty(errors);
            // The rest creates and disposes the task control and the two dialogs, to check that
            // they build without throwing.
            using (var form = new System.Windows.Forms.Form())
                form.Controls.Add(new VELTEVIK.DataConversion.Controls.TaskControl { Converter = new VeltevikDataConverter(ops) });
            new VELTEVIK.DataConversion.Controls.DryRunForm().Dispose();
            new VELTEVIK.DataConversion.Controls.ParameterPrompt(new List<VeltevikColumn>()).Dispose();
        }

        /// <summary>
        /// Reports itself as SQL and offers two schema objects, company and Custom_Captions. Any
        /// other object, such as person, is unknown, so lookups against it are skipped.
        /// </summary>
        class FakeConnection : ConnectionBase
        {
            public List<string> Queries = new List<string>();

            public FakeConnection()
            {
                ConnectionType = ConnectionTypes.SQL;
                var company = new VeltevikSchemaObject("company") { Columns = { Col("comp_id"), Col("comp_name") }, IdColumns = { Col("comp_id") } };
                SchemaObjects.Add(company);
                SchemaObjects.Add(new VeltevikSchemaObject("Custom_Captions"));
            }

            /// <summary>
            /// Records the where clause of each call. company always returns one comp_name. A
            /// caption query returns code "A" only when it asks for 'Active'; any other caption
            /// query returns no objects.
            /// </summary>
            public override List<VeltevikObject> GetData(VeltevikSchemaObject SchemaObject, List<VeltevikParam> GetParams)
            {
                string where = (string)GetParams.Find(p => p.Name == DefaultParamNames.GETDATA_WHERE.ToString()).Value;
                Queries.Add(where);
                var o = new VeltevikObject(SchemaObject.Name);
                if (SchemaObject.Name == "company")
                    o.Columns.Add(new VeltevikColumn("comp_name", ColumnTypes.String, "Acme O'1"));
                else if (where.Contains("'Active'"))
                    o.Columns.Add(new VeltevikColumn("capt_code", ColumnTypes.String, "A"));
                else
                    return new List<VeltevikObject>();
                return new List<VeltevikObject> { o };
            }
        }
    }
}
