namespace UniExpProcess
{
    partial class ProcessChartForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProcessChartForm));
            this.treeview_ExpProcedure = new System.Windows.Forms.TreeView();
            this.label1 = new System.Windows.Forms.Label();
            this.label_Description = new System.Windows.Forms.Label();
            this.timer_Exp = new System.Windows.Forms.Timer(this.components);
            this.label_SessionID = new System.Windows.Forms.Label();
            this.label_SessionName = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.comboBox_ParticipantID = new System.Windows.Forms.ComboBox();
            this.btn_Stop = new System.Windows.Forms.Button();
            this.txt_ParticipantName = new System.Windows.Forms.TextBox();
            this.btn_Start_Pause = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btn_StartSession = new System.Windows.Forms.Button();
            this.btn_EndSession = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.listBox_Status = new System.Windows.Forms.ListBox();
            this.toolTip_Status = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox_ExpCond = new System.Windows.Forms.GroupBox();
            this.dataGridView_ExpCond = new System.Windows.Forms.DataGridView();
            this.groupBox_GlobalVars = new System.Windows.Forms.GroupBox();
            this.dataGridView_Vars = new System.Windows.Forms.DataGridView();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label_ExpDescription = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox_ExpCond.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_ExpCond)).BeginInit();
            this.groupBox_GlobalVars.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Vars)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeview_ExpProcedure
            // 
            resources.ApplyResources(this.treeview_ExpProcedure, "treeview_ExpProcedure");
            this.tableLayoutPanel1.SetColumnSpan(this.treeview_ExpProcedure, 2);
            this.treeview_ExpProcedure.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.treeview_ExpProcedure.HideSelection = false;
            this.treeview_ExpProcedure.Name = "treeview_ExpProcedure";
            this.tableLayoutPanel1.SetRowSpan(this.treeview_ExpProcedure, 4);
            this.treeview_ExpProcedure.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.treeview_ExpProcedure_DrawNode);
            this.treeview_ExpProcedure.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.navigation_treeview_AfterSelect);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label_Description
            // 
            resources.ApplyResources(this.label_Description, "label_Description");
            this.label_Description.Name = "label_Description";
            this.label_Description.Click += new System.EventHandler(this.label_Description_Click);
            // 
            // timer_Exp
            // 
            this.timer_Exp.Interval = 10000;
            this.timer_Exp.Tick += new System.EventHandler(this.timer_Exp_Tick);
            // 
            // label_SessionID
            // 
            resources.ApplyResources(this.label_SessionID, "label_SessionID");
            this.label_SessionID.Name = "label_SessionID";
            // 
            // label_SessionName
            // 
            resources.ApplyResources(this.label_SessionName, "label_SessionName");
            this.label_SessionName.Name = "label_SessionName";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.comboBox_ParticipantID);
            this.groupBox1.Controls.Add(this.btn_Stop);
            this.groupBox1.Controls.Add(this.txt_ParticipantName);
            this.groupBox1.Controls.Add(this.btn_Start_Pause);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Name = "groupBox1";
            this.tableLayoutPanel1.SetRowSpan(this.groupBox1, 3);
            this.groupBox1.TabStop = false;
            // 
            // comboBox_ParticipantID
            // 
            resources.ApplyResources(this.comboBox_ParticipantID, "comboBox_ParticipantID");
            this.comboBox_ParticipantID.FormattingEnabled = true;
            this.comboBox_ParticipantID.Name = "comboBox_ParticipantID";
            this.comboBox_ParticipantID.Validated += new System.EventHandler(this.comboBox_ParticipantID_Validated);
            // 
            // btn_Stop
            // 
            resources.ApplyResources(this.btn_Stop, "btn_Stop");
            this.btn_Stop.Name = "btn_Stop";
            this.btn_Stop.UseVisualStyleBackColor = true;
            this.btn_Stop.Click += new System.EventHandler(this.btn_Stop_Click);
            // 
            // txt_ParticipantName
            // 
            resources.ApplyResources(this.txt_ParticipantName, "txt_ParticipantName");
            this.txt_ParticipantName.Name = "txt_ParticipantName";
            // 
            // btn_Start_Pause
            // 
            resources.ApplyResources(this.btn_Start_Pause, "btn_Start_Pause");
            this.btn_Start_Pause.Name = "btn_Start_Pause";
            this.btn_Start_Pause.UseVisualStyleBackColor = true;
            this.btn_Start_Pause.Click += new System.EventHandler(this.btn_Start_Pause_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.btn_StartSession);
            this.groupBox2.Controls.Add(this.btn_EndSession);
            this.groupBox2.Controls.Add(this.label_SessionID);
            this.groupBox2.Controls.Add(this.label_SessionName);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // btn_StartSession
            // 
            resources.ApplyResources(this.btn_StartSession, "btn_StartSession");
            this.btn_StartSession.Name = "btn_StartSession";
            this.btn_StartSession.UseVisualStyleBackColor = true;
            this.btn_StartSession.Click += new System.EventHandler(this.btn_StartSession_Click);
            // 
            // btn_EndSession
            // 
            resources.ApplyResources(this.btn_EndSession, "btn_EndSession");
            this.btn_EndSession.Name = "btn_EndSession";
            this.btn_EndSession.UseVisualStyleBackColor = true;
            this.btn_EndSession.Click += new System.EventHandler(this.btn_EndSession_Click);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // listBox_Status
            // 
            resources.ApplyResources(this.listBox_Status, "listBox_Status");
            this.listBox_Status.FormattingEnabled = true;
            this.listBox_Status.Name = "listBox_Status";
            this.tableLayoutPanel1.SetRowSpan(this.listBox_Status, 4);
            this.listBox_Status.SelectedIndexChanged += new System.EventHandler(this.listBox_Status_SelectedIndexChanged);
            // 
            // groupBox_ExpCond
            // 
            resources.ApplyResources(this.groupBox_ExpCond, "groupBox_ExpCond");
            this.groupBox_ExpCond.Controls.Add(this.dataGridView_ExpCond);
            this.groupBox_ExpCond.Name = "groupBox_ExpCond";
            this.groupBox_ExpCond.TabStop = false;
            // 
            // dataGridView_ExpCond
            // 
            resources.ApplyResources(this.dataGridView_ExpCond, "dataGridView_ExpCond");
            this.dataGridView_ExpCond.AllowUserToAddRows = false;
            this.dataGridView_ExpCond.AllowUserToDeleteRows = false;
            this.dataGridView_ExpCond.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dataGridView_ExpCond.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_ExpCond.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridView_ExpCond.Name = "dataGridView_ExpCond";
            this.dataGridView_ExpCond.RowHeadersVisible = false;
            this.dataGridView_ExpCond.RowTemplate.Height = 27;
            // 
            // groupBox_GlobalVars
            // 
            resources.ApplyResources(this.groupBox_GlobalVars, "groupBox_GlobalVars");
            this.groupBox_GlobalVars.Controls.Add(this.dataGridView_Vars);
            this.groupBox_GlobalVars.Name = "groupBox_GlobalVars";
            this.groupBox_GlobalVars.TabStop = false;
            // 
            // dataGridView_Vars
            // 
            resources.ApplyResources(this.dataGridView_Vars, "dataGridView_Vars");
            this.dataGridView_Vars.AllowUserToAddRows = false;
            this.dataGridView_Vars.AllowUserToDeleteRows = false;
            this.dataGridView_Vars.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dataGridView_Vars.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_Vars.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridView_Vars.Name = "dataGridView_Vars";
            this.dataGridView_Vars.ReadOnly = true;
            this.dataGridView_Vars.RowHeadersVisible = false;
            this.dataGridView_Vars.RowTemplate.Height = 27;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.groupBox_GlobalVars, 3, 4);
            this.tableLayoutPanel1.Controls.Add(this.groupBox2, 3, 5);
            this.tableLayoutPanel1.Controls.Add(this.label_Description, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBox_ExpCond, 3, 3);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.listBox_Status, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.treeview_ExpProcedure, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.groupBox1, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.label_ExpDescription, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // label_ExpDescription
            // 
            resources.ApplyResources(this.label_ExpDescription, "label_ExpDescription");
            this.tableLayoutPanel1.SetColumnSpan(this.label_ExpDescription, 2);
            this.label_ExpDescription.Name = "label_ExpDescription";
            this.tableLayoutPanel1.SetRowSpan(this.label_ExpDescription, 2);
            // 
            // ProcessChartForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.label5);
            this.Name = "ProcessChartForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProcessChartForm_FormClosing);
            this.Load += new System.EventHandler(this.ProcessChartForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox_ExpCond.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_ExpCond)).EndInit();
            this.groupBox_GlobalVars.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Vars)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Windows.Forms.TreeView treeview_ExpProcedure;
        public System.Windows.Forms.Label label1;
        public System.Windows.Forms.Label label_Description;
        public System.Windows.Forms.Timer timer_Exp;
        public System.Windows.Forms.Label label_SessionID;
        public System.Windows.Forms.Label label_SessionName;
        private System.Windows.Forms.GroupBox groupBox1;
        public System.Windows.Forms.Button btn_Stop;
        public System.Windows.Forms.Button btn_Start_Pause;
        public System.Windows.Forms.TextBox txt_ParticipantName;
        public System.Windows.Forms.Label label4;
        public System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox2;
        public System.Windows.Forms.Button btn_StartSession;
        public System.Windows.Forms.Button btn_EndSession;
        public System.Windows.Forms.Label label5;
        private System.Windows.Forms.ListBox listBox_Status;
        private System.Windows.Forms.ToolTip toolTip_Status;
        private System.Windows.Forms.GroupBox groupBox_ExpCond;
        private System.Windows.Forms.GroupBox groupBox_GlobalVars;
        private System.Windows.Forms.DataGridView dataGridView_ExpCond;
        private System.Windows.Forms.DataGridView dataGridView_Vars;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ComboBox comboBox_ParticipantID;
        private System.Windows.Forms.Label label_ExpDescription;
    }
}
