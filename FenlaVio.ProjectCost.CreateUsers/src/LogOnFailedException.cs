namespace FenlaVio.ProjectCost.CreateUsers
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Raised when the SQL connection cannot be opened with the given login.
	/// </summary>
	[Serializable]
	public class LogOnFailedException : Exception
	{
		public LogOnFailedException()
		{
		}

		protected LogOnFailedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
