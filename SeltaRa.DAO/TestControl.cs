/*
 * Checks whether the stored settings reach a PostgreSQL server by opening and immediately closing
 * one connection, and reports the outcome as a boolean.
 */
using Npgsql;
using System.Collections.Generic; //List
using System.Data; //Diferentes DataSets
using SeltaRa.Negocio;

namespace SeltaRa.DAO
{  
    public class TestControl : BbddControl
    {
      public TestControl(string server, string port, string bbdd, string user, string password) : base(server, port,bbdd, user, password)
        {
        }


      public bool TestParams()
        {
            bool valido = false;
            NpgsqlConnection conexion = Connection;
            // A null connection means the settings could not form a connection, so the result
            // stays false without contacting the server.
            if (conexion != null)
            {
                    try
                    {
                        conexion.Open();
                        conexion.Close();
                        valido = true;
                    }
                    catch (Npgsql.NpgsqlException)
                    {
                        valido = false;
                    }

            }
            return valido;
        }
        
    }
}
