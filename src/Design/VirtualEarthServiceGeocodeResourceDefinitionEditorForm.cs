/*
 * Design-time dialog that edits one setting of a geocode resource definition: whether the staging
 * server is used. Initialize parses the incoming definition string into the useStaging field. The
 * Load handler then copies that flag into the checkbox, so Initialize has to run before the form
 * is shown for the stored setting to appear. When the host reads Value, it gets a new definition
 * string built from the checkbox as it stands at that moment.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Design
{
  /// <summary>
  /// Summary description for VirtualEarthServiceGeocodeResourceDefinitionEditorForm.
  /// </summary>
  public class VirtualEarthServiceGeocodeResourceDefinitionEditorForm : System.Windows.Forms.Form, IDesignEditorForm
  {
    /// <summary>
    /// Holds the staging flag parsed by Initialize until the Load handler copies it into the
    /// checkbox; if Initialize is never called, the box starts unchecked.
    /// </summary>
    bool useStaging = false;
    #region Form variables
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Label labelTitleDescription;
    private System.Windows.Forms.Label labelTitle;
    private System.Windows.Forms.Button buttonHelp;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.CheckBox chbStagingServer;
    #endregion // Form variables

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public VirtualEarthServiceGeocodeResourceDefinitionEditorForm()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Only the designer container is released here; the child controls are owned by the form and
      // are disposed through base.Dispose.
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VirtualEarthServiceGeocodeResourceDefinitionEditorForm));
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnOK = new System.Windows.Forms.Button();
      this.labelTitleDescription = new System.Windows.Forms.Label();
      this.labelTitle = new System.Windows.Forms.Label();
      this.buttonHelp = new System.Windows.Forms.Button();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.chbStagingServer = new System.Windows.Forms.CheckBox();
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
      // chbStagingServer
      // 
      resources.ApplyResources(this.chbStagingServer, "chbStagingServer");
      this.chbStagingServer.Name = "chbStagingServer";
      this.chbStagingServer.UseVisualStyleBackColor = true;
      // 
      // VirtualEarthServiceGeocodeResourceDefinitionEditorForm
      // 
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.chbStagingServer);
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
      this.Name = "VirtualEarthServiceGeocodeResourceDefinitionEditorForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.Load += new System.EventHandler(this.VirtualEarthServiceGeocodeResourceDefinitionEditorForm_Load);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion // Windows Form Designer generated code

    private void VirtualEarthServiceGeocodeResourceDefinitionEditorForm_Load(object sender, System.EventArgs e)
    {
      // Runs at Load rather than in Initialize because the host may call Initialize before the
      // form is shown.
      chbStagingServer.Checked = useStaging;
    }

    #region IDesignEditorForm Members
    /// <summary>
    /// Intended for internal use, Initialize the form
    /// </summary> 
    public void Initialize(object contextInstance, object value)
    {
      // The out argument always overwrites useStaging, and a value that is not a string reaches
      // the parser as null because of the as cast.
      GISResource.FromResourceDefinition(value as string, out useStaging);
   }

    /// <summary>
    /// Internal use only
    /// </summary>
    public bool PropertyInUse { get { return true; } }

    /// <summary>
    /// Internal use only.
    /// Implements the value of the data source definition
    /// </summary> 
    public object Value { get { return GeocodeResource.ToResourceDefinition(chbStagingServer.Checked); } }

    /// <summary>
    /// No default definition is offered, so the host has no value to reset to.
    /// </summary>
    public object DefaultValue { get { return null; } }
    #endregion IDesignEditorForm Members
    private void buttonHelp_Click(object sender, System.EventArgs e)
    {
      // Opens the help topic for the geocode resource manager through the development
      // environment's help viewer, with no owner context.
      VSUtility.DisplayMSHelp2(null,
        @"ms-help://ESRI.EDNv9.3/NET_ADF/developer/ADF/control_geocoderesourcemanager.htm");
    }

  }
}
