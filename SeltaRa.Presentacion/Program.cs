using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace SeltaRa.Presentacion {
	///<summary>
	///Punto de entrada del programa: arranca en Castellano.
	///</summary>
	public static class Program {
		[STAThread]
		public static void Main() {
			// Only the formatting culture (numbers, dates) is set here; resource lookup follows
			// CurrentUICulture, which stays unchanged.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
			Application.EnableVisualStyles();
			Application.Run(new MainDialog());
		} // Main
	} // Program
} // SeltaRa.Presentacion
