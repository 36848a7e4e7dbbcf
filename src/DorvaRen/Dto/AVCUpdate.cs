/*
 * Flat update request holding a numeric transaction id and single strings for the transaction's
 * type, number, name, card number, sign-on, PCC and airline, plus a currency code, public token
 * and account number.
 */
namespace DorvaRen
{
    public class AVCUpdate
    {
        public long transactionId { get; set; }
        public string transType { get; set; }

        public string transNumber { get; set; }
        public string transName { get; set; }
        public string transCardNumber { get; set; }
        public string transSignOn { get; set; }
        public string transPCC { get; set; }
        public string transAirLine { get; set; }
       
        public string currencyCode { get; set; }

        public string publicToken { get; set; }

        public string accountNumber { get; set; }
    }
}
