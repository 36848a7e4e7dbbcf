/*
 * Calls a remote virtual-card service with HTTP JSON POSTs on behalf of a caller's VCNRequestDto.
 * Invoke looks up the matching credentials in a shared, lazily loaded list and gets a bearer token
 * unless the caller passed one. It then dispatches on MethodName to a request builder,
 * deserializes the raw reply and maps it through an Assemble method. Every request builder reads
 * the credentials property that Invoke sets, so they depend on Invoke running first. The builders
 * return null, or an empty string for the token call, on any exception, and Invoke returns null
 * when its own steps throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;


namespace DorvaRen
{
    internal sealed class VirtualCardClient
    {
        /// <summary>
        /// Shared by all instances and loaded on first read; a null load stays cached until Reset,
        /// which is why the constructor retries it.
        /// </summary>
        internal static readonly LazyLoad<List<CredentialsDTO>> CYVIVOCredentials = new LazyLoad<List<CredentialsDTO>>(TransactionData.GetCYVIVOCredentials);
        /// <summary>
        /// Supported airline list, held and reloaded the same way as the credentials list.
        /// </summary>
        internal static readonly LazyLoad<List<AirlineCodes>> CYVIVOAirlines = new LazyLoad<List<AirlineCodes>>(TransactionData.GetCyvivoSupportedAirlines);
        private string logFilePath = "";
        private string errorFilePath = "";


        private string IsoCountryCode { get; set; }
        private string CreatorSignOn { get; set; }
        private string CreatorSignOnPcc { get; set; }
        private string CurrencyCode { get; set; }
        /// <summary>
        /// Set by each Invoke to the first entry whose sign-on, PCC, country and currency all equal
        /// the arguments. It is null when none matches, after which the request builders throw
        /// inside their own try blocks.
        /// </summary>
        CredentialsDTO credentials { get; set; }
        /// <summary>
        /// Reading Value triggers the first load. If that produced null, Reset runs the factory
        /// once more and caches whatever it returns, so a second null stays cached.
        /// </summary>
        internal VirtualCardClient()
        {
            if (CYVIVOCredentials.Value == null)
            {
                CYVIVOCredentials.Reset();
            }
            if (CYVIVOAirlines.Value == null)
            {
                CYVIVOAirlines.Reset();
            }
        }
        /// <summary>
        /// Returns a VCNResponseDto for the requested operation. Returns null when the chosen
        /// branch's token condition fails, or when something in Invoke itself throws.
        /// </summary>
        internal VCNResponseDto Invoke(VCNRequestDto virtualDto, string IsoCountryCode, string CreatorSignOn, string CreatorSignOnPcc, string CurrencyCode)
        {
            try
            {
                this.CreatorSignOn = CreatorSignOn;
                this.CreatorSignOnPcc = CreatorSignOnPcc;
                this.IsoCountryCode = IsoCountryCode;
                this.CurrencyCode = CurrencyCode;
                // Exact, case-sensitive match on all four fields; when several entries agree, the
                // first one in list order wins.
                credentials = CYVIVOCredentials.Value.FirstOrDefault(Credentials => Credentials.SignonId == CreatorSignOn && Credentials.SignonPcc == CreatorSignOnPcc && Credentials.CountryCode == IsoCountryCode && Credentials.CurrencyCode == CurrencyCode);

                string tocken = string.Empty;
                string authCode = string.Empty;
                AuthTockenResponse authTockenResponse = null;
                // A caller-supplied token skips authentication entirely, so passing back the
                // Tocken from an earlier response avoids a second login.
                if (string.IsNullOrEmpty(virtualDto.Tocken))
                {
                    authCode = CreateTockenRequest(virtualDto);
                    if (!string.IsNullOrEmpty(authCode))
                    {
                        // authTockenResponse stays null when the auth call failed or returned
                        // nothing, and every branch below then depends on the caller's token
                        // alone.
                        authTockenResponse = JsonConvert.DeserializeObject<AuthTockenResponse>(authCode);
                        // Data?. guards a reply without Data: tocken stays null, and the branch
                        // conditions also fail because they require Data to be non-null.
                        tocken = authTockenResponse.Data?.ACCESS_TOKEN;
                    }
                }

                // Only this name is lower-cased and trimmed, so " LOAD_UNLOAD " matches here; the
                // other method names must match exactly, in upper case.
                if (!string.IsNullOrEmpty(virtualDto.MethodName) && virtualDto.MethodName.ToLower().Trim() == "load_unload")
                {
                    // && binds tighter than ||, so this reads as (a successful auth reply with
                    // Data) or (a caller token present). With neither, the branch is skipped and
                    // Invoke returns null.
                    if (authTockenResponse != null && authTockenResponse.Status == "000" && authTockenResponse.Data != null || !string.IsNullOrEmpty(virtualDto.Tocken))
                    {
                        // The caller's token wins over the fetched one; since authentication only
                        // runs when the caller's token is empty, at most one of them is normally
                        // set.
                        string AccessTocken = !string.IsNullOrEmpty(virtualDto.Tocken) ? virtualDto.Tocken : tocken;
                        // A null raw reply from the builder makes DeserializeObject throw, which
                        // lands in the outer catch and returns null.
                        VCUnloadResponse unloadResponse = JsonConvert.DeserializeObject<VCUnloadResponse>(CreateLoadUnloadRequest(virtualDto, AccessTocken));
                        return AssembleLoadUnloadResponse(unloadResponse, AccessTocken);
                    }
                }
                else if (!string.IsNullOrEmpty(virtualDto.MethodName) && virtualDto.MethodName == "GET_SET_STATUS")
                {
                    if (authTockenResponse != null && authTockenResponse.Status == "000" && authTockenResponse.Data != null || !string.IsNullOrEmpty(virtualDto.Tocken))
                    {
                        string AccessTocken = !string.IsNullOrEmpty(virtualDto.Tocken) ? virtualDto.Tocken : tocken;
                        GetSetStatusResponse vcNResponse = JsonConvert.DeserializeObject<GetSetStatusResponse>(CreateGetSetStatusRequest(virtualDto, AccessTocken));
                        return AssembleSetStatusResponse(vcNResponse, AccessTocken);
                    }
                }
                else if (!string.IsNullOrEmpty(virtualDto.MethodName) && virtualDto.MethodName == "CREATE_UPDATE_EXTERNAL_ACTIVITY")
                {
                    if (authTockenResponse != null && authTockenResponse.Status == "000" && authTockenResponse.Data != null || !string.IsNullOrEmpty(virtualDto.Tocken))
                    {
                        string AccessTocken = !string.IsNullOrEmpty(virtualDto.Tocken) ? virtualDto.Tocken : tocken;
                        AVCUpdateResponse vcNResponse = JsonConvert.DeserializeObject<AVCUpdateResponse>(CreateUpdateCardRequest(virtualDto, AccessTocken));
                        return AssembleUpdateCardResponse(vcNResponse, AccessTocken);
                    }
                }

                else if (!string.IsNullOrEmpty(virtualDto.MethodName) && virtualDto.MethodName == "GET_FUNDING_BALANCE")
                {
                    if (authTockenResponse != null && authTockenResponse.Status == "000" && authTockenResponse.Data != null || !string.IsNullOrEmpty(virtualDto.Tocken))
                    {
                        string AccessTocken = !string.IsNullOrEmpty(virtualDto.Tocken) ? virtualDto.Tocken : tocken;
                        AVCGetBalanceResponse vcNResponse = JsonConvert.DeserializeObject<AVCGetBalanceResponse>(CreateGetFundingBalanceRequest(virtualDto, AccessTocken));
                        return AssembleAVCBalanceResponse(vcNResponse, AccessTocken);
                    }
                }

                else if (authTockenResponse != null && authTockenResponse.Status == "000" && authTockenResponse.Data != null || !string.IsNullOrEmpty(virtualDto.Tocken))
                {
                    VCNResponseDto vcnResponsedto = new VCNResponseDto();
                    Create_VCNResponse vcnResponse = null;
                    string AccessTocken = !string.IsNullOrEmpty(virtualDto.Tocken) ? virtualDto.Tocken : tocken;

                    // Equals is called on SourceCurrency, so a null source currency throws and
                    // Invoke returns null. The comparison is ordinal and case-sensitive, so "usd"
                    // against "USD" takes the conversion path.
                    if (!virtualDto.SourceCurrency.Equals(virtualDto.DestinationCurrency))
                    {
                        GetConversion status = JsonConvert.DeserializeObject<GetConversion>(CreateGetConversionRequest(virtualDto, AccessTocken));
                        if (status != null && status.Status == "000" && status.Data != null)
                        {
                            // The amount is rounded to 3 decimals and the rate to 6, using
                            // Math.Round's default to-even rule at midpoints. With a dot decimal
                            // separator, CONVERTED_AMOUNT "12.34567" becomes 12.346 and RATE
                            // "0.91234567" becomes 0.912346.
                            virtualDto.ConvertedAmount = Math.Round(Convert.ToDouble(status.Data.CONVERTED_AMOUNT), 3);
                            virtualDto.ConversionRate = Math.Round(Convert.ToDouble(status.Data.RATE), 6);

                            // A positive balance already on the request is reused as is; only zero
                            // or a negative value triggers a live lookup.
                            if (virtualDto.cyvivoFundBalance <= 0)
                            {
                                // Copies the credentials' FundingID onto the request, so the
                                // balance lookup queries the same account that CreateVCNRequest
                                // sends as PARENT_ACCOUNT.
                                virtualDto.cyvivoFundingId = credentials.FundingID;
                                AVCGetBalanceResponse vcNResponse = JsonConvert.DeserializeObject<AVCGetBalanceResponse>(CreateGetFundingBalanceRequest(virtualDto, AccessTocken));
                                // A null balance reply, or one without Data, throws here and
                                // Invoke returns null.
                                virtualDto.cyvivoFundBalance = Convert.ToDouble(vcNResponse.Data.AVAIL_BAL);
                            }

                            // The funds check uses >=: a balance of 100 against a converted 100
                            // creates the card, while 99.99 against 100 returns the local status
                            // "51" without calling the service.
                            if (virtualDto.cyvivoFundBalance >= virtualDto.ConvertedAmount)
                                vcnResponse = JsonConvert.DeserializeObject<Create_VCNResponse>(CreateVCNRequest(virtualDto, AccessTocken));
                            else
                                vcnResponse = new Create_VCNResponse() { Status = "51", Data = new VCNData() { ReturnLabel = "Insufficient fund for the transaction." } };

                            return AssembleVCNResponse(vcnResponse, virtualDto, AccessTocken);
                        }
                        else
                        {
                            // On a failed conversion only the service's status is passed back, or
                            // null when there was no reply, with an empty label and no token.
                            vcnResponsedto.Status = status?.Status;
                            vcnResponsedto.ReturnLabel = "";
                            return vcnResponsedto;
                        }
                    }
                    else
                    {
                        // Same currency: the amount is used unchanged with rate 1, then the same
                        // balance check and card creation follow as in the conversion path.
                        virtualDto.ConvertedAmount = virtualDto.Amount;
                        virtualDto.ConversionRate = 1;

                        if (virtualDto.cyvivoFundBalance <= 0)
                        {
                            virtualDto.cyvivoFundingId = credentials.FundingID;
                            AVCGetBalanceResponse vcNResponse = JsonConvert.DeserializeObject<AVCGetBalanceResponse>(CreateGetFundingBalanceRequest(virtualDto, AccessTocken));
                            virtualDto.cyvivoFundBalance = Convert.ToDouble(vcNResponse.Data.AVAIL_BAL);
                        }

                        if (virtualDto.cyvivoFundBalance >= virtualDto.ConvertedAmount)
                            vcnResponse = JsonConvert.DeserializeObject<Create_VCNResponse>(CreateVCNRequest(virtualDto, AccessTocken));
                        else
                            vcnResponse = new Create_VCNResponse() { Status = "51", Data = new VCNData() { ReturnLabel = "Insufficient fund for the transaction." } };

                        return AssembleVCNResponse(vcnResponse, virtualDto, AccessTocken);
                    }
                }
                // Reached when the chosen branch's token condition fails.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the client credentials and returns the raw JSON text, or an empty string on any
        /// failure, which Invoke treats as no token.
        /// </summary>
        private string CreateTockenRequest(VCNRequestDto virtualDto)
        {
            string authCodeRequest = string.Empty;

            try
            {
                // The URI is ServiceUri with "authentication" appended directly. A null
                // credentials entry throws here, and the catch leaves the empty string.
                HttpWebRequest authRequest = (HttpWebRequest)WebRequest.Create(new Uri(credentials.ServiceUri + "authentication"));
                authRequest.Accept = "application/json";
                authRequest.ContentType = "application/json";
                authRequest.Method = "POST";
                // A null Proxy makes HttpWebRequest connect directly instead of going through the
                // system default proxy.
                authRequest.Proxy = null;
                authRequest.Headers.Add("APP_ID", credentials.ClientID);
                authRequest.Headers.Add("CHANNEL_ID", credentials.Channel);
                AuthTockenRequest JsonAuthReq = new AuthTockenRequest();
                JsonAuthReq.MethodName = "GET_AUTH";
                JsonAuthReq.Input = new AuthInput();
                JsonAuthReq.Input.client_Id = credentials.ClientID;
                JsonAuthReq.Input.client_secret = credentials.ClientSecret;
                // grant_type is fixed to the client-credentials flow; the channel travels only in
                // the header, not in the body.
                JsonAuthReq.Input.grant_type = "client_credentials";

                string data = JsonConvert.SerializeObject(JsonAuthReq);

                // ASCII encoding replaces any character outside ASCII with "?" before it is sent.
                byte[] textToBytes = new ASCIIEncoding().GetBytes(data);
                // The body must be written and the stream closed before GetResponse completes the
                // request.
                Stream dataStream = authRequest.GetRequestStream();
                dataStream.Write(textToBytes, 0, textToBytes.Length);
                dataStream.Close();

                // A non-success HTTP status makes GetResponse throw a WebException, so error
                // bodies are not read and the empty string is returned.
                using (StreamReader reader = new StreamReader(authRequest.GetResponse().GetResponseStream()))
                {
                    authCodeRequest = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
            }
            return authCodeRequest;

        }

        /// <summary>
        /// Builds and posts a CREATE_VCN call to ServiceUri + "process"; returns the raw reply, or
        /// null on any exception.
        /// </summary>
        private string CreateVCNRequest(VCNRequestDto virtualDto, string tocken)
        {
            try
            {
                HttpWebRequest ApiRequest = (HttpWebRequest)WebRequest.Create(new Uri(credentials.ServiceUri + "process"));
                ApiRequest.Accept = "application/json";
                ApiRequest.ContentType = "application/json";
                ApiRequest.Method = "POST";
                ApiRequest.Proxy = null;
                ApiRequest.Headers.Add("APP_ID", credentials.ClientID);
                // Unlike the other process calls, the channel header here is the constant "01"
                // rather than credentials.Channel.
                ApiRequest.Headers.Add("CHANNEL_ID", "01");
                // PWS_ID, UTC_DATETIME and WRQC are copied from the caller's request unchanged;
                // this class does not compute them.
                ApiRequest.Headers.Add("PWS_ID", virtualDto.PasswordId);
                ApiRequest.Headers.Add("KEY_ID", credentials.KeyID);
                ApiRequest.Headers.Add("UTC_DATETIME", virtualDto.ToDayDateTime);
                ApiRequest.Headers.Add("WRQC", virtualDto.WRQC);
                // The header value is "bearer " followed by the token, whether that token came
                // from the caller or from authentication.
                ApiRequest.Headers.Add("Authorization", "bearer " + tocken);

                Create_VCNRequest JsonReq = new Create_VCNRequest();
                JsonReq.MethodName = "CREATE_VCN";
                JsonReq.Input = new Input();
                JsonReq.Input.IMAGE_CREATE = "011111";
                // Uses the converted amount set by Invoke, formatted by double.ToString with the
                // current culture.
                JsonReq.Input.AMOUNT = virtualDto.ConvertedAmount.ToString();
                JsonReq.Input.EMBOSSED_NAME = virtualDto.FullName;
                JsonReq.Input.FIRST_NAME = virtualDto.FirstName;
                JsonReq.Input.LAST_NAME = virtualDto.LastName;
                JsonReq.Input.PARENT_ACCOUNT = credentials.FundingID;
                // Convert.ToInt16 throws on a non-numeric ProductID or one outside -32768..32767,
                // and the catch then returns null.
                JsonReq.Input.PRODUCT_ID = Convert.ToInt16(credentials.ProductID);
                JsonReq.Input.REF_ID = virtualDto.TransactionId.ToString();
                JsonReq.Input.IS_ACTIVE = "1";
                // An empty string is still sent, because the NullValueHandling.Ignore setting
                // below drops only nulls; Input members never assigned are left out of the body.
                JsonReq.Input.ACTIVE_DATE = "";

                string data = JsonConvert.SerializeObject(JsonReq, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                byte[] textToBytes = new ASCIIEncoding().GetBytes(data);
                Stream dataStream = ApiRequest.GetRequestStream();
                dataStream.Write(textToBytes, 0, textToBytes.Length);
                dataStream.Close();
                using (StreamReader reader = new StreamReader(ApiRequest.GetResponse().GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Asks the service to convert virtualDto.Amount between the two currencies; returns the
        /// raw reply, or null on any exception.
        /// </summary>
        private string CreateGetConversionRequest(VCNRequestDto virtualDto, string token)
        {
            try
            {
                HttpWebRequest ApiRequest = (HttpWebRequest)WebRequest.Create(new Uri(credentials.ServiceUri + "process"));
                ApiRequest.Accept = "application/json";
                ApiRequest.ContentType = "application/json";
                ApiRequest.Method = "POST";
                ApiRequest.Proxy = null;
                ApiRequest.Headers.Add("APP_ID", credentials.ClientID);
                ApiRequest.Headers.Add("CHANNEL_ID", credentials.Channel);
                ApiRequest.Headers.Add("PWS_ID", virtualDto.PasswordId);
                ApiRequest.Headers.Add("KEY_ID", credentials.KeyID);
                ApiRequest.Headers.Add("UTC_DATETIME", virtualDto.ToDayDateTime);
                ApiRequest.Headers.Add("WRQC", virtualDto.WRQC);
                ApiRequest.Headers.Add("Authorization", "bearer " + token);


                GetSetStatusRequest JsonReq = new GetSetStatusRequest() { MethodName = "GET_CONVERSION", Input = new Input() };
                JsonReq.Input.AMOUNT = virtualDto.Amount.ToString();
                // DEST_CCY carries SourceCurrency and SRC_CCY carries DestinationCurrency. The
                // reply's CONVERTED_AMOUNT is what Invoke compares with the fund balance.
                JsonReq.Input.DEST_CCY = virtualDto.SourceCurrency;
                JsonReq.Input.SRC_CCY = virtualDto.DestinationCurrency;
                string data = JsonConvert.SerializeObject(JsonReq, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                byte[] textToBytes = new ASCIIEncoding().GetBytes(data);
                Stream dataStream = ApiRequest.GetRequestStream();
                dataStream.Write(textToBytes, 0, textToBytes.Length);
                dataStream.Close();
                using (StreamReader reader = new StreamReader(ApiRequest.GetResponse().GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Requests the balance of virtualDto.cyvivoFundingId. It serves both the
        /// GET_FUNDING_BALANCE method and Invoke's card path, which first copies
        /// credentials.FundingID into that field.
        /// </summary>
        private string CreateGetFundingBalanceRequest(VCNRequestDto virtualDto, string token)
        {
            try
            {
                HttpWebRequest ApiRequest = (HttpWebRequest)WebRequest.Create(new Uri(credentials.ServiceUri + "process"));
                ApiRequest.Accept = "application/json";
                ApiRequest.ContentType = "application/json";
                ApiRequest.Method = "POST";
                ApiRequest.Proxy = null;
                ApiRequest.Headers.Add("APP_ID", credentials.ClientID);
                ApiRequest.Headers.Add("CHANNEL_ID", credentials.Channel);
                ApiRequest.Headers.Add("PWS_ID", virtualDto.PasswordId);
                ApiRequest.Headers.Add("KEY_ID", credentials.KeyID);
                ApiRequest.Headers.Add("UTC_DATETIME", virtualDto.ToDayDateTime);
                ApiRequest.Headers.Add("WRQC", virtualDto.WRQC);
                ApiRequest.Headers.Add("Authorization", "bearer " + token);

                GetSetStatusRequest JsonReq = new GetSetStatusRequest();
                JsonReq.MethodName = "GET_FUNDING_BALANCE";
                JsonReq.Input = new Input();
                // A null cyvivoFundingId is dropped by NullValueHandling.Ignore, so ACCOUNT_ID is
                // then absent from the body rather than null.
                JsonReq.Input.ACCOUNT_ID = virtualDto.cyvivoFundingId;

                string data = JsonConvert.SerializeObject(JsonReq, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                byte[] textToBytes = new ASCIIEncoding().GetBytes(data);
                Stream dataStream = ApiRequest.GetRequestStream();
                dataStream.Write(textToBytes, 0, textToBytes.Length);
                dataStream.Close();

                using (StreamReader reader = new StreamReader(ApiRequest.GetResponse().GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends GET_SET_STATUS for the card identified by virtualDto.PubToken, with fixed
        /// INPUT_TYPE, ALL_CARDS, GET_SET and STATUS values.
        /// </summary>
        private string CreateGetSetStatusRequest(VCNRequestDto virtualDto, string token)
        {
            try
            {
                HttpWebRequest ApiRequest = (HttpWebRequest)WebRequest.Create(new Uri(credentials.ServiceUri + "process"));
                ApiRequest.Accept = "application/json";
                ApiRequest.ContentType = "application/json";
                ApiRequest.Method = "POST";
                ApiRequest.Proxy = null;
                ApiRequest.Headers.Add("APP_ID", credentials.ClientID);
                ApiRequest.Headers.Add("CHANNEL_ID", credentials.Channel);
                ApiRequest.Headers.Add("PWS_ID", virtualDto.PasswordId);
                ApiRequest.Headers.Add("KEY_ID", credentials.KeyID);
                ApiRequest.Headers.Add("UTC_DATETIME", virtualDto.ToDayDateTime);
                ApiRequest.Headers.Add("WRQC", virtualDto.WRQC);
                ApiRequest.Headers.Add("Authorization", "bearer " + token);

                GetSetStatusRequest JsonReq = new GetSetStatusRequest();
                JsonReq.MethodName = "GET_SET_STATUS";
                JsonReq.Input = new Input();
                JsonReq.Input.INPUT_ID = virtualDto.PubToken;
                JsonReq.Input.INPUT_TYPE = "T";
                JsonReq.Input.ALL_CARDS = "0";
                JsonReq.Input.GET_SET = "0";
                JsonReq.Input.STATUS = "B";

                // Serialized without NullValueHandling.Ignore, so every Input member not assigned
                // above appears in the body as null.
                string data = JsonConvert.SerializeObject(JsonReq);

                byte[] textToBytes = new ASCIIEncoding().GetBytes(data);
                Stream dataStream = ApiRequest.GetRequestStream();
                dataStream.Write(textToBytes, 0, textToBytes.Length);
                dataStream.Close();

                using (StreamReader reader = new StreamReader(ApiRequest.GetResponse().GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the caller-built VcUnloadRQ object as the body, unchanged; returns the raw reply,
        /// or null on any exception.
        /// </summary>
        private string CreateLoadUnloadRequest(VCNRequestDto virtualDto, string tocken)
        {
            try
            {
                HttpWebRequest ApiRequest = (HttpWebRequest)WebRequest.Create(new Uri(credentials.ServiceUri + "process"));
                ApiRequest.Accept = "application/json";
                ApiRequest.ContentType = "application/json";
                ApiRequest.Method = "POST";
                ApiRequest.Proxy = null;
                ApiRequest.Headers.Add("APP_ID", credentials.ClientID);
                // A stored channel of "1" is padded to "01" for this call only; any other value
                // passes through as stored.
                ApiRequest.Headers.Add("CHANNEL_ID", credentials.Channel == "1" ? "01" : credentials.Channel);
                ApiRequest.Headers.Add("PWS_ID", virtualDto.PasswordId);
                ApiRequest.Headers.Add("KEY_ID", credentials.KeyID);
                ApiRequest.Headers.Add("UTC_DATETIME", virtualDto.ToDayDateTime);
                ApiRequest.Headers.Add("WRQC", virtualDto.WRQC);
                ApiRequest.Headers.Add("Authorization", "bearer " + tocken);

                // Without a VcUnloadRQ the request stream is never opened, and the method falls
                // through to return null.
                if (virtualDto != null && virtualDto.VcUnloadRQ != null)
                {
                    string data = JsonConvert.SerializeObject(virtualDto.VcUnloadRQ, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                    byte[] textToBytes = new ASCIIEncoding().GetBytes(data);
                    Stream dataStream = ApiRequest.GetRequestStream();
                    dataStream.Write(textToBytes, 0, textToBytes.Length);
                    dataStream.Close();

                    using (StreamReader reader = new StreamReader(ApiRequest.GetResponse().GetResponseStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Sends CREATE_UPDATE_EXTERNAL_ACTIVITY for the card whose public token is in
        /// virtualDto.cyvivoUpdate, filling six external references from it.
        /// </summary>
        private string CreateUpdateCardRequest(VCNRequestDto virtualDto, string token)
        {
            try
            {
                HttpWebRequest ApiRequest = (HttpWebRequest)WebRequest.Create(new Uri(credentials.ServiceUri + "process"));
                ApiRequest.Accept = "application/json";
                ApiRequest.ContentType = "application/json";
                ApiRequest.Method = "POST";
                ApiRequest.Proxy = null;
                ApiRequest.Headers.Add("APP_ID", credentials.ClientID);
                ApiRequest.Headers.Add("CHANNEL_ID", credentials.Channel);
                ApiRequest.Headers.Add("PWS_ID", virtualDto.PasswordId);
                ApiRequest.Headers.Add("KEY_ID", credentials.KeyID);
                ApiRequest.Headers.Add("UTC_DATETIME", virtualDto.ToDayDateTime);
                ApiRequest.Headers.Add("WRQC", virtualDto.WRQC);
                ApiRequest.Headers.Add("Authorization", "bearer " + token);

                GetSetStatusRequest JsonReq = new GetSetStatusRequest();
                JsonReq.MethodName = "CREATE_UPDATE_EXTERNAL_ACTIVITY";
                JsonReq.Input = new Input();
                JsonReq.Input.TC_ID = "";
                JsonReq.Input.ACTIVITY_TYPE = "C";
                // A null cyvivoUpdate throws here, and the catch returns null.
                JsonReq.Input.INPUT_ID = virtualDto.cyvivoUpdate.publicToken;
                JsonReq.Input.INPUT_TYPE = "T";
                JsonReq.Input.OPERATION_TYPE = "C";
                // Each reference is built by string.Join with ", ", so a collection holding A and
                // B becomes "A, B".
                JsonReq.Input.EXTERNAL_REF1 = string.Join(", ", virtualDto.cyvivoUpdate.transNumber);
                JsonReq.Input.EXTERNAL_REF2 = string.Join(", ", virtualDto.cyvivoUpdate.transName);
                JsonReq.Input.EXTERNAL_REF3 = string.Join(", ", virtualDto.cyvivoUpdate.transCardNumber);
                JsonReq.Input.EXTERNAL_REF4 = string.Join(", ", virtualDto.cyvivoUpdate.transSignOn);
                JsonReq.Input.EXTERNAL_REF5 = string.Join(", ", virtualDto.cyvivoUpdate.transPCC);
                JsonReq.Input.EXTERNAL_REF6 = string.Join(", ", virtualDto.cyvivoUpdate.transAirLine);
                

                string data = JsonConvert.SerializeObject(JsonReq, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                byte[] textToBytes = new ASCIIEncoding().GetBytes(data);
                Stream dataStream = ApiRequest.GetRequestStream();
                dataStream.Write(textToBytes, 0, textToBytes.Length);
                dataStream.Close();

                using (StreamReader reader = new StreamReader(ApiRequest.GetResponse().GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Maps the card-creation reply into a VCNResponseDto. The token is set before anything
        /// else so the caller can reuse it, and the fund balance is returned on both outcomes.
        /// </summary>
        private VCNResponseDto AssembleVCNResponse(Create_VCNResponse vcnResponse, VCNRequestDto virtualDto, string tocken)
        {
            VCNResponseDto virtualCardDto = new VCNResponseDto();
            try
            {
                virtualCardDto.Tocken = tocken;
                if (vcnResponse != null && vcnResponse.Status == "000" && vcnResponse.Data != null)
                {
                    VCNData data = vcnResponse.Data;
                    virtualCardDto.PubToken = data.PUB_TOK;
                    virtualCardDto.VCNId = data.VCN_ID;
                    virtualCardDto.AccountHolder = data.EMBOSSED_NAME;
                    virtualCardDto.AccountNumber = data.ACCOUNT_ID;
                    virtualCardDto.CustomerId = data.CUSTOMER_ID;
                    virtualCardDto.PanNumber = data.PAN;
                    virtualCardDto.CVV = data.CVV;
                    virtualCardDto.ExpiryDate = data.EXPIRY;
                    virtualCardDto.Status = vcnResponse.Status;
                    // Amount, rate and balance come from the request as Invoke adjusted it, not
                    // from the service reply.
                    virtualCardDto.ConvertedAmount = virtualDto.ConvertedAmount;
                    virtualCardDto.ConversionRate = virtualDto.ConversionRate;
                    virtualCardDto.cyvivoFundBalance = virtualDto.cyvivoFundBalance;
                }
                else
                {
                    // On failure the reply's status and label are kept: for the local
                    // insufficient-funds case that is "51" with its message, and a null reply
                    // gives a null status with an empty label.
                    virtualCardDto.Status = vcnResponse?.Status;
                    virtualCardDto.ReturnLabel = vcnResponse != null && vcnResponse.Data != null ? vcnResponse.Data.ReturnLabel : "";
                    virtualCardDto.cyvivoFundBalance = virtualDto.cyvivoFundBalance;
                }
            }
            catch (Exception ex)
            {
            }
            return virtualCardDto;
        }

        /// <summary>
        /// Returns only the token and a status: both branches copy response.Status, so a null reply
        /// is the only case that leaves Status null.
        /// </summary>
        private VCNResponseDto AssembleSetStatusResponse(GetSetStatusResponse response, string tocken)
        {
            VCNResponseDto virtualCardDto = new VCNResponseDto();
            try
            {
                virtualCardDto.Tocken = tocken;
                if (response != null && response.Status == "000" && response.Data != null)
                {
                    virtualCardDto.Status = response.Status;
                }
                else
                {
                    virtualCardDto.Status = response?.Status;
                }
            }
            catch (Exception ex)
            {
            }
            return virtualCardDto;
        }

        /// <summary>
        /// Same shape as the status mapping: the token plus the reply's Status, or a null Status
        /// when the reply is null.
        /// </summary>
        private VCNResponseDto AssembleUpdateCardResponse(AVCUpdateResponse response, string tocken)
        {
            VCNResponseDto virtualCardDto = new VCNResponseDto();
            try
            {
                virtualCardDto.Tocken = tocken;
                if (response != null && response.Status == "000" && response.Data != null)
                {
                    virtualCardDto.Status = response.Status;
                }
                else
                {
                    virtualCardDto.Status = response?.Status;
                }
            }
            catch (Exception ex)
            {
            }
            return virtualCardDto;
        }

        /// <summary>
        /// Stamps the token onto the balance reply itself and returns that object, which must
        /// therefore be a VCNResponseDto. The caller gets every balance field; a null reply throws
        /// at the first assignment, is caught, and null is returned.
        /// </summary>
        private VCNResponseDto AssembleAVCBalanceResponse(AVCGetBalanceResponse response, string tocken)
        {
            VCNResponseDto virtualCardDto = new VCNResponseDto();
            try
            {
                response.Tocken = tocken;
                if (response != null && response.Status == "000" && response.Data != null)
                {
                    virtualCardDto.Status = response.Status;
                }
                else
                {
                    virtualCardDto.Status = response.Status;
                }
            }
            catch (Exception ex)
            {
            }
            return response;
        }

        /// <summary>
        /// On success, the reply's Data, DataTable and Status are copied into a new
        /// VCUnloadResponse under UnloadRes, leaving the outer Status and Tocken unset. On failure
        /// only the outer Status and an empty label are set.
        /// </summary>
        private VCNResponseDto AssembleLoadUnloadResponse(VCUnloadResponse LoadUnloadRes, string tocken)
        {
            VCNResponseDto virtualCardDto = new VCNResponseDto();
            try
            {
                // Status is trimmed before comparing, so " 000" counts as success; a null Status
                // throws, is caught, and the empty dto is returned.
                if (LoadUnloadRes != null && LoadUnloadRes.Status.Trim() == "000" && LoadUnloadRes.Data != null)
                {
                    virtualCardDto.UnloadRes = new VCUnloadResponse();
                    virtualCardDto.UnloadRes.Data = LoadUnloadRes.Data;
                    virtualCardDto.UnloadRes.DataTable = LoadUnloadRes.DataTable;
                    virtualCardDto.UnloadRes.Status = LoadUnloadRes.Status;
                }
                else
                {
                    virtualCardDto.Status = LoadUnloadRes?.Status;
                    virtualCardDto.ReturnLabel = "";
                }
            }
            catch (Exception ex)
            {
            }
            return virtualCardDto;
        }

    }
}
