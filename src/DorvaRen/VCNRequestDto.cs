/*
 * Declares serializable data-transfer types for virtual card requests and responses, with no logic
 * beyond storing values. VCNRequestDto keeps each value in a private field behind a virtual
 * property; VCNResponseDto carries the matching results. VCUnloadRequest wraps an Input record
 * plus a method name, and VCUnloadResponse returns a Data record, an untyped row list and a
 * status. Input and Data use upper-case names and text values, so numbers cross this boundary as
 * strings.
 */
using System;
using System.Collections.Generic;

namespace DorvaRen
{
	/// <summary>
	/// Runtime serialization under this attribute captures fields rather than properties, so
	/// renaming a private field changes the serialized form.
	/// </summary>
	[Serializable]
	public class VCNRequestDto
	{
		/// <summary>
		/// Each field backs exactly one property below, one to one.
		/// </summary>
		private string _MethodName;
		private string _ImageCreate;
		private double _Amount;
		private string _FullName;
		private string _FirstName;
		private string _LastName;
		private string _AccountId;
		private string _ProductId;
		private string _RefId;
		private bool _IsActive;
		private string _ActiveDate;
		private string _PasswordId;
		private string _KeyId;
		private string _WRQC;
		private long _TransactionId;
		private string _TodayDateTime;
		private string _Tocken;
		private VCUnloadRequest _UnloadRequest;
		private string _PubToken;
		private string _sourceCurrency;
		private string _destinationCurrency;
		private double _convertedAmount;
		private double _conversionRate;
		private CYVIVOUpdate _cyvivoUpdate;
		private string _cyvivoFundingId;
		private double _cyvivoFundBalance;

		/// <summary>
		/// Virtual so a derived type can override the accessors; here every getter returns its
		/// field and every setter writes it unchanged.
		/// </summary>
		public virtual string MethodName
		{
			get
			{
				return _MethodName;
			}
			set
			{
				_MethodName = value;
			}
		}

		public virtual string ImageCreate
		{
			get
			{
				return _ImageCreate;
			}
			set
			{
				_ImageCreate = value;
			}
		}

		/// <summary>
		/// Starts at 0 until set, like every double field in this type.
		/// </summary>
		public virtual double Amount
		{
			get
			{
				return _Amount;
			}
			set
			{
				_Amount = value;
			}
		}

		public virtual string FullName
		{
			get
			{
				return _FullName;
			}
			set
			{
				_FullName = value;
			}
		}

		public virtual string FirstName
		{
			get
			{
				return _FirstName;
			}
			set
			{
				_FirstName = value;
			}
		}

		public virtual string LastName
		{
			get
			{
				return _LastName;
			}
			set
			{
				_LastName = value;
			}
		}

		public virtual string AccountId
		{
			get
			{
				return _AccountId;
			}
			set
			{
				_AccountId = value;
			}
		}

		public virtual string ProductId
		{
			get
			{
				return _ProductId;
			}
			set
			{
				_ProductId = value;
			}
		}

		public virtual string RefId
		{
			get
			{
				return _RefId;
			}
			set
			{
				_RefId = value;
			}
		}

		public virtual bool IsActive
		{
			get
			{
				return _IsActive;
			}
			set
			{
				_IsActive = value;
			}
		}

		public virtual string ActiveDate
		{
			get
			{
				return _ActiveDate;
			}
			set
			{
				_ActiveDate = value;
			}
		}

		public virtual string PasswordId
		{
			get
			{
				return _PasswordId;
			}
			set
			{
				_PasswordId = value;
			}
		}

		public virtual string KeyId
		{
			get
			{
				return _KeyId;
			}
			set
			{
				_KeyId = value;
			}
		}

		public virtual string WRQC
		{
			get
			{
				return _WRQC;
			}
			set
			{
				_WRQC = value;
			}
		}
		/// <summary>
		/// A long, matching the Int64 TransactionId kept in VirtualCardResponseDetails.
		/// </summary>
		public virtual long TransactionId
		{
			get
			{
				return _TransactionId;
			}
			set
			{
				_TransactionId = value;
			}
		}

		/// <summary>
		/// The property name differs in casing from its field; name-based serializers write
		/// ToDayDateTime.
		/// </summary>
		public virtual string ToDayDateTime
		{
			get
			{
				return _TodayDateTime;
			}
			set
			{
				_TodayDateTime = value;
			}
		}

		public virtual string Tocken
		{
			get
			{
				return _Tocken;
			}
			set
			{
				_Tocken = value;
			}
		}

		/// <summary>
		/// Exposes _UnloadRequest under a different name; null until assigned, so readers must
		/// check it.
		/// </summary>
		public virtual VCUnloadRequest VcUnloadRQ
		{
			get
			{
				return _UnloadRequest;
			}
			set
			{
				_UnloadRequest = value;
			}
		}

		public virtual string PubToken
		{
			get
			{
				return _PubToken;
			}
			set
			{
				_PubToken = value;
			}
		}

		public virtual string SourceCurrency
		{
			get
			{
				return _sourceCurrency;
			}
			set
			{
				_sourceCurrency = value;
			}
		}

		public virtual string DestinationCurrency
		{
			get
			{
				return _destinationCurrency;
			}
			set
			{
				_destinationCurrency = value;
			}
		}

		/// <summary>
		/// ConvertedAmount and ConversionRate stay 0 unless a caller sets them.
		/// </summary>
		public virtual double ConvertedAmount
		{
			get
			{
				return _convertedAmount;
			}
			set
			{
				_convertedAmount = value;
			}
		}

		public virtual double ConversionRate
		{
			get
			{
				return _conversionRate;
			}
			set
			{
				_conversionRate = value;
			}
		}

		/// <summary>
		/// Null until assigned, like every reference-typed field here.
		/// </summary>
		public virtual CYVIVOUpdate cyvivoUpdate
		{
			get
			{
				return _cyvivoUpdate;
			}
			set
			{
				_cyvivoUpdate = value;
			}
		}

		public virtual string cyvivoFundingId
	{
			get
			{
				return _cyvivoFundingId;
			}
			set
			{
				_cyvivoFundingId = value;
			}
		}

		/// <summary>
		/// Also present on VCNResponseDto and VirtualCardResponseDetails under the same name.
		/// </summary>
		public virtual double cyvivoFundBalance
	{
			get
			{
				return _cyvivoFundBalance;
			}
			set
			{
				_cyvivoFundBalance = value;
			}
		}
	}

	/// <summary>
	/// Auto-properties here are serialized through their compiler-generated backing fields.
	/// </summary>
	[Serializable]
	public class VCNResponseDto
	{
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
		public double ConvertedAmount { get; set; }
		public double ConversionRate { get; set; }
		public double cyvivoFundBalance { get; set; }
		/// <summary>
		/// Null unless the response carries unload details.
		/// </summary>
		public VCUnloadResponse UnloadRes { get; set; }
	}

	/// <summary>
	/// Pairs the Input record with the method name that selects the operation.
	/// </summary>
	[Serializable]
	public class VCUnloadRequest
    {
        public Input Input { get; set; }
        public string MethodName { get; set; }
    }
	/// <summary>
	/// Names are used as-is as keys by name-based serializers, so renaming a property changes the
	/// wire name.
	/// </summary>
	public class Input
	{
		public string IMAGE_CREATE { get; set; }
		/// <summary>
		/// Amounts are text here, so formatting a number into this string is the caller's task.
		/// </summary>
		public string AMOUNT { get; set; }
		public string EMBOSSED_NAME { get; set; }
		public string FIRST_NAME { get; set; }
		public string LAST_NAME { get; set; }
		public string PARENT_ACCOUNT { get; set; }
		/// <summary>
		/// The only non-string member; null means absent, which differs from 0.
		/// </summary>
		public int? PRODUCT_ID { get; set; }
		public string REF_ID { get; set; }
		public string IS_ACTIVE { get; set; }
		public string ACTIVE_DATE { get; set; }
		public string INPUT_ID { get; set; }
		public string INPUT_TYPE { get; set; }
		public string ALL_CARDS { get; set; }
		public string GET_SET { get; set; }
		public string STATUS { get; set; }
		public string AMOUNT_CCY { get; set; }
		public string SOURCE { get; set; }
		public string TXN_TYPE { get; set; }
		public string DEST_CCY { get; set; }
		public string SRC_CCY { get; set; }
		public string ACTIVITY_TYPE { get; set; }
		public string OPERATION_TYPE { get; set; }
		public string TC_ID { get; set; }
		public string ACCOUNT_ID { get; set; }
		/// <summary>
		/// Twelve free reference slots, numbered one to twelve.
		/// </summary>
		public string EXTERNAL_REF1 { get; set; }
		public string EXTERNAL_REF2 { get; set; }
		public string EXTERNAL_REF3 { get; set; }
		public string EXTERNAL_REF4 { get; set; }
		public string EXTERNAL_REF5 { get; set; }
		public string EXTERNAL_REF6 { get; set; }
		public string EXTERNAL_REF7 { get; set; }
		public string EXTERNAL_REF8 { get; set; }
		public string EXTERNAL_REF9 { get; set; }
		public string EXTERNAL_REF10 { get; set; }
		public string EXTERNAL_REF11 { get; set; }
		public string EXTERNAL_REF12 { get; set; }
	}

	[Serializable]
	public class VCUnloadResponse
    {
        public Data Data { get; set; }
        /// <summary>
        /// Rows are untyped objects, so readers must cast or inspect each element.
        /// </summary>
        public List<object> DataTable { get; set; }
        public string Status { get; set; }
    }
    /// <summary>
    /// Every value, including amounts, rates and balances, is a string that callers must parse to
    /// use as a number.
    /// </summary>
    public class Data
    {
        public string TXN_ID { get; set; }
        public string CONVERTED_AMOUNT { get; set; }
        public string RATE { get; set; }
        public string PADDING_AMOUNT { get; set; }
        public string PADDING_RATE { get; set; }
        public string AVAIL_BAL { get; set; }
        public string BLK_BAL { get; set; }
        public string LIMIT { get; set; }
        public string BIL_CAT_TYPE { get; set; }
    }
}
