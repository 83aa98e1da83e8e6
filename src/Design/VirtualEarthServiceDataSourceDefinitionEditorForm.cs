/*
 * Design-time dialog that the designer opens through IDesignEditorForm to edit a Bing Maps data
 * source definition. The designer calls Initialize with the current value, which is stored. It
 * then reads Value or DefaultValue, and both return the fixed data source name. The OK and Cancel
 * buttons close the dialog through their DialogResult settings. The Help button opens a help
 * topic.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.Web;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Design
{
  /// <summary>
  /// Summary description for VirtualEarthServiceDataSourceDefinitionEditorForm.
  /// </summary>
  public class VirtualEarthServiceDataSourceDefinitionEditorForm : System.Windows.Forms.Form, IDesignEditorForm
  {
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Label labelTitleDescription;
    private System.Windows.Forms.Label labelTitle;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.Button buttonHelp;
    private System.Windows.Forms.GroupBox groupBox1;

    /// <summary>
    /// Holds the value passed to Initialize. Nothing in this form ever returns it.
    /// </summary>
    private string dataSourceDefinition;

    private System.ComponentModel.Container components;

    /// <summary>
    /// Initializes a new instance of the <see cref="VirtualEarthServiceDataSourceDefinitionEditorForm"/> class.
    /// </summary>
    public VirtualEarthServiceDataSourceDefinitionEditorForm()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // localize UI
      btnOK.Text = ResourceUtility.GetResourceString("ButtonOk");
      // These texts are set after InitializeComponent, which applies resources to the buttons.
      // Setting them earlier would let those resource values replace the localized strings.
      btnCancel.Text = ResourceUtility.GetResourceString("ButtonCancel");
      buttonHelp.Text = ResourceUtility.GetResourceString("ButtonHelp");
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // InitializeComponent never creates this container, so the null check keeps Dispose from
      // throwing.
      if(disposing && components != null)
      {
        components.Dispose();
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VirtualEarthServiceDataSourceDefinitionEditorForm));
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnOK = new System.Windows.Forms.Button();
      this.labelTitleDescription = new System.Windows.Forms.Label();
      this.labelTitle = new System.Windows.Forms.Label();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.buttonHelp = new System.Windows.Forms.Button();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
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
      // pictureBox1
      // 
      resources.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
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
      // VirtualEarthServiceDataSourceDefinitionEditorForm
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.buttonHelp);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.labelTitleDescription);
      this.Controls.Add(this.labelTitle);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.HelpButton = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "VirtualEarthServiceDataSourceDefinitionEditorForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
      this.Load += new System.EventHandler(this.VirtualEarthDataSourceDefinitionEditorForm_Load);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    private void VirtualEarthDataSourceDefinitionEditorForm_Load(object sender, System.EventArgs e)
    {
      bool hasDataSourceDef = !String.IsNullOrEmpty(dataSourceDefinition);          
    }

    #region IDesignEditorForm Members

    public void Initialize(object contextInstance, object value)
    {
      // A null value stays null. A non-string value makes this cast throw InvalidCastException.
      this.dataSourceDefinition = (string)value; 
    }

    public bool PropertyInUse
    {
      get
      {
        return false;
      }
    }

    public object Value
    {
      get
      {
        // The edited definition is not used here. Whatever Initialize received, the designer
        // always gets back the Bing Maps data source name.
        return GISDataSource.VirtualEarthDataSourceName;
      }
    }

    public object DefaultValue
    {
      get
      {
        return GISDataSource.VirtualEarthDataSourceName;
      }
    }

    #endregion

    private void buttonHelp_Click(object sender, EventArgs e)
    {
      VSUtility.DisplayMSHelp2(null, "ms-help://ESRI.EDNv9.3/NET_ADF/developer/ADF/control_mapresourcemanager.htm#virtualearth_data_source_definition");
    }
  }
}
