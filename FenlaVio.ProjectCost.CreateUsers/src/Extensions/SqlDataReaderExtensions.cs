namespace FenlaVio.ProjectCost.CreateUsers.Extensions
{
    using System.Data.SqlClient;

    /// <summary>
    /// SqlDataReader extension methods.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static class SqlDataReaderExtensions
    {
        #region Public methods

        /// <summary>
        /// Get field value as a bool.
        /// </summary>
        /// <param name="sqlDataReader">SQL DataReader.</param>
        /// <param name="name">Field name.</param>
        /// <returns>Field value.</returns>
        public static bool GetBoolean(this SqlDataReader sqlDataReader, string name)
        {
            // GetOrdinal throws IndexOutOfRangeException for an unknown column name. The typed
            // getter throws SqlNullValueException when the field is NULL, so check IsDBNull first
            // for nullable columns.
            return sqlDataReader.GetBoolean(sqlDataReader.GetOrdinal(name));
        }

        /// <summary>
        /// Get field value as a DateTime.
        /// </summary>
        /// <param name="sqlDataReader">SQL DataReader.</param>
        /// <param name="name">Field name.</param>
        /// <returns>Field value.</returns>
        public static System.DateTime GetDateTime(this SqlDataReader sqlDataReader, string name)
        {
            // A NULL field throws here rather than returning a default date.
            return sqlDataReader.GetDateTime(sqlDataReader.GetOrdinal(name));
        }

        /// <summary>
        /// Get field value as a Decimal.
        /// </summary>
        /// <param name="sqlDataReader">SQL DataReader.</param>
        /// <param name="name">Field name.</param>
        /// <returns>Field value.</returns>
        public static decimal GetDecimal(this SqlDataReader sqlDataReader, string name)
        {
            // The column must be a decimal type, since the typed getter does not convert other
            // numeric types.
            return sqlDataReader.GetDecimal(sqlDataReader.GetOrdinal(name));
        }

        /// <summary>
        /// Get field value as an Image.
        /// </summary>
        /// <param name="sqlDataReader">SQL DataReader.</param>
        /// <param name="name">Field name.</param>
        /// <returns>Field value.</returns>
        public static byte[] GetImage(this SqlDataReader sqlDataReader, string name)
        {
            // GetValue with "as" returns null for a NULL field, or for any value that is not a
            // byte array, instead of throwing.
            return sqlDataReader.GetValue(sqlDataReader.GetOrdinal(name)) as byte[];
        }

        /// <summary>
        /// Get field value as an Int.
        /// </summary>
        /// <param name="sqlDataReader">SQL DataReader.</param>
        /// <param name="name">Field name.</param>
        /// <returns>Field value.</returns>
        public static int GetInt(this SqlDataReader sqlDataReader, string name)
        {
            // GetInt32 requires an int column. Smallint and bigint columns throw
            // InvalidCastException.
            return sqlDataReader.GetInt32(sqlDataReader.GetOrdinal(name));
        }

        /// <summary>
        /// Get field value as a Short.
        /// </summary>
        /// <param name="sqlDataReader">SQL DataReader.</param>
        /// <param name="name">Field name.</param>
        /// <returns>Field value.</returns>
        public static short GetShort(this SqlDataReader sqlDataReader, string name)
        {
            // GetInt16 requires a smallint column.
            return sqlDataReader.GetInt16(sqlDataReader.GetOrdinal(name));
        }

        /// <summary>
        /// Get field value as a String.
        /// </summary>
        /// <param name="sqlDataReader">SQL DataReader.</param>
        /// <param name="name">Field name.</param>
        /// <returns>Field value.</returns>
        public static string GetString(this SqlDataReader sqlDataReader, string name)
        {
            // A NULL field throws here, so check IsDBNull first for nullable columns.
            return sqlDataReader.GetString(sqlDataReader.GetOrdinal(name));
        }
        #endregion Public methods
    }
}
