namespace FenlaVio.ProjectCost.UserImport
{
    using System.Collections.Generic;

    /// <summary>
    /// Create User Response interface.
    /// </summary>
    public interface ICreateUserResponse
    {
        /// <summary>
        /// Gets the Message from creating user.
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Gets a value indicating whether the operation was Successful
        /// </summary>
        bool Success { get; }

        /// <summary>
        /// Gets the validation errors.
        /// </summary>
        IEnumerable<ICreateUserError> ValidationErrors { get; }
    }
}
