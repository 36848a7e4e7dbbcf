/*
 * Describes one funding record: an integer id, sign-on id and PCC, plus account, account name and
 * currency strings.
 */
namespace DorvaRen
{
    public class AVCFund
    {
        public int fundingId { get; set; }
        public string SignonId { get; set; }
        public string SignonPcc { get; set; }
        public string fundingAccount { get; set; }
        public string fundingAccountName { get; set; }
        public string fundingCurrency { get; set; }

    }
}
