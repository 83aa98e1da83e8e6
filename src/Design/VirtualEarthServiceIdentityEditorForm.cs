/*
 * Design-time dialog that edits a data source identity string. Initialize parses the incoming
 * string into a user name and password and fills the two text boxes. The OK button packs the typed
 * values back into a string exposed through Value. Cancel closes without touching the stored
 * string, so Value still returns what Initialize received. OK is enabled only while the user box
 * holds text, and a separate button opens a help topic.
 */
using System;
using System.Windows.Forms;

using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.DataSources;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Design
{
    /// <summary>
    /// A login control that offers the user to enter username and password.
    /// </summary>
    internal class VirtualEarthServiceIdentityEditorForm : Form, IDesignEditorForm
    {
        private Label label1;
        private Label label2;
        private TextBox txtUser;
        private TextBox txtPWD;
        private Button btnOK;
        private Button btnCancel;
        /// <summary>
        /// Serialized identity returned through Value; it is null until Initialize or OK sets it.
        /// </summary>
        private string m_value;
        private string m_user;
        private string m_pwd;
        /// <summary>
        /// Identity object kept alongside m_value. OK copies the typed user name and password into
        /// it, while Initialize leaves it untouched.
        /// </summary>
        private ESRI.ArcGIS.ADF.Identity m_id;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Creates an instance of Login
        /// </summary>
        public VirtualEarthServiceIdentityEditorForm()
        {
            InitializeComponent();
            m_id = new ESRI.ArcGIS.ADF.Identity();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the user name for this login.
        /// </summary>
        public string User
        {
            set
            {
                m_user = value;
                // Writing the text box raises TextChanged when the text differs, which
                // re-evaluates whether OK is enabled.
                this.txtUser.Text = m_user;
            }
        }
        /// <summary>
        /// sets the user's password
        /// </summary>
        public string Password
        {
            set
            {
                m_pwd = value;
                this.txtPWD.Text = m_pwd;
            }
        }
        /// <summary>
        /// gets and sets the ESRI.ArcGIS.ADF.Identity
        /// </summary>
        public ESRI.ArcGIS.ADF.Identity Identity
        {
            get { return m_id; }
            set { m_id = value; }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VirtualEarthServiceIdentityEditorForm));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtPWD = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // txtUser
            // 
            resources.ApplyResources(this.txtUser, "txtUser");
            this.txtUser.Name = "txtUser";
            this.txtUser.TextChanged += new System.EventHandler(this.txtUser_TextChanged);
            // 
            // txtPWD
            // 
            resources.ApplyResources(this.txtPWD, "txtPWD");
            this.txtPWD.Name = "txtPWD";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.BackColor = System.Drawing.Color.White;
            this.label5.Name = "label5";
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // VirtualEarthServiceIdentityEditorForm
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtPWD);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VirtualEarthServiceIdentityEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.LoginEditorForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The third argument is null, so the identity carries only user name and password. It
            // is then serialized into the string returned by Value.
            ESRI.ArcGIS.ADF.Identity id = new ESRI.ArcGIS.ADF.Identity(this.txtUser.Text, this.txtPWD.Text, null);
            m_value = ESRI.ArcGIS.ADF.Converter.FromIdentity(id);
            m_id.UserName = this.txtUser.Text;
            m_id.Password = txtPWD.Text;
            // Setting DialogResult before Close lets the caller of ShowDialog see OK; the Cancel
            // button gets Cancel through its own DialogResult property.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void LoginEditorForm_Load(object sender, EventArgs e)
        {
            this.txtUser.Focus();
        }
        #region IDesignEditorForm Members

        public void Initialize(object contextInstance, object value)
        {
            // A value that is not a string becomes null before conversion.
            string id = value as string;
            ESRI.ArcGIS.ADF.Identity lid = ESRI.ArcGIS.ADF.Converter.ToIdentity(id);
            // Keeping the original string means Value returns it unchanged if the dialog is
            // cancelled.
            m_value = id;
            this.User = lid.UserName;
            this.Password = lid.Password;
        }

        public bool PropertyInUse
        {
            get { return true; }
        }

        public object Value
        {
            get { return m_value; }
        }

        public object DefaultValue
        {
            get { return null; }
        }


        #endregion

        private void txtUser_TextChanged(object sender, EventArgs e)
        {
            // An empty user name disables OK, while the password may stay empty.
            btnOK.Enabled = !string.IsNullOrEmpty(this.txtUser.Text);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            VSUtility.DisplayMSHelp2(null, "ms-help://ESRI.EDNv9.3/NET_ADF/developer/ADF/control_mapresourcemanager.htm#virtualearth_data_source_definition");
        }
    }

}
