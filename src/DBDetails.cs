/*
 * Holds a database connection string and the names of stored procedures as compile-time constants,
 * so callers refer to each procedure by member instead of repeating the literal; every procedure
 * constant's text equals its member name.
 */
namespace DorvaRen
{
	internal static class DBDetails
	{
		/// <summary>
		/// Being const, the value is copied into each use at compile time, so changing it means
		/// rebuilding the code that reads it.
		/// </summary>
		internal const string Connection = "Server=203.0.113.10,19923;Database=Live_Apisou;Integrated Security=SSPI;User ID=app_user;Password=<DB_PASSWORD>;Trusted_Connection=False;";

		/// <summary>
		/// The struct is only a grouping for the constants and is never instantiated for data; keep
		/// each value matching the database procedure name.
		/// </summary>
		internal struct StoredProcedures
		{
			internal const string GetCYVIVOCredentials = "GetCYVIVOCredentials";

			internal const string GetCYVIVOVirtualCardDetails = "GetCYVIVOVirtualCardDetails";

			internal const string GetCyvivoSupportedAirlines = "GetCyvivoSupportedAirlines";

			internal const string InsertCyvivoCredentials = "InsertCyvivoCredentials";

			internal const string InsertCyvivoFundingIds = "InsertCyvivoFundingIds";

			internal const string InsertVirtualCardDetails = "InsertVirtualCardDetails";

			internal const string UpdateVirtualCardDetails = "UpdateVirtualCardDetails";

			internal const string UpdateVirtualCardFOP = "UpdateVirtualCardFOP";

			internal const string GetCYVIVOVirtualCards = "GetCYVIVOVirtualCards";

			internal const string UpdateVirtualCardCyvivoUpdate = "UpdateVirtualCardCyvivoUpdate";
		}
	}
}
