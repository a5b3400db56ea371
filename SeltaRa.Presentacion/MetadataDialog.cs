/*
 * Asks for five metadata texts in a fixed dialog built in code, one label and text box per row. A
 * caller shows it modally, checks Accepted, then reads Title, Description, Expedient, Provider and
 * Date, each mapped by index to one text box. Only Aceptar sets Accepted, while Cancelar, Escape
 * or closing the window leave it false.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using SeltaRa.Presentacion.Properties;

namespace SeltaRa.Presentacion {
	///<summary>
	///Diálogo que pide los metadatos del GML antes de exportarlo.
	///</summary>
	public class MetadataDialog : Form {
		/// <summary>
		/// Indexes 0 to 4 must match both the order of the label keys in the constructor and the
		/// properties at the end of the class.
		/// </summary>
		private TextBox[] campos = new TextBox[5];

		///<summary>
		///Método que inicia el diálogo.
		///</summary>
		public MetadataDialog() {
			String[] etiquetas = { "logTitulo", "logDescripcion", "logExpediente", "logProveedor", "logFecha" };
			for (int i = 0; i < campos.Length; i++) {
				Label etiqueta = new Label();
				etiqueta.Text = Resources.ResourceManager.GetString(etiquetas[i], Thread.CurrentThread.CurrentCulture) + ":";
				// Rows are 30 pixels apart and each label sits 3 pixels lower than its box, so the
				// last row (i = 4) puts its box at y = 135, above the buttons at y = 170.
				etiqueta.SetBounds(15, 18 + i * 30, 100, 20);
				campos[i] = new TextBox();
				campos[i].SetBounds(120, 15 + i * 30, 280, 20);
				this.Controls.Add(etiqueta);
				this.Controls.Add(campos[i]);
			} // for
			Button aceptarButton = new Button();
			aceptarButton.Text = Resources.ResourceManager.GetString("aceptar", Thread.CurrentThread.CurrentCulture);
			aceptarButton.SetBounds(220, 170, 85, 28);
			// Aceptar uses a handler instead of a DialogResult on the button, so Accepted is set
			// before the form closes.
			aceptarButton.Click += new EventHandler(this.aceptarButton_Click);
			Button cancelarButton = new Button();
			cancelarButton.Text = Resources.ResourceManager.GetString("cancelar", Thread.CurrentThread.CurrentCulture);
			cancelarButton.DialogResult = DialogResult.Cancel;
			cancelarButton.SetBounds(315, 170, 85, 28);
			this.Text = Resources.ResourceManager.GetString("metadataTitle", Thread.CurrentThread.CurrentCulture);
			this.ClientSize = new Size(420, 215);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.AcceptButton = aceptarButton;
			this.CancelButton = cancelarButton;
			this.Controls.Add(aceptarButton);
			this.Controls.Add(cancelarButton);
		} // MetadataDialog

		///<summary>
		///Evento del botón <code>Aceptar</code>
		///</summary>
		private void aceptarButton_Click(object sender, EventArgs e) {
			Accepted = true;
			this.DialogResult = DialogResult.OK;
		} // aceptarButton_Click

		///<summary>
		///Cierto solo si se pulsó <code>Aceptar</code>.
		///</summary>
		public bool Accepted { get; private set; }

		public String Title { get { return campos[0].Text; } }

		public String Description { get { return campos[1].Text; } }

		public String Expedient { get { return campos[2].Text; } }

		public String Provider { get { return campos[3].Text; } }

		public String Date { get { return campos[4].Text; } }
	} // MetadataDialog
} // SeltaRa.Presentacion
