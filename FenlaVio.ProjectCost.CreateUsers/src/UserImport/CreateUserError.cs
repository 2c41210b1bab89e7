using System.Diagnostics.CodeAnalysis;
using FenlaVio.ProjectCost.UserImport;

namespace FenlaVio.ProjectCost.CreateUsers.UserImport
{
    /// <summary>
    /// Describes a validation error for a property of a <see cref="CreateUserRequest"/> instance.
    /// </summary>
    public class CreateUserError : ICreateUserError
    {
        /// <summary>
        /// Initializes a new instance of the CreateUsers.UserImport.CreateUserError class.
        /// </summary>
        public CreateUserError(string propertyName, string propertyValue, string errorMessage)
        {
            // Values are stored exactly as given; null is accepted for any of the three, and the
            // response table pads a null name or value to its column width.
            PropertyName = propertyName;
            PropertyValue = propertyValue;
            // Properties have private setters, so an error stays unchanged once it is built.
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Gets the ErrorMessage property.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Gets the name of a property in another create user object.
        /// </summary>
        public string PropertyName { get; private set; }

        /// <summary>
        /// Gets the value, converted to a string, of a property in another create user object.
        /// </summary>
        public string PropertyValue { get; private set; }
    }
}
