/*
 * Edits a tree of nodes and stores it as an XML file that is optionally Base64-encoded. LoadData
 * parses the file, and FillTreeView builds tree nodes from its elements. SaveData and getXmlNode
 * turn the tree back into elements named after each node's type. Each tree node carries its type
 * as an integer string in Name and its extra data in Tag, and that pair is what survives a save
 * and load. The node's depth decides its type, which menu items are shown and which detail
 * controls showData fills. The context menu and function keys route into CallNewNode for adding
 * and editing, and into doGenerateBarcode for a Code 128 PDF.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GenCode128;
using ZenteDor.General.Core;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace SelmeTec
{
    public partial class ConfigurationDocumentalStructure : Form
    {
        /// <summary>
        /// Path given by the caller; an empty string makes Form1_Load fall back to Structure.go in
        /// the application folder.
        /// </summary>
        private string filenameToLoad;
        /// <summary>
        /// Document being built by SaveData; getXmlNode creates every element and attribute through
        /// this field, so it must be assigned first.
        /// </summary>
        private XmlDocument d;
        public ConfigurationDocumentalStructure(string filenameToLoad)
        {
            InitializeComponent();
            this.filenameToLoad = filenameToLoad;
        }

        private void newStructure()
        {
            // The file is not written here; the tree is saved to this path only when Save is
            // pressed.
            txtFileName.Text = AppDomain.CurrentDomain.BaseDirectory + "NewStructure.go";

            TreeNode tnRoot = new TreeNode("Documental Structure");
            tnRoot.Name = "root";
            tvDocumentalStructure.Nodes.Clear();
            tvDocumentalStructure.Nodes.Add(tnRoot);
            tvDocumentalStructure.ExpandAll();
        }

        /// <summary>
        /// When the file does not exist, the method returns and the current tree stays unchanged.
        /// </summary>
        private void LoadData()
        {
            if (!File.Exists(txtFileName.Text))
                return;
            string containt = File.ReadAllText(txtFileName.Text);

            XmlDocument doc = new XmlDocument();
            // With no resolver, no external DTDs or entities are fetched while parsing.
            doc.XmlResolver = null;
            XmlElement node;

            string uncodedText = containt;
            // If Base64 decoding or parsing the decoded text throws, the raw text is parsed as
            // plain XML. A plain file therefore still loads with the box checked.
            try
            {
                if (chkCodded.Checked)
                {
                    uncodedText = Encoding.UTF8.GetString(new Base64().decode(containt));
                    doc.LoadXml(uncodedText);
                }
            }
            catch (Exception)
            {
                uncodedText = containt;
            }

            // When the text is encoded and valid, it gets parsed a second time here. When it is
            // neither valid Base64 XML nor plain XML, the exception leaves this method.
            doc.LoadXml(uncodedText);
            node = doc.DocumentElement;

            // Only the children of the XML root become nodes; the root element's own name and
            // attributes are replaced by a fresh "Documental Structure" node.
            TreeNode tnRoot = new TreeNode("Documental Structure");
            tnRoot.Name = "root";
            FillTreeView(tnRoot, node);
            tvDocumentalStructure.Nodes.Clear();
            tvDocumentalStructure.Nodes.Add(tnRoot);
            tvDocumentalStructure.ExpandAll();
        }

        /// <summary>
        /// Element names that are not recognised load as DTG rather than failing.
        /// </summary>
        private NodeType GetNodeTypeFromString(string nodeType)
        {
            switch (nodeType)
            {
                case "PROCCESS":
                    return NodeType.PROCCESS;
                case "DTG":
                    return NodeType.DTG;
                case "DT":
                    return NodeType.DT;
                case "KW":
                    return NodeType.KW;
                default:
                    return NodeType.DTG;
            }
        }

        /// <summary>
        /// Every child is cast to XmlElement, so a comment or text node under an element throws
        /// InvalidCastException. A child without a "name" attribute throws on .Value.
        /// </summary>
        private void FillTreeView(TreeNode tnRoot, XmlElement node)
        {
            foreach (XmlElement item in node.ChildNodes)
            {
                TreeNode newNode = new TreeNode(item.Attributes.GetNamedItem("name").Value);
                newNode.Name = ((int)GetNodeTypeFromString(item.Name)).ToString();
                // The icon follows depth. A child of the root gets index 1, and a grandchild gets
                // index 2.
                newNode.ImageIndex = tnRoot.Level + 1;
                // Tag defaults to an empty string rather than null, because showData and
                // getXmlNode call ToString on it.
                newNode.Tag = "";
                if (item.Attributes.GetNamedItem("tag") != null)
                {
                    newNode.Tag = item.Attributes.GetNamedItem("tag").Value;
                }

                tnRoot.Nodes.Add(newNode);
                FillTreeView(newNode, item);
            }
        }

        private bool SaveData()
        {
            try
            {
                d = new XmlDocument();
                // The root element takes the tree root's Name, which newStructure, LoadData and
                // Form1_Load all set to "root".
                XmlNode xmlRoot = d.CreateNode(XmlNodeType.Element, tvDocumentalStructure.Nodes[0].Name, "");
                foreach (TreeNode tn in tvDocumentalStructure.Nodes[0].Nodes)
                {
                    xmlRoot.AppendChild(getXmlNode(tn, xmlRoot));
                }
                d.AppendChild(xmlRoot);

                // InnerXml is written with no XML declaration. With the box checked, it is stored
                // as Base64 of its UTF-8 bytes.
                string value = d.InnerXml;

                if (chkCodded.Checked)
                    value = new Base64().encode(Encoding.UTF8.GetBytes(d.InnerXml));

                StreamWriter sw = new StreamWriter(txtFileName.Text);
                sw.Write(value);
                sw.Close();

                FileInfo fi = new FileInfo(txtFileName.Text);

                MessageBox.Show("Archivo [" + txtFileName.Text + "] Actualizado:" + fi.LastWriteTime.ToString());

                return true;
            }
            catch (Exception)
            {
                MessageBox.Show("Error al grabar Archivo [" + txtFileName.Text + "]");
                return false;
            }
        }

        /// <summary>
        /// The parameter d shadows the field; elements are created from this.d, and the parameter
        /// is only passed on.
        /// </summary>
        private XmlNode getXmlNode(TreeNode tnode, XmlNode d)
        {
            NodeType nt = NodeType.DTG;
            string name = "";

            if (!tnode.Name.Equals("root"))
            {
                // Name holds the integer type, for example "3", and the enum name becomes the
                // element name. That matches the strings GetNodeTypeFromString reads back.
                nt = (NodeType)int.Parse(tnode.Name);
                name = nt.ToString();
            }
            else
                name = "root";

            XmlNode n = this.d.CreateNode(XmlNodeType.Element, name, "");

            XmlAttribute a = this.d.CreateAttribute("name");
            a.Value = tnode.Text;
            n.Attributes.Append(a);

            // Only KW and DTG nodes save a tag attribute, so Tag values set on other types are not
            // written to the file.
            if (nt == NodeType.KW || nt == NodeType.DTG)
            {
                XmlAttribute b = this.d.CreateAttribute("tag");
                b.Value = tnode.Tag.ToString();
                n.Attributes.Append(b);
            }
            
            
            foreach (TreeNode tn in tnode.Nodes)
            {
                n.AppendChild(getXmlNode(tn, d));
            }

            return n;
        }

        private void CallNewNode(bool isNew)
        {
            // The type comes from depth. For an add it is one level below the selection; for a
            // modify it is the selection's own level.
            NodeType nt = (NodeType)(tvDocumentalStructure.SelectedNode.Level + (isNew ? 1 : 0));
            // This stops adding below the deepest type or at any depth with no matching type.
            if (!(nt == NodeType.PROCCESS || nt == NodeType.DT || nt == NodeType.DTG || nt == NodeType.KW))
                return;
            
            // A null Tag yields "Text|" through the null-conditional call.
            NewNode f = new NewNode(nt,isNew,tvDocumentalStructure.SelectedNode.Text+"|"+tvDocumentalStructure.SelectedNode.Tag?.ToString());
            f.ShowDialog();
            f.Close();
            
            // Result, NodeName and AditionalData are read after the dialog has closed.
            if (!f.Result)
                return;
            
            if (isNew)
            {
                TreeNode tn = new TreeNode();
                tn.Text = f.NodeName;
                tn.Name = ((int) nt).ToString();
                if (nt == NodeType.KW || nt == NodeType.DTG)
                    tn.Tag = f.AditionalData;
                tvDocumentalStructure.SelectedNode.Nodes.Add(tn);
                tvDocumentalStructure.SelectedNode.ExpandAll();
                // Level is only meaningful once the node is in the tree, so the icon is set after
                // Add.
                tn.ImageIndex = tn.Level;
                // Selecting the new node raises AfterSelect, which refreshes the detail panel
                // through showData.
                tvDocumentalStructure.SelectedNode = tn;
            }
            else
            {
                tvDocumentalStructure.SelectedNode.Text = f.NodeName;
                tvDocumentalStructure.SelectedNode.Name = ((int) nt).ToString();
                if (nt == NodeType.KW || nt == NodeType.DTG)
                    tvDocumentalStructure.SelectedNode.Tag = f.AditionalData;
                // The selection does not change on modify, so the panel is refreshed explicitly.
                showData();
            }
        }

        private void cmnuAddNode_Click(object sender, EventArgs e)
        {
            CallNewNode(true);
        }

        private void cmnuRemoveNode_Click(object sender, EventArgs e)
        {
            if (tvDocumentalStructure.SelectedNode != null)
                tvDocumentalStructure.SelectedNode.Remove();
        }

        /// <summary>
        /// Every error is swallowed. A null selection or a malformed tag leaves the panel partly
        /// updated instead of failing.
        /// </summary>
        private void showData()
        {
            try
            {
                gbxNodeInfo.Visible = tvDocumentalStructure.SelectedNode.Level > 0;
                if (tvDocumentalStructure.SelectedNode.Level < 0)
                    return;

                // Add shows at levels 0 to 3, remove and modify at levels 1 to 4, and barcode
                // generation only at level 3.
                cmnuAddNode.Visible = tvDocumentalStructure.SelectedNode.Level < 4;
                cmnuRemoveNode.Visible = tvDocumentalStructure.SelectedNode.Level > 0 &&
                                         !(tvDocumentalStructure.SelectedNode.Level > 4);
                cmnuModifyNode.Visible = tvDocumentalStructure.SelectedNode.Level > 0 &&
                                         !(tvDocumentalStructure.SelectedNode.Level > 4);

                cmnuSeparator.Visible = tvDocumentalStructure.SelectedNode.Level == 3;
                cmnuGenerate.Visible = tvDocumentalStructure.SelectedNode.Level == 3;

                // Depth is read as the node's type, so this mapping must match the levels
                // CallNewNode assigns.
                NodeType nt = (NodeType)tvDocumentalStructure.SelectedNode.Level;

                gbxNodeInfo.Text = "| Selected node Information: " + nt.ToString() + " |";
                
                cmnuAddNode.Text = "Add " + ((NodeType) ((int) nt + 1)).ToString();
                cmnuRemoveNode.Text = "Remove " + nt.ToString();
                cmnuModifyNode.Text = "Modify " + nt.ToString();

                pnlKeywordData.Visible = nt == NodeType.KW;
                rbBordeCortoDuplex.Visible = nt == NodeType.DT;
                rbBordeLargoDuplex.Visible = nt == NodeType.DT;
                chkDuplex.Visible = nt == NodeType.DT;

                if (nt == NodeType.DT)
                {
                    string tag = tvDocumentalStructure.SelectedNode.Tag?.ToString()??"";
                    if (!tag.Equals(""))
                    {
                        // DT tags look like "duplex|shortEdge". For example, "1|0" checks Duplex,
                        // clears Borde Corto and selects Borde Largo.
                        string[] data = tag.Split('|');
                        chkDuplex.Checked = data[0].Equals("1");
                        rbBordeCortoDuplex.Checked = data[1].Equals("1");
                        rbBordeLargoDuplex.Checked = !rbBordeCortoDuplex.Checked;
                    }
                }

                if (nt == NodeType.KW)
                {
                    lstDataset.Items.Clear();
                    
                    // KW tags look like "typeIndex|data". The first field selects the cbType entry
                    // in the order Form1_Load adds them.
                    string tag = tvDocumentalStructure.SelectedNode.Tag.ToString();
                    string[] data = tag.Split('|');
                    cbType.SelectedIndex = int.Parse(data[0]);
                    if (cbType.SelectedIndex == (int) KeywordType.DATASET)
                    {
                        // Dataset values are separated by ';' and empty pieces are skipped.
                        // "A;;B;" lists only A and B.
                        string[] sdata = data[1].Split(';');
                        foreach (string s in sdata)
                            if (!s.Equals(""))
                                lstDataset.Items.Add(s);
                    }

                    if (cbType.SelectedIndex == (int) KeywordType.CONST ||
                        cbType.SelectedIndex == (int) KeywordType.COMMENT)
                    {
                        // A constant or comment is shown as one list entry. Other keyword types
                        // list nothing.
                        if (!data[1].Equals(""))
                            lstDataset.Items.Add(data[1]);
                    }           
                }
                
                txtText.Text = tvDocumentalStructure.SelectedNode.Text.ToString();
            }
            catch
            {
                
            }
        }
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            showData();
        }

        private void treeView1_Click(object sender, EventArgs e)
        {
            ClearBackColor();
        }

        /// <summary>
        /// Only nodes below the top-level ones are reset, which matches the set of nodes
        /// FindRecursive can highlight.
        /// </summary>
        private void ClearBackColor()
        {
            TreeNodeCollection nodes = tvDocumentalStructure.Nodes;
            foreach (TreeNode n in nodes)
            {
                ClearRecursive(n);
            }
        }

        private void ClearRecursive(TreeNode treeNode)
        {
            foreach (TreeNode tn in treeNode.Nodes)
            {
                tn.BackColor = System.Drawing.Color.White;
                ClearRecursive(tn);
            }
        }

        private void btnNodeTextSearch_Click(object sender, EventArgs e)
        {
            ClearBackColor();
            FindByText();
        }

        private void FindByText()
        {
            TreeNodeCollection nodes = tvDocumentalStructure.Nodes;
            foreach (TreeNode n in nodes)
            {
                FindRecursive(n);
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive. The search does not stop at a hit, so every node
        /// with that text turns yellow.
        /// </summary>
        private void FindRecursive(TreeNode treeNode)
        {
            foreach (TreeNode tn in treeNode.Nodes)
            {
                if (tn.Text==txtNodeTextSearch.Text)
                    tn.BackColor = System.Drawing.Color.Yellow;

                FindRecursive(tn);
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            this.Text = this.Text + "[" + Application.ProductVersion + "]";
            
            // The order of these items defines the index stored first in every KW tag, so
            // reordering them changes the meaning of saved files.
            cbType.Items.Add(KeywordType.NUMERIC);
            cbType.Items.Add(KeywordType.STRING);
            cbType.Items.Add(KeywordType.TIMESTAMP);
            cbType.Items.Add(KeywordType.DATASET);
            cbType.Items.Add(KeywordType.CONST);
            cbType.Items.Add(KeywordType.COMMENT);
            cbType.SelectedIndex = 0;

            txtFileName.Text = filenameToLoad.Equals("")
                ? AppDomain.CurrentDomain.BaseDirectory + "Structure.go"
                : filenameToLoad;

            TreeNode tnRoot = new TreeNode();
            tnRoot.Name = "root";
            tnRoot.Text = "Documental Structure";
            // A root is added first so the tree is never empty, even when LoadData finds no file.
            tvDocumentalStructure.Nodes.Add(tnRoot);

            if (!txtFileName.Text.Equals(""))
                LoadData();
            
            flConfig.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        private void cmnuModifyNode_Click(object sender, EventArgs e)
        {
            CallNewNode(false);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (fsConfig.ShowDialog() == DialogResult.OK)
            {
                // ".go" is appended only when the name contains no ".go" anywhere. "plan" becomes
                // "plan.go", but "my.good" is left as it is.
                txtFileName.Text = fsConfig.FileName +
                                   (fsConfig.FileName.LastIndexOf(".go") >= 0 ? "" : ".go");
                SaveData();
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // The tree is rebuilt from the file named in the text box, discarding unsaved edits.
            LoadData();
        }

        private void btnFileLoad_Click(object sender, EventArgs e)
        {
            // The file is only chosen here; Reload must be pressed to read it.
            if (flConfig.ShowDialog() == DialogResult.OK)
                txtFileName.Text = flConfig.FileName;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveData();
        }

        private void chkDuplex_CheckedChanged(object sender, EventArgs e)
        {
            // The edge choice is shown only while duplex is checked.
            rbBordeCortoDuplex.Visible = chkDuplex.Checked;
            rbBordeLargoDuplex.Visible = chkDuplex.Checked;
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            newStructure();
        }

        public void doGenerateBarcode()
        {
            // Only the text before the first '*' is encoded. "ABC*1" gives "ABC".
            string text = tvDocumentalStructure.SelectedNode.Text.Split('*')[0];
         
            Image barcode = GenCode128.Code128Rendering.MakeBarcodeImage(text, 2, true);

            // Create a new PDF document
            PdfDocument document = new PdfDocument();
            PdfPage page = document.AddPage();
            page.Orientation = PdfSharp.PageOrientation.Portrait;
            page.Size = PageSize.A4;
            document.Info.Title = "GoDocument Barcoder";

            // Convert the barcode to a PDFSharp XImage
            MemoryStream barcodeStream = new MemoryStream();
            barcode.Save(barcodeStream, System.Drawing.Imaging.ImageFormat.Png); // Save the image to the mem stream as a PNG

            XImage barcodeForPdf = XImage.FromStream(barcodeStream);


            // Get an XGraphics object for drawing

            XGraphics gfx = XGraphics.FromPdfPage(page);
            // The barcode is drawn 500 by 80 units at (60, 500), and its plain text is drawn below
            // at (80, 600).
            gfx.DrawImage(barcodeForPdf, 60, 500,500,80);
            
            XFont font = new XFont("Verdana", 12);
            
            gfx.DrawString(text, font, XBrushes.Black, 80.0, 600.0, XStringFormats.Default);
            gfx.Dispose();

            // The extension is appended to a temp name, so the PDF is a separate file next to the
            // temp file GetTempFileName creates.
            string tempName = System.IO.Path.GetTempFileName() + ".pdf";
            document.Save(tempName);
            document.Dispose();
            barcodeStream.Dispose();
            barcode.Dispose();

            // Open the PDF in the default editor
            System.Diagnostics.Process.Start(tempName);
        }

        private void cmnuGenerate_Click(object sender, EventArgs e)
        {
            doGenerateBarcode();
        }

        /// <summary>
        /// KeyPreview is set on the form, so these keys work whatever control has focus. F2 adds
        /// even under the root, F3 skips the root, and F10 acts only at level 3. With no node
        /// selected they do nothing.
        /// </summary>
        private void ConfigurationDocumentalStructure_KeyUp(object sender, KeyEventArgs e)
        {
            // Without this check every branch below would dereference a null selection.
            if (tvDocumentalStructure.SelectedNode == null)
                return;
            if (e.KeyCode == Keys.F2)
            {
                if (tvDocumentalStructure.SelectedNode.Level >= 0)
                    CallNewNode(true);
            }

            if (e.KeyCode == Keys.F3)
            {
                if (tvDocumentalStructure.SelectedNode.Level > 0)
                    CallNewNode(false);
            }
            
            if (e.KeyCode == Keys.F10)
            {
                if (tvDocumentalStructure.SelectedNode.Level == 3)
                    doGenerateBarcode();
            }
            
        }
    }
}
