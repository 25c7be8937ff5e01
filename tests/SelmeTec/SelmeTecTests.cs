/*
 * Drives ConfigurationDocumentalStructure, an editor that shows a .go file as a tree of PROCCESS,
 * DTG, DT and KW nodes, through its real controls. Each fact opens forms on files in a private
 * temp folder. Open also starts a WinForms timer whose AnswerModal handler finds each newly opened
 * modal form and either runs the next queued answer on it or closes it. This lets ShowDialog calls
 * inside the editor return without a user. Errors raised inside answers are kept and rethrown from
 * Dispose after the forms are disposed and the folder is deleted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using SelmeTec;
using ZenteDor.General.Core;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the real editor window. A timer answers the modal forms it opens (NewNode, the file
    /// dialog, the confirmation MessageBox) with the queued answers, or closes them.
    /// </summary>
    public class SelmeTecTests : IDisposable
    {
        /// <summary>
        /// The tree is root &gt; P1 &gt; G1 &gt; INV01*Facturas &gt; Tipo, Fecha, plus a second
        /// top-level G1. Keyword tags hold a type number, '|', then data; 3 is DATASET, with
        /// entries ending in ';'.
        /// </summary>
        const string Sample = "<root name=\"Documental Structure\"><PROCCESS name=\"P1\"><DTG name=\"G1\" tag=\"g\">" +
            "<DT name=\"INV01*Facturas\"><KW name=\"Tipo\" tag=\"3|A;B;\" /><KW name=\"Fecha\" tag=\"2|\" /></DT>" +
            "</DTG></PROCCESS><PROCCESS name=\"G1\" /></root>";

        readonly string dir = Path.Combine(Path.GetTempPath(), "selmetec" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Consumed in order, one per modal form that is not a MessageBox.
        /// </summary>
        readonly Queue<Action<Form>> answers = new Queue<Action<Form>>();
        /// <summary>
        /// The timer ticks repeatedly while a dialog stays open, so this list makes each form get
        /// exactly one answer.
        /// </summary>
        readonly List<Form> handled = new List<Form>();
        /// <summary>
        /// Type names of every modal form seen, used to count dialogs and message boxes.
        /// </summary>
        readonly List<string> shown = new List<string>();
        readonly List<Form> opened = new List<Form>();
        Timer timer;
        /// <summary>
        /// Keeps only the first exception raised inside an answer.
        /// </summary>
        Exception failure;

        public SelmeTecTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            timer?.Dispose();
            opened.ForEach(f => f.Dispose());
            Directory.Delete(dir, true);
            // Rethrown only after cleanup, so a failed answer still leaves no forms or files
            // behind.
            if (failure != null)
                throw failure;
        }

        string Write(string name, string text)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// The timer is created once per test instance and ticks only while a message loop runs,
        /// such as a dialog's ShowDialog or DoEvents.
        /// </summary>
        ConfigurationDocumentalStructure Open(string file)
        {
            if (timer == null)
            {
                timer = new Timer { Interval = 50 };
                timer.Tick += AnswerModal;
                timer.Start();
            }
            var f = new ConfigurationDocumentalStructure(file);
            opened.Add(f);
            f.Show();
            // Lets the form's load handlers and pending messages run before the test inspects the
            // tree.
            Application.DoEvents();
            return f;
        }

        void AnswerModal(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            {
                // Skips the editor itself, which is not modal, and forms already answered.
                if (!f.Modal || handled.Contains(f))
                    continue;
                handled.Add(f);
                shown.Add(f.GetType().Name);
                // A MessageBox is always closed and leaves the queue untouched, so a confirmation
                // in between cannot take the answer meant for the next dialog.
                Action<Form> answer = answers.Count > 0 && !f.GetType().Name.Contains("MessageBox")
                    ? answers.Dequeue() : (Action<Form>)(x => x.Close());
                // BeginInvoke defers the answer until after this Tick handler returns, so clicks
                // and closes run in the form's own loop rather than during this enumeration.
                f.BeginInvoke((Action)(() =>
                {
                    // On failure the form is closed anyway, so the editor's ShowDialog returns and
                    // the test can finish.
                    try { answer(f); }
                    catch (Exception ex) { failure = failure ?? ex; f.Close(); }
                }));
            }
        }

        /// <summary>
        /// Queues an answer for NewNode. check sees the dialog before its fields are overwritten,
        /// which is how the modify step reads the pre-filled values; a type of -1 leaves the combo
        /// as it is.
        /// </summary>
        void AnswerNewNode(string name, string data = null, int type = -1, Action<NewNode> check = null)
        {
            answers.Enqueue(f =>
            {
                check?.Invoke((NewNode)f);
                Find<TextBox>(f, "txtName").Text = name;
                if (data != null)
                    Find<TextBox>(f, "txtData").Text = data;
                if (type >= 0)
                    Find<ComboBox>(f, "cbType").SelectedIndex = type;
                Find<Button>(f, "btnOK").PerformClick();
            });
        }

        static T Find<T>(Control c, string name) where T : Control
        {
            // Searches all nested controls by name and takes the first match; it throws if there
            // is none.
            return (T)c.Controls.Find(name, true)[0];
        }

        static IEnumerable<Control> All(Control c)
        {
            // Depth-first flattening of every nested control, used to reach the file dialog's
            // controls.
            return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));
        }

        static TreeView Tree(Form f)
        {
            return Find<TreeView>(f, "tvDocumentalStructure");
        }

        static ToolStripItem Menu(Form f, string name)
        {
            return Tree(f).ContextMenuStrip.Items[name];
        }

        static void Click(Form f, string button)
        {
            Find<Button>(f, button).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Invokes the protected OnKeyUp through reflection, as a key release on the form would, so
        /// its shortcut handling runs without a keyboard.
        /// </summary>
        static void Key(Form f, Keys key)
        {
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(f, new object[] { new KeyEventArgs(key) });
        }

        /// <summary>
        /// The path lists node texts below the root separated by '/', and a text may itself contain
        /// '*'; First throws if a step is missing.
        /// </summary>
        static TreeNode Node(Form f, string path)
        {
            TreeNode n = Tree(f).Nodes[0];
            foreach (string text in path.Split('/'))
                n = n.Nodes.Cast<TreeNode>().First(c => c.Text == text);
            return n;
        }

        static TreeNode Select(Form f, string path)
        {
            // An empty path selects the root node itself.
            TreeNode n = path == "" ? Tree(f).Nodes[0] : Node(f, path);
            Tree(f).SelectedNode = n;
            return n;
        }

        /// <summary>
        /// Renders Name:Text|Tag(children) recursively, so two trees match only if names, texts,
        /// tags and child order all agree.
        /// </summary>
        static string Shape(TreeNode n)
        {
            return n.Name + ":" + n.Text + "|" + n.Tag + "(" + string.Join(",", n.Nodes.Cast<TreeNode>().Select(Shape)) + ")";
        }

        [Fact]
        public void OpensTheFileGivenReloadsItAndAMissingFileLeavesTheRoot()
        {
            string file = Write("s.go", Sample);
            var f = Open(file);
            // The DT node keeps the whole "INV01*Facturas" as its text.
            Assert.Equal("Tipo", Node(f, "P1/G1/INV01*Facturas/Tipo").Text);

            File.WriteAllText(file, "<root name=\"x\"><PROCCESS name=\"Otro\" /></root>");
            Click(f, "btnReload");
            Assert.Equal("Otro", Tree(f).Nodes[0].Nodes.Cast<TreeNode>().Single().Text);

            // A missing file leaves only the default root, with no children.
            var empty = Open(Path.Combine(dir, "none.go"));
            Assert.Equal("Documental Structure", Tree(empty).Nodes.Cast<TreeNode>().Single().Text);
            Assert.Empty(Tree(empty).Nodes[0].Nodes);
        }

        [Fact]
        public void CoddedSaveWritesBase64AndPlainFilesStillLoadChecked()
        {
            // A length divisible by 4 makes Base64 decoding of plain XML yield garbage, not throw.
            string plain = Sample + new string(' ', (4 - Sample.Length % 4) % 4);
            // The pad is (4 - length % 4) % 4 spaces: length 4k+1 gets 3, and length 4k gets (4 -
            // 0) % 4 = 0.
            string file = Write("c.go", plain);
            var f = Open(file);
            // Plain XML still loads, and the coded box is checked, so the save below writes
            // Base64.
            Assert.True(Find<CheckBox>(f, "chkCodded").Checked);
            string before = Shape(Tree(f).Nodes[0]);

            Click(f, "btnSave");
            string coded = File.ReadAllText(file);
            // The saved file decodes from Base64 to XML starting with <root.
            Assert.StartsWith("<root", Encoding.UTF8.GetString(new Base64().decode(coded)));

            // Reopening the coded file must give exactly the tree that was saved.
            Assert.Equal(before, Shape(Tree(Open(file)).Nodes[0]));
        }

        [Fact]
        public void NewLeavesOnlyTheRootAndNewStructureName()
        {
            var f = Open(Write("s.go", Sample));
            Click(f, "btnNew");
            Assert.Empty(Tree(f).Nodes.Cast<TreeNode>().Single().Nodes);
            Assert.Null(Tree(f).SelectedNode);
            // With no node selected, these shortcuts are pressed only to check that none throws.
            foreach (Keys key in new[] { Keys.F2, Keys.F3, Keys.F10 })
                Key(f, key);
            // New also resets the file name to NewStructure.go.
            Assert.EndsWith("NewStructure.go", Find<TextBox>(f, "txtFileName").Text);
        }

        [Fact]
        public void AddsModifiesAndRemovesNodesThroughNewNode()
        {
            var f = Open(Path.Combine(dir, "none.go"));
            Select(f, "");
            // Each answer is queued before the action that opens NewNode. Successive F2 presses
            // nest each node under the previous one, so the node just added becomes the selection.
            AnswerNewNode("P1");
            Menu(f, "cmnuAddNode").PerformClick();
            AnswerNewNode("G1", "g");
            Key(f, Keys.F2);
            AnswerNewNode("INV01");
            Key(f, Keys.F2);
            // The index is the KeywordType value, so the tag becomes "3|A;B;".
            AnswerNewNode("Lista", "A;B;", (int)KeywordType.DATASET);
            Key(f, Keys.F2);

            TreeNode kw = Node(f, "P1/G1/INV01/Lista");
            // Node names are numbered 1 to 4 in order of creation.
            Assert.Equal(new[] { "1", "2", "3", "4" }, new[] { "P1", "P1/G1", "P1/G1/INV01", "P1/G1/INV01/Lista" }.Select(p => Node(f, p).Name));
            Assert.Equal("g", Node(f, "P1/G1").Tag);
            Assert.Equal("3|A;B;", kw.Tag);

            // A keyword is a leaf: its add menu is hidden, and F2 opens no dialog, so the shown
            // count is unchanged.
            Assert.False(Menu(f, "cmnuAddNode").Available);
            int dialogs = shown.Count;
            Key(f, Keys.F2);
            Application.DoEvents();
            Assert.Equal(dialogs, shown.Count);
            Assert.Empty(kw.Nodes);

            // F3 modifies the node; the check confirms NewNode opens pre-filled with the current
            // name, type and dataset before the answer overwrites them.
            AnswerNewNode("Valor", "X", (int)KeywordType.CONST, d =>
            {
                Assert.Equal("Lista", Find<TextBox>(d, "txtName").Text);
                Assert.Equal((int)KeywordType.DATASET, Find<ComboBox>(d, "cbType").SelectedIndex);
                Assert.Equal("A;B;", Find<TextBox>(d, "txtData").Text);
            });
            Key(f, Keys.F3);
            Assert.Equal("Valor", kw.Text);
            // Type CONST with data X gives the tag "4|X".
            Assert.Equal("4|X", kw.Tag);

            Select(f, "P1/G1/INV01");
            Menu(f, "cmnuRemoveNode").PerformClick();
            // Removing INV01 also removes its keyword child, leaving G1 empty.
            Assert.Empty(Node(f, "P1/G1").Nodes);
        }

        [Fact]
        public void SelectingANodeShowsItsData()
        {
            // The tag "1|1" on the DT is what leads to duplex checked with short-edge duplex
            // selected below.
            var f = Open(Write("s.go", Sample.Replace("Facturas\"", "Facturas\" tag=\"1|1\"")));
            Select(f, "P1/G1/INV01*Facturas/Tipo");
            Assert.Contains("KW", Find<GroupBox>(f, "gbxNodeInfo").Text);
            Assert.Equal("Tipo", Find<TextBox>(f, "txtText").Text);
            Assert.True(Find<Panel>(f, "pnlKeywordData").Visible);
            Assert.Equal(KeywordType.DATASET, Find<ComboBox>(f, "cbType").SelectedItem);
            // Dataset entries are split on ';', and the trailing empty entry is dropped.
            Assert.Equal(new[] { "A", "B" }, Find<ListBox>(f, "lstDataset").Items.Cast<string>());

            Select(f, "P1/G1/INV01*Facturas");
            Assert.Contains("DT", Find<GroupBox>(f, "gbxNodeInfo").Text);
            Assert.False(Find<Panel>(f, "pnlKeywordData").Visible);
            Assert.True(Find<CheckBox>(f, "chkDuplex").Visible);
            Assert.True(Find<CheckBox>(f, "chkDuplex").Checked);
            Assert.True(Find<RadioButton>(f, "rbBordeCortoDuplex").Checked);
        }

        [Fact]
        public void SearchMarksExactlyTheMatchingNodes()
        {
            var f = Open(Write("s.go", Sample));
            Find<TextBox>(f, "txtNodeTextSearch").Text = "G1";
            Click(f, "btnNodeTextSearch");
            // Both G1 nodes, at top level and under P1, are marked; the second search must clear
            // marks from nodes that no longer match.
            Assert.Equal(Color.Yellow, Node(f, "G1").BackColor);
            Assert.Equal(Color.Yellow, Node(f, "P1/G1").BackColor);
            Assert.NotEqual(Color.Yellow, Node(f, "P1").BackColor);

            Find<TextBox>(f, "txtNodeTextSearch").Text = "P1";
            Click(f, "btnNodeTextSearch");
            Assert.Equal(Color.Yellow, Node(f, "P1").BackColor);
            Assert.NotEqual(Color.Yellow, Node(f, "G1").BackColor);
            Assert.NotEqual(Color.Yellow, Node(f, "P1/G1").BackColor);
        }

        [Fact]
        public void SaveAndSaveAsWriteXmlThatOpensToTheSameTree()
        {
            string file = Write("s.go", Sample);
            var f = Open(file);
            // With coded off, the save writes plain XML.
            Find<CheckBox>(f, "chkCodded").Checked = false;
            string before = Shape(Tree(f).Nodes[0]);
            Click(f, "btnSave");
            Assert.StartsWith("<root", File.ReadAllText(file));
            Assert.Equal(before, Shape(Tree(Open(file)).Nodes[0]));

            string copy = Path.Combine(dir, "copia");
            // Answers the save dialog: sets the editable combo to a path without extension, then
            // accepts asynchronously so the dialog's own loop handles the click. The editor adds
            // ".go".
            answers.Enqueue(d =>
            {
                All(d).OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = copy;
                d.BeginInvoke((Action)(() => ((IButtonControl)d.AcceptButton).PerformClick()));
            });
            Click(f, "btnSaveAs");
            Assert.Equal(copy + ".go", Find<TextBox>(f, "txtFileName").Text);
            Assert.Equal(before, Shape(Tree(Open(copy + ".go")).Nodes[0]));
            // Save and Save As each produced one MessageBox, and the handler closed both without
            // touching the queue.
            Assert.Equal(2, shown.Count(s => s.Contains("MessageBox")));
        }

        [Fact]
        public void GeneratesAnA4PdfWithTheBarcodeAndItsText()
        {
            // Called first, ahead of any PDF generation.
            Program.SetFontResolver();
            var f = Open(Write("s.go", Sample));
            Select(f, "P1/G1/INV01*Facturas");
            // The generated file is identified as the only new *.pdf in the temp folder.
            var before = Directory.GetFiles(Path.GetTempPath(), "*.pdf");
            // Its last step, Process.Start of the PDF, fails under Mono here.
            Record.Exception(() => Menu(f, "cmnuGenerate").PerformClick());
            string pdf = Directory.GetFiles(Path.GetTempPath(), "*.pdf").Except(before).Single();
            try
            {
                PdfDocument doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import);
                PdfPage page = doc.Pages.Cast<PdfPage>().Single();
                // 595 × 842 points is A4 (210 × 297 mm at 72 points per inch).
                Assert.Equal(595, page.Width.Point, 0);
                Assert.Equal(842, page.Height.Point, 0);
                var images = page.Resources.Elements.GetDictionary("/XObject");
                // At least one XObject resource must be an image, the barcode.
                Assert.Contains(images.Elements.Values.Select(v => ((PdfSharp.Pdf.Advanced.PdfReference)v).Value as PdfDictionary),
                    x => x.Elements.GetName("/Subtype") == "/Image");
                // The text appears as the PDF string "(INV01)", so only the code before '*' is
                // printed.
                string content = Encoding.ASCII.GetString(page.Contents.Elements.GetDictionary(0).Stream.UnfilteredValue);
                Assert.Contains("(INV01)", content);
                Assert.DoesNotContain("Facturas", content);
            }
            finally
            {
                File.Delete(pdf);
                // Also removes the same path with ".pdf" stripped, in case a file was written
                // there too.
                File.Delete(pdf.Substring(0, pdf.Length - 4));
            }
        }
    }
}
