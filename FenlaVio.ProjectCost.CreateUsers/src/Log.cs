/*
 * Sends diagnostic messages to the ASP.NET request trace when one is active. Warnings that come
 * with a connected DataAccess are also saved as an error log row by a SQL command. Each public
 * overload captures the calling class and method through Category and passes everything into the
 * private Write. Plain writes reach only the trace. A failure while saving the row is swallowed,
 * so it never reaches the caller.
 */
namespace FenlaVio.ProjectCost.CreateUsers
{
	using System;
	using System.Data.SqlClient;
	using System.Diagnostics;
	using FenlaVio.ProjectCost.CreateUsers.Extensions;

	internal static class Log
	{
		#region Private Properties

		private static string AssemblyFileVersion
		{
			get
			{
				try
				{
					// App.AssemblyFileVersion can throw, and the catch turns that into fixed text
					// instead of breaking the log call.
					return string.Format("Version: {0}", App.AssemblyFileVersion);
				}
				catch
				{
					return "Version unavailable";
				}
			}
		}

		private static string AssemblyReleaseDate
		{
			get { return "Release Date: " + App.AssemblyReleaseDate; }
		}

		private static string Category
		{
			get
			{
				try
				{
					// Frame 2 skips this getter and the public Warn or Write overload and lands on
					// the code that called Log. A call from the Registration constructor therefore
					// yields "Registration()".
					var method = new StackFrame(2).GetMethod();
					var name = method.DeclaringType.Name;
					var @object = method.IsConstructor ? "()" : "." + method.Name + "()";

					return name + @object;
				}
				catch
				{
					return "unknown";
				}
			}
		}

		#endregion

		#region Private Methods

		private static void Write(bool warn, DataAccess dataAccess, string category, string message, Exception exception)
		{
			if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Trace.IsEnabled)
			{
				if (warn && exception != null)
					System.Web.HttpContext.Current.Trace.Warn(category, message, exception);
				else if (warn)
					System.Web.HttpContext.Current.Trace.Warn(category, message);
				else
					System.Web.HttpContext.Current.Trace.Write(category, message);
			}

			// Only warnings reach the database, and only with a DataAccess that reports itself
			// connected; a null dataAccess makes the test false.
			if (warn && dataAccess?.Connected == true)
				try
				{
					using (var command = dataAccess.CreateSqlCommand(Sql.SaveErrorLog, true))
					{
						command
							.AddString("@AssemblyFileVersion", 80, AssemblyFileVersion)
							.AddString("@AssemblyReleaseDate", 80, AssemblyReleaseDate)
							.AddString("@Category", 80, category.Truncate(-80))
							.AddInt("@ErrorValue", -1)
							.AddString("@UserID", 15, dataAccess.CreateUsersServiceUserId);

						if (exception != null)
							command.AddString("@ErrorMessage", -1, $"{message}\r\n\r\n{exception}");
						else
							command.AddString("@ErrorMessage", -1, message);

						command.ExecuteNonQuery();
					}
				}
				catch
				{
				}
		}

		#endregion

		#region internal methods

		internal static void Warn(string message)
		{
			Write(true, null, Category, message, null);
		}

		internal static void Warn(string message, DataAccess dataAccess)
		{
			Write(true, dataAccess, Category, message, null);
		}

		internal static void Warn(string message, Exception exception)
		{
			Write(true, null, Category, message, exception);
		}

		internal static void Warn(string message, Exception exception, DataAccess dataAccess)
		{
			Write(true, dataAccess, Category, message, exception);
		}

		internal static void Write(string message)
		{
			Write(false, null, Category, message, null);
		}

		internal static void WriteAssemblyInfo()
		{
			Write(false, null, Category, AssemblyFileVersion + ", " + AssemblyReleaseDate, null);
		}

		#endregion
	}
}
