/*
 * Serializable exception that the GML reader throws for missing required nodes and unsupported
 * geometries. Every constructor only forwards to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace SeltaRa.Negocio
{
    [Serializable]
    public class ExcepcionGml : System.Exception
    {

        public ExcepcionGml()
            : base()
        { }

        public ExcepcionGml(string mensaje)
            : base(mensaje)
        { }

        public ExcepcionGml(string mensaje, System.Exception iExcept)
            : base(mensaje, iExcept)
        { }

        protected ExcepcionGml(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
