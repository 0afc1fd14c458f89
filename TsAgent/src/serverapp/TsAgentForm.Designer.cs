namespace serverapp
{
    partial class TsAgentForm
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
            this.lblNIC = new System.Windows.Forms.Label();
            this.cmbNICs = new System.Windows.Forms.ComboBox();
            this.lblMaxUsers = new System.Windows.Forms.Label();
            this.txtMaxUsers = new System.Windows.Forms.TextBox();
            this.lblStartHeader = new System.Windows.Forms.Label();
            this.lblRangeHeader = new System.Windows.Forms.Label();
            this.lblEndHeader = new System.Windows.Forms.Label();
            this.lblSystemPorts = new System.Windows.Forms.Label();
            this.txtSystemStart = new System.Windows.Forms.TextBox();
            this.txtSystemRange = new System.Windows.Forms.TextBox();
            this.lblSystemEnd = new System.Windows.Forms.Label();
            this.lblUserPorts = new System.Windows.Forms.Label();
            this.txtUserStart = new System.Windows.Forms.TextBox();
            this.txtUserRange = new System.Windows.Forms.TextBox();
            this.lblUserEnd = new System.Windows.Forms.Label();
            this.lblEphemeralPorts = new System.Windows.Forms.Label();
            this.txtEphemeralStart = new System.Windows.Forms.TextBox();
            this.txtEphemeralRange = new System.Windows.Forms.TextBox();
            this.lblEphemeralEnd = new System.Windows.Forms.Label();
            this.chkExhaustion = new System.Windows.Forms.CheckBox();
            this.lblExcludePorts = new System.Windows.Forms.Label();
            this.txtExcludePorts = new System.Windows.Forms.TextBox();
            this.lblAddressHeader = new System.Windows.Forms.Label();
            this.lblPortHeader = new System.Windows.Forms.Label();
            this.lblUserNameHeader = new System.Windows.Forms.Label();
            this.lblPasswordHeader = new System.Windows.Forms.Label();
            this.lblFMC0 = new System.Windows.Forms.Label();
            this.txtFMC0IP = new System.Windows.Forms.TextBox();
            this.txtFMC0Port = new System.Windows.Forms.TextBox();
            this.txtFMC0UserName = new System.Windows.Forms.TextBox();
            this.txtFMC0Password = new System.Windows.Forms.TextBox();
            this.btnFMC0Connect = new System.Windows.Forms.Button();
            this.btnFMC0Status = new System.Windows.Forms.Button();
            this.lblFMC1 = new System.Windows.Forms.Label();
            this.txtFMC1IP = new System.Windows.Forms.TextBox();
            this.txtFMC1Port = new System.Windows.Forms.TextBox();
            this.txtFMC1UserName = new System.Windows.Forms.TextBox();
            this.txtFMC1Password = new System.Windows.Forms.TextBox();
            this.btnFMC1Connect = new System.Windows.Forms.Button();
            this.btnFMC1Status = new System.Windows.Forms.Button();
            this.lblFMC2AddressHeader = new System.Windows.Forms.Label();
            this.lblFMC2PortHeader = new System.Windows.Forms.Label();
            this.lblFMC2TokenHeader = new System.Windows.Forms.Label();
            this.lblFMC2 = new System.Windows.Forms.Label();
            this.txtFMC2IP = new System.Windows.Forms.TextBox();
            this.txtFMC2Port = new System.Windows.Forms.TextBox();
            this.txtFMC2Token = new System.Windows.Forms.TextBox();
            this.chkFMC2CDO = new System.Windows.Forms.CheckBox();
            this.btnFMC2Connect = new System.Windows.Forms.Button();
            this.btnFMC2Status = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.txtFilter = new System.Windows.Forms.TextBox();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnRestream = new System.Windows.Forms.Button();
            this.dgvMonitor = new System.Windows.Forms.DataGridView();
            this.lblMessage = new System.Windows.Forms.Label();
            this.colRestream = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colSessionID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUsername = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colUserDomainName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colStartPort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colEndPort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TCPPortsUsage = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.UDPPortsUsage = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colRESTAPIServerID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSourceIpAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colConnectionStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMonitor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // lblNIC
            // 
            this.lblNIC.AutoSize = true;
            this.lblNIC.Location = new System.Drawing.Point(12, 15);
            this.lblNIC.Name = "lblNIC";
            this.lblNIC.TabIndex = 0;
            this.lblNIC.Text = "Network adapter";
            // 
            // cmbNICs
            // 
            this.cmbNICs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbNICs.FormattingEnabled = true;
            this.cmbNICs.Location = new System.Drawing.Point(130, 12);
            this.cmbNICs.Name = "cmbNICs";
            this.cmbNICs.Size = new System.Drawing.Size(420, 21);
            this.cmbNICs.TabIndex = 1;
            // 
            // lblMaxUsers
            // 
            this.lblMaxUsers.AutoSize = true;
            this.lblMaxUsers.Location = new System.Drawing.Point(12, 45);
            this.lblMaxUsers.Name = "lblMaxUsers";
            this.lblMaxUsers.TabIndex = 2;
            this.lblMaxUsers.Text = "Max user sessions";
            // 
            // txtMaxUsers
            // 
            this.txtMaxUsers.Location = new System.Drawing.Point(130, 42);
            this.txtMaxUsers.Name = "txtMaxUsers";
            this.txtMaxUsers.Size = new System.Drawing.Size(80, 20);
            this.txtMaxUsers.TabIndex = 3;
            // 
            // lblStartHeader
            // 
            this.lblStartHeader.AutoSize = true;
            this.lblStartHeader.Location = new System.Drawing.Point(130, 75);
            this.lblStartHeader.Name = "lblStartHeader";
            this.lblStartHeader.TabIndex = 4;
            this.lblStartHeader.Text = "Start";
            // 
            // lblRangeHeader
            // 
            this.lblRangeHeader.AutoSize = true;
            this.lblRangeHeader.Location = new System.Drawing.Point(230, 75);
            this.lblRangeHeader.Name = "lblRangeHeader";
            this.lblRangeHeader.TabIndex = 5;
            this.lblRangeHeader.Text = "Range";
            // 
            // lblEndHeader
            // 
            this.lblEndHeader.AutoSize = true;
            this.lblEndHeader.Location = new System.Drawing.Point(330, 75);
            this.lblEndHeader.Name = "lblEndHeader";
            this.lblEndHeader.TabIndex = 6;
            this.lblEndHeader.Text = "End";
            // 
            // lblSystemPorts
            // 
            this.lblSystemPorts.AutoSize = true;
            this.lblSystemPorts.Location = new System.Drawing.Point(12, 98);
            this.lblSystemPorts.Name = "lblSystemPorts";
            this.lblSystemPorts.TabIndex = 7;
            this.lblSystemPorts.Text = "System ports";
            // 
            // txtSystemStart
            // 
            this.txtSystemStart.Location = new System.Drawing.Point(130, 95);
            this.txtSystemStart.Name = "txtSystemStart";
            this.txtSystemStart.Size = new System.Drawing.Size(90, 20);
            this.txtSystemStart.TabIndex = 8;
            // 
            // txtSystemRange
            // 
            this.txtSystemRange.Location = new System.Drawing.Point(230, 95);
            this.txtSystemRange.Name = "txtSystemRange";
            this.txtSystemRange.Size = new System.Drawing.Size(90, 20);
            this.txtSystemRange.TabIndex = 9;
            // 
            // lblSystemEnd
            // 
            this.lblSystemEnd.Location = new System.Drawing.Point(330, 98);
            this.lblSystemEnd.Name = "lblSystemEnd";
            this.lblSystemEnd.Size = new System.Drawing.Size(90, 20);
            this.lblSystemEnd.TabIndex = 10;
            this.lblSystemEnd.Text = "";
            // 
            // lblUserPorts
            // 
            this.lblUserPorts.AutoSize = true;
            this.lblUserPorts.Location = new System.Drawing.Point(12, 128);
            this.lblUserPorts.Name = "lblUserPorts";
            this.lblUserPorts.TabIndex = 11;
            this.lblUserPorts.Text = "User ports";
            // 
            // txtUserStart
            // 
            this.txtUserStart.Location = new System.Drawing.Point(130, 125);
            this.txtUserStart.Name = "txtUserStart";
            this.txtUserStart.Size = new System.Drawing.Size(90, 20);
            this.txtUserStart.TabIndex = 12;
            // 
            // txtUserRange
            // 
            this.txtUserRange.Location = new System.Drawing.Point(230, 125);
            this.txtUserRange.Name = "txtUserRange";
            this.txtUserRange.Size = new System.Drawing.Size(90, 20);
            this.txtUserRange.TabIndex = 13;
            // 
            // lblUserEnd
            // 
            this.lblUserEnd.Location = new System.Drawing.Point(330, 128);
            this.lblUserEnd.Name = "lblUserEnd";
            this.lblUserEnd.Size = new System.Drawing.Size(90, 20);
            this.lblUserEnd.TabIndex = 14;
            this.lblUserEnd.Text = "";
            // 
            // lblEphemeralPorts
            // 
            this.lblEphemeralPorts.AutoSize = true;
            this.lblEphemeralPorts.Location = new System.Drawing.Point(12, 158);
            this.lblEphemeralPorts.Name = "lblEphemeralPorts";
            this.lblEphemeralPorts.TabIndex = 15;
            this.lblEphemeralPorts.Text = "Ephemeral ports";
            // 
            // txtEphemeralStart
            // 
            this.txtEphemeralStart.Location = new System.Drawing.Point(130, 155);
            this.txtEphemeralStart.Name = "txtEphemeralStart";
            this.txtEphemeralStart.Size = new System.Drawing.Size(90, 20);
            this.txtEphemeralStart.TabIndex = 16;
            // 
            // txtEphemeralRange
            // 
            this.txtEphemeralRange.Location = new System.Drawing.Point(230, 155);
            this.txtEphemeralRange.Name = "txtEphemeralRange";
            this.txtEphemeralRange.Size = new System.Drawing.Size(90, 20);
            this.txtEphemeralRange.TabIndex = 17;
            // 
            // lblEphemeralEnd
            // 
            this.lblEphemeralEnd.Location = new System.Drawing.Point(330, 158);
            this.lblEphemeralEnd.Name = "lblEphemeralEnd";
            this.lblEphemeralEnd.Size = new System.Drawing.Size(90, 20);
            this.lblEphemeralEnd.TabIndex = 18;
            this.lblEphemeralEnd.Text = "";
            // 
            // chkExhaustion
            // 
            this.chkExhaustion.Location = new System.Drawing.Point(130, 185);
            this.chkExhaustion.Name = "chkExhaustion";
            this.chkExhaustion.Size = new System.Drawing.Size(300, 20);
            this.chkExhaustion.TabIndex = 19;
            this.chkExhaustion.Text = "Allow ephemeral port exhaustion";
            this.chkExhaustion.UseVisualStyleBackColor = true;
            // 
            // lblExcludePorts
            // 
            this.lblExcludePorts.AutoSize = true;
            this.lblExcludePorts.Location = new System.Drawing.Point(12, 218);
            this.lblExcludePorts.Name = "lblExcludePorts";
            this.lblExcludePorts.TabIndex = 20;
            this.lblExcludePorts.Text = "Exclude ports";
            // 
            // txtExcludePorts
            // 
            this.txtExcludePorts.Location = new System.Drawing.Point(130, 215);
            this.txtExcludePorts.Name = "txtExcludePorts";
            this.txtExcludePorts.Size = new System.Drawing.Size(420, 20);
            this.txtExcludePorts.TabIndex = 21;
            // 
            // lblAddressHeader
            // 
            this.lblAddressHeader.AutoSize = true;
            this.lblAddressHeader.Location = new System.Drawing.Point(90, 250);
            this.lblAddressHeader.Name = "lblAddressHeader";
            this.lblAddressHeader.TabIndex = 22;
            this.lblAddressHeader.Text = "Address";
            // 
            // lblPortHeader
            // 
            this.lblPortHeader.AutoSize = true;
            this.lblPortHeader.Location = new System.Drawing.Point(245, 250);
            this.lblPortHeader.Name = "lblPortHeader";
            this.lblPortHeader.TabIndex = 23;
            this.lblPortHeader.Text = "Port";
            // 
            // lblUserNameHeader
            // 
            this.lblUserNameHeader.AutoSize = true;
            this.lblUserNameHeader.Location = new System.Drawing.Point(305, 250);
            this.lblUserNameHeader.Name = "lblUserNameHeader";
            this.lblUserNameHeader.TabIndex = 24;
            this.lblUserNameHeader.Text = "User name";
            // 
            // lblPasswordHeader
            // 
            this.lblPasswordHeader.AutoSize = true;
            this.lblPasswordHeader.Location = new System.Drawing.Point(410, 250);
            this.lblPasswordHeader.Name = "lblPasswordHeader";
            this.lblPasswordHeader.TabIndex = 25;
            this.lblPasswordHeader.Text = "Password";
            // 
            // lblFMC0
            // 
            this.lblFMC0.AutoSize = true;
            this.lblFMC0.Location = new System.Drawing.Point(12, 273);
            this.lblFMC0.Name = "lblFMC0";
            this.lblFMC0.TabIndex = 26;
            this.lblFMC0.Text = "Server 1";
            // 
            // txtFMC0IP
            // 
            this.txtFMC0IP.Location = new System.Drawing.Point(90, 270);
            this.txtFMC0IP.Name = "txtFMC0IP";
            this.txtFMC0IP.Size = new System.Drawing.Size(150, 20);
            this.txtFMC0IP.TabIndex = 27;
            // 
            // txtFMC0Port
            // 
            this.txtFMC0Port.Location = new System.Drawing.Point(245, 270);
            this.txtFMC0Port.Name = "txtFMC0Port";
            this.txtFMC0Port.Size = new System.Drawing.Size(55, 20);
            this.txtFMC0Port.TabIndex = 28;
            // 
            // txtFMC0UserName
            // 
            this.txtFMC0UserName.Location = new System.Drawing.Point(305, 270);
            this.txtFMC0UserName.Name = "txtFMC0UserName";
            this.txtFMC0UserName.Size = new System.Drawing.Size(100, 20);
            this.txtFMC0UserName.TabIndex = 29;
            // 
            // txtFMC0Password
            // 
            this.txtFMC0Password.Location = new System.Drawing.Point(410, 270);
            this.txtFMC0Password.Name = "txtFMC0Password";
            this.txtFMC0Password.PasswordChar = '*';
            this.txtFMC0Password.Size = new System.Drawing.Size(100, 20);
            this.txtFMC0Password.TabIndex = 30;
            // 
            // btnFMC0Connect
            // 
            this.btnFMC0Connect.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnFMC0Connect.Location = new System.Drawing.Point(515, 268);
            this.btnFMC0Connect.Name = "btnFMC0Connect";
            this.btnFMC0Connect.Size = new System.Drawing.Size(75, 24);
            this.btnFMC0Connect.TabIndex = 31;
            this.btnFMC0Connect.Text = "Connect";
            this.btnFMC0Connect.UseVisualStyleBackColor = true;
            this.btnFMC0Connect.Click += new System.EventHandler(this.btnFMC0Connect_Click);
            // 
            // btnFMC0Status
            // 
            this.btnFMC0Status.Location = new System.Drawing.Point(595, 268);
            this.btnFMC0Status.Name = "btnFMC0Status";
            this.btnFMC0Status.Size = new System.Drawing.Size(24, 24);
            this.btnFMC0Status.TabIndex = 32;
            this.btnFMC0Status.Text = "";
            this.btnFMC0Status.UseVisualStyleBackColor = true;
            this.btnFMC0Status.Visible = false;
            // 
            // lblFMC1
            // 
            this.lblFMC1.AutoSize = true;
            this.lblFMC1.Location = new System.Drawing.Point(12, 303);
            this.lblFMC1.Name = "lblFMC1";
            this.lblFMC1.TabIndex = 33;
            this.lblFMC1.Text = "Server 2";
            // 
            // txtFMC1IP
            // 
            this.txtFMC1IP.Location = new System.Drawing.Point(90, 300);
            this.txtFMC1IP.Name = "txtFMC1IP";
            this.txtFMC1IP.Size = new System.Drawing.Size(150, 20);
            this.txtFMC1IP.TabIndex = 34;
            // 
            // txtFMC1Port
            // 
            this.txtFMC1Port.Location = new System.Drawing.Point(245, 300);
            this.txtFMC1Port.Name = "txtFMC1Port";
            this.txtFMC1Port.Size = new System.Drawing.Size(55, 20);
            this.txtFMC1Port.TabIndex = 35;
            // 
            // txtFMC1UserName
            // 
            this.txtFMC1UserName.Location = new System.Drawing.Point(305, 300);
            this.txtFMC1UserName.Name = "txtFMC1UserName";
            this.txtFMC1UserName.Size = new System.Drawing.Size(100, 20);
            this.txtFMC1UserName.TabIndex = 36;
            // 
            // txtFMC1Password
            // 
            this.txtFMC1Password.Location = new System.Drawing.Point(410, 300);
            this.txtFMC1Password.Name = "txtFMC1Password";
            this.txtFMC1Password.PasswordChar = '*';
            this.txtFMC1Password.Size = new System.Drawing.Size(100, 20);
            this.txtFMC1Password.TabIndex = 37;
            // 
            // btnFMC1Connect
            // 
            this.btnFMC1Connect.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnFMC1Connect.Location = new System.Drawing.Point(515, 298);
            this.btnFMC1Connect.Name = "btnFMC1Connect";
            this.btnFMC1Connect.Size = new System.Drawing.Size(75, 24);
            this.btnFMC1Connect.TabIndex = 38;
            this.btnFMC1Connect.Text = "Connect";
            this.btnFMC1Connect.UseVisualStyleBackColor = true;
            this.btnFMC1Connect.Click += new System.EventHandler(this.btnFMC1Connect_Click);
            // 
            // btnFMC1Status
            // 
            this.btnFMC1Status.Location = new System.Drawing.Point(595, 298);
            this.btnFMC1Status.Name = "btnFMC1Status";
            this.btnFMC1Status.Size = new System.Drawing.Size(24, 24);
            this.btnFMC1Status.TabIndex = 39;
            this.btnFMC1Status.Text = "";
            this.btnFMC1Status.UseVisualStyleBackColor = true;
            this.btnFMC1Status.Visible = false;
            // 
            // lblFMC2AddressHeader
            // 
            this.lblFMC2AddressHeader.AutoSize = true;
            this.lblFMC2AddressHeader.Location = new System.Drawing.Point(90, 335);
            this.lblFMC2AddressHeader.Name = "lblFMC2AddressHeader";
            this.lblFMC2AddressHeader.TabIndex = 40;
            this.lblFMC2AddressHeader.Text = "Address";
            // 
            // lblFMC2PortHeader
            // 
            this.lblFMC2PortHeader.AutoSize = true;
            this.lblFMC2PortHeader.Location = new System.Drawing.Point(245, 335);
            this.lblFMC2PortHeader.Name = "lblFMC2PortHeader";
            this.lblFMC2PortHeader.TabIndex = 41;
            this.lblFMC2PortHeader.Text = "Port";
            // 
            // lblFMC2TokenHeader
            // 
            this.lblFMC2TokenHeader.AutoSize = true;
            this.lblFMC2TokenHeader.Location = new System.Drawing.Point(305, 335);
            this.lblFMC2TokenHeader.Name = "lblFMC2TokenHeader";
            this.lblFMC2TokenHeader.TabIndex = 42;
            this.lblFMC2TokenHeader.Text = "Token";
            // 
            // lblFMC2
            // 
            this.lblFMC2.AutoSize = true;
            this.lblFMC2.Location = new System.Drawing.Point(12, 358);
            this.lblFMC2.Name = "lblFMC2";
            this.lblFMC2.TabIndex = 43;
            this.lblFMC2.Text = "Server 3";
            // 
            // txtFMC2IP
            // 
            this.txtFMC2IP.Location = new System.Drawing.Point(90, 355);
            this.txtFMC2IP.Name = "txtFMC2IP";
            this.txtFMC2IP.Size = new System.Drawing.Size(150, 20);
            this.txtFMC2IP.TabIndex = 44;
            // 
            // txtFMC2Port
            // 
            this.txtFMC2Port.Location = new System.Drawing.Point(245, 355);
            this.txtFMC2Port.Name = "txtFMC2Port";
            this.txtFMC2Port.Size = new System.Drawing.Size(55, 20);
            this.txtFMC2Port.TabIndex = 45;
            // 
            // txtFMC2Token
            // 
            this.txtFMC2Token.Location = new System.Drawing.Point(305, 355);
            this.txtFMC2Token.Name = "txtFMC2Token";
            this.txtFMC2Token.PasswordChar = '*';
            this.txtFMC2Token.Size = new System.Drawing.Size(140, 20);
            this.txtFMC2Token.TabIndex = 46;
            // 
            // chkFMC2CDO
            // 
            this.chkFMC2CDO.Location = new System.Drawing.Point(450, 355);
            this.chkFMC2CDO.Name = "chkFMC2CDO";
            this.chkFMC2CDO.Size = new System.Drawing.Size(60, 20);
            this.chkFMC2CDO.TabIndex = 47;
            this.chkFMC2CDO.Text = "Cloud";
            this.chkFMC2CDO.UseVisualStyleBackColor = true;
            // 
            // btnFMC2Connect
            // 
            this.btnFMC2Connect.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnFMC2Connect.Location = new System.Drawing.Point(515, 353);
            this.btnFMC2Connect.Name = "btnFMC2Connect";
            this.btnFMC2Connect.Size = new System.Drawing.Size(75, 24);
            this.btnFMC2Connect.TabIndex = 48;
            this.btnFMC2Connect.Text = "Connect";
            this.btnFMC2Connect.UseVisualStyleBackColor = true;
            this.btnFMC2Connect.Click += new System.EventHandler(this.btnFMC2Connect_Click);
            // 
            // btnFMC2Status
            // 
            this.btnFMC2Status.Location = new System.Drawing.Point(595, 353);
            this.btnFMC2Status.Name = "btnFMC2Status";
            this.btnFMC2Status.Size = new System.Drawing.Size(24, 24);
            this.btnFMC2Status.TabIndex = 49;
            this.btnFMC2Status.Text = "";
            this.btnFMC2Status.UseVisualStyleBackColor = true;
            this.btnFMC2Status.Visible = false;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(475, 400);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(115, 28);
            this.btnSave.TabIndex = 50;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // txtFilter
            // 
            this.txtFilter.Location = new System.Drawing.Point(650, 12);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(200, 20);
            this.txtFilter.TabIndex = 51;
            this.txtFilter.Enter += new System.EventHandler(this.txtFilter_Enter);
            this.txtFilter.Leave += new System.EventHandler(this.txtFilter_Leave);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(860, 10);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(80, 24);
            this.btnRefresh.TabIndex = 52;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(945, 10);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(80, 24);
            this.btnExport.TabIndex = 53;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnRestream
            // 
            this.btnRestream.Location = new System.Drawing.Point(1030, 10);
            this.btnRestream.Name = "btnRestream";
            this.btnRestream.Size = new System.Drawing.Size(80, 24);
            this.btnRestream.TabIndex = 54;
            this.btnRestream.Text = "Restream";
            this.btnRestream.UseVisualStyleBackColor = true;
            this.btnRestream.Click += new System.EventHandler(this.btnRestream_Click);
            // 
            // dgvMonitor
            // 
            this.dgvMonitor.AllowUserToAddRows = false;
            this.dgvMonitor.AllowUserToDeleteRows = false;
            this.dgvMonitor.AutoGenerateColumns = false;
            this.dgvMonitor.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvMonitor.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colRestream,
            this.colSessionID,
            this.colUsername,
            this.colUserDomainName,
            this.colStartPort,
            this.colEndPort,
            this.TCPPortsUsage,
            this.UDPPortsUsage,
            this.colStatus,
            this.colRESTAPIServerID,
            this.colSourceIpAddress,
            this.colConnectionStatus});
            this.dgvMonitor.Location = new System.Drawing.Point(650, 42);
            this.dgvMonitor.Name = "dgvMonitor";
            this.dgvMonitor.Size = new System.Drawing.Size(620, 340);
            this.dgvMonitor.TabIndex = 55;
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(650, 390);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(620, 40);
            this.lblMessage.TabIndex = 56;
            this.lblMessage.Text = "";
            // 
            // colRestream
            // 
            this.colRestream.DataPropertyName = "restreamFMC";
            this.colRestream.HeaderText = "Restream";
            this.colRestream.Name = "colRestream";
            this.colRestream.Width = 60;
            // 
            // colSessionID
            // 
            this.colSessionID.DataPropertyName = "SessionID";
            this.colSessionID.HeaderText = "Session";
            this.colSessionID.Name = "colSessionID";
            this.colSessionID.ReadOnly = true;
            this.colSessionID.Width = 55;
            // 
            // colUsername
            // 
            this.colUsername.DataPropertyName = "Username";
            this.colUsername.HeaderText = "User name";
            this.colUsername.Name = "colUsername";
            this.colUsername.ReadOnly = true;
            this.colUsername.Width = 80;
            // 
            // colUserDomainName
            // 
            this.colUserDomainName.DataPropertyName = "UserDomainName";
            this.colUserDomainName.HeaderText = "Domain";
            this.colUserDomainName.Name = "colUserDomainName";
            this.colUserDomainName.ReadOnly = true;
            this.colUserDomainName.Width = 80;
            // 
            // colStartPort
            // 
            this.colStartPort.DataPropertyName = "StartPort";
            this.colStartPort.HeaderText = "Start port";
            this.colStartPort.Name = "colStartPort";
            this.colStartPort.ReadOnly = true;
            this.colStartPort.Width = 60;
            // 
            // colEndPort
            // 
            this.colEndPort.DataPropertyName = "EndPort";
            this.colEndPort.HeaderText = "End port";
            this.colEndPort.Name = "colEndPort";
            this.colEndPort.ReadOnly = true;
            this.colEndPort.Width = 60;
            // 
            // TCPPortsUsage
            // 
            this.TCPPortsUsage.DataPropertyName = "TCPPortsUsage";
            this.TCPPortsUsage.HeaderText = "TCP used %";
            this.TCPPortsUsage.Name = "TCPPortsUsage";
            this.TCPPortsUsage.ReadOnly = true;
            this.TCPPortsUsage.Width = 70;
            // 
            // UDPPortsUsage
            // 
            this.UDPPortsUsage.DataPropertyName = "UDPPortsUsage";
            this.UDPPortsUsage.HeaderText = "UDP used %";
            this.UDPPortsUsage.Name = "UDPPortsUsage";
            this.UDPPortsUsage.ReadOnly = true;
            this.UDPPortsUsage.Width = 70;
            // 
            // colStatus
            // 
            this.colStatus.DataPropertyName = "Status";
            this.colStatus.HeaderText = "Status";
            this.colStatus.Name = "colStatus";
            this.colStatus.ReadOnly = true;
            this.colStatus.Width = 110;
            // 
            // colRESTAPIServerID
            // 
            this.colRESTAPIServerID.DataPropertyName = "RESTAPIServerID";
            this.colRESTAPIServerID.HeaderText = "Server";
            this.colRESTAPIServerID.Name = "colRESTAPIServerID";
            this.colRESTAPIServerID.ReadOnly = true;
            this.colRESTAPIServerID.Width = 80;
            // 
            // colSourceIpAddress
            // 
            this.colSourceIpAddress.DataPropertyName = "SourceIpAddress";
            this.colSourceIpAddress.HeaderText = "Source address";
            this.colSourceIpAddress.Name = "colSourceIpAddress";
            this.colSourceIpAddress.ReadOnly = true;
            this.colSourceIpAddress.Width = 90;
            // 
            // colConnectionStatus
            // 
            this.colConnectionStatus.DataPropertyName = "ConnectionStatus";
            this.colConnectionStatus.HeaderText = "Binding";
            this.colConnectionStatus.Name = "colConnectionStatus";
            this.colConnectionStatus.ReadOnly = true;
            this.colConnectionStatus.Width = 60;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // TsAgentForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1284, 440);
            this.Controls.Add(this.lblNIC);
            this.Controls.Add(this.cmbNICs);
            this.Controls.Add(this.lblMaxUsers);
            this.Controls.Add(this.txtMaxUsers);
            this.Controls.Add(this.lblStartHeader);
            this.Controls.Add(this.lblRangeHeader);
            this.Controls.Add(this.lblEndHeader);
            this.Controls.Add(this.lblSystemPorts);
            this.Controls.Add(this.txtSystemStart);
            this.Controls.Add(this.txtSystemRange);
            this.Controls.Add(this.lblSystemEnd);
            this.Controls.Add(this.lblUserPorts);
            this.Controls.Add(this.txtUserStart);
            this.Controls.Add(this.txtUserRange);
            this.Controls.Add(this.lblUserEnd);
            this.Controls.Add(this.lblEphemeralPorts);
            this.Controls.Add(this.txtEphemeralStart);
            this.Controls.Add(this.txtEphemeralRange);
            this.Controls.Add(this.lblEphemeralEnd);
            this.Controls.Add(this.chkExhaustion);
            this.Controls.Add(this.lblExcludePorts);
            this.Controls.Add(this.txtExcludePorts);
            this.Controls.Add(this.lblAddressHeader);
            this.Controls.Add(this.lblPortHeader);
            this.Controls.Add(this.lblUserNameHeader);
            this.Controls.Add(this.lblPasswordHeader);
            this.Controls.Add(this.lblFMC0);
            this.Controls.Add(this.txtFMC0IP);
            this.Controls.Add(this.txtFMC0Port);
            this.Controls.Add(this.txtFMC0UserName);
            this.Controls.Add(this.txtFMC0Password);
            this.Controls.Add(this.btnFMC0Connect);
            this.Controls.Add(this.btnFMC0Status);
            this.Controls.Add(this.lblFMC1);
            this.Controls.Add(this.txtFMC1IP);
            this.Controls.Add(this.txtFMC1Port);
            this.Controls.Add(this.txtFMC1UserName);
            this.Controls.Add(this.txtFMC1Password);
            this.Controls.Add(this.btnFMC1Connect);
            this.Controls.Add(this.btnFMC1Status);
            this.Controls.Add(this.lblFMC2AddressHeader);
            this.Controls.Add(this.lblFMC2PortHeader);
            this.Controls.Add(this.lblFMC2TokenHeader);
            this.Controls.Add(this.lblFMC2);
            this.Controls.Add(this.txtFMC2IP);
            this.Controls.Add(this.txtFMC2Port);
            this.Controls.Add(this.txtFMC2Token);
            this.Controls.Add(this.chkFMC2CDO);
            this.Controls.Add(this.btnFMC2Connect);
            this.Controls.Add(this.btnFMC2Status);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.txtFilter);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.btnRestream);
            this.Controls.Add(this.dgvMonitor);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "TsAgentForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TSAgent";
            this.Load += new System.EventHandler(this.TsAgentForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvMonitor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblNIC;
        private System.Windows.Forms.ComboBox cmbNICs;
        private System.Windows.Forms.Label lblMaxUsers;
        private System.Windows.Forms.TextBox txtMaxUsers;
        private System.Windows.Forms.Label lblStartHeader;
        private System.Windows.Forms.Label lblRangeHeader;
        private System.Windows.Forms.Label lblEndHeader;
        private System.Windows.Forms.Label lblSystemPorts;
        private System.Windows.Forms.TextBox txtSystemStart;
        private System.Windows.Forms.TextBox txtSystemRange;
        private System.Windows.Forms.Label lblSystemEnd;
        private System.Windows.Forms.Label lblUserPorts;
        private System.Windows.Forms.TextBox txtUserStart;
        private System.Windows.Forms.TextBox txtUserRange;
        private System.Windows.Forms.Label lblUserEnd;
        private System.Windows.Forms.Label lblEphemeralPorts;
        private System.Windows.Forms.TextBox txtEphemeralStart;
        private System.Windows.Forms.TextBox txtEphemeralRange;
        private System.Windows.Forms.Label lblEphemeralEnd;
        private System.Windows.Forms.CheckBox chkExhaustion;
        private System.Windows.Forms.Label lblExcludePorts;
        private System.Windows.Forms.TextBox txtExcludePorts;
        private System.Windows.Forms.Label lblAddressHeader;
        private System.Windows.Forms.Label lblPortHeader;
        private System.Windows.Forms.Label lblUserNameHeader;
        private System.Windows.Forms.Label lblPasswordHeader;
        private System.Windows.Forms.Label lblFMC0;
        private System.Windows.Forms.TextBox txtFMC0IP;
        private System.Windows.Forms.TextBox txtFMC0Port;
        private System.Windows.Forms.TextBox txtFMC0UserName;
        private System.Windows.Forms.TextBox txtFMC0Password;
        private System.Windows.Forms.Button btnFMC0Connect;
        private System.Windows.Forms.Button btnFMC0Status;
        private System.Windows.Forms.Label lblFMC1;
        private System.Windows.Forms.TextBox txtFMC1IP;
        private System.Windows.Forms.TextBox txtFMC1Port;
        private System.Windows.Forms.TextBox txtFMC1UserName;
        private System.Windows.Forms.TextBox txtFMC1Password;
        private System.Windows.Forms.Button btnFMC1Connect;
        private System.Windows.Forms.Button btnFMC1Status;
        private System.Windows.Forms.Label lblFMC2AddressHeader;
        private System.Windows.Forms.Label lblFMC2PortHeader;
        private System.Windows.Forms.Label lblFMC2TokenHeader;
        private System.Windows.Forms.Label lblFMC2;
        private System.Windows.Forms.TextBox txtFMC2IP;
        private System.Windows.Forms.TextBox txtFMC2Port;
        private System.Windows.Forms.TextBox txtFMC2Token;
        private System.Windows.Forms.CheckBox chkFMC2CDO;
        private System.Windows.Forms.Button btnFMC2Connect;
        private System.Windows.Forms.Button btnFMC2Status;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.TextBox txtFilter;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Button btnRestream;
        private System.Windows.Forms.DataGridView dgvMonitor;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colRestream;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSessionID;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUsername;
        private System.Windows.Forms.DataGridViewTextBoxColumn colUserDomainName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colStartPort;
        private System.Windows.Forms.DataGridViewTextBoxColumn colEndPort;
        private System.Windows.Forms.DataGridViewTextBoxColumn TCPPortsUsage;
        private System.Windows.Forms.DataGridViewTextBoxColumn UDPPortsUsage;
        private System.Windows.Forms.DataGridViewTextBoxColumn colStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn colRESTAPIServerID;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSourceIpAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn colConnectionStatus;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
    }
}
