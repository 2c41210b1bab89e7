/*
 * Lists enabled Windows user accounts, but only when the computer's domain identity matches the
 * expected value given to the constructor. On a domain-joined machine the domain's directory GUID
 * is compared and domain users are searched; otherwise the machine name is compared and local
 * users are searched. On a mismatch, Users stays empty. The lookup methods search only this loaded
 * list, by account name or by WindowsId string.
 */
namespace FenlaVio.ProjectCost.CreateUsers
{
	using System;
	using System.Collections.ObjectModel;
	using System.Diagnostics.CodeAnalysis;
	using System.DirectoryServices;
	using System.DirectoryServices.AccountManagement;
	using System.DirectoryServices.ActiveDirectory;
	using System.Linq;
	using System.Net.NetworkInformation;
	using System.Security.Principal;

	[SuppressMessage("Microsoft.Security", "CA5122:PInvokeLibrariesShouldBeWhiteListed")]
	internal class WindowsUsers
	{
		#region Fields

		/// <summary>
		/// Holds either a braced GUID for a domain or a machine name, and is compared without
		/// regard to case.
		/// </summary>
		private string webSuiteDomainField;
		private string computerDomainField;

		#endregion

		#region Constructor

		public WindowsUsers(string webSuiteDomain)
		{
			this.webSuiteDomainField = webSuiteDomain;
			this.Users = new Collection<WindowsUser>();

			// A non-empty DNS domain name is taken to mean the machine is joined to a domain.
			if (!string.IsNullOrWhiteSpace(IPGlobalProperties.GetIPGlobalProperties().DomainName))
			{
				using (var domain = Domain.GetComputerDomain())
				{
					using (var directoryEntry = domain.GetDirectoryEntry())
					{
						// Uses the braced "B" format, so the expected value must be written the
						// same way to match.
						this.computerDomainField = directoryEntry.Guid.ToString("B");

						if (this.IsCorrectDomain)
						{
							using (var context = new PrincipalContext(ContextType.Domain, domain.Name))
							{
								using (var filter = new UserPrincipal(context))
								{
									filter.Enabled = true;
									// Each "*" requires that attribute to be present, so domain
									// accounts missing a name, UPN, given name or surname are left
									// out.
									filter.Name = "*";
									filter.UserPrincipalName = "*";
									filter.GivenName = "*";
									filter.Surname = "*";

									using (var searcher = new PrincipalSearcher(filter))
									using (var results = searcher.FindAll())
									{
										foreach (UserPrincipal user in results)
										{
											// Properties are copied into WindowsUser while the
											// context is still open.
											this.Users.Add(new WindowsUser(user));
										}
									}
								}
							}
						}
					}
				}
			}
			else
			{
				using (var context = new PrincipalContext(ContextType.Machine, Environment.MachineName))
				{
					// For a machine context this is the machine name passed in above.
					this.computerDomainField = context.Name;

					if (this.IsCorrectDomain)
					{
						using (var filter = new UserPrincipal(context))
						{
							filter.Enabled = true;
							filter.Name = "*";
							// Local accounts without a display name are left out.
							filter.DisplayName = "*";

							using (var searcher = new PrincipalSearcher(filter))
							using (var results = searcher.FindAll())
							{
								foreach (UserPrincipal user in results)
								{
									this.Users.Add(new WindowsUser(user));
								}
							}
						}
					}
				}
			}
		}

		#endregion

		#region Public Properties

		public bool IsCorrectDomain
		{
			// A null expected value matches only a null computer value.
			get { return string.Equals(this.computerDomainField, this.webSuiteDomainField, StringComparison.OrdinalIgnoreCase); }
		}

		public Collection<WindowsUser> Users { get; private set; }

		#endregion

		#region Public Methods

		public WindowsUser GetUserByAccountName(string accountName)
		{
			// Returns the first match regardless of case, or null when there is none.
			return this.Users.FirstOrDefault(u => u.AccountName.Equals(accountName, StringComparison.OrdinalIgnoreCase));
		}

		public WindowsUser GetUserByWindowsId(string windowsId)
		{
			WindowsUser windowsUser = null;

			try
			{
				// A leading "S" means a SID and anything else is parsed as a GUID, mirroring
				// WindowsUser.WindowsId. Malformed text or null input throws, and the catch turns
				// that into null. Parsing happens inside the lambda, so an empty list returns null
				// without parsing.
				if (windowsId.StartsWith("S"))
				{
					windowsUser = this.Users.FirstOrDefault(u => u.Sid == new SecurityIdentifier(windowsId));
				}
				else
				{
					windowsUser = Users.FirstOrDefault(u => u.Guid == new Guid(windowsId));
				}
			}
			catch
			{
				return null;
			}

			return windowsUser;
		}

		#endregion
	}
}
