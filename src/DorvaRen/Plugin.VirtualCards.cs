/*
 * Issues, checks, unloads and updates virtual cards for the booking shown in a PNR viewer, and
 * manages placeholder text in a service URI text box. Each service method first builds a sign-on
 * context from the viewer's connection (country code, sign-on id, PCC). It then takes the first
 * matching entry in VirtualCardClient.CYVIVOCredentials and signs the request by AES-encrypting
 * "seconds since 1 Jan 2015" plus a password id with that entry's hex key. Requests go through
 * VirtualCardClient.Invoke. Encrypted fields of an issued card come back as hex and are decrypted
 * with the same key. Results are stored through TransactionData, and a successful unload also
 * reloads the gridBlockUnload grid, while most failures are swallowed so callers get default
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Travelport.Smartpoint.Helpers.UI;
using Travelport.TravelData;
using System.Windows.Media;
using Travelport.MvvmHelper;
using Newtonsoft.Json;
using Wpf = System.Windows.Controls;

namespace DorvaRen
{
    public sealed partial class Plugin : HostPlugin
    {
        /// <summary>
        /// Clears the box only when it holds the exact placeholder literal, so a URI the user
        /// already typed survives a refocus. This literal must stay identical in all three
        /// handlers, or the placeholder is never cleared.
        /// </summary>
        private void serviceUri_GotFocus(object sender, RoutedEventArgs e)
        {
            var txtbox = (TextBox)sender;
            if (txtbox.Text == "Input Service Uri here...")
            {
                txtbox.Clear();
                txtbox.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Puts the grey placeholder back only when the user leaves the box empty; any non-empty
        /// text, even spaces, is kept as typed.
        /// </summary>
        private void serviceUri_LostFocus(object sender, RoutedEventArgs e)
        {
            var txtbox = (TextBox)sender;
            if (string.IsNullOrEmpty(txtbox.Text))
            {
                txtbox.Text = "Input Service Uri here...";
                txtbox.Foreground = Brushes.Gray;
            }
        }

        /// <summary>
        /// Runs once when the control is created, so an empty box starts out showing the grey
        /// placeholder instead of blank.
        /// </summary>
        private void serviceUri_Initialized(object sender, EventArgs e)
        {
            var txtbox = (TextBox)sender;
            if (string.IsNullOrEmpty(txtbox.Text))
            {
                txtbox.Text = "Input Service Uri here...";
                txtbox.Foreground = Brushes.Gray;
            }
        }

        string logFilePath = "";
        /// <summary>
        /// Requests a new virtual card for the open booking. It returns a fully filled details
        /// object only when the service sends back both an expiry date and a PAN. For status "51"
        /// with a label, only ReturnLabel and the fund balance are filled. In every other case,
        /// including any exception, it returns an empty object. Only the fully filled case is saved
        /// through TransactionData.InsertVirtualCardDetails.
        /// </summary>
        internal VirtualCardResponseDetails VirtualCardIssue(PnrViewerControl pnrViewer, string VCNCurrency, string transactionCurrency, double cyvivoFundBalance, double Amount = 0)
        {
            VCNRequestDto vcnDetail = new VCNRequestDto();
            VCNResponseDto vcnResponse = null;
            VirtualCardResponseDetails virtualCard = new VirtualCardResponseDetails();



            try
            {
                VirtualCardClient VcClient = new VirtualCardClient();
                double amount = 0;
                string firstName = "";
                string lastName = "";
                try
                {
                    // Amount of 0 means "derive it from the booking": only filed fares with no
                    // forms of payment count, each fare adding passenger count times TotalAmount.
                    // Example: fares of 2 × 150.5 and 1 × 100 give 401.
                    if (Amount == 0)
                    {
                        for (int i = 0; i < pnrViewer.BookingFile.FiledFares.Count; i++)
                        {
                            if (pnrViewer.BookingFile.FiledFares[i].FormOfPayments == null || (pnrViewer.BookingFile.FiledFares[i].FormOfPayments != null && pnrViewer.BookingFile.FiledFares[i].FormOfPayments.Count <= 0))
                            {
                                for (int j = 0; j < pnrViewer.BookingFile.FiledFares[i].Fares.Count; j++)
                                {
                                    amount += (Convert.ToInt32(pnrViewer.BookingFile.FiledFares[i].Fares[j].Passengers.Count) * Convert.ToDouble(pnrViewer.BookingFile.FiledFares[i].Fares[j].TotalAmount));

                                    // The name comes from the first passenger of the first fare of
                                    // the first qualifying filed fare; once firstName is set,
                                    // later fares cannot overwrite it.
                                    if (j == 0 && string.IsNullOrEmpty(firstName))
                                    {
                                        firstName = pnrViewer.BookingFile.FiledFares[i].Fares[j].Passengers[0].FirstName;
                                        lastName = pnrViewer.BookingFile.FiledFares[i].Fares[j].Passengers[0].LastName;
                                    }
                                    // A currency passed in as null or empty falls back to the
                                    // first counted fare's TotalAmountCurrency and is then kept; a
                                    // currency the caller supplied is never replaced.
                                    if (string.IsNullOrEmpty(VCNCurrency))
                                    {
                                        VCNCurrency = pnrViewer.BookingFile.FiledFares[i].Fares[j].TotalAmountCurrency;
                                    }
                                    if (string.IsNullOrEmpty(transactionCurrency))
                                    {
                                        transactionCurrency = pnrViewer.BookingFile.FiledFares[i].Fares[j].TotalAmountCurrency;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        amount = Amount;

                        // With an explicit amount the name comes from passenger number 1 of type
                        // ADULT. If there is none, FirstOrDefault yields null, the property access
                        // throws, and the inner catch returns the still-empty details.
                        firstName = pnrViewer.BookingFile.Passengers.FirstOrDefault(adult => adult.PassengerNumber == 1 && adult.PassengerType == PassengerType.ADULT).FirstName;
                        lastName = pnrViewer.BookingFile.Passengers.FirstOrDefault(adult => adult.PassengerNumber == 1 && adult.PassengerType == PassengerType.ADULT).LastName;

                    }
                    // The list from GetCurrentSignOnPCC is read with element 1 as the PCC here;
                    // KuwaitOnlyAccess reads element 0 as an agency name.
                    var SignOnPCC = GetCurrentSignOnPCC();
                    var SmartpointConnection = ((SmartpointUserControl)pnrViewer.DataContext).Connection;
                    var HostUserInfo = SmartpointConnection.HostUserSettings;
                    String IsoCountryCode = HostUserInfo.CurrentAgencyInformation.IsoCountryCode;
                    string CreatorSignOn = pnrViewer.BookingFile.CurrentAgencySignOnIdentifier;
                    // A non-empty sign-on list supplies the PCC; otherwise the connection's
                    // current PCC is used.
                    string CreatorSignOnPcc = SignOnPCC != null && SignOnPCC.Count > 0 ? SignOnPCC[1] : HostUserInfo.CurrentPcc;
                    string TicketingCurrency = VCNCurrency;
                    // The credential must match PCC, sign-on id, country and currency together.
                    // With no match, res is null, reading KeyValue throws, and the method ends
                    // with empty details.
                    var res = VirtualCardClient.CYVIVOCredentials.Value.FirstOrDefault(Credentials => Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode && Credentials.CurrencyCode == TicketingCurrency);
                    var KeyValue = res.KeyValue;
                    String passwordId = pnrViewer.BookingFile.RecordLocator;

                    vcnDetail.FullName = firstName + " " + lastName;
                    vcnDetail.FirstName = firstName;
                    vcnDetail.LastName = lastName;
                    // Rounded to three decimals, e.g. 401.12345 becomes 401.123; this rounded
                    // value is also stored later as PNRAmount.
                    vcnDetail.Amount = Math.Round(amount, 3);
                    // The timestamp string is parsed back on the next line, so the signed seconds
                    // value matches the text sent in ToDayDateTime.
                    vcnDetail.ToDayDateTime = DateTime.UtcNow.ToString("yyy-MM-dd hh:mm:ss");

                    // Signed value is the seconds since 2015-01-01 as text followed by the record
                    // locator. Example: a time one day after that epoch and locator ABC123 give
                    // "86400ABC123".
                    string Value = (DateTime.Parse(vcnDetail.ToDayDateTime) - DateTime.Parse("01 Jan 2015 00:00:00")).TotalSeconds.ToString() + passwordId;
                    string EncryptedKey = EncryptAES(KeyValue, Value);
                    vcnDetail.PasswordId = passwordId;
                    vcnDetail.KeyId = KeyValue;
                    vcnDetail.WRQC = EncryptedKey;
                    // Random.Next(10000000) yields 0 to 9999999, so ids range from 1 to 10000000;
                    // the same id is copied into the saved record.
                    vcnDetail.TransactionId = new Random().Next(10000000) + 1;
                    // The TryParse results are ignored. A currency text that is not a
                    // VCNCurrencyCode name leaves the enum at 0, so "0" is sent as the numeric
                    // currency code.
                    Enum.TryParse(transactionCurrency, out VCNCurrencyCode SourceCurrencyEnum);
                    Enum.TryParse(VCNCurrency, out VCNCurrencyCode destinationCurrenyEnum);
                    vcnDetail.SourceCurrency = ((int)SourceCurrencyEnum).ToString();
                    vcnDetail.DestinationCurrency = ((int)destinationCurrenyEnum).ToString();
                    vcnDetail.cyvivoFundBalance = cyvivoFundBalance;
                    // Invoke receives the same country, sign-on, PCC and currency that selected
                    // the credential.
                    VCNResponseDto invokeResponse = VcClient.Invoke(vcnDetail, IsoCountryCode, CreatorSignOn, CreatorSignOnPcc, TicketingCurrency);
                    if (invokeResponse != null && !string.IsNullOrEmpty(invokeResponse.ExpiryDate) && !string.IsNullOrEmpty(invokeResponse.PanNumber))
                    {
                        vcnResponse = new VCNResponseDto();
                        vcnResponse.AccountHolder = invokeResponse.AccountHolder;
                        vcnResponse.CustomerId = invokeResponse.CustomerId;
                        var expiryData = DecryptAES(KeyValue, invokeResponse.ExpiryDate);
                        if (!string.IsNullOrEmpty(expiryData))
                        {
                            // PaddingMode.Zeros decryption leaves the padding bytes in place, and
                            // Trim does not remove NUL characters, so they are stripped here. A
                            // 4-character result is read as YYMM, e.g. "2712" becomes year "2027"
                            // and month "12".
                            var expirydateData = expiryData.Replace("\0", "");
                            if (expirydateData.Length == 4)
                            {
                                vcnResponse.ExpiryDate = Get4LetterYear(Convert.ToInt16(expirydateData.Substring(0, 2)));
                                vcnResponse.ExpiryMonth = expirydateData.Substring(2, 2);
                            }
                        }
                        var CVVData = DecryptAES(KeyValue, invokeResponse.CVV);
                        if (!string.IsNullOrEmpty(CVVData))
                        {
                            vcnResponse.CVV = CVVData.Replace("\0", "");
                        }
                        // The decrypted PAN is stored both as PanNumber and as AccountNumber; the
                        // service's own AccountNumber goes to AccountID later.
                        var PANNumber = DecryptAES(KeyValue, invokeResponse.PanNumber);
                        if (!string.IsNullOrEmpty(PANNumber))
                        {
                            vcnResponse.PanNumber = PANNumber.Replace("\0", "");
                            vcnResponse.AccountNumber = PANNumber.Replace("\0", "");
                        }
                        vcnResponse.Tocken = invokeResponse.Tocken;
                        vcnResponse.PubToken = invokeResponse.PubToken;
                        vcnResponse.VCNId = invokeResponse.VCNId.Trim(' ');
                        vcnResponse.Status = invokeResponse.Status;
                        // Status "000" is shown as "Open"; any other status on a response that
                        // carried a PAN and expiry date is shown as "Unavailable".
                        vcnResponse.ReturnLabel = invokeResponse.Status == "000" ? "Open" : "Unavailable";
                        vcnResponse.ConvertedAmount = invokeResponse.ConvertedAmount;
                        vcnResponse.ConversionRate = invokeResponse.ConversionRate;
                        vcnResponse.cyvivoFundBalance = invokeResponse.cyvivoFundBalance;

                    }
                    else if (invokeResponse != null && !string.IsNullOrEmpty(invokeResponse.Status) && !string.IsNullOrEmpty(invokeResponse.ReturnLabel) && invokeResponse.Status == "51")
                    {
                        // On status "51" only the label and balance reach the caller; vcnResponse
                        // stays null, so nothing is saved.
                        virtualCard.ReturnLabel = invokeResponse.ReturnLabel;
                        virtualCard.cyvivoFundBalance = invokeResponse.cyvivoFundBalance;
                    }
                    // Amount is the service's converted amount, while PNRAmount and PNRCurrency
                    // keep the rounded request amount and the fare currency, so both sides of the
                    // conversion are recorded.
                    if (vcnResponse != null)
                    {
                        virtualCard.TransactionId = vcnDetail.TransactionId;
                        virtualCard.PNR = pnrViewer.BookingFile.RecordLocator;
                        virtualCard.AccountHolder = vcnResponse.AccountHolder;
                        virtualCard.AccountNumber = vcnResponse.AccountNumber;
                        virtualCard.CustomerId = vcnResponse.CustomerId;
                        virtualCard.CVV = vcnResponse.CVV;
                        virtualCard.ExpiryDate = vcnResponse.ExpiryDate;
                        virtualCard.ExpiryMonth = vcnResponse.ExpiryMonth;
                        virtualCard.PanNumber = vcnResponse.PanNumber;
                        virtualCard.PubToken = vcnResponse.PubToken;
                        virtualCard.ReturnLabel = vcnResponse.ReturnLabel;
                        virtualCard.Status = vcnResponse.Status;
                        virtualCard.Tocken = vcnResponse.Tocken;
                        virtualCard.VCNId = vcnResponse.VCNId;
                        // Record time uses local time, while the request signature uses UTC.
                        virtualCard.ModifiedDate = DateTime.Now;
                        virtualCard.Amount = vcnResponse.ConvertedAmount;
                        virtualCard.VirtualCardCurrency = res.CurrencyCode;
                        virtualCard.AccountID = invokeResponse != null && !string.IsNullOrEmpty(invokeResponse.AccountNumber) ? invokeResponse.AccountNumber : string.Empty;
                        virtualCard.CreatorSignOn = CreatorSignOn;
                        virtualCard.CreatorSignOnPcc = CreatorSignOnPcc;
                        virtualCard.FundingId = res.FundingID;
                        virtualCard.ProductID = res.ProductID;
                        virtualCard.PNRCurrency = transactionCurrency;
                        virtualCard.PNRAmount = vcnDetail.Amount;
                        virtualCard.ConversionRate = vcnResponse.ConversionRate;
                        virtualCard.cyvivoFundBalance = vcnResponse.cyvivoFundBalance;
                        TransactionData.InsertVirtualCardDetails(virtualCard);

                    }

                }
                catch (Exception ex)
                {
                    // The exception is dropped. If the insert itself fails, the caller still
                    // receives the filled object even though no record was stored.
                    ex.Source = null;
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner block, such as constructing the
                // VirtualCardClient.
                ex.Source = null;
            }

            return virtualCard;
        }

        #region GET_SET_STATUS
        /// <summary>
        /// Asks the service for card status with method GET_SET_STATUS. Unlike the other calls, it
        /// uses BookingFile.CreatorSignOn, the class-level SignOnPCC, a credential matched without
        /// currency, and the agency's AAT currency. A null service reply becomes an empty DTO, but
        /// an exception returns null.
        /// </summary>
        internal VCNResponseDto SetVirtualCardStatus(PnrViewerControl pnrViewer)
        {
            VCNResponseDto vcnResponse = null;
            try
            {
                var firstName = pnrViewer.BookingFile.Passengers.FirstOrDefault(adult => adult.PassengerNumber == 1 && adult.PassengerType == PassengerType.ADULT).FirstName;
                var lastName = pnrViewer.BookingFile.Passengers.FirstOrDefault(adult => adult.PassengerNumber == 1 && adult.PassengerType == PassengerType.ADULT).LastName;
                var SmartpointConnection = ((SmartpointUserControl)pnrViewer.DataContext).Connection;
                var HostUserInfo = SmartpointConnection.HostUserSettings;
                string IsoCountryCode = HostUserInfo.CurrentAgencyInformation.IsoCountryCode;
                string CreatorSignOn = pnrViewer.BookingFile.CreatorSignOn;
                string CreatorSignOnPcc = SignOnPCC != null && SignOnPCC.Count > 0 ? SignOnPCC[1] : HostUserInfo.CurrentPcc;
                string CurrencyCode = HostUserInfo.CurrentAgencyInformation.AAAandAATInformation.AatCurrency.Code;

                var res = VirtualCardClient.CYVIVOCredentials.Value.FirstOrDefault(Credentials => Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode);
                var KeyValue = res.KeyValue;
                // Password id is random, from 101 to 10000100, instead of the record locator used
                // by the other requests.
                var passwordID = new Random().Next(10000000) + 101;
                string passwordId = passwordID.ToString();

                VCNRequestDto VcRequest = new VCNRequestDto();
                VcRequest.ToDayDateTime = DateTime.UtcNow.ToString("yyy-MM-dd hh:mm:ss");
                string Value = (DateTime.Parse(VcRequest.ToDayDateTime) - DateTime.Parse("01 Jan 2015 00:00:00")).TotalSeconds.ToString() + passwordId;

                string EncryptedKey = EncryptAES(KeyValue, Value);
                VcRequest.PasswordId = passwordId;
                VcRequest.KeyId = KeyValue;
                VcRequest.WRQC = EncryptedKey;
                VcRequest.MethodName = "GET_SET_STATUS";


                VirtualCardClient VcClient = new VirtualCardClient();


                vcnResponse = VcClient.Invoke(VcRequest, IsoCountryCode, CreatorSignOn, CreatorSignOnPcc, CurrencyCode);
                if (vcnResponse == null)
                {
                    vcnResponse = new VCNResponseDto();

                }

            }
            catch (Exception)
            {

            }
            return vcnResponse;
        }
        #endregion

        #region EncryptDecrypt

        /// <summary>
        /// Converts the hex key to bytes, encrypts the ASCII bytes of the input, and returns
        /// uppercase hex without dashes, e.g. bytes 0x0A 0xFF become "0AFF". The key must decode to
        /// 16, 24 or 32 bytes (32, 48 or 64 hex characters), or setting aes.Key throws.
        /// </summary>
        private static string EncryptAES(string key, string input)
        {
            byte[] binKey = StringToByteArray(key);

            byte[] result = AESEncrypt(Encoding.ASCII.GetBytes(input), binKey);

            return BitConverter.ToString(result).Replace("-", "");

        }

        /// <summary>
        /// Each pair of characters forms one byte, high nibble first: "1F" gives (1 &lt;&lt; 4) +
        /// 15 = 31. Odd-length input throws before any work is done.
        /// </summary>
        private static byte[] StringToByteArray(string hex)
        {
            if (hex.Length % 2 == 1)
            {
                throw new Exception("The binary key or input text cannot have an odd number of digits");
            }
            byte[] arr = new byte[hex.Length >> 1];
            for (int i = 0; i < hex.Length >> 1; i++)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }
            return arr;
        }

        /// <summary>
        /// ECB uses no IV, so the same key and input always give the same output. Zero padding
        /// fills the input up to a 16-byte multiple, e.g. an 11-byte value encrypts to 16 bytes,
        /// which is 32 hex characters.
        /// </summary>
        private static byte[] AESEncrypt(byte[] original, byte[] key)
        {

            using AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            aes.Key = key;
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.Zeros;

            using ICryptoTransform encryptor = aes.CreateEncryptor();
            return encryptor.TransformFinalBlock(original, 0, original.Length);

        }

        /// <summary>
        /// Characters below ':' are digits and have '0' subtracted; others have '7' (55)
        /// subtracted, so 'A' gives 10 and 'F' gives 15. The input is expected to be uppercase hex,
        /// since no character is validated.
        /// </summary>
        private static int GetHexVal(char hex) => hex - (hex < ':' ? '0' : '7');

        /// <summary>
        /// Reverses EncryptAES: hex input and hex key in, ASCII text out. Trim removes whitespace
        /// but not the NUL padding bytes, which callers strip themselves.
        /// </summary>
        public static string DecryptAES(string key, string input)
        {
            byte[] binKey = StringToByteArray(key);

            byte[] result = AESDecrypt(StringToByteArray(input), binKey);
            return Encoding.ASCII.GetString(result).Trim();
        }

        /// <summary>
        /// Key, ECB mode and zero padding must match AESEncrypt, or the decrypted text is garbage
        /// instead of an error.
        /// </summary>
        private static byte[] AESDecrypt(byte[] original, byte[] key)
        {
            using AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            aes.Key = key;
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.Zeros;

            using ICryptoTransform decryptor = aes.CreateDecryptor();
            return decryptor.TransformFinalBlock(original, 0, original.Length);
        }

        /// <summary>
        /// Prefixes the first two digits of the current year, e.g. 27 in a year starting "20" gives
        /// "2027".
        /// </summary>
        public string Get4LetterYear(int twoLetterYear)
        {
            int firstTwoLetterOfCurrentYear = Convert.ToInt32(DateTime.Now.Year.ToString().Substring(0, 2));
            return Get4LetterYear(twoLetterYear, firstTwoLetterOfCurrentYear);
        }

        /// <summary>
        /// Plain string concatenation with no zero-padding of the two-digit part.
        /// </summary>
        public string Get4LetterYear(int twoLetterYear, int firstTwoDigits)
        {
            return firstTwoDigits.ToString() + twoLetterYear.ToString();
        }

        #endregion

        /// <summary>
        /// Returns true only when a session exists, the agency country is "KW" and the AAT currency
        /// is "KWD". When checkCredentialsExist is true, a credential must also match PCC, sign-on
        /// id and country, in any currency. A null viewer or any other exception gives false.
        /// </summary>
        public bool KuwaitOnlyAccess(bool checkCredentialsExist = true)
        {

            PnrViewerControl pnrViewer = UIHelper.Instance.CurrentPnrViewerControl;

            try
            {
                var HostUserInfo = ((SmartpointUserControl)pnrViewer.DataContext).Connection.HostUserSettings;

                // if no sesion, it is unavailable
                if (!HostUserInfo.IsCurrentSessionNull)
                {

                    var IsoCountryCode = HostUserInfo.CurrentAgencyInformation.IsoCountryCode;
                    // A missing booking gives a null sign-on instead of throwing, which then takes
                    // part in the credential match as null.
                    var CreatorSignOn = pnrViewer.BookingFile?.CurrentAgencySignOnIdentifier;

                    var CreatorSignOnPcc = SignOnPCC != null && SignOnPCC.Count > 0 ? SignOnPCC[1] : HostUserInfo.CurrentPcc;
                    var SignOnAgencyName = SignOnPCC != null && SignOnPCC.Count > 0 ? SignOnPCC[0] : pnrViewer.BookingFile?.OwningAgencyName;

                    var CurrencyCode = HostUserInfo.CurrentAgencyInformation.AAAandAATInformation.AatCurrency.Code;

                    if (checkCredentialsExist)
                    {
                        var res = VirtualCardClient.CYVIVOCredentials.Value.FirstOrDefault(Credentials => Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode);
                        return IsoCountryCode == "KW" && CurrencyCode == "KWD" && res != null;
                    }

                    return IsoCountryCode == "KW" && CurrencyCode == "KWD";
                }
            }
            catch (Exception ex)
            {
                ex.Source = null;
            }
            return false;
        }

        /// <summary>
        /// Sends a LOAD_UNLOAD request for a stored card, using the card's own amount, currency,
        /// account id and PNR. It returns true only when the nested UnloadRes status is "000". In
        /// that case the record is marked unloaded and the grid is reloaded; otherwise a message
        /// box reports failure.
        /// </summary>
        internal bool VirtualCardUnloadAmount(PnrViewerControl pnrViewer, VirtualCardResponseDetails VirtualCard)
        {

            bool VirtualCardUnloaded = false;
            try
            {


                VirtualCardClient VcClient = new VirtualCardClient();

                var SignOnPCC = GetCurrentSignOnPCC();
                var SmartpointConnection = ((SmartpointUserControl)pnrViewer.DataContext).Connection;
                var HostUserInfo = SmartpointConnection.HostUserSettings;
                String IsoCountryCode = HostUserInfo.CurrentAgencyInformation.IsoCountryCode;
                string CreatorSignOn = pnrViewer.BookingFile.CurrentAgencySignOnIdentifier;
                string CreatorSignOnPcc = SignOnPCC != null && SignOnPCC.Count > 0 ? SignOnPCC[1] : HostUserInfo.CurrentPcc;

                // The credential is chosen by the card's stored currency rather than the
                // booking's, so a card is unloaded with the key that matches its own currency.
                string TicketingCurrency = VirtualCard.VirtualCardCurrency;

                var res = VirtualCardClient.CYVIVOCredentials.Value.FirstOrDefault(Credentials => Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode && Credentials.CurrencyCode == TicketingCurrency);
                var KeyValue = res.KeyValue;

                VCUnloadRequest VcUnloadRequest = new VCUnloadRequest();
                VcUnloadRequest.MethodName = "LOAD_UNLOAD";
                VcUnloadRequest.Input = new Input();

                VcUnloadRequest.Input.AMOUNT = Convert.ToString(VirtualCard.Amount);
                Enum.TryParse(VirtualCard.VirtualCardCurrency, out VCNCurrencyCode vcCurrencyEnum);
                // The currency is sent as the enum's numeric value; a name that does not parse
                // becomes "0".
                VcUnloadRequest.Input.AMOUNT_CCY = ((int)vcCurrencyEnum).ToString();
                VcUnloadRequest.Input.INPUT_ID = VirtualCard.AccountID;
                VcUnloadRequest.Input.INPUT_TYPE = "A";
                VcUnloadRequest.Input.SOURCE = "web portal";
                VcUnloadRequest.Input.TXN_TYPE = "F";


                VCNRequestDto VcRequest = new VCNRequestDto();
                VcRequest.VcUnloadRQ = new VCUnloadRequest();
                VcRequest.MethodName = "LOAD_UNLOAD";
                VcRequest.VcUnloadRQ = VcUnloadRequest;
                VcRequest.PasswordId = VirtualCard.PNR;
                VcRequest.ToDayDateTime = DateTime.UtcNow.ToString("yyy-MM-dd hh:mm:ss");
                // Signed the same way as issuing: seconds since the 2015 epoch followed by the
                // card's PNR.
                string Value = (DateTime.Parse(VcRequest.ToDayDateTime) - DateTime.Parse("01 Jan 2015 00:00:00")).TotalSeconds.ToString() + VcRequest.PasswordId;
                VcRequest.WRQC = EncryptAES(KeyValue, Value);
                VcRequest.KeyId = KeyValue;
                VCNResponseDto UnloadResponse = VcClient.Invoke(VcRequest, IsoCountryCode, CreatorSignOn, CreatorSignOnPcc, TicketingCurrency);
                // Only identifying fields and the result flags are copied, and this object is what
                // UpdateVirtualCardDetails receives on success.
                VirtualCardResponseDetails virtualCard = new VirtualCardResponseDetails();
                virtualCard.TransactionId = VirtualCard.TransactionId;
                virtualCard.PNR = VirtualCard.PNR;
                virtualCard.AccountNumber = VirtualCard.AccountNumber;
                virtualCard.CreatorSignOn = VirtualCard.CreatorSignOn;
                virtualCard.CreatorSignOnPcc = VirtualCard.CreatorSignOnPcc;
                virtualCard.FundingId = VirtualCard.FundingId;
                // Success is judged only by UnloadRes.Status; the top-level response status is not
                // consulted.
                if (UnloadResponse != null && UnloadResponse.UnloadRes != null && UnloadResponse.UnloadRes.Status.Trim() == "000")
                {
                    VirtualCardUnloaded = true;
                    virtualCard.ReturnLabel = "Unloaded";
                    virtualCard.IsUnloaded = true;
                    TransactionData.UpdateVirtualCardDetails(virtualCard);
                    var DataSource = TransactionData.GetCYVIVOVirtualCardDetails(CreatorSignOn, CreatorSignOnPcc, res.FundingID);
                    // Column 2 is fixed at 233 for up to 15 rows and at 218 from 16 rows on, with
                    // Width, MinWidth and MaxWidth set together so the column cannot resize.
                    if (DataSource.Count <= 15)
                    {
                        gridBlockUnload.Columns[2].Width = 233;
                        gridBlockUnload.Columns[2].MaxWidth = 233;
                        gridBlockUnload.Columns[2].MinWidth = 233;
                    }
                    else
                    {
                        gridBlockUnload.Columns[2].Width = 218;
                        gridBlockUnload.Columns[2].MaxWidth = 218;
                        gridBlockUnload.Columns[2].MinWidth = 218;

                    }
                    // The grid is reloaded from storage, filtered by sign-on, PCC and funding id,
                    // so the unloaded card shows its new state.
                    gridBlockUnload.ItemsSource = DataSource;
                    gridBlockUnload.Items.Refresh();
                }
                else
                {
                    // On failure the details object is filled but never saved.
                    VirtualCardUnloaded = false;
                    virtualCard.ReturnLabel = VirtualCard.ReturnLabel;
                    virtualCard.IsUnloaded = false;
                    UIHelper.Instance.ShowMessageBox("Amount unload unsuccessful.", MessageBoxImage.Asterisk);
                }


            }
            catch (Exception)
            {
                // The flag keeps a second failure message away: if the grid refresh throws after a
                // successful unload, no message is shown and true is still returned.
                if (!VirtualCardUnloaded)
                    UIHelper.Instance.ShowMessageBox("Amount unload unsuccessful.", MessageBoxImage.Asterisk);
            }

            return VirtualCardUnloaded;
        }

        /// <summary>
        /// Returns the funding account's available balance from GET_FUNDING_BALANCE. The body has
        /// no await, so it runs synchronously and returns a completed task. Any failure, a
        /// non-"000" status or a reply of another type yields 0, which matches a real zero balance.
        /// </summary>
        internal async Task<Double> CYVIVOFundingAccountBalance(PnrViewerControl pnrViewer, String VCNCurrency)
        {
            double AvailableAmount = 0;

            try
            {

                VCNRequestDto VcRequest = new VCNRequestDto();
                VirtualCardClient VcClient = new VirtualCardClient();
                try
                {
                    var SignOnPCC = GetCurrentSignOnPCC();
                    var SmartpointConnection = ((SmartpointUserControl)pnrViewer.DataContext).Connection;
                    var HostUserInfo = SmartpointConnection.HostUserSettings;
                    String IsoCountryCode = HostUserInfo.CurrentAgencyInformation.IsoCountryCode;
                    string CreatorSignOn = pnrViewer.BookingFile.CurrentAgencySignOnIdentifier;
                    string CreatorSignOnPcc = SignOnPCC != null && SignOnPCC.Count > 0 ? SignOnPCC[1] : HostUserInfo.CurrentPcc;
                    string TicketingCurrency = VCNCurrency;

                    var res = VirtualCardClient.CYVIVOCredentials.Value.FirstOrDefault(Credentials => Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode && Credentials.CurrencyCode == TicketingCurrency);
                    var KeyValue = res.KeyValue;

                    String PnrNO = pnrViewer.BookingFile.RecordLocator;
                    VcRequest.ToDayDateTime = DateTime.UtcNow.ToString("yyy-MM-dd hh:mm:ss");
                    string Value = (DateTime.Parse(VcRequest.ToDayDateTime) - DateTime.Parse("01 Jan 2015 00:00:00")).TotalSeconds.ToString() + PnrNO;
                    string encryptedValue = EncryptAES(KeyValue, Value);
                    VcRequest.PasswordId = PnrNO;
                    VcRequest.KeyId = KeyValue;
                    VcRequest.WRQC = encryptedValue;
                    VcRequest.cyvivoFundingId = res.FundingID;
                    VcRequest.MethodName = "GET_FUNDING_BALANCE";
                    // The as-cast turns a reply of any other DTO type into null, which then reads
                    // as balance 0.
                    AVCGetBalanceResponse BalanceResponse = VcClient.Invoke(VcRequest, IsoCountryCode, CreatorSignOn, CreatorSignOnPcc, TicketingCurrency) as AVCGetBalanceResponse;
                    if (BalanceResponse != null && BalanceResponse.Status.Trim() == "000")
                    {
                        // A null AVAIL_BAL is treated as "0.0" before conversion.
                        AvailableAmount = Convert.ToDouble(BalanceResponse.Data.AVAIL_BAL != null ? BalanceResponse.Data.AVAIL_BAL : "0.0");
                    }

                }
                catch (Exception ex)
                {
                    ex.Source = null;
                }


            }
            catch (Exception ex)
            {
                ex.Source = null;
            }
            return AvailableAmount;
        }



        #region CYVIVOUpdate
        /// <summary>
        /// Reports external activity for a card with CREATE_UPDATE_EXTERNAL_ACTIVITY and saves the
        /// outcome flag. It returns true only for status "000" and false for any failure or
        /// exception.
        /// </summary>
        internal bool CYVIVOUpdate(PnrViewerControl pnrViewer, CYVIVOUpdate cyvivoUpdate, string PNR)
        {
            bool cyvivoUpdateStatus = false;
            try
            {


                VCNRequestDto VcRequest = new VCNRequestDto();
                VirtualCardClient VcClient = new VirtualCardClient();
                try
                {
                    var SignOnPCC = GetCurrentSignOnPCC();
                    var SmartpointConnection = ((SmartpointUserControl)pnrViewer.DataContext).Connection;
                    var HostUserInfo = SmartpointConnection.HostUserSettings;
                    String IsoCountryCode = HostUserInfo.CurrentAgencyInformation.IsoCountryCode;
                    string CreatorSignOn = pnrViewer.BookingFile.CurrentAgencySignOnIdentifier;
                    string CreatorSignOnPcc = SignOnPCC != null && SignOnPCC.Count > 0 ? SignOnPCC[1] : HostUserInfo.CurrentPcc;
                    string TicketingCurrency = cyvivoUpdate.currencyCode;
                    var res = VirtualCardClient.CYVIVOCredentials.Value.FirstOrDefault(Credentials => Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode && Credentials.CurrencyCode == TicketingCurrency);
                    var KeyValue = res.KeyValue;
                    // A booking without a record locator falls back to the PNR argument, both for
                    // signing and for the saved record.
                    String PnrNO = pnrViewer.BookingFile.RecordLocator != null ? pnrViewer.BookingFile.RecordLocator : PNR;
                    VcRequest.ToDayDateTime = DateTime.UtcNow.ToString("yyy-MM-dd hh:mm:ss");
                    string Value = (DateTime.Parse(VcRequest.ToDayDateTime) - DateTime.Parse("01 Jan 2015 00:00:00")).TotalSeconds.ToString() + PnrNO;
                    string encryptedValue = EncryptAES(KeyValue, Value);
                    VcRequest.PasswordId = PnrNO;
                    VcRequest.KeyId = KeyValue;
                    VcRequest.WRQC = encryptedValue;
                    VcRequest.cyvivoUpdate = cyvivoUpdate;

                    VcRequest.TransactionId = cyvivoUpdate.transactionId;
                    VcRequest.MethodName = "CREATE_UPDATE_EXTERNAL_ACTIVITY";




                    VCNResponseDto apsioUpdateResponse = VcClient.Invoke(VcRequest, IsoCountryCode, CreatorSignOn, CreatorSignOnPcc, TicketingCurrency);


                    VirtualCardResponseDetails virtualCard = new VirtualCardResponseDetails();
                    virtualCard.TransactionId = cyvivoUpdate.transactionId;
                    virtualCard.PNR = pnrViewer.BookingFile.RecordLocator != null ? pnrViewer.BookingFile.RecordLocator : PNR;
                    virtualCard.AccountNumber = cyvivoUpdate.accountNumber;
                    virtualCard.PubToken = cyvivoUpdate.publicToken;
                    virtualCard.FOPType = cyvivoUpdate.transType;
                    // List fields are flattened with ", ", e.g. two numbers "123" and "456" become
                    // "123, 456".
                    virtualCard.TransNumber = String.Join(", ", VcRequest.cyvivoUpdate.transNumber);
                    virtualCard.TransName = String.Join(", ", VcRequest.cyvivoUpdate.transName);
                    virtualCard.TransCardNumber = String.Join(", ", VcRequest.cyvivoUpdate.transCardNumber);
                    // transSignOn is a single string, so wrapping it in an array makes the join
                    // return it unchanged, or an empty string when it is null.
                    virtualCard.TransSignOn = String.Join(", ", new string[] { VcRequest.cyvivoUpdate.transSignOn });
                    virtualCard.TransPCC = String.Join(", ", VcRequest.cyvivoUpdate.transPCC);
                    virtualCard.TransAirLine = String.Join(", ", VcRequest.cyvivoUpdate.transAirLine);
                    // IsCyvivoUpdated is computed before saving, so the record is written whether
                    // or not the service reported success.
                    virtualCard.IsCyvivoUpdated = apsioUpdateResponse != null && apsioUpdateResponse.Status.Trim() == "000" ? true : false;

                    TransactionData.UpdateVirtualCardCyvivoUpdate(virtualCard);
                    // ReturnLabel and IsUpdated are set after the save and are not returned, so
                    // only the boolean result reaches the caller.
                    if (apsioUpdateResponse != null && apsioUpdateResponse.Status.Trim() == "000")
                    {
                        cyvivoUpdateStatus = true;
                        virtualCard.ReturnLabel = "Updated";
                        virtualCard.IsUpdated = true;
                    }
                    else
                    {
                        cyvivoUpdateStatus = false;
                        virtualCard.ReturnLabel = "";
                        virtualCard.IsUpdated = false;
                    }
                }
                catch (Exception ex)
                {
                    ex.Source = null;
                }


            }
            catch (Exception ex)
            {
                ex.Source = null;
            }

            return cyvivoUpdateStatus;
        }
        #endregion
    }

}
