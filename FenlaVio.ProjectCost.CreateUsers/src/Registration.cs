/*
 * Decides whether the Project Cost product and its Create Users Service module are licensed for
 * the session. The constructor loads three things in turn: the Dynamics site name and major
 * version; the company's test flag, server date and transaction count; and the product version
 * with its signed registration XML, which is kept only if VerifyRegistration accepts it. The
 * properties then compare the kept registration against those loaded values. A test company under
 * the transaction limit counts as registered even without a valid registration, but that does not
 * enable the service module.
 */
namespace FenlaVio.ProjectCost.CreateUsers
{
	using System;
	using System.Data.SqlClient;
	using FenlaVio.Common.Registration;
	using FenlaVio.Common.Registration.Version2;
	using FenlaVio.ProjectCost.CreateUsers.DataContracts;
	using FenlaVio.ProjectCost.CreateUsers.Extensions;

	class Registration
	{
		internal const string ModuleCreateUsersService = "Create Users Service";
		internal const string ProductName = "Project Cost";

		private SessionContext sessionContext;
		private RegistrationNode projectCostRegistration;
		/// <summary>
		/// Null when no company ID is set or the query returns null, and a null value turns the
		/// grace period off.
		/// </summary>
		private bool? isTestCompany;
		/// <summary>
		/// This is the date that expiration is measured against; it falls back to the local date
		/// when the server returns none.
		/// </summary>
		private DateTime serverDate;
		private int? transactionCount;
		private int productVersionMajor;
		private int productVersionMinor;

		internal string DynamicsSiteName { get; private set; } = string.Empty;

		public Registration(SessionContext sessionContext)
		{
			if (sessionContext == null)
			{
				throw new ArgumentNullException("sessionContext");
			}

			this.sessionContext = sessionContext;
			// The properties only read the fields these loads fill, so every query runs here. An
			// exception from any of them aborts construction.
			GetDynamicsRegistration();
			GetCommonRegistrationInfo();
			GetProjectCostRegistration();
		}

		internal int DynamicsVersionMajor { get; private set; }

		internal bool CreateUsersServiceRegistered
		{
			get
			{
				if (!RegistrationValid)
				{
					return false;
				}

				// Needs a fully valid registration; the grace period alone returns false here.
				return projectCostRegistration.RegisteredModules.Contains(ModuleCreateUsersService);
			}
		}

		internal DateTime? ExpirationDate
		{
			get
			{
				if (!RegistrationValid)
				{
					return null;
				}

				return projectCostRegistration.ExpirationDate;
			}
		}

		internal bool IsRegistered
		{
			get
			{
				// Unlike CreateUsersServiceRegistered, this also accepts the test-company grace
				// period.
				return RegistrationValid || IsInGracePeriod;
			}
		}

		private bool IsInGracePeriod
		{
			get
			{
				if (!isTestCompany.HasValue || !transactionCount.HasValue || !isTestCompany.Value)
				{
					return false;
				}

				// A test company with 4999 transactions is in the grace period; at 5000 it is not.
				return transactionCount.Value < 5000;
			}
		}

		private bool RegistrationValid
		{
			get
			{
				// The registration's major version must equal both the product major version read
				// from the database and the Dynamics major version, and its site name must match
				// exactly.
				if (projectCostRegistration != null
					&& projectCostRegistration.ProductName == ProductName
					&& projectCostRegistration.VersionMajor == productVersionMajor
					&& projectCostRegistration.VersionMinor == productVersionMinor
					&& projectCostRegistration.VersionMajor == DynamicsVersionMajor
					&& projectCostRegistration.SiteName == DynamicsSiteName
					)
				{
					if (projectCostRegistration.ExpirationDate.HasValue)
					{
						// Expiry is strictly later than the server date, so a registration ending
						// on that date is already invalid, while no expiration date means it never
						// expires.
						return (projectCostRegistration.ExpirationDate.Value > serverDate);
					}
					else
					{
						return true;
					}
				}
				else
				{
					return false;
				}
			}
		}

		private void GetCommonRegistrationInfo()
		{
			// Without a company ID the query is skipped, the grace period stays off and the local
			// date is used.
			if (!string.IsNullOrWhiteSpace(sessionContext.CompanyId))
			{
				using (var dataAccess = new DataAccess(sessionContext))
				{
					using (var command = dataAccess.CreateSqlCommand(Sql.GetCommonRegistrationInfo, true))
					{
						// All three parameters are read back after ExecuteNonQuery as outputs of
						// the command.
						command
							.AddBoolean("@IsTestCompany")
							.AddDateTime("@ServerDate")
							.AddInt("@TransactionCount")
							.ExecuteNonQuery();

						serverDate = command.GetDateTime("@ServerDate") ?? DateTime.Today.ToUnspecifiedKind();
						isTestCompany = command.GetBoolean("@IsTestCompany");
						transactionCount = command.GetInt("@TransactionCount");
					}
				}
			}
			else
			{
				isTestCompany = null;
				serverDate = DateTime.Today.ToUnspecifiedKind();
				transactionCount = null;
			}
		}

		private void GetDynamicsRegistration()
		{
			using (var dataAccess = new DataAccess(sessionContext, true))
			{
				using (var command = dataAccess.CreateSqlCommand(Sql.GetDynamicsRegistration, true))
				{
					using (var reader = command.ExecuteReader())
					{
						// Only the first row is used; with no row the site name stays empty and
						// the major version stays 0, which fails RegistrationValid.
						if (reader.Read())
						{
							this.DynamicsSiteName = reader.GetString("SiteName") ?? string.Empty;
							this.DynamicsVersionMajor = reader.GetShort("VersionMajor");
						}
					}
				}
			}
		}

		private void GetProjectCostRegistration()
		{
			using (var dataAccess = new DataAccess(sessionContext, true))
			{
				using (var command = dataAccess.CreateSqlCommand(Sql.GetProjectCostRegistration, true))
				{
					using (var reader = command.ExecuteReader())
					{
						if (reader.Read())
						{
							this.productVersionMajor = reader.GetShort("VersionMajor");
							this.productVersionMinor = reader.GetShort("VersionMinor");

							var verify = new VerifyRegistration(reader.GetString("RegistrationXml"), typeof(RegistrationNode));

							// XML that fails verification leaves projectCostRegistration null,
							// which makes RegistrationValid false, although the version fields are
							// still set.
							if (verify.IsValid)
							{
								this.projectCostRegistration = verify.RegistrationObject as RegistrationNode;
							}
						}
					}
				}
			}
		}
	}
}
