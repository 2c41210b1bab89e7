/*
 * Builds the result of a create-user call in one of three forms: no argument, a plain message, or
 * a list of validation errors. The error constructor marks failure and renders the errors as a
 * text table whose columns are padded to the widest value or heading.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using FenlaVio.ProjectCost.CreateUsers.DataContracts;
using FenlaVio.ProjectCost.UserImport;

namespace FenlaVio.ProjectCost.CreateUsers.UserImport
{
    public class CreateUserResponse : Response, ICreateUserResponse
    {
        public CreateUserResponse()
        {
            // no-op
        }

        public CreateUserResponse(string message) : base(message)
        {
            // no-op
        }

        public CreateUserResponse(IEnumerable<ICreateUserError> validationErrors)
        {
            Success = false;
            ValidationErrors = validationErrors;

            // Each width is the longest entry or its heading, whichever is larger: names 'UserId'
            // (6) and 'EmployeeClass' (13) give 13, while names all shorter than 8 give the width
            // of 'Property' (8). Max throws on an empty sequence, so at least one error is
            // required.
            int propertyNameLength = Math.Max(validationErrors.Max(e => e.PropertyName?.Length ?? 0), "Property".Length);
            int propertyValueLength = Math.Max(validationErrors.Max(e => e.PropertyValue?.Length ?? 0), "Value".Length);
            int errorMessageLength = Math.Max(validationErrors.Max(e => e.ErrorMessage?.Length ?? 0), "Error".Length);

            string format = "{0,-" + propertyNameLength + "}  {1,-" + propertyValueLength + "}  {2}";

            var sb = new StringBuilder();

            sb.AppendLine("Validate failed").AppendLine();
            sb.AppendFormat(format, "Property", "Value", "Error").AppendLine();
            sb.AppendFormat(format, new string('-', propertyNameLength), new string('-', propertyValueLength), new string('-', errorMessageLength)).AppendLine();

            foreach (ICreateUserError error in validationErrors)
            {
                sb.AppendFormat(format, error.PropertyName, error.PropertyValue, error.ErrorMessage).AppendLine();
            }

            Message = sb.ToString();
        }

        public IEnumerable<ICreateUserError> ValidationErrors { get; private set; }

    }
}
