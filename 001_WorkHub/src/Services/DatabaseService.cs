/*
 * Wraps a single SqlConnection per instance, created and opened lazily by GetConnection and shared
 * by every query helper. The connection string comes from App.ConnectionString or the constructor
 * argument. Dispose closes and disposes the connection. Exists, GetInt and GetString map a null or
 * DBNull scalar to false, 0 or an empty string. CreateParameter turns a null value into
 * DBNull.Value.
 */
using System.Data;
using System.Data.SqlClient;

namespace Work_Hub.Services
{
    public class DatabaseService : IDisposable
    {
        private readonly string _connectionString;
        private SqlConnection? _connection;

        public DatabaseService()
        {
            _connectionString = App.ConnectionString;
        }

        public DatabaseService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// A connection closed by CloseConnection is reopened here on the next helper call, reusing
        /// the same object.
        /// </summary>
        public SqlConnection GetConnection()
        {
            if (_connection == null)
                _connection = new SqlConnection(_connectionString);
            if (_connection.State != ConnectionState.Open)
                _connection.Open();
            return _connection;
        }

        public void CloseConnection()
        {
            if (_connection != null && _connection.State == ConnectionState.Open)
                _connection.Close();
        }

        public int ExecuteNonQuery(string sql)
        {
            using var cmd = new SqlCommand(sql, GetConnection());
            return cmd.ExecuteNonQuery();
        }

        public int ExecuteNonQuery(string sql, params SqlParameter[] parameters)
        {
            using var cmd = new SqlCommand(sql, GetConnection());
            // A SqlParameter can belong to only one command's collection, so passing the same
            // parameter objects to a second call throws.
            cmd.Parameters.AddRange(parameters);
            return cmd.ExecuteNonQuery();
        }

        public object? ExecuteScalar(string sql)
        {
            using var cmd = new SqlCommand(sql, GetConnection());
            return cmd.ExecuteScalar();
        }

        public object? ExecuteScalar(string sql, params SqlParameter[] parameters)
        {
            using var cmd = new SqlCommand(sql, GetConnection());
            cmd.Parameters.AddRange(parameters);
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// The command is not disposed here, and the caller owns the returned reader. All commands
        /// share one connection, so the reader should be disposed before running another command on
        /// this instance, unless the connection string enables multiple active result sets.
        /// </summary>
        public SqlDataReader? ExecuteReader(string sql)
        {
            var cmd = new SqlCommand(sql, GetConnection());
            return cmd.ExecuteReader();
        }

        public SqlDataReader? ExecuteReader(string sql, params SqlParameter[] parameters)
        {
            var cmd = new SqlCommand(sql, GetConnection());
            cmd.Parameters.AddRange(parameters);
            return cmd.ExecuteReader();
        }

        public DataTable ExecuteDataTable(string sql)
        {
            // The connection is already open, so Fill leaves it open afterwards.
            using var da = new SqlDataAdapter(sql, GetConnection());
            var dt = new DataTable();
            da.Fill(dt);
            return dt;
        }

        public DataTable ExecuteDataTable(string sql, params SqlParameter[] parameters)
        {
            using var cmd = new SqlCommand(sql, GetConnection());
            cmd.Parameters.AddRange(parameters);
            using var da = new SqlDataAdapter(cmd);
            var dt = new DataTable();
            da.Fill(dt);
            return dt;
        }

        public DataSet ExecuteDataSet(string sql)
        {
            using var da = new SqlDataAdapter(sql, GetConnection());
            var ds = new DataSet();
            da.Fill(ds);
            return ds;
        }

        /// <summary>
        /// True when the first column of the first row is non-null. A query with no rows returns
        /// false, but "SELECT COUNT(*)" returns 0, which is non-null, so the result is true.
        /// </summary>
        public bool Exists(string sql)
        {
            var result = ExecuteScalar(sql);
            return result != null && result != DBNull.Value;
        }

        public int GetInt(string sql)
        {
            var result = ExecuteScalar(sql);
            if (result == null || result == DBNull.Value) return 0;
            // Convert.ToInt32 throws on non-numeric text or values outside the int range, such as
            // a bigint above 2147483647.
            return Convert.ToInt32(result);
        }

        public string GetString(string sql)
        {
            var result = ExecuteScalar(sql);
            if (result == null || result == DBNull.Value) return "";
            return result.ToString() ?? "";
        }

        public static SqlParameter CreateParameter(string name, object? value)
        {
            // The SQL type is inferred from the value; use the typed overload when inference is
            // unsuitable for a null.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        public static SqlParameter CreateParameter(string name, SqlDbType type, object? value)
        {
            return new SqlParameter(name, type) { Value = value ?? DBNull.Value };
        }

        /// <summary>
        /// Closing before disposing leaves the connection in a closed state even if Dispose is
        /// called twice.
        /// </summary>
        public void Dispose()
        {
            CloseConnection();
            _connection?.Dispose();
        }
    }
}
