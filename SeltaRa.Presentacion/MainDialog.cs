/*
 * Runs a Windows Forms window with three tabs: database connection settings, loading a GML file
 * into the database, and exporting chosen entities to a GML file under optional spatial,
 * alphanumeric and municipality filters. The constructor reads conf.xml from the executable's
 * folder, fills the connection boxes, builds an XsdInfo from the configured schema and fills the
 * import and export panels. The allOk flag records that this setup finished, and every later
 * repopulation checks it first. Import and export work is handed to ImportGml and ExportGml, which
 * report progress back through LoadedData and ExportedData once Register(this) has been called.
 * The export condition is a SQL string built by createFilter from the filter controls, whose combo
 * indices map to fixed operators.
 */
using System;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Collections;

using SeltaRa.Logica;
using SeltaRa.Negocio;
using SeltaRa.Presentacion.Properties;

namespace SeltaRa.Presentacion {
	///<summary>
	///Clase que implementa el interfaz con el usuario.
	///</summary>
	public class MainDialog : Form, ILoadData, IExportedData {
		/// <summary>
		/// Stays null because InitializeComponent never assigns it, so the null check in Dispose is
		/// what keeps Dispose from failing.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		private Panel panelTab;
		private Label label5;
		private RadioButton language_eu;
		private RadioButton language_es;
		private Label languageLabel;
		private Panel optionPanel;
		private Label optionLabel;
		private Button outButton;
		private TabControl tabControl;
		private TabPage configPage;
		private TabPage importPage;
		private TabPage exportPage;
		private TextBox serverTextBox;
		private TextBox passwordTextBox;
		private Label userLabel;
		private TextBox userTextBox;
		private Label bbddLabel;
		private Label portLabel;
		private TextBox bbddTextBox;
		private TextBox portTextBox;
		private Label serverLabel;
		private Label passwordLabel;
		private Button testButton;
		private TextBox inGmlTextBox;
		private Label inGmlLabel;
		private Button openGmlButton;
		private Button importGmlButton;
		private TextBox logImportTextBox;
		private OpenFileDialog openGmlDialog;
		private ProgressBar importProgressBar;
		private Label exTablesLabel;
		private Button exportarButton;
		private GroupBox exFPoligonalGroupBox;
		private GroupBox exFExtentGroupBox;
		private TextBox exFyminTextBox;
		private TextBox exFxminTextBox;
		private GroupBox exFAlfanumericoGroupBox;
		private ComboBox exFAnyoComboBox;
		private ComboBox exFExpedienteComboBox;
		private ComboBox exFFieldComboBox;
		private ComboBox exFRegisterComboBox;
		private ComboBox exFTableComboBox;
		private TextBox exFymaxTextBox;
		private TextBox exFxmaxTextBox;
		private TextBox exFAnyoTextBox;
		private TextBox exFExpedienteTextBox;
		private CheckBox exFAlfanumericoCheckBox;
		private CheckBox exFPoligonalCheckBox;
		private CheckBox exFExtentCheckBox;
		private Label exFTableLabel;
		private Label exFFieldLabel;
		private Label exFRegisterLabel;
		private TreeView exTreeView;
		private ProgressBar exportProgressBar;
		private ComboBox exTypeFilterComboBox;
		private Label exTypeFilterLabel;
		private Label municipioLabel;
		private ComboBox municipioComboBox;
		private ComboBox exMunicipiosComboBox;
		private Label exMunicipioLabel;
		private SaveFileDialog saveGmlDialog;
		private CheckBox exAdjuntosCheckBox;
		private Label exAdjuntosLabel;
		private Label inAdjuntosLabel;
		private Button openAdjuntosButton;
		private TextBox inAdjuntosTextBox;
		private FolderBrowserDialog adjuntosFolderBrowserDialog;
		private Button AcercaDeButton;
		/// <summary>
		/// Directory of the executing assembly; both log.txt and resources/conf.xml are located
		/// relative to it.
		/// </summary>
		private string exeFolder;
		/// <summary>
		/// Loaded once in the constructor and shared by every ImportGml and ExportGml built here;
		/// testButton_Click writes confirmed connection values back into it and saves them.
		/// </summary>
		private ConfApplication confApplication;
		/// <summary>
		/// Built from the configured schema path; its Categorias define the export tree, and it is
		/// passed to every ImportGml and ExportGml.
		/// </summary>
		private XsdInfo xsdInfo;
		/// <summary>
		/// Becomes true only when the constructor's inner try block completes. Until then
		/// updateLanguage, testButton_Click and tab changes skip rebuilding the panels, which need
		/// xsdInfo and confApplication.
		/// </summary>
		private bool allOk;
		/// <summary>
		/// Display texts for the expedient match modes, rebuilt in the current language by
		/// init_exportPanel; positions 0 to 3 are the SelectedIndex values createFilter maps to
		/// starts with, contains, equals and ends with.
		/// </summary>
		private ArrayList expedientesOpciones = null;
		/// <summary>
		/// Year comparison texts; positions 0 to 5 become &lt;, &lt;=, =, &gt;=, &gt; and "not
		/// equal or null" in createFilter.
		/// </summary>
		private ArrayList anyoOpciones = null;
		/// <summary>
		/// Spatial relation texts; index 0 makes createFilter use st_covers and index 1
		/// st_intersects.
		/// </summary>
		private ArrayList typeSpatialFilter = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Components are released only on an explicit dispose, not during finalization; the
			// base call runs in both cases so the form's own resources are freed.
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		///<summary>
		/// Método que inicializa los elementos del diálogo
		///</summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainDialog));
			this.panelTab = new System.Windows.Forms.Panel();
			this.AcercaDeButton = new System.Windows.Forms.Button();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.configPage = new System.Windows.Forms.TabPage();
			this.testButton = new System.Windows.Forms.Button();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.userLabel = new System.Windows.Forms.Label();
			this.userTextBox = new System.Windows.Forms.TextBox();
			this.bbddLabel = new System.Windows.Forms.Label();
			this.portLabel = new System.Windows.Forms.Label();
			this.bbddTextBox = new System.Windows.Forms.TextBox();
			this.portTextBox = new System.Windows.Forms.TextBox();
			this.serverLabel = new System.Windows.Forms.Label();
			this.serverTextBox = new System.Windows.Forms.TextBox();
			this.importPage = new System.Windows.Forms.TabPage();
			this.openAdjuntosButton = new System.Windows.Forms.Button();
			this.inAdjuntosTextBox = new System.Windows.Forms.TextBox();
			this.inAdjuntosLabel = new System.Windows.Forms.Label();
			this.municipioComboBox = new System.Windows.Forms.ComboBox();
			this.municipioLabel = new System.Windows.Forms.Label();
			this.importProgressBar = new System.Windows.Forms.ProgressBar();
			this.logImportTextBox = new System.Windows.Forms.TextBox();
			this.importGmlButton = new System.Windows.Forms.Button();
			this.openGmlButton = new System.Windows.Forms.Button();
			this.inGmlLabel = new System.Windows.Forms.Label();
			this.inGmlTextBox = new System.Windows.Forms.TextBox();
			this.exportPage = new System.Windows.Forms.TabPage();
			this.exAdjuntosCheckBox = new System.Windows.Forms.CheckBox();
			this.exAdjuntosLabel = new System.Windows.Forms.Label();
			this.exMunicipioLabel = new System.Windows.Forms.Label();
			this.exMunicipiosComboBox = new System.Windows.Forms.ComboBox();
			this.exTypeFilterComboBox = new System.Windows.Forms.ComboBox();
			this.exTypeFilterLabel = new System.Windows.Forms.Label();
			this.exportProgressBar = new System.Windows.Forms.ProgressBar();
			this.exTreeView = new System.Windows.Forms.TreeView();
			this.exFExtentCheckBox = new System.Windows.Forms.CheckBox();
			this.exFAlfanumericoCheckBox = new System.Windows.Forms.CheckBox();
			this.exFPoligonalCheckBox = new System.Windows.Forms.CheckBox();
			this.exFExtentGroupBox = new System.Windows.Forms.GroupBox();
			this.exFymaxTextBox = new System.Windows.Forms.TextBox();
			this.exFxmaxTextBox = new System.Windows.Forms.TextBox();
			this.exFyminTextBox = new System.Windows.Forms.TextBox();
			this.exFxminTextBox = new System.Windows.Forms.TextBox();
			this.exFAlfanumericoGroupBox = new System.Windows.Forms.GroupBox();
			this.exFAnyoTextBox = new System.Windows.Forms.TextBox();
			this.exFExpedienteTextBox = new System.Windows.Forms.TextBox();
			this.exFAnyoComboBox = new System.Windows.Forms.ComboBox();
			this.exFExpedienteComboBox = new System.Windows.Forms.ComboBox();
			this.exFPoligonalGroupBox = new System.Windows.Forms.GroupBox();
			this.exFRegisterLabel = new System.Windows.Forms.Label();
			this.exFFieldLabel = new System.Windows.Forms.Label();
			this.exFTableLabel = new System.Windows.Forms.Label();
			this.exFFieldComboBox = new System.Windows.Forms.ComboBox();
			this.exFRegisterComboBox = new System.Windows.Forms.ComboBox();
			this.exFTableComboBox = new System.Windows.Forms.ComboBox();
			this.exportarButton = new System.Windows.Forms.Button();
			this.exTablesLabel = new System.Windows.Forms.Label();
			this.outButton = new System.Windows.Forms.Button();
			this.languageLabel = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.language_eu = new System.Windows.Forms.RadioButton();
			this.language_es = new System.Windows.Forms.RadioButton();
			this.optionPanel = new System.Windows.Forms.Panel();
			this.optionLabel = new System.Windows.Forms.Label();
			this.openGmlDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveGmlDialog = new System.Windows.Forms.SaveFileDialog();
			this.adjuntosFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.panelTab.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.configPage.SuspendLayout();
			this.importPage.SuspendLayout();
			this.exportPage.SuspendLayout();
			this.exFExtentGroupBox.SuspendLayout();
			this.exFAlfanumericoGroupBox.SuspendLayout();
			this.exFPoligonalGroupBox.SuspendLayout();
			this.optionPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelTab
			// 
			this.panelTab.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelTab.Controls.Add(this.AcercaDeButton);
			this.panelTab.Controls.Add(this.tabControl);
			this.panelTab.Controls.Add(this.outButton);
			this.panelTab.Controls.Add(this.languageLabel);
			this.panelTab.Controls.Add(this.label5);
			this.panelTab.Controls.Add(this.language_eu);
			this.panelTab.Controls.Add(this.language_es);
			resources.ApplyResources(this.panelTab, "panelTab");
			this.panelTab.Name = "panelTab";
			// 
			// AcercaDeButton
			// 
			resources.ApplyResources(this.AcercaDeButton, "AcercaDeButton");
			this.AcercaDeButton.Name = "AcercaDeButton";
			this.AcercaDeButton.UseVisualStyleBackColor = true;
			this.AcercaDeButton.Click += new System.EventHandler(this.AcercaDeButton_Click);
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.configPage);
			this.tabControl.Controls.Add(this.importPage);
			this.tabControl.Controls.Add(this.exportPage);
			resources.ApplyResources(this.tabControl, "tabControl");
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// configPage
			// 
			this.configPage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.configPage.Controls.Add(this.testButton);
			this.configPage.Controls.Add(this.passwordLabel);
			this.configPage.Controls.Add(this.passwordTextBox);
			this.configPage.Controls.Add(this.userLabel);
			this.configPage.Controls.Add(this.userTextBox);
			this.configPage.Controls.Add(this.bbddLabel);
			this.configPage.Controls.Add(this.portLabel);
			this.configPage.Controls.Add(this.bbddTextBox);
			this.configPage.Controls.Add(this.portTextBox);
			this.configPage.Controls.Add(this.serverLabel);
			this.configPage.Controls.Add(this.serverTextBox);
			resources.ApplyResources(this.configPage, "configPage");
			this.configPage.Name = "configPage";
			this.configPage.UseVisualStyleBackColor = true;
			// 
			// testButton
			// 
			resources.ApplyResources(this.testButton, "testButton");
			this.testButton.Name = "testButton";
			this.testButton.UseVisualStyleBackColor = true;
			this.testButton.Click += new System.EventHandler(this.testButton_Click);
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.UseSystemPasswordChar = true;
			// 
			// userLabel
			// 
			resources.ApplyResources(this.userLabel, "userLabel");
			this.userLabel.Name = "userLabel";
			// 
			// userTextBox
			// 
			resources.ApplyResources(this.userTextBox, "userTextBox");
			this.userTextBox.Name = "userTextBox";
			// 
			// bbddLabel
			// 
			resources.ApplyResources(this.bbddLabel, "bbddLabel");
			this.bbddLabel.Name = "bbddLabel";
			// 
			// portLabel
			// 
			resources.ApplyResources(this.portLabel, "portLabel");
			this.portLabel.Name = "portLabel";
			// 
			// bbddTextBox
			// 
			resources.ApplyResources(this.bbddTextBox, "bbddTextBox");
			this.bbddTextBox.Name = "bbddTextBox";
			// 
			// portTextBox
			// 
			resources.ApplyResources(this.portTextBox, "portTextBox");
			this.portTextBox.Name = "portTextBox";
			// 
			// serverLabel
			// 
			resources.ApplyResources(this.serverLabel, "serverLabel");
			this.serverLabel.Name = "serverLabel";
			// 
			// serverTextBox
			// 
			resources.ApplyResources(this.serverTextBox, "serverTextBox");
			this.serverTextBox.Name = "serverTextBox";
			// 
			// importPage
			// 
			this.importPage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.importPage.Controls.Add(this.openAdjuntosButton);
			this.importPage.Controls.Add(this.inAdjuntosTextBox);
			this.importPage.Controls.Add(this.inAdjuntosLabel);
			this.importPage.Controls.Add(this.municipioComboBox);
			this.importPage.Controls.Add(this.municipioLabel);
			this.importPage.Controls.Add(this.importProgressBar);
			this.importPage.Controls.Add(this.logImportTextBox);
			this.importPage.Controls.Add(this.importGmlButton);
			this.importPage.Controls.Add(this.openGmlButton);
			this.importPage.Controls.Add(this.inGmlLabel);
			this.importPage.Controls.Add(this.inGmlTextBox);
			resources.ApplyResources(this.importPage, "importPage");
			this.importPage.Name = "importPage";
			this.importPage.UseVisualStyleBackColor = true;
			// 
			// openAdjuntosButton
			// 
			resources.ApplyResources(this.openAdjuntosButton, "openAdjuntosButton");
			this.openAdjuntosButton.Name = "openAdjuntosButton";
			this.openAdjuntosButton.UseVisualStyleBackColor = true;
			this.openAdjuntosButton.Click += new System.EventHandler(this.openAdjuntosButton_Click);
			// 
			// inAdjuntosTextBox
			// 
			resources.ApplyResources(this.inAdjuntosTextBox, "inAdjuntosTextBox");
			this.inAdjuntosTextBox.Name = "inAdjuntosTextBox";
			// 
			// inAdjuntosLabel
			// 
			this.inAdjuntosLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this.inAdjuntosLabel, "inAdjuntosLabel");
			this.inAdjuntosLabel.Name = "inAdjuntosLabel";
			// 
			// municipioComboBox
			// 
			this.municipioComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.municipioComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.municipioComboBox, "municipioComboBox");
			this.municipioComboBox.Name = "municipioComboBox";
			// 
			// municipioLabel
			// 
			this.municipioLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this.municipioLabel, "municipioLabel");
			this.municipioLabel.Name = "municipioLabel";
			// 
			// importProgressBar
			// 
			resources.ApplyResources(this.importProgressBar, "importProgressBar");
			this.importProgressBar.Name = "importProgressBar";
			// 
			// logImportTextBox
			// 
			resources.ApplyResources(this.logImportTextBox, "logImportTextBox");
			this.logImportTextBox.Name = "logImportTextBox";
			this.logImportTextBox.ReadOnly = true;
			// 
			// importGmlButton
			// 
			resources.ApplyResources(this.importGmlButton, "importGmlButton");
			this.importGmlButton.Name = "importGmlButton";
			this.importGmlButton.UseVisualStyleBackColor = true;
			this.importGmlButton.Click += new System.EventHandler(this.importGmlButton_Click);
			// 
			// openGmlButton
			// 
			resources.ApplyResources(this.openGmlButton, "openGmlButton");
			this.openGmlButton.Name = "openGmlButton";
			this.openGmlButton.UseVisualStyleBackColor = true;
			this.openGmlButton.Click += new System.EventHandler(this.openGmlButton_Click);
			// 
			// inGmlLabel
			// 
			this.inGmlLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this.inGmlLabel, "inGmlLabel");
			this.inGmlLabel.Name = "inGmlLabel";
			// 
			// inGmlTextBox
			// 
			resources.ApplyResources(this.inGmlTextBox, "inGmlTextBox");
			this.inGmlTextBox.Name = "inGmlTextBox";
			// 
			// exportPage
			// 
			this.exportPage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.exportPage.Controls.Add(this.exAdjuntosCheckBox);
			this.exportPage.Controls.Add(this.exAdjuntosLabel);
			this.exportPage.Controls.Add(this.exMunicipioLabel);
			this.exportPage.Controls.Add(this.exMunicipiosComboBox);
			this.exportPage.Controls.Add(this.exTypeFilterComboBox);
			this.exportPage.Controls.Add(this.exTypeFilterLabel);
			this.exportPage.Controls.Add(this.exportProgressBar);
			this.exportPage.Controls.Add(this.exTreeView);
			this.exportPage.Controls.Add(this.exFExtentCheckBox);
			this.exportPage.Controls.Add(this.exFAlfanumericoCheckBox);
			this.exportPage.Controls.Add(this.exFPoligonalCheckBox);
			this.exportPage.Controls.Add(this.exFExtentGroupBox);
			this.exportPage.Controls.Add(this.exFAlfanumericoGroupBox);
			this.exportPage.Controls.Add(this.exFPoligonalGroupBox);
			this.exportPage.Controls.Add(this.exportarButton);
			this.exportPage.Controls.Add(this.exTablesLabel);
			resources.ApplyResources(this.exportPage, "exportPage");
			this.exportPage.Name = "exportPage";
			this.exportPage.UseVisualStyleBackColor = true;
			// 
			// exAdjuntosCheckBox
			// 
			resources.ApplyResources(this.exAdjuntosCheckBox, "exAdjuntosCheckBox");
			this.exAdjuntosCheckBox.Name = "exAdjuntosCheckBox";
			this.exAdjuntosCheckBox.UseVisualStyleBackColor = true;
			// 
			// exAdjuntosLabel
			// 
			this.exAdjuntosLabel.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			resources.ApplyResources(this.exAdjuntosLabel, "exAdjuntosLabel");
			this.exAdjuntosLabel.Name = "exAdjuntosLabel";
			// 
			// exMunicipioLabel
			// 
			resources.ApplyResources(this.exMunicipioLabel, "exMunicipioLabel");
			this.exMunicipioLabel.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.exMunicipioLabel.Name = "exMunicipioLabel";
			// 
			// exMunicipiosComboBox
			// 
			this.exMunicipiosComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.exMunicipiosComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.exMunicipiosComboBox, "exMunicipiosComboBox");
			this.exMunicipiosComboBox.Name = "exMunicipiosComboBox";
			// 
			// exTypeFilterComboBox
			// 
			this.exTypeFilterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.exTypeFilterComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.exTypeFilterComboBox, "exTypeFilterComboBox");
			this.exTypeFilterComboBox.Name = "exTypeFilterComboBox";
			// 
			// exTypeFilterLabel
			// 
			this.exTypeFilterLabel.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			resources.ApplyResources(this.exTypeFilterLabel, "exTypeFilterLabel");
			this.exTypeFilterLabel.Name = "exTypeFilterLabel";
			// 
			// exportProgressBar
			// 
			resources.ApplyResources(this.exportProgressBar, "exportProgressBar");
			this.exportProgressBar.Name = "exportProgressBar";
			// 
			// exTreeView
			// 
			this.exTreeView.CheckBoxes = true;
			resources.ApplyResources(this.exTreeView, "exTreeView");
			this.exTreeView.Name = "exTreeView";
			this.exTreeView.ShowNodeToolTips = true;
			this.exTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.exTreeView_AfterCheck);
			// 
			// exFExtentCheckBox
			// 
			resources.ApplyResources(this.exFExtentCheckBox, "exFExtentCheckBox");
			this.exFExtentCheckBox.Name = "exFExtentCheckBox";
			this.exFExtentCheckBox.UseVisualStyleBackColor = true;
			this.exFExtentCheckBox.CheckedChanged += new System.EventHandler(this.exFExtentCheckBox_CheckedChanged);
			// 
			// exFAlfanumericoCheckBox
			// 
			resources.ApplyResources(this.exFAlfanumericoCheckBox, "exFAlfanumericoCheckBox");
			this.exFAlfanumericoCheckBox.Name = "exFAlfanumericoCheckBox";
			this.exFAlfanumericoCheckBox.UseVisualStyleBackColor = true;
			// 
			// exFPoligonalCheckBox
			// 
			resources.ApplyResources(this.exFPoligonalCheckBox, "exFPoligonalCheckBox");
			this.exFPoligonalCheckBox.Name = "exFPoligonalCheckBox";
			this.exFPoligonalCheckBox.UseVisualStyleBackColor = true;
			this.exFPoligonalCheckBox.CheckedChanged += new System.EventHandler(this.exFPoligonalCheckBox_CheckedChanged);
			// 
			// exFExtentGroupBox
			// 
			this.exFExtentGroupBox.Controls.Add(this.exFymaxTextBox);
			this.exFExtentGroupBox.Controls.Add(this.exFxmaxTextBox);
			this.exFExtentGroupBox.Controls.Add(this.exFyminTextBox);
			this.exFExtentGroupBox.Controls.Add(this.exFxminTextBox);
			resources.ApplyResources(this.exFExtentGroupBox, "exFExtentGroupBox");
			this.exFExtentGroupBox.Name = "exFExtentGroupBox";
			this.exFExtentGroupBox.TabStop = false;
			// 
			// exFymaxTextBox
			// 
			resources.ApplyResources(this.exFymaxTextBox, "exFymaxTextBox");
			this.exFymaxTextBox.Name = "exFymaxTextBox";
			this.exFymaxTextBox.Click += new System.EventHandler(this.exFymaxTextBox_Click);
			this.exFymaxTextBox.Leave += new System.EventHandler(this.exFymaxTextBox_Leave);
			this.exFymaxTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.exFymaxTextBox_KeyPress);
			// 
			// exFxmaxTextBox
			// 
			resources.ApplyResources(this.exFxmaxTextBox, "exFxmaxTextBox");
			this.exFxmaxTextBox.Name = "exFxmaxTextBox";
			this.exFxmaxTextBox.Click += new System.EventHandler(this.exFxmaxTextBox_Click);
			this.exFxmaxTextBox.Leave += new System.EventHandler(this.exFxmaxTextBox_Leave);
			this.exFxmaxTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.exFxmaxTextBox_KeyPress);
			// 
			// exFyminTextBox
			// 
			resources.ApplyResources(this.exFyminTextBox, "exFyminTextBox");
			this.exFyminTextBox.Name = "exFyminTextBox";
			this.exFyminTextBox.Click += new System.EventHandler(this.exFyminTextBox_Click);
			this.exFyminTextBox.Leave += new System.EventHandler(this.exFyminTextBox_Leave);
			this.exFyminTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.exFyminTextBox_KeyPress);
			// 
			// exFxminTextBox
			// 
			resources.ApplyResources(this.exFxminTextBox, "exFxminTextBox");
			this.exFxminTextBox.Name = "exFxminTextBox";
			this.exFxminTextBox.Click += new System.EventHandler(this.exFxminTextBox_Click);
			this.exFxminTextBox.Leave += new System.EventHandler(this.exFxminTextBox_Leave);
			this.exFxminTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.exFxminTextBox_KeyPress);
			// 
			// exFAlfanumericoGroupBox
			// 
			this.exFAlfanumericoGroupBox.Controls.Add(this.exFAnyoTextBox);
			this.exFAlfanumericoGroupBox.Controls.Add(this.exFExpedienteTextBox);
			this.exFAlfanumericoGroupBox.Controls.Add(this.exFAnyoComboBox);
			this.exFAlfanumericoGroupBox.Controls.Add(this.exFExpedienteComboBox);
			resources.ApplyResources(this.exFAlfanumericoGroupBox, "exFAlfanumericoGroupBox");
			this.exFAlfanumericoGroupBox.Name = "exFAlfanumericoGroupBox";
			this.exFAlfanumericoGroupBox.TabStop = false;
			// 
			// exFAnyoTextBox
			// 
			resources.ApplyResources(this.exFAnyoTextBox, "exFAnyoTextBox");
			this.exFAnyoTextBox.Name = "exFAnyoTextBox";
			this.exFAnyoTextBox.Click += new System.EventHandler(this.exFAnyoTextBox_Click);
			this.exFAnyoTextBox.Leave += new System.EventHandler(this.exFAnyoTextBox_Leave);
			this.exFAnyoTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.exFAnyoTextBox_KeyPress);
			// 
			// exFExpedienteTextBox
			// 
			resources.ApplyResources(this.exFExpedienteTextBox, "exFExpedienteTextBox");
			this.exFExpedienteTextBox.Name = "exFExpedienteTextBox";
			this.exFExpedienteTextBox.Click += new System.EventHandler(this.exFExpedienteTextBox_Click);
			this.exFExpedienteTextBox.Leave += new System.EventHandler(this.exFExpedienteTextBox_Leave);
			// 
			// exFAnyoComboBox
			// 
			this.exFAnyoComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.exFAnyoComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.exFAnyoComboBox, "exFAnyoComboBox");
			this.exFAnyoComboBox.Name = "exFAnyoComboBox";
			// 
			// exFExpedienteComboBox
			// 
			this.exFExpedienteComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.exFExpedienteComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.exFExpedienteComboBox, "exFExpedienteComboBox");
			this.exFExpedienteComboBox.Name = "exFExpedienteComboBox";
			// 
			// exFPoligonalGroupBox
			// 
			this.exFPoligonalGroupBox.Controls.Add(this.exFRegisterLabel);
			this.exFPoligonalGroupBox.Controls.Add(this.exFFieldLabel);
			this.exFPoligonalGroupBox.Controls.Add(this.exFTableLabel);
			this.exFPoligonalGroupBox.Controls.Add(this.exFFieldComboBox);
			this.exFPoligonalGroupBox.Controls.Add(this.exFRegisterComboBox);
			this.exFPoligonalGroupBox.Controls.Add(this.exFTableComboBox);
			resources.ApplyResources(this.exFPoligonalGroupBox, "exFPoligonalGroupBox");
			this.exFPoligonalGroupBox.Name = "exFPoligonalGroupBox";
			this.exFPoligonalGroupBox.TabStop = false;
			// 
			// exFRegisterLabel
			// 
			resources.ApplyResources(this.exFRegisterLabel, "exFRegisterLabel");
			this.exFRegisterLabel.Name = "exFRegisterLabel";
			// 
			// exFFieldLabel
			// 
			resources.ApplyResources(this.exFFieldLabel, "exFFieldLabel");
			this.exFFieldLabel.Name = "exFFieldLabel";
			// 
			// exFTableLabel
			// 
			resources.ApplyResources(this.exFTableLabel, "exFTableLabel");
			this.exFTableLabel.Name = "exFTableLabel";
			// 
			// exFFieldComboBox
			// 
			this.exFFieldComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.exFFieldComboBox, "exFFieldComboBox");
			this.exFFieldComboBox.FormattingEnabled = true;
			this.exFFieldComboBox.Name = "exFFieldComboBox";
			this.exFFieldComboBox.SelectedIndexChanged += new System.EventHandler(this.exFFieldComboBox_SelectedIndexChanged);
			// 
			// exFRegisterComboBox
			// 
			this.exFRegisterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.exFRegisterComboBox, "exFRegisterComboBox");
			this.exFRegisterComboBox.FormattingEnabled = true;
			this.exFRegisterComboBox.Name = "exFRegisterComboBox";
			// 
			// exFTableComboBox
			// 
			this.exFTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.exFTableComboBox, "exFTableComboBox");
			this.exFTableComboBox.FormattingEnabled = true;
			this.exFTableComboBox.Name = "exFTableComboBox";
			// 
			// exportarButton
			// 
			resources.ApplyResources(this.exportarButton, "exportarButton");
			this.exportarButton.Name = "exportarButton";
			this.exportarButton.UseVisualStyleBackColor = true;
			this.exportarButton.Click += new System.EventHandler(this.exportarButton_Click);
			// 
			// exTablesLabel
			// 
			resources.ApplyResources(this.exTablesLabel, "exTablesLabel");
			this.exTablesLabel.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.exTablesLabel.Name = "exTablesLabel";
			// 
			// outButton
			// 
			this.outButton.BackColor = System.Drawing.Color.White;
			this.outButton.Image = Resources.Salir;
			resources.ApplyResources(this.outButton, "outButton");
			this.outButton.Name = "outButton";
			this.outButton.UseVisualStyleBackColor = false;
			this.outButton.Click += new System.EventHandler(this.OutButton_Click);
			// 
			// languageLabel
			// 
			resources.ApplyResources(this.languageLabel, "languageLabel");
			this.languageLabel.Name = "languageLabel";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// language_eu
			// 
			resources.ApplyResources(this.language_eu, "language_eu");
			this.language_eu.Name = "language_eu";
			this.language_eu.UseVisualStyleBackColor = true;
			this.language_eu.Click += new System.EventHandler(this.language_eu_Click);
			// 
			// language_es
			// 
			resources.ApplyResources(this.language_es, "language_es");
			this.language_es.Checked = true;
			this.language_es.Name = "language_es";
			this.language_es.TabStop = true;
			this.language_es.UseVisualStyleBackColor = true;
			this.language_es.Click += new System.EventHandler(this.language_es_Click);
			// 
			// optionPanel
			// 
			this.optionPanel.BackColor = System.Drawing.SystemColors.InactiveCaption;
			this.optionPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.optionPanel.Controls.Add(this.optionLabel);
			resources.ApplyResources(this.optionPanel, "optionPanel");
			this.optionPanel.Name = "optionPanel";
			// 
			// optionLabel
			// 
			resources.ApplyResources(this.optionLabel, "optionLabel");
			this.optionLabel.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.optionLabel.Name = "optionLabel";
			// 
			// openGmlDialog
			// 
			resources.ApplyResources(this.openGmlDialog, "openGmlDialog");
			//
			// saveGmlDialog
			//
			resources.ApplyResources(this.saveGmlDialog, "saveGmlDialog");
			//
			// MainDialog
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(203)))), ((int)(((byte)(213)))));
			this.Controls.Add(this.optionPanel);
			this.Controls.Add(this.panelTab);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MainDialog";

			this.panelTab.ResumeLayout(false);
			this.panelTab.PerformLayout();
			this.tabControl.ResumeLayout(false);
			this.configPage.ResumeLayout(false);
			this.configPage.PerformLayout();
			this.importPage.ResumeLayout(false);
			this.importPage.PerformLayout();
			this.exportPage.ResumeLayout(false);
			this.exportPage.PerformLayout();
			this.exFExtentGroupBox.ResumeLayout(false);
			this.exFExtentGroupBox.PerformLayout();
			this.exFAlfanumericoGroupBox.ResumeLayout(false);
			this.exFAlfanumericoGroupBox.PerformLayout();
			this.exFPoligonalGroupBox.ResumeLayout(false);
			this.optionPanel.ResumeLayout(false);
			this.optionPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		///<summary>
		///Método que inicia el diálogo.
		///<summary>
		public MainDialog() {
			// Must run first, because every following step writes into controls that it creates.
			InitializeComponent();
			try {
				// The log file and configuration paths below depend on this folder, so it must be
				// resolved before anything is logged or loaded.
				exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				
				// The logger path is set before any step that may write, including the catch
				// blocks at the end of this constructor.
				Logger.Path = exeFolder + "/log.txt";
				confApplication = new ConfApplication(); 
				// An IOException or NullReferenceException from loading skips the rest of the
				// setup and lands in the outer catch blocks, leaving xsdInfo null and allOk false.
				confApplication.LoadData(exeFolder + "/resources/conf.xml");
				serverTextBox.Text = confApplication.Server;
				portTextBox.Text = confApplication.Port;
				bbddTextBox.Text = confApplication.Bbdd;
				userTextBox.Text = confApplication.User;
				passwordTextBox.Text = confApplication.Password;
			
				// The inner try block handles ExcepcionGml from building XsdInfo or filling the
				// panels by disabling import, test and export instead of closing the window.
				try {
					xsdInfo = new XsdInfo(confApplication.Xsd);
					// The comparison is case-insensitive. Only "eu" switches the culture; any
					// other value keeps Spanish, which the designer already checks. The handler is
					// called directly because setting Checked in code does not raise Click.
					if (confApplication.Language.ToLower(CultureInfo.CurrentCulture) == "eu") {
						language_eu.Checked = true;
						// allOk is still false here, so updateLanguage only relabels and does not
						// build the export panel; init_exportPanel below does that once.
						language_eu_Click(language_eu, EventArgs.Empty);
					} // if

					// The logger is opened only for the exact lowercase string "true"; "True" or
					// "1" leave logging closed.
					if (confApplication.Log == "true") {
						Logger.Instance.Open();
					} // if

					// Both panels query the database, so a bad connection can surface here as the
					// ExcepcionGml handled below.
					init_importPanel();
					init_exportPanel();

					// Attached only after init_exportPanel has filled the table list, so that
					// initial fill runs without triggering the field lookup in that handler.
					exFTableComboBox.SelectedIndexChanged += new EventHandler(this.exFTableComboBox_SelectedIndexChanged);

					// Attachment folder controls stay enabled only when a shared folder is
					// configured and that directory exists; an empty setting or a missing
					// directory disables both.
					if (confApplication.SharedFolder.Length > 0) {
						if (! Directory.Exists(confApplication.SharedFolder)) {
							this.inAdjuntosTextBox.Enabled = false;
							this.openAdjuntosButton.Enabled = false;
						} // if
					} else{
						this.inAdjuntosTextBox.Enabled = false;
						this.openAdjuntosButton.Enabled = false;
					} // if

					// Reached only when every step above succeeded; this unlocks the panel
					// rebuilds in the language, test and tab handlers.
					allOk = true;
				} catch (ExcepcionGml){
					// The schema-related failure disables the three buttons that would use xsdInfo
					// or the database, while the window stays open for editing the connection
					// values.
					MessageBox.Show(Resources.ResourceManager.GetString("xsdError", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
					importGmlButton.Enabled = false;
					testButton.Enabled = false;
					exportarButton.Enabled = false;
				} // try
			} catch (IOException ex){
				// The logger is opened here whatever the Log setting says, so configuration load
				// failures are always written to log.txt.
				MessageBox.Show(Resources.ResourceManager.GetString("error1", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
				Logger.Instance.Open();
				Logger.Instance.Write(ex.Message);
			} catch (NullReferenceException ex){
				// Same handling as the IOException case; allOk stays false, so no later handler
				// rebuilds the panels.
				MessageBox.Show(Resources.ResourceManager.GetString("error1", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
				Logger.Instance.Open();
				Logger.Instance.Write(ex.Message);
			} // try
		} // MainDialog

		//------------------------------------------------------ Eventos de la aplicación
		///<summary>
		///Evento del botón <code>Salir</code>
		///<summary>
		private void OutButton_Click(object sender, EventArgs e){
			// Disposing the form tears down its window and all child controls, which ends the
			// dialog without a separate Close call.
			base.Dispose();
		} // OutButton_Click

		///<summary>
		///Evento del selector de lenguage <code>Euskera</code>
		///<summary>
		private void language_eu_Click(object sender, EventArgs e) {
			// Only CurrentCulture is changed, not CurrentUICulture. That works here because every
			// resource lookup passes Thread.CurrentThread.CurrentCulture explicitly, and
			// init_exportPanel picks its option language from CultureInfo.CurrentCulture.Name.
			CultureInfo info = new CultureInfo("eu-ES");
			Thread.CurrentThread.CurrentCulture = info;
			updateLanguage();
		} // language_eu_Click

		///<summary>
		///Evento del selector de lenguage <code>Castellano</code>
		///<summary>
		private void language_es_Click(object sender, EventArgs e) {
			// "es-ES" is the only culture name init_exportPanel treats as Spanish; any other
			// culture gets the Basque option lists.
			CultureInfo info = new CultureInfo("es-ES");
			Thread.CurrentThread.CurrentCulture = info;
			updateLanguage();
		} // language_es_Click

		///<summary>
		///Método auxiliar para actualizar los textos en el idioma seleccionado.
		///<summary>
		private void updateLanguage(){
			// Each text is fetched again from the resource manager for the culture just set, so
			// the labels follow the radio buttons without recreating the form.
			this.Text = Resources.ResourceManager.GetString("title", Thread.CurrentThread.CurrentCulture);
			optionLabel.Text = Resources.ResourceManager.GetString("optionLabel", Thread.CurrentThread.CurrentCulture);
			languageLabel.Text = Resources.ResourceManager.GetString("languageLabel", Thread.CurrentThread.CurrentCulture);
			configPage.Text = Resources.ResourceManager.GetString("configPageLabel", Thread.CurrentThread.CurrentCulture);
			importPage.Text = Resources.ResourceManager.GetString("importPageLabel", Thread.CurrentThread.CurrentCulture);
			exportPage.Text = Resources.ResourceManager.GetString("exportPageLabel", Thread.CurrentThread.CurrentCulture);
			AcercaDeButton.Text = Resources.ResourceManager.GetString("AcercaDeText", Thread.CurrentThread.CurrentCulture);

			serverLabel.Text = Resources.ResourceManager.GetString("serverLabel", Thread.CurrentThread.CurrentCulture);
			portLabel.Text = Resources.ResourceManager.GetString("portLabel", Thread.CurrentThread.CurrentCulture);
			bbddLabel.Text = Resources.ResourceManager.GetString("bbddLabel", Thread.CurrentThread.CurrentCulture);
			userLabel.Text = Resources.ResourceManager.GetString("userLabel", Thread.CurrentThread.CurrentCulture);
			passwordLabel.Text = Resources.ResourceManager.GetString("passwordLabel", Thread.CurrentThread.CurrentCulture);
			testButton.Text = Resources.ResourceManager.GetString("testButton", Thread.CurrentThread.CurrentCulture);

			// The configured EPSG code is appended to the label, so users can see which coordinate
			// system the imported file is expected to use.
			inGmlLabel.Text = Resources.ResourceManager.GetString("inGmlLabel", Thread.CurrentThread.CurrentCulture) + " (EPSG " + confApplication.Epsg + "):";
			importGmlButton.Text = Resources.ResourceManager.GetString("importGmlButton", Thread.CurrentThread.CurrentCulture);
			openGmlDialog.Title = Resources.ResourceManager.GetString("openGmlDialogTitle", Thread.CurrentThread.CurrentCulture);
			openGmlDialog.Filter = Resources.ResourceManager.GetString("openGmlDialogFilter", Thread.CurrentThread.CurrentCulture);
			municipioLabel.Text = Resources.ResourceManager.GetString("municipioLabel", Thread.CurrentThread.CurrentCulture);
			inAdjuntosLabel.Text = Resources.ResourceManager.GetString("inAdjuntosLabel", Thread.CurrentThread.CurrentCulture);

			exFPoligonalGroupBox.Text = Resources.ResourceManager.GetString("exFPoligonalGroupBox", Thread.CurrentThread.CurrentCulture);
			exFTableLabel.Text = Resources.ResourceManager.GetString("exFTableLabel", Thread.CurrentThread.CurrentCulture);
			exFFieldLabel.Text = Resources.ResourceManager.GetString("exFFieldLabel", Thread.CurrentThread.CurrentCulture);
			exFRegisterLabel.Text = Resources.ResourceManager.GetString("exFRegisterLabel", Thread.CurrentThread.CurrentCulture);

			exFAlfanumericoGroupBox.Text = Resources.ResourceManager.GetString("exFAlfanumericoGroupBox", Thread.CurrentThread.CurrentCulture);

			// The extent box label also shows the EPSG code, because createFilter builds the
			// extent polygon in that coordinate system before transforming it.
			exFExtentGroupBox.Text = Resources.ResourceManager.GetString("exFExtentGroupBox", Thread.CurrentThread.CurrentCulture) + " (EPSG " + confApplication.Epsg + ")";

			exTablesLabel.Text = Resources.ResourceManager.GetString("exTablesLabel", Thread.CurrentThread.CurrentCulture);
			exportarButton.Text = Resources.ResourceManager.GetString("exportarButton", Thread.CurrentThread.CurrentCulture);
			exTypeFilterLabel.Text = Resources.ResourceManager.GetString("exTypeFilterLabel", Thread.CurrentThread.CurrentCulture);
			exMunicipioLabel.Text = Resources.ResourceManager.GetString("municipioLabel", Thread.CurrentThread.CurrentCulture);
			saveGmlDialog.Title = Resources.ResourceManager.GetString("saveGmlDialog", Thread.CurrentThread.CurrentCulture);
			saveGmlDialog.Filter = Resources.ResourceManager.GetString("openGmlDialogFilter", Thread.CurrentThread.CurrentCulture);
			exAdjuntosLabel.Text = Resources.ResourceManager.GetString("exAdjuntosLabel", Thread.CurrentThread.CurrentCulture);

			// The option combos and placeholder texts on the export tab are filled by
			// init_exportPanel, so they are rebuilt here to take the new language; this is skipped
			// while setup is incomplete.
			if (allOk){
				init_exportPanel();
			} // if
		} // updateLanguage

		///<summary>
		///Evento del botón <code>Acerca de</code>
		///<summary>
		private void AcercaDeButton_Click(object sender, EventArgs e) {
			
			// Shown modally; Dispose runs after ShowDialog returns, whichever way the dialog was
			// closed.
			AcercaDeDialog AcercaDeDialog = new AcercaDeDialog();

			AcercaDeDialog.ShowDialog();
			AcercaDeDialog.Dispose();
		} //  AcercaDeButton_Click

		///<summary>
		///Método implementado para cumplir el contrato con <code>ILoadData</code>.
		///<summary>
		public void LoadedData(int index, int total, object data, String message){
			// Called by ImportGml while it processes, after Register(this). The range is reset on
			// every call, so index must lie between 0 and total or setting Value throws; for
			// example index 3 with total 12 fills a quarter of the bar. The data argument is not
			// used.
			importProgressBar.Minimum = 0;
			importProgressBar.Maximum = total;
			importProgressBar.Value = index;
			// The message is shown in the import log box and written to the logger, so callers
			// supply their own line breaks.
			logImportTextBox.AppendText(message);
			Logger.Instance.Write(message);
		} // LoadedData

		///<summary>
		///Método implementado para cumplir el contrato con <code>IExportedData</code>.
		///<summary>
		public void ExportedData(int index, int total, object data, String message){
			// Same progress update as LoadedData for the export bar; the message goes only to the
			// logger, not to any visible text box.
			exportProgressBar.Minimum = 0;
			exportProgressBar.Maximum = total;
			exportProgressBar.Value = index;
			Logger.Instance.Write(message);
		} // ExportedData
		//------------------------------------------------------ Fin eventos de la aplicación
		//------------------------------------------------------ Pestaña configuración
		///<summary>
		///Evento del botón <code>Probar</code>
		///<summary>
		private void testButton_Click(object sender, EventArgs e){
			// The connection is tested with the raw box texts. The configuration is changed only
			// when this test succeeds, so a failed test leaves conf.xml untouched.
			SeltaRa.DAO.TestControl test = new SeltaRa.DAO.TestControl(serverTextBox.Text, portTextBox.Text, bbddTextBox.Text, userTextBox.Text, passwordTextBox.Text);
			if (test.TestParams()){
				MessageBox.Show(Resources.ResourceManager.GetString("conectionOk", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, 0);
				// The configuration is updated and saved before the panels are rebuilt, because
				// the ImportGml and ExportGml objects created there read their connection settings
				// from confApplication.
				if (confApplication != null){
					confApplication.Server = serverTextBox.Text;
					confApplication.Port = portTextBox.Text;
					confApplication.Bbdd = bbddTextBox.Text;
					confApplication.User = userTextBox.Text;
					confApplication.Password = passwordTextBox.Text;
					confApplication.SaveData();
				} // if
				// The panels are refilled so that the municipality lists and polygon tables come
				// from the connection just confirmed.
				if (allOk){
					init_exportPanel();
					init_importPanel();
				} // if
			} else {
				MessageBox.Show(Resources.ResourceManager.GetString("conectionFailed", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
			} // if
		} // testButton_Click 
		//------------------------------------------------------ Fin Pestaña configuración
		//------------------------------------------------------ Pestaña importación
		///<summary>
		///Método auxiliar para inicializar los municipios importados. 
		///<summary>
		private void init_importPanel(){
			// The combo is re-enabled first so that a previously empty list doesn't keep it
			// disabled after the data changes.
			municipioComboBox.Enabled = true;
			municipioComboBox.Items.Clear();
		
			// This ImportGml is used only to list municipalities; the file path text may still be
			// empty at this point.
			ImportGml ig = new ImportGml(inGmlTextBox.Text, confApplication, xsdInfo);
			ArrayList municipios = ig.ListMunicipalities();
			
			// An empty list disables the combo, so importGmlButton_Click then gets a null
			// selection and shows the "notown" warning.
			if (municipios.Count > 0){
					foreach (String municipio in municipios){
						municipioComboBox.Items.Add(municipio);
					} // for
			} else {
				municipioComboBox.Enabled = false;
			} // if
		} // init_importPanel

		///<summary>
		///Evento del botón <code>Buscar archivo</code>
		///<summary>
		private void openGmlButton_Click(object sender, EventArgs e) {
			// Only an OK result replaces the path; cancelling keeps whatever path was there
			// before.
			if (openGmlDialog.ShowDialog() == DialogResult.OK){
				inGmlTextBox.Text = openGmlDialog.FileName;
			} // if
		} // openGmlButton_Click

		///<summary>
		///Evento del botón <code>Importar</code>
		///<summary>
		private void importGmlButton_Click(object sender, EventArgs e) {
		  	// Three checks run in order: blank path, missing file, then a .gml extension compared
		  	// case-insensitively. Each one warns and stops before any parsing starts.
		  	String file = inGmlTextBox.Text;
		  	if (file.Trim().Length == 0){
		  		MessageBox.Show(Resources.ResourceManager.GetString("fileGmlNull", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
		  		return;
		  	}
		  	if (! File.Exists(file)){
		  		MessageBox.Show(Resources.ResourceManager.GetString("fileGmlNotExist", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
		  		return;
		  	}
		  	if (! file.EndsWith(".gml", StringComparison.OrdinalIgnoreCase)){
		  		MessageBox.Show(Resources.ResourceManager.GetString("fileGmlAssert", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
		  		return;
		  	}

		  	try {
		  		// The log is cleared before registering, so progress messages from ReadGml start
		  		// on an empty box.
		  		logImportTextBox.Clear();

				ImportGml ig = new ImportGml(inGmlTextBox.Text, confApplication, xsdInfo);
				// Registration must come before ReadGml and ProcessGml, or LoadedData would
				// receive no progress calls.
				ig.Register(this);
				ig.ReadGml();
				
				// These metadata values come from ReadGml and are shown before processing starts;
				// the first line has no leading line break because the box was just cleared.
				logImportTextBox.AppendText(Resources.ResourceManager.GetString("logTitulo", Thread.CurrentThread.CurrentCulture) + ": " + ig.Metadatos.Titulo);
				logImportTextBox.AppendText("\r\n" + Resources.ResourceManager.GetString("logExpediente", Thread.CurrentThread.CurrentCulture) + ": " + ig.Metadatos.Expediente);
				logImportTextBox.AppendText("\r\n" + Resources.ResourceManager.GetString("logFecha", Thread.CurrentThread.CurrentCulture) + ": " + ig.Metadatos.Fecha);
				logImportTextBox.AppendText("\r\n" + Resources.ResourceManager.GetString("logDescripcion", Thread.CurrentThread.CurrentCulture) + ": " + ig.Metadatos.Descripcion);
				logImportTextBox.AppendText("\r\n" + Resources.ResourceManager.GetString("logProveedor", Thread.CurrentThread.CurrentCulture) + ": " + ig.Metadatos.Proveedor);

				// The municipality combo has no default selection, so this is null until the user
				// picks one. In that case the file has been read but ProcessGml is not called.
				String municipio = (String) municipioComboBox.SelectedItem;
				String directorioAdjuntos = inAdjuntosTextBox.Text;
				// An empty or nonexistent folder is logged and replaced by an empty string, so the
				// import continues without attachments instead of failing.
				if (! Directory.Exists(directorioAdjuntos)){
					Logger.Instance.Write("Lo existe la carpeta de adjuntos: " + directorioAdjuntos);
					directorioAdjuntos = "";
				} // if
				if (municipio != null){
					ig.ProcessGml(municipio, directorioAdjuntos);
				} else {
					MessageBox.Show(Resources.ResourceManager.GetString("notown", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
				} // if
			} catch (ExcepcionGml ex){
				// Only ExcepcionGml is caught here, and its message is shown as it is rather than
				// being looked up as a resource key.
				MessageBox.Show(ex.Message, Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
			} // try
		} // importGmlButton_Click

		///<summary>
		///Evento del botón <code>Buscar en carpeta</code> para las carpetas compartidas.
		///<summary>
		private void openAdjuntosButton_Click(object sender, EventArgs e) {
			// The chosen path is copied to the text box, which importGmlButton_Click reads and
			// checks again with Directory.Exists.
			if (this.adjuntosFolderBrowserDialog.ShowDialog() == DialogResult.OK){
				this.inAdjuntosTextBox.Text = this.adjuntosFolderBrowserDialog.SelectedPath;
			} // if
		} // openAdjuntosButton_Click		
	  //------------------------------------------------------ Fin pestaña importación
	  //------------------------------------------------------ Pestaña exportación
		
		///<summary>
		///Evento de cambio de pestaña.
		///<summary>
		private void tabControl_SelectedIndexChanged(object sender, EventArgs e) {
			// Every tab switch rebuilds both panels, which clears the export tree, resets the
			// option combos, the expedient and year boxes and the table selection, and empties the
			// municipality choices.
			if (allOk){
				init_exportPanel();
				init_importPanel();
			} // if
		} // tabControl_SelectedIndexChanged
		
		///<summary>
		///Método auxiliar para inicializar los elementos de la parte de exportación.
		///<summary>
		private void init_exportPanel(){
			// Re-enabled before repopulating so that a disable from an earlier empty municipality
			// list doesn't persist.
			exMunicipiosComboBox.Enabled = true;
			exTreeView.Nodes.Clear();
			// The tree is rebuilt from the schema categories, so check states from before are
			// discarded.
			foreach (Categoria categoria in  xsdInfo.Categorias){
				exTreeView.Nodes.Add(getCategoriaTreeNode(categoria));
			} // for
			// The Leave handlers ignore their arguments, so calling them with nulls just puts the
			// placeholder text into any extent box that is blank.
			exFxminTextBox_Leave(null, null);
			exFyminTextBox_Leave(null, null);
			exFxmaxTextBox_Leave(null, null);
			exFymaxTextBox_Leave(null, null);
			expedientesOpciones = new ArrayList();
			// Any culture name other than exactly "es-ES" selects the Basque texts. Only the
			// display text changes; the index order stays the same, which createFilter depends on.
			if (CultureInfo.CurrentCulture.Name == "es-ES"){
				expedientesOpciones.Add("Empieza por");
				expedientesOpciones.Add("Contiene");
				expedientesOpciones.Add("Igual a");
				expedientesOpciones.Add("Termina por");
			} else {
				expedientesOpciones.Add("Horrela hasten da");
				expedientesOpciones.Add("Letra-katea dauka");
				expedientesOpciones.Add("Letra-katea berdina");
				expedientesOpciones.Add("Horrela bukatzen du");
			} // if
			this.exFExpedienteComboBox.Items.Clear();
			for (int i = 0; i < expedientesOpciones.Count; i++){
				this.exFExpedienteComboBox.Items.Add(expedientesOpciones[i]);
			} // for
			// Index 0 (starts with) is preselected so createFilter always finds a defined mode.
			this.exFExpedienteComboBox.SelectedIndex = 0;
			anyoOpciones = new ArrayList();
			// The six entries must keep this order, since createFilter maps their indices 0 to 5
			// to operators.
			if (CultureInfo.CurrentCulture.Name == "es-ES"){
				anyoOpciones.Add("Menor que");
				anyoOpciones.Add("Menor o igual que");
				anyoOpciones.Add("Igual que");
				anyoOpciones.Add("Mayor o igual que");
				anyoOpciones.Add("Mayor que");
				anyoOpciones.Add("Distinto a");
			} else {
				anyoOpciones.Add("Txikiagoa");
				anyoOpciones.Add("Txikiago edo berdina");
				anyoOpciones.Add("Berdina");
				anyoOpciones.Add("Handiago edo berdina");
				anyoOpciones.Add("Handiagoa");
				anyoOpciones.Add("Ezberdina");
			} // if
			this.exFAnyoComboBox.Items.Clear();
			for (int i = 0; i < anyoOpciones.Count; i++){
				this.exFAnyoComboBox.Items.Add(anyoOpciones[i]);
			} // for
			this.exFAnyoComboBox.SelectedIndex = 0;
			// Both boxes are reset to their placeholders unconditionally, so a typed expedient or
			// year is lost whenever this panel is rebuilt.
			this.exFExpedienteTextBox.Text = Resources.ResourceManager.GetString("exFExpedienteTextBox", Thread.CurrentThread.CurrentCulture);
			this.exFAnyoTextBox.Text = Resources.ResourceManager.GetString("exFAnyoTextBox", Thread.CurrentThread.CurrentCulture);

			ExportGml expGml = new ExportGml(confApplication, xsdInfo);
			// Lists the tables that can serve as a polygon source for the polygon filter.
			ArrayList expTables = expGml.ListPoligonalTables();
			this.exFTableComboBox.Items.Clear();
			// No table is preselected, so the field and value combos remain empty until the user
			// chooses a table.
			this.exFTableComboBox.SelectedIndex = -1;
			for (int i = 0; i < expTables.Count; i++){
				this.exFTableComboBox.Items.Add(expTables[i]);
			} // for
			if (expTables.Count > 0){
			  	this.exFTableComboBox.SelectedIndex = -1;
			} // if
			
			this.typeSpatialFilter = new ArrayList();
			if (CultureInfo.CurrentCulture.Name == "es-ES"){
				this.typeSpatialFilter.Add("Contenidos");
				this.typeSpatialFilter.Add("Contenidos y que intersectan");
			} else {
				this.typeSpatialFilter.Add("Barruan daudenak");
				this.typeSpatialFilter.Add("Barruan daudenak eta ebaketak");
			} // if
			// The list is rebuilt in the current language with index 0 (contained) preselected.
			exTypeFilterComboBox.Items.Clear();
			for (int i = 0; i < typeSpatialFilter.Count; i++){
				exTypeFilterComboBox.Items.Add(typeSpatialFilter[i]);
			} // for
			exTypeFilterComboBox.SelectedIndex = 0;

			// ImportGml is reused here only to read the municipality list for the export filter.
			ImportGml ig = new ImportGml(inGmlTextBox.Text, confApplication, xsdInfo);
			ArrayList municipios = ig.ListMunicipalities();

			exMunicipiosComboBox.Items.Clear();
			// The "All" entry at index 0 is preselected; createFilter adds a municipality
			// condition only for indices above 0.
			exMunicipiosComboBox.Items.Add(Resources.ResourceManager.GetString("All", Thread.CurrentThread.CurrentCulture));
			exMunicipiosComboBox.SelectedIndex = 0;
			if (municipios.Count > 0){
					foreach (String municipio in municipios){
						exMunicipiosComboBox.Items.Add(municipio);
					} // for
			} else {
				// With no municipalities the combo is disabled but still holds and selects "All",
				// so no municipality condition is produced.
				exMunicipiosComboBox.Enabled = false;
			} // if
		} // init_exportPanel

		///<summary>
		///Método auxiliar para generar un nodo en el <code>TreeView</code> a partir de un elemento de la clase <code>Categoria</code>.
		///<summary>
		private static TreeNode getCategoriaTreeNode(Categoria categoria){
			// Builds a two-level node: the category with one child per entity. Each node's Tag
			// holds its Categoria or Entidad, and listSelectedTables reads Entidad.Codigo from the
			// child tags.
			TreeNode node = new TreeNode(categoria.Nombre);
			node.ToolTipText = categoria.Nombre;
			node.Tag = categoria;
			foreach (Entidad entidad in categoria.Entidades){
				TreeNode nodeEntidad = new TreeNode(entidad.Nombre);
				nodeEntidad.ToolTipText = entidad.Nombre;
				nodeEntidad.Tag = entidad;
				node.Nodes.Add(nodeEntidad);
			} // for
			return node;
		} // getCategoriaTreeNode

		///<summary>
		///Evento para el cambio de estado de las casillas de las categorías y entidades de los nodos del <code>TreeView</code>.
		///<summary>
		private void exTreeView_AfterCheck(object sender, TreeViewEventArgs e) {
			// Checking or unchecking a category copies its state to each child. Setting a child's
			// Checked raises this event again for that child, which has no children, so it stops
			// after one level. Changing a child never changes its parent.
			foreach (TreeNode childNode in e.Node.Nodes){
				childNode.Checked = e.Node.Checked;
			} // for
		} // exTreeView_AfterCheck
		
		///<summary>
		///Evento de selección del radiobutton del filtro poligonal.
		///<summary>
		private void exFPoligonalCheckBox_CheckedChanged(object sender, EventArgs e) {
			// Polygon and extent filters are mutually exclusive: checking one unchecks the other,
			// and unchecking does nothing. The alphanumeric filter can be combined with either.
			if (this.exFPoligonalCheckBox.Checked){
				this.exFExtentCheckBox.Checked = false;
			} // if
		} // exFPoligonalCheckBox_CheckedChanged

		///<summary>
		///Evento de selección del radiobutton del filtro extent.
		///<summary>
		private void exFExtentCheckBox_CheckedChanged(object sender, EventArgs e) {
			// Unchecking polygon from here raises its handler, which does nothing because its box
			// is now unchecked, so the two handlers don't loop.
			if (this.exFExtentCheckBox.Checked){
				this.exFPoligonalCheckBox.Checked = false;
			} // if
		} // exFExtentCheckBox_CheckedChanged
		
		///<summary>
		///Eventos de cambio de etiquetas si varios campos de texto están vacíos para el filtro extent.
		///<summary>
		private void exFxminTextBox_Leave(object sender, EventArgs e) {
			// Placeholder pattern: a blank box (whitespace counts as blank) gets a resource text
			// under the control's name. The validators treat that text as "no value entered", so
			// the placeholder and the resource key must stay in step.
			if (this.exFxminTextBox.Text.Trim().Length == 0 ) {
				this.exFxminTextBox.Text = Resources.ResourceManager.GetString("exFxminTextBox", Thread.CurrentThread.CurrentCulture);
			} // if
		} // exFxminTextBox_Leave

		/// <summary>
		/// Clicking clears the box only when it still holds the placeholder, so a value the user
		/// typed is kept.
		/// </summary>
		private void exFxminTextBox_Click(object sender, EventArgs e) {
			if (this.exFxminTextBox.Text.Trim() == Resources.ResourceManager.GetString("exFxminTextBox", Thread.CurrentThread.CurrentCulture)) {
				this.exFxminTextBox.Text = "";
			} // if
		} // exFxminTextBox_Click

		/// <summary>
		/// Same placeholder handling as the xmin box, using the ymin resource text.
		/// </summary>
		private void exFyminTextBox_Leave(object sender, EventArgs e) {
			if (this.exFyminTextBox.Text.Trim().Length == 0 ) {
				this.exFyminTextBox.Text = Resources.ResourceManager.GetString("exFyminTextBox", Thread.CurrentThread.CurrentCulture);
			} // if
		} // exFyminTextBox_Leave

		private void exFyminTextBox_Click(object sender, EventArgs e) {
			if (this.exFyminTextBox.Text.Trim() == Resources.ResourceManager.GetString("exFyminTextBox", Thread.CurrentThread.CurrentCulture)) {
				this.exFyminTextBox.Text = "";
			} // if
		} // exFyminTextBox_Click

		/// <summary>
		/// Same placeholder handling for xmax; isValidFilterExtent rejects the extent while any of
		/// the four boxes holds its placeholder.
		/// </summary>
		private void exFxmaxTextBox_Leave(object sender, EventArgs e) {
			if (this.exFxmaxTextBox.Text.Trim().Length == 0 ) {
				this.exFxmaxTextBox.Text = Resources.ResourceManager.GetString("exFxmaxTextBox", Thread.CurrentThread.CurrentCulture);
			} // if
		} // exFxmaxTextBox_Leave

		private void exFxmaxTextBox_Click(object sender, EventArgs e) {
			if (this.exFxmaxTextBox.Text.Trim() == Resources.ResourceManager.GetString("exFxmaxTextBox", Thread.CurrentThread.CurrentCulture)) {
				this.exFxmaxTextBox.Text = "";
			} // if
		} // exFxmaxTextBox_Click

		/// <summary>
		/// Same placeholder handling for ymax.
		/// </summary>
		private void exFymaxTextBox_Leave(object sender, EventArgs e) {
			if (this.exFymaxTextBox.Text.Trim().Length == 0 ) {
				this.exFymaxTextBox.Text = Resources.ResourceManager.GetString("exFymaxTextBox", Thread.CurrentThread.CurrentCulture);
			} // if
		} // exFymaxTextBox_Leave

		private void exFymaxTextBox_Click(object sender, EventArgs e) {
			if (this.exFymaxTextBox.Text.Trim() == Resources.ResourceManager.GetString("exFymaxTextBox", Thread.CurrentThread.CurrentCulture)) {
				this.exFymaxTextBox.Text = "";
			} // if
		} // exFymaxTextBox_Click

		///<summary>
		///Eventos de cambio de etiquetas si varios campos de texto están vacíos para el filtro alfanumérico.
		///<summary>
		private void exFExpedienteTextBox_Leave(object sender, EventArgs e) {
			// The expedient box uses the same placeholder scheme; createFilter skips the expedient
			// condition while the box holds this text.
			if (this.exFExpedienteTextBox.Text.Trim().Length == 0 ) {
				this.exFExpedienteTextBox.Text = Resources.ResourceManager.GetString("exFExpedienteTextBox", Thread.CurrentThread.CurrentCulture);
			} // if
		} // exFExpedienteTextBox_Leave

		private void exFExpedienteTextBox_Click(object sender, EventArgs e) {
			if (this.exFExpedienteTextBox.Text.Trim() == Resources.ResourceManager.GetString("exFExpedienteTextBox", Thread.CurrentThread.CurrentCulture)) {
				this.exFExpedienteTextBox.Text = "";
			} // if
		} // exFExpedienteTextBox_Click

		/// <summary>
		/// The year box follows the same scheme; createFilter skips the year condition while the
		/// placeholder is present.
		/// </summary>
		private void exFAnyoTextBox_Leave(object sender, EventArgs e) {
			if (this.exFAnyoTextBox.Text.Trim().Length == 0 ) {
				this.exFAnyoTextBox.Text = Resources.ResourceManager.GetString("exFAnyoTextBox", Thread.CurrentThread.CurrentCulture);
			} // if
		} // exFAnyoTextBox_Leave

		private void exFAnyoTextBox_Click(object sender, EventArgs e) {
			if (this.exFAnyoTextBox.Text.Trim() == Resources.ResourceManager.GetString("exFAnyoTextBox", Thread.CurrentThread.CurrentCulture)) {
				this.exFAnyoTextBox.Text = "";
			} // if
		} // exFAnyoTextBox_Click

		///<summary>
		///Evento de cambio de tabla que rellena el resto de campos.
		///<summary>
		private void exFTableComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			// Text is empty when no table is selected, including after the list is cleared; in
			// that case both dependent combos are emptied.
			String selectedTable = this.exFTableComboBox.Text; 
			if (selectedTable.Length > 0){
				ExportGml expGml = new ExportGml(confApplication, xsdInfo);
				// The field entries have the form "name (type)": createFilter takes the column
				// name before the first space and the data type between the first parentheses, so
				// "nombre (character varying)" gives nombre and character varying.
				ArrayList expColumnsTable = expGml.GetFieldsPoligonalTables(selectedTable);
				this.exFFieldComboBox.Items.Clear();
				this.exFRegisterComboBox.Items.Clear();
				for (int i = 0; i < expColumnsTable.Count; i++){
					this.exFFieldComboBox.Items.Add(expColumnsTable[i]);
				} // for
				if (expColumnsTable.Count > 0){
				  	// Selecting the first field raises exFFieldComboBox_SelectedIndexChanged,
				  	// which fills the value combo for that field.
				  	this.exFFieldComboBox.SelectedIndex = 0;
				} else {
					// A table with no listed fields leaves the field and value combos empty, so
					// isValidFilterPoligonal later rejects the polygon filter.
					MessageBox.Show(Resources.ResourceManager.GetString("noElement", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
				} // if
			} else {
				this.exFFieldComboBox.Items.Clear();
				this.exFRegisterComboBox.Items.Clear();
			} // if
		} // exFTableComboBox_SelectedIndexChanged

		private void exFFieldComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			String selectedTable = this.exFTableComboBox.Text; 
			String selectedColumn = this.exFFieldComboBox.Text;
			if (selectedTable.Length > 0 && selectedColumn.Length > 0){
				ExportGml expGml = new ExportGml(confApplication, xsdInfo);
				// Only the column name, the text before the first space, is sent to the query; the
				// type part in parentheses is dropped.
				ArrayList expValueTables = expGml.GetValuesPoligonalTables(selectedTable, selectedColumn.Split(' ')[0]);
				this.exFRegisterComboBox.Items.Clear();
				for (int i = 0; i < expValueTables.Count; i++){
					this.exFRegisterComboBox.Items.Add(expValueTables[i]);
				} // for
				if (expValueTables.Count > 0){
				  	// The first value is preselected so the polygon filter is valid without a
				  	// further click; an empty result leaves the value combo blank.
				  	this.exFRegisterComboBox.SelectedIndex = 0;
				} // if
			} else {
				this.exFRegisterComboBox.Items.Clear();
			} // if
		} // exFFieldComboBox_SelectedIndexChanged

		///<summary>
		///Evento del botón <code>Exportar</code>
		///<summary>
		private void exportarButton_Click(object sender, EventArgs e) {
			// The validators run in the fixed order polygon, alphanumeric, extent, and the valid
			// flag stops the chain at the first failure, so at most one warning is shown.
			Boolean valid = true;
			if (valid && this.exFPoligonalCheckBox.Checked){
				valid = isValidFilterPoligonal();
			} // if
			if (valid && this.exFAlfanumericoCheckBox.Checked){
				valid = isValidFilterAlphanumeric();
			} // if
			if (valid && this.exFExtentCheckBox.Checked){
				valid = isValidFilterExtent();
			} // if
			
			if (valid){
				// Only checked entities, the second-level nodes, count; an empty selection shows
				// exError1 and skips the metadata dialog.
				ArrayList selectedTables = listSelectedTables(this.exTreeView.Nodes);
				if (selectedTables.Count > 0){
					ExportGml expGml = new ExportGml(confApplication, xsdInfo);
					
					MetadataDialog metaDialog = new MetadataDialog();
					metaDialog.ShowDialog();
					
					// Metadata is copied only when the dialog is accepted; cancelling skips the
					// save dialog and the export.
					if (metaDialog.Accepted){
						expGml.Exportador.Metadatos.Descripcion = metaDialog.Description;
						expGml.Exportador.Metadatos.Expediente = metaDialog.Expedient;
						expGml.Exportador.Metadatos.Titulo = metaDialog.Title;
						expGml.Exportador.Metadatos.Proveedor = metaDialog.Provider;
						expGml.Exportador.Metadatos.Fecha = metaDialog.Date;
				
						DialogResult saveRes = this.saveGmlDialog.ShowDialog();
						if (saveRes == DialogResult.OK){
							// The filter is built only after a target file is chosen, because
							// createFilter may already write a temporary polygon through
							// PrepareFilter.
							String filter = createFilter();
							// Registering before ExportTables lets ExportedData move the progress
							// bar during the export.
							expGml.Register(this);
							expGml.ExportTables(selectedTables, filter, this.saveGmlDialog.FileName, this.exAdjuntosCheckBox.Checked);
						} // if
					} // if
					// Disposed on both the accepted and cancelled paths, once the export has
					// returned.
					metaDialog.Dispose();
				} else {
					MessageBox.Show(Resources.ResourceManager.GetString("exError1", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
				} // if
			} // if
		} // exportarButton_Click

		///<summary>
		///Método auxiliar para validar el filtro poligonal.
		///<summary>
		private Boolean isValidFilterPoligonal(){
			Boolean valid = true;
			// The value combo is a drop-down list, so its text is empty exactly when no value is
			// selected; that blocks the export.
			if (this.exFRegisterComboBox.Text.Length == 0){
				valid = false;
				MessageBox.Show(Resources.ResourceManager.GetString("exError2", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
			} // if
			return valid;
		} // isValidFilterPoligonal

		///<summary>
		///Método auxiliar para validar el filtro alfanumerico.
		///<summary>
		private Boolean isValidFilterAlphanumeric(){
			Boolean valid = true;
			// At least one of expedient or year must differ from its placeholder. Any
			// non-placeholder expedient text is accepted, while a year must parse as an invariant
			// Int32, so "abc" fails and "123" passes.
			if ((this.exFExpedienteTextBox.Text == Resources.ResourceManager.GetString("exFExpedienteTextBox", Thread.CurrentThread.CurrentCulture)) &&
				(this.exFAnyoTextBox.Text == Resources.ResourceManager.GetString("exFAnyoTextBox", Thread.CurrentThread.CurrentCulture))){
				valid = false;
				MessageBox.Show(Resources.ResourceManager.GetString("exError3", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
			} else if (this.exFAnyoTextBox.Text != Resources.ResourceManager.GetString("exFAnyoTextBox", Thread.CurrentThread.CurrentCulture)){
				int anyo;
				if (! Int32.TryParse(this.exFAnyoTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out anyo)){
					valid = false;
					MessageBox.Show(Resources.ResourceManager.GetString("exError3", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
				} // if
			} // if
			return valid;
		} // isValidFilterAlphanumeric

		///<summary>
		///Método auxiliar para validar el filtro extent.
		///<summary>
		private Boolean isValidFilterExtent(){
			Boolean valid = true;
			// All four corners must be filled; any placeholder left rejects the extent before
			// parsing is tried.
			if ((this.exFxminTextBox.Text == Resources.ResourceManager.GetString("exFxminTextBox", Thread.CurrentThread.CurrentCulture)) ||
				(this.exFyminTextBox.Text == Resources.ResourceManager.GetString("exFyminTextBox", Thread.CurrentThread.CurrentCulture)) ||
				(this.exFxmaxTextBox.Text == Resources.ResourceManager.GetString("exFxmaxTextBox", Thread.CurrentThread.CurrentCulture)) ||
				(this.exFymaxTextBox.Text == Resources.ResourceManager.GetString("exFymaxTextBox", Thread.CurrentThread.CurrentCulture))){
				valid = false;
				MessageBox.Show(Resources.ResourceManager.GetString("exError4", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
			} else {
				// The same parsing as createFilter is run here and the results discarded, so
				// malformed numbers are caught before createFilter builds the polygon.
				try {
					toSqlNumber(this.exFxminTextBox.Text);
					toSqlNumber(this.exFyminTextBox.Text);
					toSqlNumber(this.exFxmaxTextBox.Text);
					toSqlNumber(this.exFymaxTextBox.Text);
				} catch (FormatException){
					valid = false;
					MessageBox.Show(Resources.ResourceManager.GetString("exError4", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
				} catch (OverflowException){
					valid = false;
					MessageBox.Show(Resources.ResourceManager.GetString("exError4", Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
				} // try
			} // if
			return valid;
		} // isValidFilterExtent

		///<summary>
		///Método auxiliar para convertir una coordenada introducida en un número para la consulta SQL.
		///<summary>
		private static String toSqlNumber(String text){
			// Commas become dots, the text is parsed with the invariant culture and written back
			// in round-trip "R" form. For example "-2,5" gives "-2.5", while "1.000,5" turns into
			// "1.000.5" and throws FormatException.
			return Double.Parse(text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
		} // toSqlNumber
		
		///<summary>
		///Método auxiliar para recuperar las entidades seleccionadas.
		///<summary>
		private static ArrayList listSelectedTables(TreeNodeCollection tree){
			// Parent check states are ignored; only checked entity nodes add their Codigo, in tree
			// order, so a category with unchecked children contributes nothing.
			ArrayList selectedTable = new ArrayList();
			foreach (TreeNode node in tree){
				foreach (TreeNode childNode in node.Nodes){
					if (childNode.Checked){
						selectedTable.Add(((Entidad)childNode.Tag).Codigo);
					} // if
				} // for
			} // for
			return selectedTable;
		} // listSelectedTables

		///<summary>
		///Evento de validación de espacios de texto, solo acepta números.
		///<summary>
		private void exFAnyoTextBox_KeyPress(object sender, KeyPressEventArgs e){
			// Digits only; createFilter and the validator parse the year as an integer.
			e.KeyChar = limitTextInput(e.KeyChar, "0123456789");
		} // exFAnyoTextBox_KeyPress
		
		///<summary>
		///Evento de validación de espacios de texto, solo acepta números y .
		///<summary>
		private void exFxminTextBox_KeyPress(object sender, KeyPressEventArgs e){
			// Coordinates allow a minus sign and both decimal separators, because toSqlNumber
			// turns commas into dots before parsing.
			e.KeyChar = limitTextInput(e.KeyChar, "-.,0123456789");
		} // exFxminTextBox_KeyPress

		/// <summary>
		/// Same character set as the xmin box.
		/// </summary>
		private void exFyminTextBox_KeyPress(object sender, KeyPressEventArgs e){
			e.KeyChar = limitTextInput(e.KeyChar, "-.,0123456789");
		} // exFyminTextBox_KeyPress

		/// <summary>
		/// Same character set as the xmin box.
		/// </summary>
		private void exFxmaxTextBox_KeyPress(object sender, KeyPressEventArgs e){
			e.KeyChar = limitTextInput(e.KeyChar, "-.,0123456789");
		} // exFxmaxTextBox_KeyPress

		/// <summary>
		/// Same character set as the xmin box.
		/// </summary>
		private void exFymaxTextBox_KeyPress(object sender, KeyPressEventArgs e){
			e.KeyChar = limitTextInput(e.KeyChar, "-.,0123456789");
		} // exFymaxTextBox_KeyPress

		///<summary>
		///Método auxiliar para comprobar los datos introducidos en un campo de texto.
		///<summary>
		private static Char limitTextInput(char KeyChar, String valores){
			// Keeps the key if it appears in the allowed set or is Backspace (code 8), so deleting
			// still works; any other character, control characters included, is replaced by
			// character 0 and dropped. The single | evaluates both tests.
			if ( (valores.Contains(Convert.ToString(KeyChar, CultureInfo.CurrentCulture)) ) |
				Convert.ToInt32(KeyChar, CultureInfo.CurrentCulture) == (int)Keys.Back )
				return KeyChar;
			else 
				return Convert.ToChar(0);
		} // limitTextInput

		///<summary>
		///Método auxiliar para generar el filtro.
		///<summary>
		private String createFilter(){
			// The result is either an empty string or a condition prefixed with " Where ".
			// isPoligonal is reused below as a "condition already present" flag that decides
			// whether to insert " And ".
			String filter = "";
			String tmpPoligonal = "referencias";
			// The current tick count identifies the row that PrepareFilter stores in the temporary
			// table, and the later subquery selects the geometry by this id.
			String idPoligonal = DateTime.Now.Ticks.ToString(CultureInfo.CurrentCulture);
			ExportGml expGml = new ExportGml(confApplication, xsdInfo);
			Boolean isPoligonal = false;
			if (this.exFPoligonalCheckBox.Checked){
				// Polygon filter: the union of the geometries of all rows in the chosen table
				// whose chosen field equals the chosen value becomes the filter shape.
				String filterPoligonal = "Select " + idPoligonal + ", st_union(\"GEOMETRY\")";
				filterPoligonal = filterPoligonal + " From \"" + this.exFTableComboBox.SelectedItem + "\"";
				filterPoligonal = filterPoligonal + " Where \"" + this.exFFieldComboBox.SelectedItem.ToString().Split(' ')[0] + "\" = ";
				// The type comes from the text between the first parentheses in the field entry.
				// Text and date types get a quote, while numeric, boolean and unknown types get
				// none.
				String separator =  getSeparator(this.exFFieldComboBox.SelectedItem.ToString().Split('(')[1].Split(')')[0]);
				// An empty separator means an unquoted number, so a decimal comma becomes a dot
				// ("2,5" becomes 2.5). A quoted value has each single quote doubled instead, so
				// a'b becomes 'a''b'.
				if (String.IsNullOrEmpty(separator)){
					filterPoligonal = filterPoligonal + separator + this.exFRegisterComboBox.SelectedItem.ToString().Replace(",",".") + separator;
				} else {
					filterPoligonal = filterPoligonal + separator + this.exFRegisterComboBox.SelectedItem.ToString().Replace("'", "''") + separator;
				} // if
				try {
					expGml.PrepareFilter(tmpPoligonal, filterPoligonal);
				} catch (ExcepcionGml ex){
					Logger.Instance.Write(ex.Message);
					// The exception message is used as a resource key for the warning. The flag
					// below is still set, so the filter references the temporary polygon even
					// after a failure.
					MessageBox.Show(Resources.ResourceManager.GetString(ex.Message, Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, 
						MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
				}
				isPoligonal = true;
			} else if (this.exFExtentCheckBox.Checked){
				String xmin = toSqlNumber(this.exFxminTextBox.Text);
				String ymin = toSqlNumber(this.exFyminTextBox.Text);
				String xmax = toSqlNumber(this.exFxmaxTextBox.Text);
				String ymax = toSqlNumber(this.exFymaxTextBox.Text);
				// The extent becomes a closed five-point ring. With xmin 0, ymin 0, xmax 10 and
				// ymax 5 it reads POLYGON((0 0,0 5,10 5,10 0,0 0)), built in the configured EPSG
				// and transformed with st_transform to SRID 4230.
				String filterExtent = "Select " + idPoligonal + ", st_transform(st_geometryfromtext('POLYGON((";
				filterExtent = filterExtent + xmin + " " + ymin;
				filterExtent = filterExtent + ",";
				filterExtent = filterExtent + xmin + " " + ymax;
				filterExtent = filterExtent + ",";
				filterExtent = filterExtent + xmax + " " + ymax;
				filterExtent = filterExtent + ",";
				filterExtent = filterExtent + xmax + " " + ymin;
				filterExtent = filterExtent + ",";
				filterExtent = filterExtent + xmin + " " + ymin;
				filterExtent = filterExtent + "))', " + confApplication.Epsg + "), " + "4230" + ")";
				try {
					expGml.PrepareFilter(tmpPoligonal, filterExtent);
				} catch (ExcepcionGml ex){
					Logger.Instance.Write(ex.Message);
					MessageBox.Show(Resources.ResourceManager.GetString(ex.Message, Thread.CurrentThread.CurrentCulture), Resources.ResourceManager.GetString("warn", Thread.CurrentThread.CurrentCulture), MessageBoxButtons.OK, 
						MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, 0);
				}
				isPoligonal = true;
			} // if
			
			if (isPoligonal){
				// Subquery selecting the geometry just stored under this call's id in the
				// temporary table.
				String poly = "(Select \"GEOMETRY\" From " + tmpPoligonal + " Where id = " + idPoligonal + ")";
				// Index 0 keeps features that the filter polygon covers entirely; index 1 also
				// keeps those that merely intersect it. Any other index leaves the spatial part
				// empty.
				switch (this.exTypeFilterComboBox.SelectedIndex){
					case 0:
						filter = "st_covers(" + poly + ", \"GEOMETRY\")";
						break;
					case 1:
						filter = "st_intersects(\"GEOMETRY\", " + poly + ")";
						break;
				} // switch
			} // if

			if (this.exFAlfanumericoCheckBox.Checked){
				// Each alphanumeric part is added only when its box differs from the placeholder.
				// The expedient has its single quotes doubled before being placed inside the
				// literal.
				if (this.exFExpedienteTextBox.Text != Resources.ResourceManager.GetString("exFExpedienteTextBox", Thread.CurrentThread.CurrentCulture)){
					if (isPoligonal){
						filter = filter + " And ";
					} // if
					String expediente = this.exFExpedienteTextBox.Text.Replace("'", "''");
					// Indices follow expedientesOpciones: 0 prefix LIKE, 1 substring LIKE, 2
					// equality, 3 suffix LIKE; any other index falls back to equality.
					switch (this.exFExpedienteComboBox.SelectedIndex){
						case 0:
							filter = filter + "cod_exp LIKE '" +  expediente + "%'";
							break;
						case 1:
							filter = filter + "cod_exp LIKE '%" +  expediente + "%'";
							break;
						case 2:
							filter = filter + "cod_exp = '" +  expediente + "'";
							break;
						case 3:
							filter = filter + "cod_exp LIKE '%" +  expediente + "'";
							break;
						default:
							filter = filter + "cod_exp = '" +  expediente + "'";
							break;
					} // switch
					isPoligonal = true;
				} // if

				if (this.exFAnyoTextBox.Text != Resources.ResourceManager.GetString("exFAnyoTextBox", Thread.CurrentThread.CurrentCulture)){
					if (isPoligonal){
						filter = filter + " And ";
					} // if
					// Parsing and reformatting normalises the year, so "007" is written as 7. The
					// validator has already checked that it parses.
					String anyo = Int32.Parse(this.exFAnyoTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
					// Indices follow anyoOpciones; index 5 and anything above it use the default
					// branch, which also keeps rows whose year is null.
					switch (this.exFAnyoComboBox.SelectedIndex){
						case 0:
							filter = filter + "anno < " +  anyo;
							break;
						case 1:
							filter = filter + "anno <= " +  anyo;
							break;
						case 2:
							filter = filter + "anno = " +  anyo;
							break;
						case 3:
							filter = filter + "anno >= " +  anyo;
							break;
						case 4:
							filter = filter + "anno > " +  anyo;
							break;
						default:
							filter = filter + "( anno <> " +  anyo + " OR anno is null)";
							break;
					} // switch
					isPoligonal = true;
				} // if
			} // if
			
			// Index 0 is "All". Other entries carry the municipality id in parentheses, so an item
			// such as "Town (12)" adds id_municipio = 12.
			if (this.exMunicipiosComboBox.SelectedIndex > 0){
				if (isPoligonal){
					filter = filter + " And ";
				} // if
				filter = filter + " id_municipio = " + this.exMunicipiosComboBox.SelectedItem.ToString().Split('(')[1].Split(')')[0];
				isPoligonal = true;
			} // if
			
			// Example with extent, "contained" mode and expedient prefix AB: " Where
			// st_covers((Select "GEOMETRY" From referencias Where id = <ticks>), "GEOMETRY") And
			// cod_exp LIKE 'AB%'".
			if (isPoligonal){
				filter = " Where " + filter;
			} // if
			return filter;
		} // createFilter

		///<summary>
		///Método auxiliar para generar el separador en una consulta SQL.
		///<summary>
		private static String getSeparator(String dataType){
			// Maps a database type name to the literal delimiter used in createFilter: a single
			// quote for date, time and text types, and nothing for numeric and boolean types.
			// Unlisted types also get no quote, so createFilter treats their values as numbers.
			String separator = "";
			switch (dataType){
				case "time without time zone":
				case "timestamp without time zone":
				case "date":
					separator = "'";
					break;
				case "character varying":
				case "text":
				case "character":
					separator = "'";
					break;
				case "smallint":
				case "double precision":
				case "real":
				case "numeric":
				case "bigint":
				case "integer":
					separator = "";
					break;
				case "boolean":
					separator = "";
					break;
			} // switch
			return separator;
		} // getSeparator
   //------------------------------------------------------ Fin pestaña exportación
	} // MainDialog
} // SeltaRa.Presentacion
