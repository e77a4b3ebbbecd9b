/*
 * Wraps SqlClient so the rest of the app can reach SQL Server through static calls. Each database
 * call opens its own connection through CreateConnection, runs one command, batch or transaction,
 * and disposes everything before returning, so calls share no connection state. Query, reader and
 * scalar methods rewrite SQL with UserProjectScope.Apply first, while ExecuteNonQuery and the
 * string-based transaction send it unchanged. Many methods call ReadOnlyGate.Assert before
 * touching the database. Helpers such as Exists, GetMaxValue, GetCount, Delete and
 * GenerateSequentialCode build SQL text and pass it to these methods, and database errors reach
 * the caller except where a method catches them itself.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Work_Hub.Services;

namespace Work_Hub.Data
{
    /// <summary>
    /// مساعد قاعدة البيانات - لإدارة الاتصال والعمليات المشتركة
    /// </summary>
    public static class DatabaseHelper
    {
        /// <summary>
        /// Starts empty and is written by both Initialize overloads and by the ConnectionString
        /// setter.
        /// </summary>
        private static string _connectionString = "";

        public static string ConnectionString
        {
            get => _connectionString;
            set => _connectionString = value;
        }

        /// <summary>
        /// تهيئة سلسلة الاتصال
        /// </summary>
        public static void Initialize(string server, string database, string username = "", string password = "")
        {
            // A null or empty username selects Windows integrated authentication
            // (Trusted_Connection); otherwise the SQL Server login in username and password is
            // written into the string as given.
            if (string.IsNullOrEmpty(username))
            {
                _connectionString = $"Server={App.SqlInstance};Database={database};Trusted_Connection=True;";
            }
            else
            {
                _connectionString = $"Server={App.SqlInstance};Database={database};User Id={username};Password={password};";
            }
        }

        /// <summary>
        /// تهيئة باستخدام سلسلة اتصال مخصصة
        /// </summary>
        public static void Initialize(string connectionString)
        {
            // Stored verbatim with no parsing, so a malformed string only fails when a connection
            // is built from it.
            _connectionString = connectionString;
        }

        /// <summary>
        /// إنشاء اتصال جديد
        /// </summary>
        public static SqlConnection CreateConnection()
        {
            // Returns a new, unopened connection built from App.dbConns; the caller opens and
            // disposes it. SqlClient pools connections by default, so opening one per call mostly
            // reuses pooled physical connections.
            return new SqlConnection(App.dbConns);
        }

        /// <summary>
        /// اختبار الاتصال بقاعدة البيانات
        /// </summary>
        public static bool TestConnection()
        {
            // Any exception, including a malformed connection string rejected by the SqlConnection
            // constructor, gives false; the using declaration closes the connection on both paths.
            try
            {
                using var connection = CreateConnection();
                connection.Open();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// اختبار الاتصال مع إرجاع رسالة الخطأ
        /// </summary>
        public static (bool Success, string Message) TestConnectionWithMessage()
        {
            try
            {
                using var connection = CreateConnection();
                connection.Open();
                return (true, "Connection successful");
            }
            catch (Exception ex)
            {
                // Returns the provider's exception text so a settings screen can show why the
                // connection failed.
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// تنفيذ استعلام وإرجاع DataTable
        /// </summary>
        public static DataTable ExecuteQuery(string sql)
        {
            var dataTable = new DataTable();

            try
            {
                using var connection = CreateConnection();
                // UserProjectScope.Apply rewrites the SQL before the command is built, so the
                // server runs the returned text, not the caller's exact string.
                using var command = new SqlCommand(UserProjectScope.Apply(sql), connection);
                using var adapter = new SqlDataAdapter(command);
                
                // Fill leaves an already-open connection open; the using declarations close it
                // when the method exits.
                connection.Open();
                adapter.Fill(dataTable);
            }
            catch (Exception)
            {
                // The catch only rethrows, so the original exception and stack trace reach the
                // caller, and the using declarations still dispose the adapter, command and
                // connection.
                throw;
            }

            return dataTable;
        }
        /// <summary>
        /// Returns the provider's raw value, so a NULL result comes back as DBNull.Value rather
        /// than null, unlike ExecuteScalar.
        /// </summary>
        public static object ExecuteScalars(string sql)
        {
            using var connection = CreateConnection();
            using var command = new SqlCommand(UserProjectScope.Apply(sql), connection);
            connection.Open();
            return command.ExecuteScalar();
        }


        /// <summary>
        /// تنفيذ استعلام بمعاملات وإرجاع DataTable
        /// </summary>
        public static DataTable ExecuteQuery(string sql, Dictionary<string, object> parameters)
        {
            var dataTable = new DataTable();

            try
            {
                // The gate check runs before any connection is created, so an exception from it
                // opens no connection.
                ReadOnlyGate.Assert(sql);
                using var connection = CreateConnection();
                using var command = new SqlCommand(UserProjectScope.Apply(sql), connection);
                
                foreach (var param in parameters)
                {
                    // AddWithValue infers the SQL type from each value's .NET type, and a null
                    // value is sent as DBNull because SqlClient treats a null Value as a parameter
                    // that was not supplied.
                    command.Parameters.AddWithValue(param.Key, param.Value ?? DBNull.Value);
                }

                using var adapter = new SqlDataAdapter(command);
                connection.Open();
                adapter.Fill(dataTable);
            }
            catch (Exception)
            {
                throw;
            }

            return dataTable;
        }

        /// <summary>
        /// تنفيذ استعلام بمعاملات وإرجاع DataTable باستخدام SqlParameter
        /// </summary>
        public static DataTable ExecuteQuery(string sql, params SqlParameter[] parameters)
        {
            var dataTable = new DataTable();

            try
            {
                using var connection = CreateConnection();
                using var command = new SqlCommand(UserProjectScope.Apply(sql), connection);
                
                // A null or empty array runs the SQL with no parameters.
                if (parameters != null && parameters.Length > 0)
                {
                    // The SqlParameter objects now belong to this command's collection, and
                    // disposing the command does not release them, so the same instances cannot be
                    // added to a second call.
                    command.Parameters.AddRange(parameters);
                }

                using var adapter = new SqlDataAdapter(command);
                connection.Open();
                adapter.Fill(dataTable);
            }
            catch (Exception)
            {
                throw;
            }

            return dataTable;
        }

        /// <summary>
        /// تنفيذ أمر INSERT/UPDATE/DELETE وإرجاع عدد المتأثرين
        /// </summary>
        public static int ExecuteNonQuery(string sql)
        {
            try
            {
                ReadOnlyGate.Assert(sql);
                using var connection = CreateConnection();
                // The SQL is sent as written, without UserProjectScope.Apply.
                using var command = new SqlCommand(sql, connection);
                
                connection.Open();
                // Returns the affected row count. It is -1 for statements other than INSERT,
                // UPDATE or DELETE, or when SET NOCOUNT ON is in effect.
                return command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// تنفيذ أمر INSERT/UPDATE/DELETE بمعاملات
        /// </summary>
        public static int ExecuteNonQuery(string sql, Dictionary<string, object> parameters)
        {
            try
            {
                ReadOnlyGate.Assert(sql);
                using var connection = CreateConnection();
                using var command = new SqlCommand(sql, connection);
                
                foreach (var param in parameters)
                {
                    command.Parameters.AddWithValue(param.Key, param.Value ?? DBNull.Value);
                }

                connection.Open();
                return command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// تنفيذ أمر INSERT/UPDATE/DELETE باستخدام SqlParameter — parameterized
        /// </summary>
        public static int ExecuteNonQuery(string sql, params SqlParameter[] parameters)
        {
            try
            {
                ReadOnlyGate.Assert(sql);
                using var connection = CreateConnection();
                using var command = new SqlCommand(sql, connection);

                if (parameters != null && parameters.Length > 0)
                {
                    command.Parameters.AddRange(parameters);
                }

                connection.Open();
                return command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// تنفيذ استعلام وإرجاع قيمة واحدة
        /// </summary>
        public static object? ExecuteScalar(string sql)
        {
            try
            {
                ReadOnlyGate.Assert(sql);
                using var connection = CreateConnection();
                using var command = new SqlCommand(UserProjectScope.Apply(sql), connection);
                
                connection.Open();
                var result = command.ExecuteScalar();
                // A result of SQL NULL and a query that returns no rows both come back as null.
                return result == DBNull.Value ? null : result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// تنفيذ استعلام بمعاملات وإرجاع قيمة واحدة
        /// </summary>
        public static object? ExecuteScalar(string sql, Dictionary<string, object> parameters)
        {
            try
            {
                ReadOnlyGate.Assert(sql);
                using var connection = CreateConnection();
                using var command = new SqlCommand(UserProjectScope.Apply(sql), connection);
                
                foreach (var param in parameters)
                {
                    command.Parameters.AddWithValue(param.Key, param.Value ?? DBNull.Value);
                }

                connection.Open();
                var result = command.ExecuteScalar();
                return result == DBNull.Value ? null : result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// تنفيذ استعلام وإرجاع قيمة بنوع محدد
        /// </summary>
        public static T? ExecuteScalar<T>(string sql)
        {
            // Errors from running the query are not caught here and reach the caller. A null
            // result returns default(T), for example 0 for int.
            var result = ExecuteScalar(sql);
            if (result == null) return default;

            try
            {
                ReadOnlyGate.Assert(sql);
                // Convert.ChangeType handles numeric conversions, such as a decimal 5 to int 5. A
                // conversion that throws, such as "abc" to int, is caught below and returns
                // default(T).
                return (T)Convert.ChangeType(result, typeof(T));
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// تنفيذ استعلام مولد كود تسلسلي بشكل آمن حسب بادئة (prefix).
        /// <para>
        /// <paramref name="insertSqlWithAtCode"/> يجب أن يستخدم المتغير @code بالرقم:
        /// <code>INSERT INTO Color (code, name, name_e) VALUES (@code, N'فاتح', N'Light')</code>
        /// </para>
        /// تعديل بادئة واحدة لا يؤثر على أي بادئة أخرى، والعزل يمنع تكرار الرقم
        /// العام عند عمليتين متزامنتين (UPDLOCK/HOLDLOCK + XACT_ABORT).
        /// </summary>
        /// <param name="table">اسم الجدول</param>
        /// <param name="codeColumn">اسم عمود الكود</param>
        /// <param name="prefix">البادئة (مثل "CL")</param>
        /// <param name="width">عرض الرقم مع الحشو بالأصفار (مثلاً 9 يعني %09d)</param>
        /// <param name="insertSqlWithAtCode">SQL الإدخال مع @code كمعامل موحّد</param>
        /// <param name="substringStart">موضع البداية للتقسيم (تلقائي = طول البادئة + 1)</param>
        /// <param name="scopeFilter">شرط WHERE إضافي يقيّد حساب MAX (فارغ = لا قيد)</param>
        public static string GenerateSequentialCode(
            string table,
            string codeColumn,
            string prefix,
            int width,
            string insertSqlWithAtCode,
            int substringStart = 0,
            string? scopeFilter = null)
        {
            // With no explicit start, the number begins right after the prefix. For prefix "CL",
            // subStart is 3, so SUBSTRING reads from the third character.
            int subStart = substringStart > 0 ? substringStart : prefix.Length + 1;
            // The extra filter is appended as raw SQL after the LIKE test and narrows which
            // existing codes count toward MAX.
            string scopeClause = string.IsNullOrEmpty(scopeFilter) ? "" : $" AND {scopeFilter}";
            // Only @prefix is a parameter; table, codeColumn, width, scopeFilter and the insert
            // text are spliced in as SQL. Trace for prefix "CL", width 9, existing max
            // "CL000000041": the substring "000000041" casts to 41, plus 1 is 42, and 'D9' formats
            // it as "000000042", giving "CL000000042". With no match, ISNULL gives 0, so the
            // result is "CL000000001". Non-numeric suffixes cast to NULL and are ignored by MAX.
            // UPDLOCK with HOLDLOCK holds the scanned range until COMMIT, so a second caller waits
            // and then sees the new maximum. XACT_ABORT rolls back the whole batch on any error. A
            // null scalar becomes "".
            return ExecuteScalar<string>(@$"
                SET XACT_ABORT ON;
                DECLARE @code NVARCHAR(30);
                BEGIN TRAN;
                SELECT @code = @prefix + FORMAT(ISNULL(MAX(TRY_CAST(SUBSTRING({codeColumn}, {subStart}, 50) AS INT)), 0) + 1, 'D{width}')
                    FROM {table} WITH (UPDLOCK, HOLDLOCK) WHERE {codeColumn} LIKE @prefix + N'%'{scopeClause};
                {insertSqlWithAtCode};
                COMMIT;
                SELECT @code;", new Dictionary<string, object> { { "@prefix", prefix } }) ?? "";
        }

        /// <summary>
        /// تنفيذ استعلام بمعاملات وإرجاع قيمة بنوع محدد
        /// </summary>
        public static T? ExecuteScalar<T>(string sql, Dictionary<string, object> parameters)
        {
            // Same rules as the parameterless overload: query errors propagate, while a null
            // result or a failed conversion yields default(T).
            var result = ExecuteScalar(sql, parameters);
            if (result == null) return default;

            try
            {
                ReadOnlyGate.Assert(sql);
                return (T)Convert.ChangeType(result, typeof(T));
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// تنفيذ استعلام ومعالجة النتائج بدون تحميل الكل في الذاكرة
        /// </summary>
        public static void ExecuteReader(string sql, Action<SqlDataReader> action)
        {
            try
            {
                using var connection = CreateConnection();
                using var command = new SqlCommand(UserProjectScope.Apply(sql), connection);
                
                connection.Open();
                // The reader exists only for the loop below, so callbacks must copy the values
                // they need and must not keep the reader, which is closed with the connection on
                // return.
                using var reader = command.ExecuteReader();
                
                while (reader.Read())
                {
                    // The callback runs once per row in result order. An exception thrown inside
                    // it ends the loop and reaches the caller after disposal.
                    action(reader);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// تنفيذ استعلام بمعاملات ومعالجة النتائج
        /// </summary>
        public static void ExecuteReader(string sql, Dictionary<string, object> parameters, Action<SqlDataReader> action)
        {
            try
            {
                using var connection = CreateConnection();
                using var command = new SqlCommand(UserProjectScope.Apply(sql), connection);
                
                foreach (var param in parameters)
                {
                    command.Parameters.AddWithValue(param.Key, param.Value ?? DBNull.Value);
                }

                connection.Open();
                using var reader = command.ExecuteReader();
                
                while (reader.Read())
                {
                    action(reader);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// تنفيذ عمليات متعددة في Transaction
        /// </summary>
        public static bool ExecuteTransaction(params string[] sqlCommands)
        {
            using var connection = CreateConnection();
            connection.Open();
            // A local transaction on this connection; every command below must be enlisted in it.
            using var transaction = connection.BeginTransaction();

            try
            {
                // Validate ALL commands BEFORE executing ANY (atomic read-only enforcement)
                foreach (var sql in sqlCommands)
                    ReadOnlyGate.Assert(sql);

                foreach (var sql in sqlCommands)
                {
                    using var command = new SqlCommand(sql, connection, transaction);
                    // Commands run in array order inside one transaction, so a later command sees
                    // the effects of earlier ones. An empty array commits an empty transaction and
                    // returns true.
                    command.ExecuteNonQuery();
                }

                transaction.Commit();
                return true;
            }
            catch (Exception)
            {
                // Any failure, whether from the gate or from a command, undoes everything this
                // call has run and then rethrows, so the method never returns false.
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// تنفيذ عمليات متعددة في Transaction بشكل أكثر تفاعلية
        /// </summary>
        public static bool ExecuteTransaction(Action<SqlConnection, SqlTransaction> action)
        {
            using var connection = CreateConnection();
            connection.Open();
            using var transaction = connection.BeginTransaction();

            try
            {
                // This gate check runs before the callback, so a blocked write never runs any of
                // the caller's code.
                ReadOnlyGate.AssertWriteApi();
                // SqlClient refuses to run a command on a connection with a pending local
                // transaction unless the command's Transaction is set, so the callback must pass
                // this transaction to each command it creates.
                action(connection, transaction);
                transaction.Commit();
                return true;
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
        }
        /// <summary>
        /// تنفيذ استعلام في الخلفية مع إرجاع النتائج
        /// </summary>
        public static Task<DataTable> ExecuteQueryBg(string sql)
        {
            // Runs the synchronous query on a thread-pool thread, and any exception surfaces when
            // the task is awaited.
            return Task.Run(() => ExecuteQuery(sql));
        }

        /// <summary>
        /// تنفيذ استعلام في الخلفية مع إرجاع النتائج بمعاملات
        /// </summary>
        public static Task<DataTable> ExecuteQueryBg(string sql, Dictionary<string, object> parameters)
        {
            return Task.Run(() => ExecuteQuery(sql, parameters));
        }

        /// <summary>
        /// تنفيذ استعلام في الخلفية مع مهلة تنفيذ مخصصة (بالثواني)
        /// </summary>
        public static Task<DataTable> ExecuteQueryBg(string sql, int timeoutSeconds)
        {
            return Task.Run(() =>
            {
                var dataTable = new DataTable();
                using var connection = CreateConnection();
                // CommandTimeout is in seconds, and 0 means no limit, replacing SqlClient's
                // default of 30 seconds.
                using var command = new SqlCommand(UserProjectScope.Apply(sql), connection) { CommandTimeout = timeoutSeconds };
                using var adapter = new SqlDataAdapter(command);
                connection.Open();
                adapter.Fill(dataTable);
                return dataTable;
            });
        }

        /// <summary>
        /// دالة مساعدة لتنفيذ الاستعلامات بشكل غير متزامن
        /// </summary>
        public static async Task<DataTable> ExecuteQueryAsync(string sql)
        {
            var dt = new DataTable();
            try
            {
                using var connection = CreateConnection();
                using var command = new SqlCommand(UserProjectScope.Apply(sql), connection);
                // Opening and reading are awaited, so no thread is blocked during network waits.
                await connection.OpenAsync();
                using var reader = await command.ExecuteReaderAsync();
                // DataTable.Load reads the first result set into the table and builds the columns
                // from the reader's schema.
                dt.Load(reader);
            }
            catch (Exception)
            {
                throw;
            }
            return dt;
        }

        /// <summary>
        /// دالة مساعدة لتنفيذ الاستعلامات بدون نتائج بشكل غير متزامن
        /// </summary>
        public static async Task<int> ExecuteNonQueryAsync(string sql)
        {
            try
            {
                ReadOnlyGate.Assert(sql);
                using var connection = CreateConnection();
                using var command = new SqlCommand(sql, connection);
                await connection.OpenAsync();
                // Returns the affected row count under the same NOCOUNT rules as the synchronous
                // ExecuteNonQuery.
                return await command.ExecuteNonQueryAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// دالة مساعدة لتنفيذ الاستعلامات التي ترجع قيمة واحدة بشكل غير متزامن
        /// </summary>
        public static async Task<object?> ExecuteScalarAsync(string sql)
        {
            try
            {
                ReadOnlyGate.Assert(sql);
                using var connection = CreateConnection();
                using var command = new SqlCommand(UserProjectScope.Apply(sql), connection);
                await connection.OpenAsync();
                var result = await command.ExecuteScalarAsync();
                // SQL NULL and an empty result both return null.
                return result == DBNull.Value ? null : result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// تحقق من وجود سجل
        /// </summary>
        public static bool Exists(string tableName, string whereClause)
        {
            // Both arguments are spliced in as raw SQL, so whereClause must be a complete
            // condition with literals already quoted (see SafeString). The check is true when
            // COUNT(*) is above zero.
            var sql = $"SELECT COUNT(*) FROM {tableName} WHERE {whereClause}";
            var result = ExecuteScalar<int>(sql);
            return result > 0;
        }

        /// <summary>
        /// الحصول على آخر رقم تسلسلي
        /// </summary>
        public static int GetMaxValue(string tableName, string columnName, string whereClause = "")
        {
            // ISNULL turns the MAX of an empty or fully filtered table into 0 instead of NULL. A
            // non-integer result falls to 0 through the conversion in ExecuteScalar<T>.
            var sql = $"SELECT ISNULL(MAX({columnName}), 0) FROM {tableName}";
            if (!string.IsNullOrEmpty(whereClause))
            {
                sql += $" WHERE {whereClause}";
            }
            return ExecuteScalar<int>(sql);
        }

        /// <summary>
        /// الحصول على الرقم التسلسلي التالي
        /// </summary>
        public static int GetNextCode(string tableName, string codeColumn = "code")
        {
            // For codes 1, 2 and 7 this returns 8, and for an empty table it returns 1. The read
            // is a separate round trip from any insert that uses the value.
            return GetMaxValue(tableName, codeColumn) + 1;
        }

        /// <summary>
        /// الحصول على عدد السجلات
        /// </summary>
        public static int GetCount(string tableName, string whereClause = "")
        {
            // Counts the whole table when whereClause is empty; otherwise the clause is appended
            // after WHERE verbatim.
            var sql = $"SELECT COUNT(*) FROM {tableName}";
            if (!string.IsNullOrEmpty(whereClause))
            {
                sql += $" WHERE {whereClause}";
            }
            return ExecuteScalar<int>(sql);
        }

        /// <summary>
        /// حذف سجل
        /// </summary>
        public static int Delete(string tableName, string whereClause)
        {
            // Returns the number of rows removed, passing through the read-only gate in
            // ExecuteNonQuery. whereClause is required and inserted verbatim.
            var sql = $"DELETE FROM {tableName} WHERE {whereClause}";
            return ExecuteNonQuery(sql);
        }

        /// <summary>
        /// تنظيف النص من أحرف خطرة
        /// </summary>
        public static string SafeString(string input)
        {
            if (string.IsNullOrEmpty(input)) return "";
            // Doubles each single quote so the value can sit inside a T-SQL string literal, for
            // example O'Brien becomes O''Brien. Null and empty input both return "".
            return input.Replace("'", "''");
        }

        /// <summary>
        /// تحويل قيمة DB (bit/int/string) إلى bool
        /// </summary>
        public static bool ToBool(object? val, bool defaultValue = false)
        {
            // NULL and DBNull return the caller's default, but an empty string returns false
            // further down.
            if (val == null || val == DBNull.Value) return defaultValue;
            if (val is bool b) return b;
            // Convert.ToBoolean handles bool-like strings such as "True" and numeric types, where
            // nonzero is true; strings like "yes" throw and fall through to the text rules.
            try { return Convert.ToBoolean(val); } catch { }
            var s = val.ToString()?.Trim().ToLowerInvariant() ?? "";
            switch (s)
            {
                // Text is trimmed and lower-cased first, so " YES " matches "yes".
                case "true": case "yes": case "1": case "t": case "y": return true;
                case "false": case "no": case "0": case "f": case "n": case "": return false;
            }
            // Any other numeric text is tested for nonzero with the invariant culture, so "2.5" is
            // true and "0.00" is false. Text that is neither a known word nor a number, such as
            // "abc", returns defaultValue.
            if (decimal.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d))
                return d != 0m;
            return defaultValue;
        }

        /// <summary>
        /// إنشاء SqlParameter بسهولة
        /// </summary>
        public static SqlParameter CreateParameter(string name, object? value)
        {
            // Null is replaced with DBNull so the parameter is sent as SQL NULL rather than
            // treated as missing.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// إنشاء SqlParameter بنوع محدد
        /// </summary>
        public static SqlParameter CreateParameter(string name, SqlDbType type, object? value)
        {
            // Fixing the SqlDbType avoids type inference from the value, which matters when the
            // value is null or a string must match a specific column type.
            return new SqlParameter(name, type) { Value = value ?? DBNull.Value };
        }

        /// <summary>
        /// إدخال بيانات كثيرة بسرعة باستخدام SqlBulkCopy
        /// </summary>
        public static void BulkInsert(DataTable dataTable, string tableName)
        {
            try
            {
                using var connection = CreateConnection();
                connection.Open();
                
                // SqlBulkCopy streams rows to the server instead of one INSERT per row.
                using var bulkCopy = new SqlBulkCopy(connection);
                bulkCopy.DestinationTableName = tableName;
                // With no mappings, source columns map to destination columns by ordinal position,
                // so the DataTable's column order must match the table's.
                bulkCopy.WriteToServer(dataTable);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// إدخال بيانات كثيرة مع mapping
        /// </summary>
        public static void BulkInsert(DataTable dataTable, string tableName, Dictionary<string, string> columnMappings)
        {
            try
            {
                using var connection = CreateConnection();
                connection.Open();
                
                using var bulkCopy = new SqlBulkCopy(connection);
                bulkCopy.DestinationTableName = tableName;
                
                foreach (var mapping in columnMappings)
                {
                    // Each key names a source column in the DataTable and each value names a
                    // destination column. Once any mapping is added, unmapped source columns are
                    // not copied.
                    bulkCopy.ColumnMappings.Add(mapping.Key, mapping.Value);
                }
                
                bulkCopy.WriteToServer(dataTable);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// تنفيذ مع Stored Procedure
        /// </summary>
        public static DataTable ExecuteStoredProcedure(string procedureName, Dictionary<string, object>? parameters = null)
        {
            var dataTable = new DataTable();

            try
            {
                using var connection = CreateConnection();
                using var command = new SqlCommand(procedureName, connection);
                // The name is sent as a procedure call, not as SQL text, so it is not passed
                // through UserProjectScope.Apply.
                command.CommandType = CommandType.StoredProcedure;
                
                if (parameters != null)
                {
                    foreach (var param in parameters)
                    {
                        // Null values become DBNull; a null dictionary calls the procedure with no
                        // arguments.
                        command.Parameters.AddWithValue(param.Key, param.Value ?? DBNull.Value);
                    }
                }

                using var adapter = new SqlDataAdapter(command);
                connection.Open();
                adapter.Fill(dataTable);
            }
            catch (Exception)
            {
                throw;
            }

            return dataTable;
        }

        /// <summary>
        /// تنفيذ Stored Procedure بدون نتائج
        /// </summary>
        public static int ExecuteStoredProcedureNonQuery(string procedureName, Dictionary<string, object>? parameters = null)
        {
            try
            {
                using var connection = CreateConnection();
                using var command = new SqlCommand(procedureName, connection);
                command.CommandType = CommandType.StoredProcedure;
                
                if (parameters != null)
                {
                    foreach (var param in parameters)
                    {
                        command.Parameters.AddWithValue(param.Key, param.Value ?? DBNull.Value);
                    }
                }

                connection.Open();
                // Returns the procedure's affected row count, which is -1 if the procedure sets
                // NOCOUNT ON.
                return command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Thrown when a write/execute operation is blocked because the connection is configured in read-only mode.
    /// Catch in background polls and UI handlers to surface a friendly message.
    /// </summary>
    public sealed class ReadOnlyModeException : Exception
    {
        /// <summary>
        /// Only a message constructor exists, so an exception caught as this type carries no inner
        /// exception.
        /// </summary>
        public ReadOnlyModeException(string message) : base(message) { }
    }
}
