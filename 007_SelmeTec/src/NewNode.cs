/*
 * A WinForms dialog for creating or editing one tree node. It always shows a name box, adds a type
 * list for KW nodes and adds a data box for KW and DTG nodes. When editing, the constructor splits
 * data at the first '|' into name and tag and, for KW, splits the tag again into a type index and
 * data. After the dialog closes, AditionalData rebuilds that tag, and Result tells whether OK
 * closed it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelmeTec
{
    /// <summary>
    /// Dialog of CallNewNode. data is "text|tag"; a KW tag is "typeIndex|data".
    /// </summary>
    public class NewNode : Form
    {
        private TextBox txtName = new TextBox();
        private ComboBox cbType = new ComboBox();
        private TextBox txtData = new TextBox();
        private Button btnOK = new Button();
        private Button btnCancel = new Button();
        private NodeType nodeType;

        public bool Result { get; private set; }

        public string NodeName
        {
            get { return txtName.Text; }
        }

        public string AditionalData
        {
            get
            {
                // Example: TIMESTAMP (index 2) with data abc gives "2|abc"; node types other than
                // KW and DTG give "".
                if (nodeType == NodeType.KW)
                    return cbType.SelectedIndex + "|" + txtData.Text;
                return nodeType == NodeType.DTG ? txtData.Text : "";
            }
        }

        public NewNode(NodeType nodeType, bool isNew, string data)
        {
            this.nodeType = nodeType;
            Text = (isNew ? "Nuevo " : "Modificar ") + nodeType;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 130);

            txtName.Name = "txtName";
            cbType.Name = "cbType";
            txtData.Name = "txtData";
            AddRow("Nombre:", txtName, 12);
            if (nodeType == NodeType.KW)
            {
                cbType.DropDownStyle = ComboBoxStyle.DropDownList;
                // Enum.GetValues returns the values in ascending order, 0 to 5 here, so each
                // SelectedIndex equals its KeywordType value.
                foreach (KeywordType kt in Enum.GetValues(typeof(KeywordType)))
                    cbType.Items.Add(kt);
                cbType.SelectedIndex = 0;
                AddRow("Tipo:", cbType, 40);
            }
            if (nodeType == NodeType.KW || nodeType == NodeType.DTG)
                AddRow(nodeType == NodeType.KW ? "Datos:" : "Tag:", txtData, 68);

            btnOK.Name = "btnOK";
            btnOK.Text = "Aceptar";
            btnOK.Location = new Point(150, 98);
            // Only OK sets Result; Cancel, Escape or closing the window leave it false.
            btnOK.Click += (s, e) => { Result = true; Close(); };
            btnCancel.Name = "btnCancel";
            btnCancel.Text = "Cancelar";
            btnCancel.Location = new Point(235, 98);
            btnCancel.Click += (s, e) => Close();
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            if (isNew)
                return;
            // The split yields at most two parts: "Inv|3|x" gives the name "Inv" and the tag
            // "3|x", which in turn gives index 3 and data "x". Any later '|' stays in the data.
            string[] parts = data.Split(new[] { '|' }, 2);
            txtName.Text = parts[0];
            string tag = parts.Length > 1 ? parts[1] : "";
            if (nodeType == NodeType.KW)
            {
                string[] kw = tag.Split(new[] { '|' }, 2);
                int index;
                // Text that is not an integer leaves type 0 selected. An integer outside 0 to 5,
                // other than -1, makes the SelectedIndex setter throw.
                if (int.TryParse(kw[0], out index))
                    cbType.SelectedIndex = index;
                txtData.Text = kw.Length > 1 ? kw[1] : "";
            }
            else
                txtData.Text = tag;
        }

        private void AddRow(string caption, Control control, int top)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), AutoSize = true });
            control.Location = new Point(80, top);
            control.Width = 228;
            Controls.Add(control);
        }
    }
}
