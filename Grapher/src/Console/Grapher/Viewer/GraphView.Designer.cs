namespace dorraNo.Console.Grapher.Viewer
{
    partial class GraphView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GraphView));
            this.dateLabel1 = new System.Windows.Forms.Label();
            this.dateLabel2 = new System.Windows.Forms.Label();
            this.dateLabel3 = new System.Windows.Forms.Label();
            this.graphContainer = new System.Windows.Forms.Panel();
            this.graph = new ZedGraph.ZedGraphControl();
            this.mainSplitter = new System.Windows.Forms.SplitContainer();
            this.sourceList = new System.Windows.Forms.TreeView();
            this.sourceListImages = new System.Windows.Forms.ImageList(this.components);
            this.datePanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.styleBar = new System.Windows.Forms.RadioButton();
            this.styleLine = new System.Windows.Forms.RadioButton();
            this.datePicker = new dorraNo.Utils.DateTimePickerHighlight();
            this.datePeriod = new System.Windows.Forms.ComboBox();
            this.datePicker2 = new dorraNo.Utils.DateTimePickerHighlight();
            this.graphContainer.SuspendLayout();
            this.mainSplitter.Panel1.SuspendLayout();
            this.mainSplitter.Panel2.SuspendLayout();
            this.mainSplitter.SuspendLayout();
            this.datePanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dateLabel1
            // 
            this.dateLabel1.AutoSize = true;
            this.dateLabel1.Location = new System.Drawing.Point(3, 0);
            this.dateLabel1.Name = "dateLabel1";
            this.dateLabel1.Size = new System.Drawing.Size(50, 13);
            this.dateLabel1.TabIndex = 0;
            this.dateLabel1.Text = "End date";
            // 
            // dateLabel2
            // 
            this.dateLabel2.AutoSize = true;
            this.dateLabel2.Location = new System.Drawing.Point(3, 39);
            this.dateLabel2.Name = "dateLabel2";
            this.dateLabel2.Size = new System.Drawing.Size(53, 13);
            this.dateLabel2.TabIndex = 2;
            this.dateLabel2.Text = "Start date";
            // 
            // dateLabel3
            // 
            this.dateLabel3.AutoSize = true;
            this.dateLabel3.Location = new System.Drawing.Point(3, 78);
            this.dateLabel3.Name = "dateLabel3";
            this.dateLabel3.Size = new System.Drawing.Size(37, 13);
            this.dateLabel3.TabIndex = 4;
            this.dateLabel3.Text = "Period";
            // 
            // graphContainer
            // 
            this.graphContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.graphContainer.Controls.Add(this.graph);
            this.graphContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphContainer.Location = new System.Drawing.Point(0, 0);
            this.graphContainer.Name = "graphContainer";
            this.graphContainer.Size = new System.Drawing.Size(765, 703);
            this.graphContainer.TabIndex = 0;
            // 
            // graph
            // 
            this.graph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graph.Location = new System.Drawing.Point(0, 0);
            this.graph.Name = "graph";
            this.graph.ScrollGrace = 0D;
            this.graph.ScrollMaxX = 0D;
            this.graph.ScrollMaxY = 0D;
            this.graph.ScrollMaxY2 = 0D;
            this.graph.ScrollMinX = 0D;
            this.graph.ScrollMinY = 0D;
            this.graph.ScrollMinY2 = 0D;
            this.graph.Size = new System.Drawing.Size(761, 699);
            this.graph.TabIndex = 0;
            this.graph.PointValueEvent += new ZedGraph.ZedGraphControl.PointValueHandler(this.graph_PointValueEvent);
            // 
            // mainSplitter
            // 
            this.mainSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainSplitter.Location = new System.Drawing.Point(0, 0);
            this.mainSplitter.Name = "mainSplitter";
            // 
            // mainSplitter.Panel1
            // 
            this.mainSplitter.Panel1.Controls.Add(this.sourceList);
            this.mainSplitter.Panel1.Controls.Add(this.datePanel);
            // 
            // mainSplitter.Panel2
            // 
            this.mainSplitter.Panel2.Controls.Add(this.graphContainer);
            this.mainSplitter.Size = new System.Drawing.Size(997, 703);
            this.mainSplitter.SplitterDistance = 228;
            this.mainSplitter.TabIndex = 0;
            // 
            // sourceList
            // 
            this.sourceList.CheckBoxes = true;
            this.sourceList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sourceList.ImageIndex = 0;
            this.sourceList.ImageList = this.sourceListImages;
            this.sourceList.Location = new System.Drawing.Point(0, 159);
            this.sourceList.Name = "sourceList";
            this.sourceList.SelectedImageIndex = 0;
            this.sourceList.Size = new System.Drawing.Size(228, 544);
            this.sourceList.TabIndex = 1;
            this.sourceList.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.sourceList_AfterCheck);
            // 
            // sourceListImages
            // 
            this.sourceListImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("sourceListImages.ImageStream")));
            this.sourceListImages.TransparentColor = System.Drawing.Color.Transparent;
            this.sourceListImages.Images.SetKeyName(0, "none");
            this.sourceListImages.Images.SetKeyName(1, "colour0");
            this.sourceListImages.Images.SetKeyName(2, "colour1");
            this.sourceListImages.Images.SetKeyName(3, "colour2");
            this.sourceListImages.Images.SetKeyName(4, "colour3");
            this.sourceListImages.Images.SetKeyName(5, "colour4");
            this.sourceListImages.Images.SetKeyName(6, "colour5");
            // 
            // datePanel
            // 
            this.datePanel.Controls.Add(this.tableLayoutPanel1);
            this.datePanel.Controls.Add(this.dateLabel1);
            this.datePanel.Controls.Add(this.dateLabel2);
            this.datePanel.Controls.Add(this.datePicker);
            this.datePanel.Controls.Add(this.dateLabel3);
            this.datePanel.Controls.Add(this.datePeriod);
            this.datePanel.Controls.Add(this.datePicker2);
            this.datePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.datePanel.Location = new System.Drawing.Point(0, 0);
            this.datePanel.Name = "datePanel";
            this.datePanel.Size = new System.Drawing.Size(228, 159);
            this.datePanel.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.styleBar, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.styleLine, 2, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 121);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(225, 32);
            this.tableLayoutPanel1.TabIndex = 6;
            // 
            // styleBar
            // 
            this.styleBar.Appearance = System.Windows.Forms.Appearance.Button;
            this.styleBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.styleBar.Image = ((System.Drawing.Image)(resources.GetObject("styleBar.Image")));
            this.styleBar.Location = new System.Drawing.Point(61, 0);
            this.styleBar.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.styleBar.Name = "styleBar";
            this.styleBar.Size = new System.Drawing.Size(48, 32);
            this.styleBar.TabIndex = 0;
            this.styleBar.UseVisualStyleBackColor = true;
            this.styleBar.CheckedChanged += new System.EventHandler(this.styleButton_CheckedChanged);
            // 
            // styleLine
            // 
            this.styleLine.Appearance = System.Windows.Forms.Appearance.Button;
            this.styleLine.Checked = true;
            this.styleLine.Dock = System.Windows.Forms.DockStyle.Fill;
            this.styleLine.Image = ((System.Drawing.Image)(resources.GetObject("styleLine.Image")));
            this.styleLine.Location = new System.Drawing.Point(115, 0);
            this.styleLine.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.styleLine.Name = "styleLine";
            this.styleLine.Size = new System.Drawing.Size(48, 32);
            this.styleLine.TabIndex = 1;
            this.styleLine.TabStop = true;
            this.styleLine.UseVisualStyleBackColor = true;
            this.styleLine.CheckedChanged += new System.EventHandler(this.styleButton_CheckedChanged);
            // 
            // datePicker
            // 
            this.datePicker.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.datePicker.BoldedDates = new System.DateTime[0];
            this.datePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.datePicker.Location = new System.Drawing.Point(3, 16);
            this.datePicker.Name = "datePicker";
            this.datePicker.Size = new System.Drawing.Size(225, 20);
            this.datePicker.TabIndex = 1;
            this.datePicker.ValueChanged += new System.EventHandler(this.datePicker_ValueChanged);
            // 
            // datePeriod
            // 
            this.datePeriod.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.datePeriod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.datePeriod.FormattingEnabled = true;
            this.datePeriod.Items.AddRange(new object[] {
            "1 day",
            "1 week",
            "2 weeks",
            "1 month",
            "Custom"});
            this.datePeriod.Location = new System.Drawing.Point(3, 94);
            this.datePeriod.Name = "datePeriod";
            this.datePeriod.Size = new System.Drawing.Size(225, 21);
            this.datePeriod.TabIndex = 5;
            this.datePeriod.SelectedIndexChanged += new System.EventHandler(this.datePeriod_SelectedIndexChanged);
            // 
            // datePicker2
            // 
            this.datePicker2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.datePicker2.BoldedDates = new System.DateTime[0];
            this.datePicker2.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.datePicker2.Location = new System.Drawing.Point(3, 55);
            this.datePicker2.Name = "datePicker2";
            this.datePicker2.Size = new System.Drawing.Size(225, 20);
            this.datePicker2.TabIndex = 3;
            this.datePicker2.ValueChanged += new System.EventHandler(this.datePicker_ValueChanged);
            // 
            // GraphView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(997, 703);
            this.Controls.Add(this.mainSplitter);
            this.Name = "GraphView";
            this.Text = "i-Catcher data viewer";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.GraphView_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.GraphView_FormClosed);
            this.graphContainer.ResumeLayout(false);
            this.mainSplitter.Panel1.ResumeLayout(false);
            this.mainSplitter.Panel2.ResumeLayout(false);
            this.mainSplitter.ResumeLayout(false);
            this.datePanel.ResumeLayout(false);
            this.datePanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel graphContainer;
        private ZedGraph.ZedGraphControl graph;
        private System.Windows.Forms.SplitContainer mainSplitter;
        private System.Windows.Forms.TreeView sourceList;
        private System.Windows.Forms.ImageList sourceListImages;
        private dorraNo.Utils.DateTimePickerHighlight datePicker;
        private System.Windows.Forms.ComboBox datePeriod;
        private dorraNo.Utils.DateTimePickerHighlight datePicker2;
        private System.Windows.Forms.Panel datePanel;
        private System.Windows.Forms.Label dateLabel1;
        private System.Windows.Forms.Label dateLabel2;
        private System.Windows.Forms.Label dateLabel3;
        private System.Windows.Forms.RadioButton styleLine;
        private System.Windows.Forms.RadioButton styleBar;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}
