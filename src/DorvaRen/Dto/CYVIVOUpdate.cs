/*
 * Update request shaped like AVCUpdate, except number, name, card number, PCC and airline are
 * string lists, so one request can carry several values for each.
 */
using System.Collections.Generic;

namespace DorvaRen
{
    public class CYVIVOUpdate
    {
        public long transactionId { get; set; }
        public string transType { get; set; }
        public string currencyCode { get; set; }
        /// <summary>
        /// Nothing here keeps the five lists the same length or aligned by index.
        /// </summary>
        public List<string> transNumber { get; set; }
        public List<string> transName { get; set; }
        public List<string> transCardNumber { get; set; }
        public string transSignOn { get; set; }
        public List<string> transPCC { get; set; }
        public List<string> transAirLine { get; set; }
        public string publicToken { get; set; }
        public string accountNumber { get; set; }
    }
}
