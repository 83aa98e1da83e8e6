/*
 * These tests open each design-time editor form as the design-time host would, drive its controls
 * as a user would, and read back the Value the form returns. Open calls Initialize with the
 * starting value and then shows the form, which raises Load, where the controls are preset.
 * Controls are found by their names in form.Controls, so renaming a control breaks these tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Design;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The design-time editor dialogs, as the design-time host uses them: Initialize, Load, Value.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// Initialize must come before Show, because the starting value has to be in place when
        /// Load presets the controls. The first argument is null here.
        /// </summary>
        static Form Open(Form form, object value)
        {
            ((IDesignEditorForm)form).Initialize(null, value);
            form.Show();
            return form;
        }

        [Fact]
        public void MapDialogPresetsTheDefinitionAndWritesTheChosenOne()
        {
            // The culture box's SelectedValue is a CultureInfo, while its items are listed by
            // display name, which is why FindStringExact below searches for a DisplayName.
            using (Form form = Open(new VirtualEarthServiceMapResourceDefinitionEditorForm(), MapResource.ToResourceDefinition("Aerial", new CultureInfo("de-DE"), true)))
            {
                ComboBox style = (ComboBox)form.Controls["comboBoxMapType"];
                ComboBox culture = (ComboBox)form.Controls["comboBoxCulture"];
                CheckBox staging = (CheckBox)form.Controls["chbStagingServer"];
                Assert.Equal("Aerial", style.Text);
                Assert.Equal("de-DE", ((CultureInfo)culture.SelectedValue).Name);
                Assert.True(staging.Checked);

                style.SelectedItem = "Road";
                culture.SelectedIndex = culture.FindStringExact(new CultureInfo("fr-FR").DisplayName);
                staging.Checked = false;
                // The dialog's Value must equal, character for character, what
                // MapResource.ToResourceDefinition writes for the same choices.
                Assert.Equal(MapResource.ToResourceDefinition("Road", new CultureInfo("fr-FR"), false), ((IDesignEditorForm)form).Value);
            }
        }

        [Fact]
        public void GeocodeDialogPresetsAndWritesTheStagingFlag()
        {
            using (Form form = Open(new VirtualEarthServiceGeocodeResourceDefinitionEditorForm(), "{\"Staging\":true}"))
            {
                CheckBox staging = (CheckBox)form.Controls["chbStagingServer"];
                Assert.True(staging.Checked);
                Assert.Equal("{\"Staging\":true}", ((IDesignEditorForm)form).Value);
                staging.Checked = false;
                // As with configuration, unchecking staging on a geocode resource gives an empty
                // definition.
                Assert.Equal("", ((IDesignEditorForm)form).Value);
            }
        }

        [Fact]
        public void IdentityDialogNeedsAUserNameAndGivesTheIdentityString()
        {
            // The form is looked up by its full name in the library's assembly. The true argument
            // lets Activator use a non-public parameterless constructor.
            Type type = typeof(GISDataSource).Assembly.GetType("ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Design.VirtualEarthServiceIdentityEditorForm");
            using (Form form = Open((Form)Activator.CreateInstance(type, true), null))
            {
                Button ok = (Button)form.Controls["btnOK"];
                // OK is enabled only while the user name is not empty; the password plays no part
                // in this.
                Assert.False(ok.Enabled);
                form.Controls["txtUser"].Text = "carol";
                Assert.True(ok.Enabled);
                form.Controls["txtUser"].Text = "";
                Assert.False(ok.Enabled);

                form.Controls["txtUser"].Text = "carol";
                // A password holding & checks that the dialog builds exactly the string
                // Converter.FromIdentity makes for the same identity.
                form.Controls["txtPWD"].Text = "p&ss";
                ok.PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(Converter.FromIdentity(new Identity("carol", "p&ss", null)), ((IDesignEditorForm)form).Value);
            }
        }

        [Fact]
        public void DataSourceDialogGivesTheFixedDefinitionAndHandsOnItsHelp()
        {
            using (Form form = Open(new VirtualEarthServiceDataSourceDefinitionEditorForm(), "something else"))
            {
                // The starting value "something else" is ignored; Value is always the definition
                // DataSourceDefinerWeb gives.
                Assert.Equal(new DataSourceDefinerWeb().Definition, ((IDesignEditorForm)form).Value);
                Assert.Equal("OK", form.Controls["btnOK"].Text);

                // Clicking Help writes the help address to Console.Out, so the output is captured.
                // It is restored in finally so that later tests keep the real console even if the
                // click throws.
                TextWriter console = Console.Out;
                StringWriter help = new StringWriter();
                Console.SetOut(help);
                try
                {
                    ((Button)form.Controls["buttonHelp"]).PerformClick();
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Contains("ms-help://ESRI.EDNv9.3/NET_ADF/developer/ADF/control_mapresourcemanager.htm#virtualearth_data_source_definition", help.ToString());
            }
        }
    }
}
