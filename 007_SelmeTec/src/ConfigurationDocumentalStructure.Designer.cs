namespace SelmeTec
{
    partial class ConfigurationDocumentalStructure
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurationDocumentalStructure));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tvDocumentalStructure = new System.Windows.Forms.TreeView();
            this.mnuMain = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmnuAddNode = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuModifyNode = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuRemoveNode = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnuSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.cmnuGenerate = new System.Windows.Forms.ToolStripMenuItem();
            this.imgList = new System.Windows.Forms.ImageList(this.components);
            this.pnlDetail = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnNew = new System.Windows.Forms.Button();
            this.chkCodded = new System.Windows.Forms.CheckBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.btnFileLoad = new System.Windows.Forms.Button();
            this.btnSaveAs = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btnReload = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.gbxNodeInfo = new System.Windows.Forms.GroupBox();
            this.rbBordeLargoDuplex = new System.Windows.Forms.RadioButton();
            this.rbBordeCortoDuplex = new System.Windows.Forms.RadioButton();
            this.chkDuplex = new System.Windows.Forms.CheckBox();
            this.pnlKeywordData = new System.Windows.Forms.Panel();
            this.lstDataset = new System.Windows.Forms.ListBox();
            this.cbType = new System.Windows.Forms.ComboBox();
            this.txtText = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.gbxSearchByText = new System.Windows.Forms.GroupBox();
            this.btnNodeTextSearch = new System.Windows.Forms.Button();
            this.txtNodeTextSearch = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.flConfig = new System.Windows.Forms.OpenFileDialog();
            this.fsConfig = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.mnuMain.SuspendLayout();
            this.pnlDetail.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.gbxNodeInfo.SuspendLayout();
            this.pnlKeywordData.SuspendLayout();
            this.gbxSearchByText.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tvDocumentalStructure);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.pnlDetail);
            this.splitContainer1.Size = new System.Drawing.Size(783, 483);
            this.splitContainer1.SplitterDistance = 283;
            this.splitContainer1.TabIndex = 0;
            // 
            // tvDocumentalStructure
            // 
            this.tvDocumentalStructure.ContextMenuStrip = this.mnuMain;
            this.tvDocumentalStructure.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvDocumentalStructure.ForeColor = System.Drawing.Color.Blue;
            this.tvDocumentalStructure.ImageIndex = 0;
            this.tvDocumentalStructure.ImageList = this.imgList;
            this.tvDocumentalStructure.Location = new System.Drawing.Point(0, 0);
            this.tvDocumentalStructure.Name = "tvDocumentalStructure";
            this.tvDocumentalStructure.SelectedImageKey = "Edit Text.ico";
            this.tvDocumentalStructure.Size = new System.Drawing.Size(283, 483);
            this.tvDocumentalStructure.TabIndex = 0;
            this.tvDocumentalStructure.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.tvDocumentalStructure.Click += new System.EventHandler(this.treeView1_Click);
            // 
            // mnuMain
            // 
            this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmnuAddNode,
            this.cmnuModifyNode,
            this.cmnuRemoveNode,
            this.cmnuSeparator,
            this.cmnuGenerate});
            this.mnuMain.Name = "contextMenuStrip1";
            this.mnuMain.Size = new System.Drawing.Size(219, 98);
            // 
            // cmnuAddNode
            // 
            this.cmnuAddNode.Name = "cmnuAddNode";
            this.cmnuAddNode.Size = new System.Drawing.Size(218, 22);
            this.cmnuAddNode.Text = "Add Node[F2]";
            this.cmnuAddNode.Click += new System.EventHandler(this.cmnuAddNode_Click);
            // 
            // cmnuModifyNode
            // 
            this.cmnuModifyNode.Name = "cmnuModifyNode";
            this.cmnuModifyNode.Size = new System.Drawing.Size(218, 22);
            this.cmnuModifyNode.Text = "Modify Node [F3]";
            this.cmnuModifyNode.Click += new System.EventHandler(this.cmnuModifyNode_Click);
            // 
            // cmnuRemoveNode
            // 
            this.cmnuRemoveNode.Name = "cmnuRemoveNode";
            this.cmnuRemoveNode.Size = new System.Drawing.Size(218, 22);
            this.cmnuRemoveNode.Text = "Remove Node[F10]";
            this.cmnuRemoveNode.Click += new System.EventHandler(this.cmnuRemoveNode_Click);
            // 
            // cmnuSeparator
            // 
            this.cmnuSeparator.Name = "cmnuSeparator";
            this.cmnuSeparator.Size = new System.Drawing.Size(215, 6);
            // 
            // cmnuGenerate
            // 
            this.cmnuGenerate.Name = "cmnuGenerate";
            this.cmnuGenerate.Size = new System.Drawing.Size(218, 22);
            this.cmnuGenerate.Text = "Generate Bar-Code128[F11]";
            this.cmnuGenerate.Click += new System.EventHandler(this.cmnuGenerate_Click);
            // 
            // imgList
            // 
            this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
            this.imgList.TransparentColor = System.Drawing.Color.Transparent;
            this.imgList.Images.SetKeyName(0, "Home.ico");
            this.imgList.Images.SetKeyName(1, "Document.ico");
            this.imgList.Images.SetKeyName(2, "Documents.ico");
            this.imgList.Images.SetKeyName(3, "Text.ico");
            this.imgList.Images.SetKeyName(4, "Edit Text.ico");
            // 
            // pnlDetail
            // 
            this.pnlDetail.BackColor = System.Drawing.Color.LightSteelBlue;
            this.pnlDetail.Controls.Add(this.groupBox1);
            this.pnlDetail.Controls.Add(this.pictureBox1);
            this.pnlDetail.Controls.Add(this.label1);
            this.pnlDetail.Controls.Add(this.gbxNodeInfo);
            this.pnlDetail.Controls.Add(this.gbxSearchByText);
            this.pnlDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDetail.Location = new System.Drawing.Point(0, 0);
            this.pnlDetail.Name = "pnlDetail";
            this.pnlDetail.Size = new System.Drawing.Size(496, 483);
            this.pnlDetail.TabIndex = 4;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnNew);
            this.groupBox1.Controls.Add(this.chkCodded);
            this.groupBox1.Controls.Add(this.btnSave);
            this.groupBox1.Controls.Add(this.txtFileName);
            this.groupBox1.Controls.Add(this.btnFileLoad);
            this.groupBox1.Controls.Add(this.btnSaveAs);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.btnReload);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.ForeColor = System.Drawing.Color.Navy;
            this.groupBox1.Location = new System.Drawing.Point(17, 151);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(373, 100);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "| Configuration File |";
            // 
            // btnNew
            // 
            this.btnNew.ForeColor = System.Drawing.Color.Navy;
            this.btnNew.Location = new System.Drawing.Point(9, 54);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(106, 23);
            this.btnNew.TabIndex = 12;
            this.btnNew.Text = "New Structure";
            this.btnNew.UseVisualStyleBackColor = true;
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // chkCodded
            // 
            this.chkCodded.AutoSize = true;
            this.chkCodded.Checked = true;
            this.chkCodded.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCodded.Location = new System.Drawing.Point(150, 77);
            this.chkCodded.Name = "chkCodded";
            this.chkCodded.Size = new System.Drawing.Size(80, 17);
            this.chkCodded.TabIndex = 11;
            this.chkCodded.Text = "Encripted";
            this.chkCodded.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.ForeColor = System.Drawing.Color.Navy;
            this.btnSave.Location = new System.Drawing.Point(198, 54);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 10;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // txtFileName
            // 
            this.txtFileName.ForeColor = System.Drawing.Color.Navy;
            this.txtFileName.Location = new System.Drawing.Point(83, 28);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new System.Drawing.Size(241, 20);
            this.txtFileName.TabIndex = 7;
            // 
            // btnFileLoad
            // 
            this.btnFileLoad.ForeColor = System.Drawing.Color.Navy;
            this.btnFileLoad.Location = new System.Drawing.Point(330, 27);
            this.btnFileLoad.Name = "btnFileLoad";
            this.btnFileLoad.Size = new System.Drawing.Size(34, 23);
            this.btnFileLoad.TabIndex = 9;
            this.btnFileLoad.Text = "...";
            this.btnFileLoad.UseVisualStyleBackColor = true;
            this.btnFileLoad.Click += new System.EventHandler(this.btnFileLoad_Click);
            // 
            // btnSaveAs
            // 
            this.btnSaveAs.ForeColor = System.Drawing.Color.Navy;
            this.btnSaveAs.Location = new System.Drawing.Point(283, 54);
            this.btnSaveAs.Name = "btnSaveAs";
            this.btnSaveAs.Size = new System.Drawing.Size(75, 23);
            this.btnSaveAs.TabIndex = 3;
            this.btnSaveAs.Text = "Save ...";
            this.btnSaveAs.UseVisualStyleBackColor = true;
            this.btnSaveAs.Click += new System.EventHandler(this.button1_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Navy;
            this.label2.Location = new System.Drawing.Point(6, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Config.File:";
            // 
            // btnReload
            // 
            this.btnReload.ForeColor = System.Drawing.Color.Navy;
            this.btnReload.Location = new System.Drawing.Point(121, 54);
            this.btnReload.Name = "btnReload";
            this.btnReload.Size = new System.Drawing.Size(75, 23);
            this.btnReload.TabIndex = 4;
            this.btnReload.Text = "Reload";
            this.btnReload.UseVisualStyleBackColor = true;
            this.btnReload.Click += new System.EventHandler(this.button2_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(17, 14);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 35);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 10;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(63, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(327, 24);
            this.label1.TabIndex = 5;
            this.label1.Text = "GODOCUMENT CONFIGURATOR";
            // 
            // gbxNodeInfo
            // 
            this.gbxNodeInfo.Controls.Add(this.rbBordeLargoDuplex);
            this.gbxNodeInfo.Controls.Add(this.rbBordeCortoDuplex);
            this.gbxNodeInfo.Controls.Add(this.chkDuplex);
            this.gbxNodeInfo.Controls.Add(this.pnlKeywordData);
            this.gbxNodeInfo.Controls.Add(this.txtText);
            this.gbxNodeInfo.Controls.Add(this.label7);
            this.gbxNodeInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gbxNodeInfo.ForeColor = System.Drawing.Color.Navy;
            this.gbxNodeInfo.Location = new System.Drawing.Point(17, 257);
            this.gbxNodeInfo.Name = "gbxNodeInfo";
            this.gbxNodeInfo.Size = new System.Drawing.Size(373, 214);
            this.gbxNodeInfo.TabIndex = 0;
            this.gbxNodeInfo.TabStop = false;
            this.gbxNodeInfo.Text = "Selected Node Information";
            // 
            // rbBordeLargoDuplex
            // 
            this.rbBordeLargoDuplex.AutoSize = true;
            this.rbBordeLargoDuplex.Enabled = false;
            this.rbBordeLargoDuplex.Location = new System.Drawing.Point(189, 182);
            this.rbBordeLargoDuplex.Name = "rbBordeLargoDuplex";
            this.rbBordeLargoDuplex.Size = new System.Drawing.Size(94, 17);
            this.rbBordeLargoDuplex.TabIndex = 15;
            this.rbBordeLargoDuplex.TabStop = true;
            this.rbBordeLargoDuplex.Text = "Borde Largo";
            this.rbBordeLargoDuplex.UseVisualStyleBackColor = true;
            // 
            // rbBordeCortoDuplex
            // 
            this.rbBordeCortoDuplex.AutoSize = true;
            this.rbBordeCortoDuplex.Enabled = false;
            this.rbBordeCortoDuplex.Location = new System.Drawing.Point(83, 182);
            this.rbBordeCortoDuplex.Name = "rbBordeCortoDuplex";
            this.rbBordeCortoDuplex.Size = new System.Drawing.Size(92, 17);
            this.rbBordeCortoDuplex.TabIndex = 14;
            this.rbBordeCortoDuplex.TabStop = true;
            this.rbBordeCortoDuplex.Text = "Borde Corto";
            this.rbBordeCortoDuplex.UseVisualStyleBackColor = true;
            // 
            // chkDuplex
            // 
            this.chkDuplex.AutoSize = true;
            this.chkDuplex.Enabled = false;
            this.chkDuplex.Location = new System.Drawing.Point(83, 163);
            this.chkDuplex.Name = "chkDuplex";
            this.chkDuplex.Size = new System.Drawing.Size(65, 17);
            this.chkDuplex.TabIndex = 13;
            this.chkDuplex.Text = "Duplex";
            this.chkDuplex.UseVisualStyleBackColor = true;
            this.chkDuplex.CheckedChanged += new System.EventHandler(this.chkDuplex_CheckedChanged);
            // 
            // pnlKeywordData
            // 
            this.pnlKeywordData.Controls.Add(this.lstDataset);
            this.pnlKeywordData.Controls.Add(this.cbType);
            this.pnlKeywordData.Location = new System.Drawing.Point(83, 45);
            this.pnlKeywordData.Name = "pnlKeywordData";
            this.pnlKeywordData.Size = new System.Drawing.Size(284, 115);
            this.pnlKeywordData.TabIndex = 12;
            // 
            // lstDataset
            // 
            this.lstDataset.ForeColor = System.Drawing.Color.Navy;
            this.lstDataset.FormattingEnabled = true;
            this.lstDataset.Location = new System.Drawing.Point(11, 30);
            this.lstDataset.Name = "lstDataset";
            this.lstDataset.Size = new System.Drawing.Size(270, 82);
            this.lstDataset.TabIndex = 11;
            // 
            // cbType
            // 
            this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;
            this.cbType.Enabled = false;
            this.cbType.ForeColor = System.Drawing.Color.Navy;
            this.cbType.FormattingEnabled = true;
            this.cbType.Location = new System.Drawing.Point(11, 3);
            this.cbType.Name = "cbType";
            this.cbType.Size = new System.Drawing.Size(270, 21);
            this.cbType.TabIndex = 10;
            // 
            // txtText
            // 
            this.txtText.ForeColor = System.Drawing.Color.Navy;
            this.txtText.Location = new System.Drawing.Point(97, 19);
            this.txtText.Name = "txtText";
            this.txtText.ReadOnly = true;
            this.txtText.Size = new System.Drawing.Size(267, 20);
            this.txtText.TabIndex = 8;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.ForeColor = System.Drawing.Color.Navy;
            this.label7.Location = new System.Drawing.Point(55, 26);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(36, 13);
            this.label7.TabIndex = 6;
            this.label7.Text = "Text:";
            // 
            // gbxSearchByText
            // 
            this.gbxSearchByText.Controls.Add(this.btnNodeTextSearch);
            this.gbxSearchByText.Controls.Add(this.txtNodeTextSearch);
            this.gbxSearchByText.Controls.Add(this.label3);
            this.gbxSearchByText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gbxSearchByText.ForeColor = System.Drawing.Color.Navy;
            this.gbxSearchByText.Location = new System.Drawing.Point(17, 55);
            this.gbxSearchByText.Name = "gbxSearchByText";
            this.gbxSearchByText.Size = new System.Drawing.Size(373, 89);
            this.gbxSearchByText.TabIndex = 2;
            this.gbxSearchByText.TabStop = false;
            this.gbxSearchByText.Text = "Node Search (By Text)";
            // 
            // btnNodeTextSearch
            // 
            this.btnNodeTextSearch.ForeColor = System.Drawing.Color.Navy;
            this.btnNodeTextSearch.Location = new System.Drawing.Point(292, 26);
            this.btnNodeTextSearch.Name = "btnNodeTextSearch";
            this.btnNodeTextSearch.Size = new System.Drawing.Size(75, 23);
            this.btnNodeTextSearch.TabIndex = 7;
            this.btnNodeTextSearch.Text = "Find";
            this.btnNodeTextSearch.UseVisualStyleBackColor = true;
            this.btnNodeTextSearch.Click += new System.EventHandler(this.btnNodeTextSearch_Click);
            // 
            // txtNodeTextSearch
            // 
            this.txtNodeTextSearch.ForeColor = System.Drawing.Color.Navy;
            this.txtNodeTextSearch.Location = new System.Drawing.Point(67, 27);
            this.txtNodeTextSearch.Name = "txtNodeTextSearch";
            this.txtNodeTextSearch.Size = new System.Drawing.Size(219, 20);
            this.txtNodeTextSearch.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.Navy;
            this.label3.Location = new System.Drawing.Point(17, 31);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(36, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Text:";
            // 
            // flConfig
            // 
            this.flConfig.FileName = "Structure.go";
            this.flConfig.Filter = "GO Configuration File(*.go)|*.go";
            // 
            // ConfigurationDocumentalStructure
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(783, 483);
            this.Controls.Add(this.splitContainer1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "ConfigurationDocumentalStructure";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GoDocument Configurator NextG/Batch Indexer";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ConfigurationDocumentalStructure_KeyUp);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.mnuMain.ResumeLayout(false);
            this.pnlDetail.ResumeLayout(false);
            this.pnlDetail.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.gbxNodeInfo.ResumeLayout(false);
            this.gbxNodeInfo.PerformLayout();
            this.pnlKeywordData.ResumeLayout(false);
            this.gbxSearchByText.ResumeLayout(false);
            this.gbxSearchByText.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView tvDocumentalStructure;
        private System.Windows.Forms.GroupBox gbxNodeInfo;
        private System.Windows.Forms.ContextMenuStrip mnuMain;
        private System.Windows.Forms.ToolStripMenuItem cmnuAddNode;
        private System.Windows.Forms.ToolStripMenuItem cmnuRemoveNode;
        private System.Windows.Forms.GroupBox gbxSearchByText;
        private System.Windows.Forms.Button btnNodeTextSearch;
        private System.Windows.Forms.TextBox txtNodeTextSearch;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtText;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox cbType;
        private System.Windows.Forms.ListBox lstDataset;
        private System.Windows.Forms.Panel pnlDetail;
        private System.Windows.Forms.Panel pnlKeywordData;
        private System.Windows.Forms.ToolStripMenuItem cmnuModifyNode;
        private System.Windows.Forms.Button btnSaveAs;
        private System.Windows.Forms.Button btnReload;
        private System.Windows.Forms.Button btnFileLoad;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ImageList imgList;
        private System.Windows.Forms.OpenFileDialog flConfig;
        private System.Windows.Forms.SaveFileDialog fsConfig;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.CheckBox chkDuplex;
        private System.Windows.Forms.RadioButton rbBordeLargoDuplex;
        private System.Windows.Forms.RadioButton rbBordeCortoDuplex;
        private System.Windows.Forms.CheckBox chkCodded;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.ToolStripSeparator cmnuSeparator;
        private System.Windows.Forms.ToolStripMenuItem cmnuGenerate;
    }
}
