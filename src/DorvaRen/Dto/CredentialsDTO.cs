/*
 * Holds one set of connection settings for the card service. VirtualCardClient picks an entry by
 * matching SignonId, SignonPcc, CountryCode and CurrencyCode, then reads it for the request URLs,
 * headers and body fields.
 */
namespace DorvaRen
{
    internal class CredentialsDTO
    {

        public string FundingID
        {
            get; set;
        }

        public string AccountName
        {
            get; set;
        }

        public string ProductID
        {
            get; set;
        }

        public string ClientID
        {
            get; set;
        }

        public string ClientSecret
        {
            get; set;
        }

        public string KeyID
        {
            get;
            set;
        }

        public string KeyValue
        {
            get; set;
        }

        public string Channel
        {
            get; set;
        }

        public string SignonId
        {
            get;
            set;
        }

        public string SignonPcc
        {
            get;
            set;
        }
        public string CountryCode
        {
            get;
            set;
        }
        public string CurrencyCode
        {
            get;
            set;
        }
        /// <summary>
        /// Base address: request paths such as "authentication" and "process" are appended by plain
        /// concatenation, so it needs its own trailing separator.
        /// </summary>
        public string ServiceUri
        {
            get; set;
        }
    }
}
