/*
 * Provides the design-time dialog for editing a Virtual Earth map resource definition string.
 * Initialize parses the incoming string into a map style key, a label culture and a staging flag
 * held in fields. The Load handler, which runs before the form is first shown, copies those fields
 * into the map type and culture combo boxes and the staging check box. Value then rebuilds a
 * definition string from whatever the controls hold, so Initialize must run before the form is
 * shown for the stored settings to appear.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.UI.WebControls;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Design
{
    public class VirtualEarthServiceMapResourceDefinitionEditorForm : System.Windows.Forms.Form, IDesignEditorForm
    {
        /// <summary>
        /// Parsed settings that Load pushes into the controls; Value reads the controls, not these
        /// fields.
        /// </summary>
        private string mapStyle;
        private CultureInfo culture;
        private bool useStaging;

        private Button btnCancel;
        private Button btnOK;
        private Label labelTitleDescription;
        private Label labelTitle;
        private Button buttonHelp;
        private GroupBox groupBox1;
        private PictureBox pictureBox1;
        private Label labelMapType;
        private ComboBox comboBoxMapType;
        private Label labelCulture;
        private ComboBox comboBoxCulture;
        private Label label1;
        private CheckBox chbStagingServer;
        private Label label2;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;


        #region Constructors

        /// <summary>
        /// Until Initialize overwrites them, the dialog starts from the default map style and the
        /// en-US culture.
        /// </summary>
        public VirtualEarthServiceMapResourceDefinitionEditorForm()
        {	
            this.InitializeComponent();
            this.mapStyle = MapResource.DefaultMapStyle;
            this.culture = new CultureInfo("en-US");
        }
        #endregion

        #region Force satisfy the Dispose pattern
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VirtualEarthServiceMapResourceDefinitionEditorForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.labelTitleDescription = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labelMapType = new System.Windows.Forms.Label();
            this.comboBoxMapType = new System.Windows.Forms.ComboBox();
            this.labelCulture = new System.Windows.Forms.Label();
            this.comboBoxCulture = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chbStagingServer = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            // 
            // labelTitleDescription
            // 
            this.labelTitleDescription.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.labelTitleDescription, "labelTitleDescription");
            this.labelTitleDescription.Name = "labelTitleDescription";
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.BackColor = System.Drawing.Color.White;
            this.labelTitle.Name = "labelTitle";
            // 
            // buttonHelp
            // 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // labelMapType
            // 
            resources.ApplyResources(this.labelMapType, "labelMapType");
            this.labelMapType.CausesValidation = false;
            this.labelMapType.Name = "labelMapType";
            // 
            // comboBoxMapType
            // 
            this.comboBoxMapType.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxMapType, "comboBoxMapType");
            this.comboBoxMapType.Name = "comboBoxMapType";
            // 
            // labelCulture
            // 
            resources.ApplyResources(this.labelCulture, "labelCulture");
            this.labelCulture.CausesValidation = false;
            this.labelCulture.Name = "labelCulture";
            // 
            // comboBoxCulture
            // 
            this.comboBoxCulture.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxCulture, "comboBoxCulture");
            this.comboBoxCulture.Name = "comboBoxCulture";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.CausesValidation = false;
            this.label1.Name = "label1";
            // 
            // chbStagingServer
            // 
            resources.ApplyResources(this.chbStagingServer, "chbStagingServer");
            this.chbStagingServer.Name = "chbStagingServer";
            this.chbStagingServer.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.CausesValidation = false;
            this.label2.Name = "label2";
            // 
            // VirtualEarthServiceMapResourceDefinitionEditorForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.label2);
            this.Controls.Add(this.chbStagingServer);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBoxCulture);
            this.Controls.Add(this.labelCulture);
            this.Controls.Add(this.comboBoxMapType);
            this.Controls.Add(this.labelMapType);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.labelTitleDescription);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.pictureBox1);
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VirtualEarthServiceMapResourceDefinitionEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.VirtualEarthServiceMapResourceDefinitionEditorForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Event Handlers
        // Event handlers
        private void VirtualEarthServiceMapResourceDefinitionEditorForm_Load(object sender, EventArgs e)
        {
            // The list shows display strings from MapStyles, not keys; Value maps the chosen text
            // back to its key.
            this.comboBoxMapType.Items.Clear();
            foreach (string key in MapResource.MapStyles.Keys)
            {
                this.comboBoxMapType.Items.Add(MapResource.MapStyles[key]);
            }
            // A stored style missing from the table leaves nothing selected.
            if (MapResource.MapStyles.ContainsKey(this.mapStyle))
            {
                this.comboBoxMapType.SelectedItem = MapResource.MapStyles[this.mapStyle];
            }

            List<CultureInfo> list = MapResource.GetKnownSupportedMapLabelCultures();
            // Cultures are matched by name, so a stored culture outside the supported list is
            // still offered.
            if (list.Find(delegate(CultureInfo c) { return c.Name == this.culture.Name; }) == null)
                list.Add(this.culture);
            list.Sort(delegate(CultureInfo c1, CultureInfo c2) { return c1.DisplayName.CompareTo(c2.DisplayName); });
            // With no ValueMember set, SelectedValue is the bound CultureInfo itself, which Value
            // relies on.
            this.comboBoxCulture.DataSource = list;
            this.comboBoxCulture.DisplayMember = "DisplayName";

            for (int i = 0; i < list.Count; i++)
            {
                if (this.culture.Equals(list[i]))
                {
                    // Stops at the first entry equal to the stored culture.
                    this.comboBoxCulture.SelectedIndex = i;
                    break;
                }
            }

            if (this.comboBoxCulture.SelectedIndex < 0 && this.culture != null)
            {
                this.comboBoxCulture.Items.Add(this.culture);
                this.comboBoxCulture.SelectedIndex = this.comboBoxCulture.Items.Count - 1;
            }

            this.chbStagingServer.Checked = this.useStaging;
        }

        #endregion

        #region IDesignEditorForm Members

        public void Initialize(object contextInstance, object value)
        {
            // A value that is not a string reaches the parser as null.
            MapResource.FromResourceDefinition(value as string, out this.mapStyle, out this.culture, out this.useStaging);
        }

        public bool PropertyInUse
        {
            // Always reports the property as in use.
            get { return true; }
        }

        public object Value
        {
            get 
            {
                // Falls back to the default style when no display string equals the combo text; if
                // several match, the last key wins.
                string mapStyle = MapResource.DefaultMapStyle;
                CultureInfo culture = this.comboBoxCulture.SelectedValue as CultureInfo;
                foreach (string key in MapResource.MapStyles.Keys)
                {
                    if (this.comboBoxMapType.Text.Equals(MapResource.MapStyles[key]))
                    {
                        mapStyle = key;
                    }
                }
                return MapResource.ToResourceDefinition(mapStyle, culture, this.chbStagingServer.Checked); 
            }
        }

        public object DefaultValue
        {
            get { return null; }
        }

        #endregion

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            // Opens the map resource manager control help topic.
            VSUtility.DisplayMSHelp2(null,
                "ms-help://ESRI.EDNv9.3/NET_ADF/developer/ADF/control_mapresourcemanager.htm");
        }

    }
}
