/*
 * Card details returned by card creation, copied field by field into the caller's response.
 * ReturnLabel also carries the client's own insufficient-funds message when the service is not
 * called.
 */
namespace DorvaRen
{
    public class VCNData
    {
        public string PUB_TOK { get; set; }
        public string VCN_IMAGE { get; set; }
        public string ACCOUNT_ID { get; set; }
        public string CUSTOMER_ID { get; set; }
        public string PAN { get; set; }
        public string CVV { get; set; }
        public string EXPIRY { get; set; }
        public string EMBOSSED_NAME { get; set; }
        public string VCN_ID { get; set; }
        public string ReturnLabel { get; set; }
    }
}
