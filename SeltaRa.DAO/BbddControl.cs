/*
 * Holds PostgreSQL server, port, database, user and password given at construction and turns them
 * into an unopened Npgsql connection each time Connection is read, keeping the latest one in a
 * field. Callers open and close that connection themselves, and Dispose releases only the stored
 * one.
 */
using Npgsql;
using System;
using System.Collections.Generic; //List
using System.Data; // DataSet , DataTable, etc.
using System.Data.Common;

namespace SeltaRa.DAO
{ 

    public class BbddControl : IDisposable
    {
        /// <summary>
        /// Holds whichever connection the getter created last; it is null until Connection is first
        /// read, and it is what Dispose releases.
        /// </summary>
        private NpgsqlConnection connection;

        #region Atributos

        private string server = "";
        private string port = "";
        private string bbdd = "";
        private string user = "";
        private string password = "";
        #endregion

        #region Constructores
        public BbddControl(string server,string port,string bbdd, string user,string password)
        {
            this.server = server;
            this.port= port;
            this.bbdd = bbdd;
            this.user = user;
            this.password = password;
        }
        #endregion

        #region Propietades

        /// <summary>
        /// Creación de la cadena de conexión
        /// Creación de la conexión propiamente dicha
        /// </summary>
        public NpgsqlConnection Connection
        {
            // Each read builds a fresh connection string and a new connection, replacing the
            // stored one without opening it; an NpgsqlException or ArgumentException while
            // building makes the result null instead of throwing.
            get
            {
                try
                {
                    DbConnectionStringBuilder cadena = new DbConnectionStringBuilder();
                    cadena["Server"] = server;
                    cadena["Port"] = port;
                    cadena["User Id"] = user;
                    cadena["Password"] = password;
                    cadena["Database"] = bbdd;
                    connection = new NpgsqlConnection(cadena.ConnectionString);
                }
                catch (Npgsql.NpgsqlException)
                {
                    connection = null;
                }
                catch (ArgumentException)
                {
                    connection = null;
                }
                return connection;
            }
        }
        #endregion

        #region Desctructores
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Cleanup happens only when called with true, so a call with false releases nothing.
            if (disposing)
            {
                if (connection != null)
                {
                    connection.Dispose();
                }

            }
        }
        #endregion
    }
}
