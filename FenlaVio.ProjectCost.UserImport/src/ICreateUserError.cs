namespace FenlaVio.ProjectCost.UserImport
{
    /// <summary>
    /// Create User error interface.
    /// </summary>
    public interface ICreateUserError
    {
        /// <summary>
        /// Gets the error message.
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// Gets the property name.
        /// </summary>
        string PropertyName { get; }

        /// <summary>
        /// Gets the property value.
        /// </summary>
        string PropertyValue { get; }
    }
}
