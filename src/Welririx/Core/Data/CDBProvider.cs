using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Welririx.Core.Data
{
    /// <summary>
    /// Database platforms of the application.
    /// </summary>
    public enum PlatformVendor
    {
        SQLSERVER,
        ORACLE
    }

    /// <summary>
    /// A database provider made from a connection string: its connection (not opened), credentials and vendor.
    /// The key "Platform" names the vendor; the others are those of an SQL Server connection string.
    /// </summary>
    public class CDBProvider
    {
        private string _connectionString;
        private DbConnectionStringBuilder _settings;

        public CDBProvider(string connectionString)
        {
            _connectionString = connectionString;
            _settings = new DbConnectionStringBuilder();
            _settings.ConnectionString = connectionString;
        }

        private string Setting(string key)
        {
            object value;
            return _settings.TryGetValue(key, out value) ? Convert.ToString(value) : string.Empty;
        }

        /// <summary>
        /// The connection string without the Platform key.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return string.Join(";", Array.FindAll(_connectionString.Split(';'), part => !part.Trim().StartsWith("Platform=", StringComparison.OrdinalIgnoreCase)));
            }
        }

        public IDbConnection Connection
        {
            get { return new SqlConnection(ConnectionString); }
        }

        public string UserName { get { return Setting("User ID"); } }

        public string Password { get { return Setting("Password"); } }

        public PlatformVendor PlatformVendor
        {
            get { return Setting("Platform").Equals("ORACLE", StringComparison.OrdinalIgnoreCase) ? PlatformVendor.ORACLE : PlatformVendor.SQLSERVER; }
        }
    }

    /// <summary>
    /// Runs SQL through a provider's connection.
    /// </summary>
    public static class DataServices
    {
        /// <summary>
        /// Fills the data set with what the SQL selects.
        /// </summary>
        public static Result ExecSQL(CDBProvider provider, string sql, DbParameterCollection parameters, ref DataSet data)
        {
            try
            {
                using (SqlConnection connection = (SqlConnection)provider.Connection)
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    if (parameters != null)
                    {
                        foreach (DbParameter parameter in parameters)
                        {
                            command.Parameters.Add(new SqlParameter(parameter.ParameterName, parameter.Value));
                        }
                    }
                    new SqlDataAdapter(command).Fill(data);
                }
                return Result.Success;
            }
            catch (Exception err)
            {
                return new Result(32041L, ResultSeverity.Error, err);
            }
        }
    }
}
