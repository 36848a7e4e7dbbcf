/*
 * Declares two internal data holders with no logic: a flat record of a virtual card's details,
 * covering card data, amounts and currencies, creator sign-on, funding and status flags, and a
 * code and name pair. Both keep only public auto-properties.
 */
using System;

namespace DorvaRen
{
	/// <summary>
	/// With no access modifier the class is internal to this assembly.
	/// </summary>
	class VirtualCardResponseDetails
	{
		/// <summary>
		/// Int64 is the same type as long, matching VCNRequestDto.TransactionId.
		/// </summary>
		public Int64 TransactionId { get; set; }
		public string PNR { get; set; }
		public string Tocken { get; set; }
		public string AccountNumber { get; set; }
		public string ExpiryDate { get; set; }
		public string ExpiryMonth { get; set; }		
		public string CVV { get; set; }
		public string PanNumber { get; set; }		
		public string CustomerId { get; set; }		
		public string AccountHolder { get; set; }		
		public string VCNId { get; set; }		
		public string PubToken { get; set; }		
		public string Status { get; set; }
		public string ReturnLabel { get; set; }
		/// <summary>
		/// Defaults to DateTime.MinValue until set.
		/// </summary>
		public DateTime ModifiedDate { get; set; }
		public double Amount { get; set; }
		public string VirtualCardCurrency { get; set; }
		public bool IsUnloaded { get; set; }
		public string AccountID { get; set; }
		public string CreatorSignOn { get; set; }
		public string CreatorSignOnPcc { get; set; }
		public string FundingId { get; set; }
		public string TicketingDate { get; set; }
		public string FOPType { get; set; }
		public string Remarks { get; set; }
		public string ProductID { get; set; }
		public string PNRCurrency { get; set; }
		public double ConversionRate { get; set; }
		public double PNRAmount { get; set; }
		public bool IsUpdated { get; set; }
		/// <summary>
		/// Nullable, so it has three states: null means not recorded, which differs from false.
		/// </summary>
		public bool? IsCyvivoUpdated { get; set; }
		public double cyvivoFundBalance { get; set; }
		public string TransNumber { get; set; }
		public string TransName { get; set; }
		public string TransCardNumber { get; set; }
		public string TransSignOn { get; set; }
		public string TransPCC { get; set; }
		public string TransAirLine { get; set; }
	}

	/// <summary>
	/// A plain code and name pair with no validation.
	/// </summary>
	class AirlineCodes
	{
		public string Code { get; set; }
		public string Name { get; set; }
	}
}
