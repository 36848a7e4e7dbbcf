/*
 * Pairs a funding account name with its funding currency string, with no logic.
 */
namespace DorvaRen
{
    public class AVCCurrency
    {
        public string fundingAccountName { get; set; }
        public string fundingCurrency { get; set; }

    }
}
