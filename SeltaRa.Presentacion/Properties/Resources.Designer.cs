namespace SeltaRa.Presentacion.Properties {

	///<summary>
	///Acceso a los textos e imágenes del programa (Resources.resx, Resources.eu.resx).
	///</summary>
	internal class Resources {

		private static global::System.Resources.ResourceManager resourceMan;

		///<summary>
		///Instancia del ResourceManager de los recursos.
		///</summary>
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					resourceMan = new global::System.Resources.ResourceManager("SeltaRa.Presentacion.Properties.Resources", typeof(Resources).Assembly);
				} // if
				return resourceMan;
			}
		}

		///<summary>
		///Imagen del botón <code>Salir</code>.
		///</summary>
		internal static global::System.Drawing.Bitmap Salir {
			get {
				return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Salir");
			}
		}
	} // Resources
} // SeltaRa.Presentacion.Properties
