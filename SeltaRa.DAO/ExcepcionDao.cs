using System;
using System.Runtime.Serialization;

namespace SeltaRa.DAO
{
    /// <summary>
    /// Excepción de la capa de acceso a la base de datos
    /// </summary>
    [Serializable]
    public class ExcepcionDao : System.Exception
    {

        public ExcepcionDao()
            : base()
        { }

        public ExcepcionDao(string mensaje)
            : base(mensaje)
        { }

        /// <summary>
        /// The provider exception is kept as InnerException.
        /// </summary>
        public ExcepcionDao(string mensaje, System.Exception iExcept)
            : base(mensaje, iExcept)
        { }

        /// <summary>
        /// Serialization constructor, required by [Serializable] so the exception can be rebuilt
        /// when it is deserialized.
        /// </summary>
        protected ExcepcionDao(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
