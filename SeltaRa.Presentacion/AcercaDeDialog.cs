/*
 * Builds an About dialog entirely in code: a label with the localized title and the running
 * assembly's version, and a close button. Texts come from the presentation resources in the
 * current thread's culture, and the fixed border keeps the size constant.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using SeltaRa.Presentacion.Properties;

namespace SeltaRa.Presentacion {
	///<summary>
	///Diálogo <code>Acerca de</code>: nombre y versión del programa.
	///</summary>
	public class AcercaDeDialog : Form {
		///<summary>
		///Método que inicia el diálogo.
		///</summary>
		public AcercaDeDialog() {
			Label nombreLabel = new Label();
			// The version comes from the assembly running this code and sits on the label's second
			// line, after the localized "version" text.
			nombreLabel.Text = Resources.ResourceManager.GetString("title", Thread.CurrentThread.CurrentCulture) + Environment.NewLine + Resources.ResourceManager.GetString("version", Thread.CurrentThread.CurrentCulture) + " " + Assembly.GetExecutingAssembly().GetName().Version;
			nombreLabel.SetBounds(20, 20, 300, 40);
			Button cerrarButton = new Button();
			cerrarButton.Text = Resources.ResourceManager.GetString("cerrar", Thread.CurrentThread.CurrentCulture);
			// A DialogResult on the button closes the modally shown dialog without a click
			// handler, and as AcceptButton, Enter does the same.
			cerrarButton.DialogResult = DialogResult.OK;
			cerrarButton.SetBounds(130, 75, 80, 28);
			this.Text = Resources.ResourceManager.GetString("AcercaDeText", Thread.CurrentThread.CurrentCulture);
			this.ClientSize = new Size(340, 120);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.AcceptButton = cerrarButton;
			this.Controls.Add(nombreLabel);
			this.Controls.Add(cerrarButton);
		} // AcercaDeDialog
	} // AcercaDeDialog
} // SeltaRa.Presentacion
