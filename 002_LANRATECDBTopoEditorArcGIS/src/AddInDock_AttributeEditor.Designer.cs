namespace LANRATEC.DBTopo.EditorArcGIS
{
    partial class AddInDock_AttributeEditor
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TreeView twSelezione;
        private System.Windows.Forms.DataGridViewTextBoxColumn Valore;
        private System.Windows.Forms.DataGridViewTextBoxColumn Campo;
        private System.Windows.Forms.DataGridView dgAttributi;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Label labelPlaceholder;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.ImageList treeImageList;
        private System.Windows.Forms.TabControl tcAttributi;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.ContextMenuStrip menuFeature;
        private System.Windows.Forms.ToolStripMenuItem eliminaRelazioneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deselezionaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selezionaSoloQuestoElementoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomAllaFeatureToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem evidenziaFeatureToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem eliminaFeatureToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip menuFeatureClass;
        private System.Windows.Forms.ToolStripMenuItem deselezionaSoloQuestiToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selezionaSoloQuestiToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomQuestiToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem evidenziaQuestiToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem eliminaQuestiToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem eliminaQuesteRelazioniToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selezionaFeatureOriginaleToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem individuaNellaTOCToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem apriTabellaAttributiToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem proprietàLayerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem impostaLayerSelectableToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem impostaLayerVisibileToolStripMenuItem;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddInDock_AttributeEditor));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            this.twSelezione = new System.Windows.Forms.TreeView();
            this.treeImageList = new System.Windows.Forms.ImageList(this.components);
            this.dgAttributi = new System.Windows.Forms.DataGridView();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tcAttributi = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.labelPlaceholder = new System.Windows.Forms.Label();
            this.menuFeature = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.eliminaRelazioneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deselezionaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selezionaSoloQuestoElementoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomAllaFeatureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.evidenziaFeatureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.eliminaFeatureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selezionaFeatureOriginaleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFeatureClass = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.eliminaQuesteRelazioniToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deselezionaSoloQuestiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selezionaSoloQuestiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomQuestiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.evidenziaQuestiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.eliminaQuestiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.individuaNellaTOCToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.apriTabellaAttributiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.proprietàLayerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.impostaLayerSelectableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Campo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Valore = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.impostaLayerVisibileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.dgAttributi)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tcAttributi.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.menuFeature.SuspendLayout();
            this.menuFeatureClass.SuspendLayout();
            this.SuspendLayout();
            // 
            // twSelezione
            // 
            this.twSelezione.Dock = System.Windows.Forms.DockStyle.Fill;
            this.twSelezione.HideSelection = false;
            this.twSelezione.ImageIndex = 0;
            this.twSelezione.ImageList = this.treeImageList;
            this.twSelezione.Location = new System.Drawing.Point(0, 0);
            this.twSelezione.Name = "twSelezione";
            this.twSelezione.SelectedImageIndex = 0;
            this.twSelezione.Size = new System.Drawing.Size(300, 133);
            this.twSelezione.TabIndex = 1;
            this.twSelezione.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.twSelezione_AfterExpand);
            this.twSelezione.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.twSelezione_AfterSelect);
            this.twSelezione.MouseUp += new System.Windows.Forms.MouseEventHandler(this.twSelezione_MouseUp);
            // 
            // treeImageList
            // 
            this.treeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeImageList.ImageStream")));
            this.treeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.treeImageList.Images.SetKeyName(0, "layer_generico.png");
            this.treeImageList.Images.SetKeyName(1, "linea.png");
            this.treeImageList.Images.SetKeyName(2, "punto.png");
            this.treeImageList.Images.SetKeyName(3, "area.png");
            this.treeImageList.Images.SetKeyName(4, "bullet.png");
            // 
            // dgAttributi
            // 
            this.dgAttributi.AllowUserToAddRows = false;
            this.dgAttributi.AllowUserToDeleteRows = false;
            this.dgAttributi.AllowUserToResizeRows = false;
            this.dgAttributi.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgAttributi.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.dgAttributi.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgAttributi.ColumnHeadersVisible = false;
            this.dgAttributi.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Campo,
            this.Valore});
            this.dgAttributi.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgAttributi.Location = new System.Drawing.Point(3, 3);
            this.dgAttributi.MultiSelect = false;
            this.dgAttributi.Name = "dgAttributi";
            this.dgAttributi.RowHeadersVisible = false;
            this.dgAttributi.RowTemplate.Height = 18;
            this.dgAttributi.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgAttributi.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgAttributi.Size = new System.Drawing.Size(286, 128);
            this.dgAttributi.TabIndex = 1;
            this.dgAttributi.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgAttributi_CellValueChanged);
            this.dgAttributi.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgAttributi_DataError);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.twSelezione);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tcAttributi);
            this.splitContainer1.Size = new System.Drawing.Size(300, 300);
            this.splitContainer1.SplitterDistance = 133;
            this.splitContainer1.TabIndex = 4;
            // 
            // tcAttributi
            // 
            this.tcAttributi.Controls.Add(this.tabPage1);
            this.tcAttributi.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcAttributi.Location = new System.Drawing.Point(0, 0);
            this.tcAttributi.Name = "tcAttributi";
            this.tcAttributi.SelectedIndex = 0;
            this.tcAttributi.Size = new System.Drawing.Size(300, 163);
            this.tcAttributi.TabIndex = 2;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.dgAttributi);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(292, 134);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Attributi";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // labelPlaceholder
            // 
            this.labelPlaceholder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelPlaceholder.Location = new System.Drawing.Point(0, 0);
            this.labelPlaceholder.Name = "labelPlaceholder";
            this.labelPlaceholder.Size = new System.Drawing.Size(300, 300);
            this.labelPlaceholder.TabIndex = 3;
            this.labelPlaceholder.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // menuFeature
            // 
            this.menuFeature.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.eliminaRelazioneToolStripMenuItem,
            this.deselezionaToolStripMenuItem,
            this.selezionaSoloQuestoElementoToolStripMenuItem,
            this.zoomAllaFeatureToolStripMenuItem,
            this.evidenziaFeatureToolStripMenuItem,
            this.eliminaFeatureToolStripMenuItem,
            this.selezionaFeatureOriginaleToolStripMenuItem});
            this.menuFeature.Name = "menuFeature";
            this.menuFeature.Size = new System.Drawing.Size(291, 172);
            // 
            // eliminaRelazioneToolStripMenuItem
            // 
            this.eliminaRelazioneToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("eliminaRelazioneToolStripMenuItem.Image")));
            this.eliminaRelazioneToolStripMenuItem.Name = "eliminaRelazioneToolStripMenuItem";
            this.eliminaRelazioneToolStripMenuItem.Size = new System.Drawing.Size(290, 24);
            this.eliminaRelazioneToolStripMenuItem.Text = "Elimina la relazione";
            this.eliminaRelazioneToolStripMenuItem.Click += new System.EventHandler(this.eliminaRelazioneToolStripMenuItem_Click);
            // 
            // deselezionaToolStripMenuItem
            // 
            this.deselezionaToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.deseleziona;
            this.deselezionaToolStripMenuItem.Name = "deselezionaToolStripMenuItem";
            this.deselezionaToolStripMenuItem.Size = new System.Drawing.Size(290, 24);
            this.deselezionaToolStripMenuItem.Text = "Deseleziona questo elemento";
            this.deselezionaToolStripMenuItem.Click += new System.EventHandler(this.deselezionaToolStripMenuItem_Click);
            // 
            // selezionaSoloQuestoElementoToolStripMenuItem
            // 
            this.selezionaSoloQuestoElementoToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.selziona;
            this.selezionaSoloQuestoElementoToolStripMenuItem.Name = "selezionaSoloQuestoElementoToolStripMenuItem";
            this.selezionaSoloQuestoElementoToolStripMenuItem.Size = new System.Drawing.Size(290, 24);
            this.selezionaSoloQuestoElementoToolStripMenuItem.Text = "Seleziona solo questo elemento";
            this.selezionaSoloQuestoElementoToolStripMenuItem.Click += new System.EventHandler(this.selezionaSoloQuestoElementoToolStripMenuItem_Click);
            // 
            // zoomAllaFeatureToolStripMenuItem
            // 
            this.zoomAllaFeatureToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.magnifier;
            this.zoomAllaFeatureToolStripMenuItem.Name = "zoomAllaFeatureToolStripMenuItem";
            this.zoomAllaFeatureToolStripMenuItem.Size = new System.Drawing.Size(290, 24);
            this.zoomAllaFeatureToolStripMenuItem.Text = "Zoom alla feature";
            this.zoomAllaFeatureToolStripMenuItem.Click += new System.EventHandler(this.zoomAllaFeatureToolStripMenuItem_Click);
            // 
            // evidenziaFeatureToolStripMenuItem
            // 
            this.evidenziaFeatureToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.lightbulb;
            this.evidenziaFeatureToolStripMenuItem.Name = "evidenziaFeatureToolStripMenuItem";
            this.evidenziaFeatureToolStripMenuItem.Size = new System.Drawing.Size(290, 24);
            this.evidenziaFeatureToolStripMenuItem.Text = "Evidenzia la feature";
            this.evidenziaFeatureToolStripMenuItem.Click += new System.EventHandler(this.evidenziaFeatureToolStripMenuItem_Click);
            // 
            // eliminaFeatureToolStripMenuItem
            // 
            this.eliminaFeatureToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.GenericDeleteBlack16;
            this.eliminaFeatureToolStripMenuItem.Name = "eliminaFeatureToolStripMenuItem";
            this.eliminaFeatureToolStripMenuItem.Size = new System.Drawing.Size(290, 24);
            this.eliminaFeatureToolStripMenuItem.Text = "Elimina la feature";
            this.eliminaFeatureToolStripMenuItem.Click += new System.EventHandler(this.eliminaFeatureToolStripMenuItem_Click);
            // 
            // selezionaFeatureOriginaleToolStripMenuItem
            // 
            this.selezionaFeatureOriginaleToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.selziona;
            this.selezionaFeatureOriginaleToolStripMenuItem.Name = "selezionaFeatureOriginaleToolStripMenuItem";
            this.selezionaFeatureOriginaleToolStripMenuItem.Size = new System.Drawing.Size(290, 24);
            this.selezionaFeatureOriginaleToolStripMenuItem.Text = "Seleziona la feature originale";
            this.selezionaFeatureOriginaleToolStripMenuItem.Click += new System.EventHandler(this.selezionaFeatureOriginaleToolStripMenuItem_Click);
            // 
            // menuFeatureClass
            // 
            this.menuFeatureClass.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.eliminaQuesteRelazioniToolStripMenuItem,
            this.deselezionaSoloQuestiToolStripMenuItem,
            this.selezionaSoloQuestiToolStripMenuItem,
            this.zoomQuestiToolStripMenuItem,
            this.evidenziaQuestiToolStripMenuItem,
            this.eliminaQuestiToolStripMenuItem,
            this.toolStripSeparator1,
            this.impostaLayerVisibileToolStripMenuItem,
            this.impostaLayerSelectableToolStripMenuItem,
            this.toolStripSeparator2,
            this.individuaNellaTOCToolStripMenuItem,
            this.apriTabellaAttributiToolStripMenuItem,
            this.proprietàLayerToolStripMenuItem});
            this.menuFeatureClass.Name = "menuFeature";
            this.menuFeatureClass.Size = new System.Drawing.Size(327, 302);
            // 
            // eliminaQuesteRelazioniToolStripMenuItem
            // 
            this.eliminaQuesteRelazioniToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("eliminaQuesteRelazioniToolStripMenuItem.Image")));
            this.eliminaQuesteRelazioniToolStripMenuItem.Name = "eliminaQuesteRelazioniToolStripMenuItem";
            this.eliminaQuesteRelazioniToolStripMenuItem.Size = new System.Drawing.Size(326, 24);
            this.eliminaQuesteRelazioniToolStripMenuItem.Text = "Elimina le relazioni";
            this.eliminaQuesteRelazioniToolStripMenuItem.Click += new System.EventHandler(this.eliminaQuesteRelazioniToolStripMenuItem_Click);
            // 
            // deselezionaSoloQuestiToolStripMenuItem
            // 
            this.deselezionaSoloQuestiToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.deseleziona;
            this.deselezionaSoloQuestiToolStripMenuItem.Name = "deselezionaSoloQuestiToolStripMenuItem";
            this.deselezionaSoloQuestiToolStripMenuItem.Size = new System.Drawing.Size(326, 24);
            this.deselezionaSoloQuestiToolStripMenuItem.Text = "Deseleziona questi";
            this.deselezionaSoloQuestiToolStripMenuItem.Click += new System.EventHandler(this.deselezionaSoloQuestiToolStripMenuItem_Click);
            // 
            // selezionaSoloQuestiToolStripMenuItem
            // 
            this.selezionaSoloQuestiToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.selziona;
            this.selezionaSoloQuestiToolStripMenuItem.Name = "selezionaSoloQuestiToolStripMenuItem";
            this.selezionaSoloQuestiToolStripMenuItem.Size = new System.Drawing.Size(326, 24);
            this.selezionaSoloQuestiToolStripMenuItem.Text = "Seleziona solo questi";
            this.selezionaSoloQuestiToolStripMenuItem.Click += new System.EventHandler(this.selezionaSoloQuestiToolStripMenuItem_Click);
            // 
            // zoomQuestiToolStripMenuItem
            // 
            this.zoomQuestiToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.magnifier;
            this.zoomQuestiToolStripMenuItem.Name = "zoomQuestiToolStripMenuItem";
            this.zoomQuestiToolStripMenuItem.Size = new System.Drawing.Size(326, 24);
            this.zoomQuestiToolStripMenuItem.Text = "Zoom alle features";
            this.zoomQuestiToolStripMenuItem.Click += new System.EventHandler(this.zoomQuestiToolStripMenuItem_Click);
            // 
            // evidenziaQuestiToolStripMenuItem
            // 
            this.evidenziaQuestiToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.lightbulb;
            this.evidenziaQuestiToolStripMenuItem.Name = "evidenziaQuestiToolStripMenuItem";
            this.evidenziaQuestiToolStripMenuItem.Size = new System.Drawing.Size(326, 24);
            this.evidenziaQuestiToolStripMenuItem.Text = "Evidenzia le features";
            this.evidenziaQuestiToolStripMenuItem.Click += new System.EventHandler(this.evidenziaQuestiToolStripMenuItem_Click);
            // 
            // eliminaQuestiToolStripMenuItem
            // 
            this.eliminaQuestiToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.GenericDeleteBlack16;
            this.eliminaQuestiToolStripMenuItem.Name = "eliminaQuestiToolStripMenuItem";
            this.eliminaQuestiToolStripMenuItem.Size = new System.Drawing.Size(326, 24);
            this.eliminaQuestiToolStripMenuItem.Text = "Elimina le features";
            this.eliminaQuestiToolStripMenuItem.Click += new System.EventHandler(this.eliminaQuestiToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(323, 6);
            // 
            // individuaNellaTOCToolStripMenuItem
            // 
            this.individuaNellaTOCToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.toc;
            this.individuaNellaTOCToolStripMenuItem.Name = "individuaNellaTOCToolStripMenuItem";
            this.individuaNellaTOCToolStripMenuItem.Size = new System.Drawing.Size(326, 24);
            this.individuaNellaTOCToolStripMenuItem.Text = "Individua nella TOC";
            this.individuaNellaTOCToolStripMenuItem.Click += new System.EventHandler(this.individuaNellaTOCToolStripMenuItem_Click);
            // 
            // apriTabellaAttributiToolStripMenuItem
            // 
            this.apriTabellaAttributiToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.attribute_table;
            this.apriTabellaAttributiToolStripMenuItem.Name = "apriTabellaAttributiToolStripMenuItem";
            this.apriTabellaAttributiToolStripMenuItem.Size = new System.Drawing.Size(326, 24);
            this.apriTabellaAttributiToolStripMenuItem.Text = "Apri tabella attributi";
            this.apriTabellaAttributiToolStripMenuItem.Click += new System.EventHandler(this.apriTabellaAttributiToolStripMenuItem_Click);
            // 
            // proprietàLayerToolStripMenuItem
            // 
            this.proprietàLayerToolStripMenuItem.Image = global::LANRATEC.DBTopo.EditorArcGIS.Properties.Resources.layer_properties;
            this.proprietàLayerToolStripMenuItem.Name = "proprietàLayerToolStripMenuItem";
            this.proprietàLayerToolStripMenuItem.Size = new System.Drawing.Size(326, 24);
            this.proprietàLayerToolStripMenuItem.Text = "Proprietà del layer";
            this.proprietàLayerToolStripMenuItem.Click += new System.EventHandler(this.proprietàLayerToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(323, 6);
            // 
            // impostaLayerSelectableToolStripMenuItem
            // 
            this.impostaLayerSelectableToolStripMenuItem.Checked = true;
            this.impostaLayerSelectableToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.impostaLayerSelectableToolStripMenuItem.Name = "impostaLayerSelectableToolStripMenuItem";
            this.impostaLayerSelectableToolStripMenuItem.Size = new System.Drawing.Size(326, 24);
            this.impostaLayerSelectableToolStripMenuItem.Text = "Layer selezionabile/non selezionabile";
            this.impostaLayerSelectableToolStripMenuItem.Click += new System.EventHandler(this.impostaLayerSelectableToolStripMenuItem_Click);
            // 
            // dataGridViewTextBoxColumn1
            // 
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridViewTextBoxColumn1.HeaderText = "Campo";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 149;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "Valore";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.Width = 148;
            // 
            // Campo
            // 
            dataGridViewCellStyle4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.Campo.DefaultCellStyle = dataGridViewCellStyle4;
            this.Campo.HeaderText = "Campo";
            this.Campo.Name = "Campo";
            this.Campo.ReadOnly = true;
            // 
            // Valore
            // 
            this.Valore.HeaderText = "Valore";
            this.Valore.Name = "Valore";
            // 
            // impostaLayerVisibileToolStripMenuItem
            // 
            this.impostaLayerVisibileToolStripMenuItem.Checked = true;
            this.impostaLayerVisibileToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.impostaLayerVisibileToolStripMenuItem.Name = "impostaLayerVisibileToolStripMenuItem";
            this.impostaLayerVisibileToolStripMenuItem.Size = new System.Drawing.Size(326, 24);
            this.impostaLayerVisibileToolStripMenuItem.Text = "Layer visibile/non visibile";
            this.impostaLayerVisibileToolStripMenuItem.Click += new System.EventHandler(this.impostaLayerVisibileToolStripMenuItem_Click);
            // 
            // AddInDock_AttributeEditor
            // 
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.labelPlaceholder);
            this.Name = "AddInDock_AttributeEditor";
            this.Size = new System.Drawing.Size(300, 300);
            ((System.ComponentModel.ISupportInitialize)(this.dgAttributi)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.tcAttributi.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.menuFeature.ResumeLayout(false);
            this.menuFeatureClass.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
