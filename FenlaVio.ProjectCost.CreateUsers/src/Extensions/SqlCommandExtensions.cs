namespace FenlaVio.ProjectCost.CreateUsers.Extensions
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// SqlCommand extension methods.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static class SqlCommandExtensions
    {
        #region Public methods

        /// <summary>
        /// Add a bigint parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        public static SqlCommand AddBigInt(
            this SqlCommand sqlCommand,
            string name)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.BigInt);
            // This is an output parameter, so no value is given here. Read it with GetBigInt only
            // after the command has executed.
            sqlParameter.Direction = ParameterDirection.Output;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a bigint parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public static SqlCommand AddBigInt(
            this SqlCommand sqlCommand,
            string name,
            long value)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.BigInt);
            sqlParameter.Direction = ParameterDirection.Input;
            sqlParameter.Value = value;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a bit parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        public static SqlCommand AddBoolean(
            this SqlCommand sqlCommand,
            string name)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.Bit);
            // This is an output bit parameter. Read it with GetBoolean after execution.
            sqlParameter.Direction = ParameterDirection.Output;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a bit parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public static SqlCommand AddBoolean(
            this SqlCommand sqlCommand,
            string name,
            bool value)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.Bit);
            sqlParameter.Direction = ParameterDirection.Input;
            sqlParameter.Value = value;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a datetime parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        public static SqlCommand AddDateTime(
            this SqlCommand sqlCommand,
            string name)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.DateTime);
            // This is an output datetime parameter. Read it with GetDateTime after execution.
            sqlParameter.Direction = ParameterDirection.Output;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a datetime parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public static SqlCommand AddDateTime(
            this SqlCommand sqlCommand,
            string name,
            DateTime value)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.DateTime);
            sqlParameter.Direction = ParameterDirection.Input;
            sqlParameter.Value = value;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a datetime parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public static SqlCommand AddDateTime(
            this SqlCommand sqlCommand,
            string name,
            DateTime? value)
        {
            // The null check comes before the parameter is built, so a null command fails with the
            // argument name.
            if (null == sqlCommand)
            {
                throw new ArgumentNullException("sqlCommand");
            }

            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.DateTime);
            sqlParameter.Direction = ParameterDirection.Input;
            if (value.HasValue)
            {
                sqlParameter.Value = value.Value;
            }
            else
            {
                // A missing nullable value is sent as SQL NULL rather than being left unset. An
                // unset value would make the parameter count as not supplied.
                sqlParameter.Value = DBNull.Value;
            }

            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a decimal parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        public static SqlCommand AddDecimal(
            this SqlCommand sqlCommand,
            string name)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.Decimal);
            // Precision 19 with scale 5 allows 14 digits before the decimal point and 5 after. For
            // example, 12345678901234.12345 fits, and a value with more integer digits is rejected
            // when the command runs.
            sqlParameter.Precision = 19;
            sqlParameter.Scale = 5;
            // This is an output decimal parameter. Read it with GetDecimal after execution.
            sqlParameter.Direction = ParameterDirection.Output;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a decimal parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public static SqlCommand AddDecimal(
            this SqlCommand sqlCommand,
            string name,
            decimal value)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.Decimal);
            // These are the same 19,5 settings as the output overload, so input and output values
            // of this type round-trip alike.
            sqlParameter.Precision = 19;
            sqlParameter.Scale = 5;
            sqlParameter.Direction = ParameterDirection.Input;
            sqlParameter.Value = value;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a decimal parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public static SqlCommand AddDecimal(
            this SqlCommand sqlCommand,
            string name,
            decimal? value)
        {
            if (null == sqlCommand)
            {
                throw new ArgumentNullException("sqlCommand");
            }

            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.Decimal);
            // This overload also uses 19,5, so nullable and non-nullable decimals are described to
            // the server identically.
            sqlParameter.Precision = 19;
            sqlParameter.Scale = 5;
            sqlParameter.Direction = ParameterDirection.Input;
            if (value.HasValue)
            {
                sqlParameter.Value = value.Value;
            }
            else
            {
                // A missing nullable value is sent as SQL NULL, the same way as the nullable
                // DateTime overload does.
                sqlParameter.Value = DBNull.Value;
            }

            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a decimal parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        public static SqlCommand AddDecimal7(
            this SqlCommand sqlCommand,
            string name)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.Decimal);
            // Scale 7 leaves 12 digits before the decimal point, for example 123456789012.1234567.
            // Use this overload only where the column or argument has seven decimal places.
            sqlParameter.Precision = 19;
            sqlParameter.Scale = 7;
            sqlParameter.Direction = ParameterDirection.Output;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a decimal parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public static SqlCommand AddDecimal7(
            this SqlCommand sqlCommand,
            string name,
            decimal value)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.Decimal);
            // This is the same 19,7 shape as the output overload.
            sqlParameter.Precision = 19;
            sqlParameter.Scale = 7;
            sqlParameter.Direction = ParameterDirection.Input;
            sqlParameter.Value = value;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add an image parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        public static SqlCommand AddImage(
            this SqlCommand sqlCommand,
            string name)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.Image);
            // This is an output image parameter. No getter is defined for it in this class.
            sqlParameter.Direction = ParameterDirection.Output;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add an image parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="image">Parameter image.</param>
        public static SqlCommand AddImage(
            this SqlCommand sqlCommand,
            string name,
            byte[] image)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.Image);
            sqlParameter.Direction = ParameterDirection.Input;
            sqlParameter.Value = image;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add an int parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        public static SqlCommand AddInt(
            this SqlCommand sqlCommand,
            string name)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.Int);
            // This is an output int parameter. Read it with GetInt after execution.
            sqlParameter.Direction = ParameterDirection.Output;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add an int parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public static SqlCommand AddInt(
            this SqlCommand sqlCommand,
            string name,
            int value)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.Int);
            sqlParameter.Direction = ParameterDirection.Input;
            sqlParameter.Value = value;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a smallint parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        public static SqlCommand AddShort(
            this SqlCommand sqlCommand,
            string name)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.SmallInt);
            // This is an output smallint parameter. Read it with GetShort after execution.
            sqlParameter.Direction = ParameterDirection.Output;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a smallint parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public static SqlCommand AddShort(
            this SqlCommand sqlCommand,
            string name,
            short value)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.SmallInt);
            sqlParameter.Direction = ParameterDirection.Input;
            sqlParameter.Value = value;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a varchar parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="size">Size of parameter.</param>
        public static SqlCommand AddString(
            this SqlCommand sqlCommand,
            string name,
            int size)
        {
            // Output varchar parameters need a size so the returned text has a buffer length. Text
            // longer than the size is cut off.
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.VarChar,
                size);
            sqlParameter.Direction = ParameterDirection.Output;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a varchar parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="size">Size of parameter.</param>
        /// <param name="value">Parameter value.</param>
        public static SqlCommand AddString(
            this SqlCommand sqlCommand,
            string name,
            int size,
            string value)
        {
            // Input text longer than the given size is cut to that size when sent.
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.VarChar,
                size);
            sqlParameter.Direction = ParameterDirection.Input;
            // A null Value on a SqlParameter means the parameter is not supplied at all.
            // DBNull.Value instead sends an explicit SQL NULL.
            sqlParameter.Value = value == null ? (object)DBNull.Value : value;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Add a Text parameter.
        /// </summary>
        /// <param name="sqlCommand">SqlCommand to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public static SqlCommand AddText(
            this SqlCommand sqlCommand,
            string name,
            string value)
        {
            SqlParameter sqlParameter = new SqlParameter(
                name,
                SqlDbType.Text);
            sqlParameter.Direction = ParameterDirection.Input;
            sqlParameter.Value = value == null ? (object)DBNull.Value : value;
            sqlCommand.Parameters.Add(sqlParameter);
            return sqlCommand;
        }

        /// <summary>
        /// Get a bigint parameter.
        /// </summary>
        /// <param name="sqlCommand">Sql command to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <returns>Parameter value.</returns>
        public static long? GetBigInt(this SqlCommand sqlCommand, string name)
        {
            long? result = null;
            // A SQL NULL output arrives as DBNull.Value and is returned as null. Values are read
            // only after execution; with a data reader, they are read only after it is closed.
            if (sqlCommand.Parameters[name].Value != DBNull.Value)
            {
                // This is an unboxing cast, so the stored type must be exactly long. A parameter
                // declared as a different SQL type throws InvalidCastException here. An unknown
                // name throws at the indexer above.
                result = (long)sqlCommand.Parameters[name].Value;
            }

            return result;
        }

        /// <summary>
        /// Get a bit parameter.
        /// </summary>
        /// <param name="sqlCommand">Sql command to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <returns>Parameter value.</returns>
        public static bool? GetBoolean(this SqlCommand sqlCommand, string name)
        {
            bool? result = null;
            if (sqlCommand.Parameters[name].Value != DBNull.Value)
            {
                // The unboxing cast requires a bool, which is what a Bit parameter holds.
                result = (bool)sqlCommand.Parameters[name].Value;
            }

            return result;
        }

        /// <summary>
        /// Get a datetime parameter.
        /// </summary>
        /// <param name="sqlCommand">Sql command to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <returns>Parameter value.</returns>
        public static DateTime? GetDateTime(this SqlCommand sqlCommand, string name)
        {
            DateTime? result = null;
            if (sqlCommand.Parameters[name].Value != DBNull.Value)
            {
                // The unboxing cast requires a DateTime.
                result = (DateTime)sqlCommand.Parameters[name].Value;
            }

            return result;
        }

        /// <summary>
        /// Get a decimal parameter.
        /// </summary>
        /// <param name="sqlCommand">Sql command to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <returns>Parameter value.</returns>
        public static decimal? GetDecimal(this SqlCommand sqlCommand, string name)
        {
            decimal? result = null;
            if (sqlCommand.Parameters[name].Value != DBNull.Value)
            {
                // The unboxing cast requires a decimal, which works for both the 19,5 and 19,7
                // decimal parameters.
                result = (decimal)sqlCommand.Parameters[name].Value;
            }

            return result;
        }

        /// <summary>
        /// Get an int parameter.
        /// </summary>
        /// <param name="sqlCommand">Sql command to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <returns>Parameter value.</returns>
        public static int? GetInt(this SqlCommand sqlCommand, string name)
        {
            int? result = null;
            if (sqlCommand.Parameters[name].Value != DBNull.Value)
            {
                // The unboxing cast requires exactly int, so a smallint or bigint parameter throws
                // InvalidCastException here.
                result = (int)sqlCommand.Parameters[name].Value;
            }

            return result;
        }

        /// <summary>
        /// Get a short parameter.
        /// </summary>
        /// <param name="sqlCommand">Sql command to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <returns>Parameter value.</returns>
        public static short? GetShort(this SqlCommand sqlCommand, string name)
        {
            short? result = null;
            if (sqlCommand.Parameters[name].Value != DBNull.Value)
            {
                // The unboxing cast requires exactly short, the type a SmallInt parameter holds.
                result = (short)sqlCommand.Parameters[name].Value;
            }

            return result;
        }

        /// <summary>
        /// Get a string parameter.
        /// </summary>
        /// <param name="sqlCommand">Sql command to update.</param>
        /// <param name="name">Parameter name.</param>
        /// <returns>Parameter value.</returns>
        public static string GetString(this SqlCommand sqlCommand, string name)
        {
            string result = null;
            if (sqlCommand.Parameters[name].Value != DBNull.Value)
            {
                // A varchar output that was never set by the server stays DBNull and is returned
                // as null.
                result = (string)sqlCommand.Parameters[name].Value;
            }

            return result;
        }

        /// <summary>
        /// Set the Sql Statement for this command.
        /// </summary>
        /// <param name="sqlCommand">Sql command to update.</param>
        /// <param name="sqlStatement">Sql statement to use.</param>
        public static void SetSqlStatement(
            this SqlCommand sqlCommand,
            string sqlStatement)
        {
            // Setting CommandType.Text means the text runs as a batch, not as a procedure name.
            sqlCommand.CommandText = sqlStatement;
            sqlCommand.CommandType = CommandType.Text;
        }

        /// <summary>
        /// Set the Sql Statement for this command.
        /// </summary>
        /// <param name="sqlCommand">Sql command to update.</param>
        /// <param name="sqlStatement">Sql statement to use.</param>
        /// <param name="systemDatabase">System database name for the connection.</param>
        public static void SetSqlStatement(
            this SqlCommand sqlCommand,
            string sqlStatement,
            string systemDatabase)
        {
            // A closing bracket is doubled so the name stays a single quoted identifier. For
            // example, "A]B" becomes "[A]]B]" once it is wrapped below.
            string quotedDatabase = systemDatabase == null ? null : systemDatabase.Replace("]", "]]");
            // Every "[DYNAMICS]" token in the statement becomes the bracket-quoted system database
            // name, so one statement text can run against whichever system database the connection
            // uses. The match is exact and case-sensitive.
            sqlCommand.SetSqlStatement(sqlStatement.Replace("[DYNAMICS]", string.Format("[{0}]", quotedDatabase)));
        }

        /// <summary>
        /// Set the store procedure for this command.
        /// </summary>
        /// <param name="sqlCommand">Sql command to update.</param>
        /// <param name="storeProcedure">Store procedure to execute.</param>
        public static void SetStoredProcedure(
            this SqlCommand sqlCommand,
            string storeProcedure)
        {
            // With CommandType.StoredProcedure, CommandText must be only the procedure name.
            // Arguments come from the Parameters collection.
            sqlCommand.CommandText = storeProcedure;
            sqlCommand.CommandType = CommandType.StoredProcedure;
        }
        #endregion Public methods
    }
}
