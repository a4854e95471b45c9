namespace Gallerel.Agent.Azure.Models
{
	using Gallerel.Libraries.Common.Generic;
	using log4net;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Compares this Azure storage with another
	/// </summary>
	/// <seealso cref="System.Collections.Generic.IEqualityComparer{Gallerel.Agent.Azure.Models.StorageAccountConfiguration}" />
	public class StorageComparer : IEqualityComparer<StorageAccountConfiguration>
	{
		/// <summary>
		/// One logger is shared by all comparer instances.
		/// </summary>
		static readonly ILog _log = LogManager.GetLogger("Storage Comparer");
		
		/// <summary>
		/// Equalses the specified x.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <returns></returns>
		public bool Equals(StorageAccountConfiguration x, StorageAccountConfiguration y)
		{
			try
			{
				// This also covers the case where both arguments are null.
				if (Object.ReferenceEquals(x, y))
				{
					return true;
				}

				if (x == null || y == null)
				{
					return false;
				}

				// Both Name and ConnectionString must match. They are passed different third
				// arguments, so the two fields are compared under different rules.
				return Strings.Compare(x.Name, y.Name, true) &&
					Strings.Compare(x.ConnectionString, y.ConnectionString, false);
			}
			catch (Exception ex)
			{
				// Any failure is logged and counted as "not equal", so a lookup never throws from
				// here.
				_log.Error("There is a problem to compare the two Azure storage instances", ex);

				return false;
			}
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns></returns>
		public int GetHashCode(StorageAccountConfiguration obj)
		{
			// Throws if obj is null. Only the connection string is hashed, since Name is compared
			// ignoring case; names differing only in case then only cost a collision.
			return (obj.ConnectionString ?? string.Empty).GetHashCode();
		}
	}
}
