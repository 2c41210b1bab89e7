/*
 * Holds the account name, display name and identity copied from a UserPrincipal. A domain account
 * is identified by its directory GUID and a local account by its SID. WindowsId renders whichever
 * was stored as one string, which GetUserByWindowsId parses back.
 */
namespace FenlaVio.ProjectCost.CreateUsers
{
	using System;
	using System.DirectoryServices.AccountManagement;
	using System.Security.Principal;

	internal class WindowsUser
	{
		#region Constructor

		public WindowsUser(UserPrincipal user)
		{
			this.AccountName = user.SamAccountName;
			this.DisplayName = user.DisplayName;

			// Only one of Guid and Sid is assigned, depending on the context type.
			if (user.ContextType == ContextType.Domain)
			{
				this.Guid = user.Guid;
			}
			else
			{
				this.Sid = user.Sid;
			}
		}

		#endregion

		#region Public Properties

		public string AccountName { get; private set; }

		public string DisplayName { get; private set; }

		public Guid? Guid { get; private set; }

		public SecurityIdentifier Sid { get; private set; }

		public string WindowsId
		{
			get
			{
				if (Guid.HasValue)
				{
					// The "B" format puts braces around the hyphenated hex digits.
					return Guid.Value.ToString("B");
				}
				else
				{
					return Sid.ToString();
				}
			}
		}

		#endregion
	}
}
