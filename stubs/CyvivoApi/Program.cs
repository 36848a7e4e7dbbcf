// Replacement for the CYVIVO virtual-card API, for tests and runs on this machine: an HTTP server on 127.0.0.1 that
// authenticates clients, converts amounts, keeps funding balances, and issues, releases and annotates cards, with the
// clients, keys, funding accounts and rates of cyvivo-data.json.
// Usage: CyvivoApi <port> <path to cyvivo-data.json>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CyvivoApiReplacement
{
    public static class Program
    {
        private sealed class Card
        {
            public string AccountId;
            public string PublicToken;
            public string FundingAccount;
            public decimal Amount;
            public bool Unloaded;
            public string[] ExternalReferences;
        }

        private static JsonObject data;
        private static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private static readonly List<Card> cards = new List<Card>();

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 14380;
            data = JsonNode.Parse(File.ReadAllText(args.Length > 1 ? args[1] : Path.Combine("stubs", "CyvivoApi", "cyvivo-data.json"))).AsObject();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("CYVIVO API replacement listening on 127.0.0.1:" + port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                object response;
                try
                {
                    JsonObject request = JsonNode.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()).AsObject();
                    JsonObject input = request["Input"]?.AsObject() ?? new JsonObject();
                    string path = context.Request.Url.AbsolutePath;
                    if (path.EndsWith("/authentication"))
                    {
                        response = Authenticate(context.Request.Headers["APP_ID"], input);
                    }
                    else if (path.EndsWith("/process"))
                    {
                        string token = (context.Request.Headers["Authorization"] ?? "").Split(' ').Last();
                        response = tokens.ContainsKey(token)
                            ? Process((string)request["MethodName"], input, tokens[token], context.Request.Headers["KEY_ID"])
                            : Failure("01");
                    }
                    else
                    {
                        response = Failure("404");
                    }
                }
                catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException || ex is FormatException)
                {
                    response = Failure("30");
                }
                byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(response));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static object Success(object payload)
        {
            return new { Data = payload, DataTable = (object)null, Status = "000" };
        }

        private static object Failure(string status, object payload = null)
        {
            return new { Data = payload, DataTable = (object)null, Status = status };
        }

        private static object Authenticate(string appId, JsonObject input)
        {
            JsonNode client = data["clients"].AsArray().FirstOrDefault(c => (string)c["appId"] == appId && (string)input["client_Id"] == appId && (string)c["clientSecret"] == (string)input["client_secret"]);
            if (client == null)
            {
                return Failure("01");
            }
            string token = Guid.NewGuid().ToString("N");
            // Tokens stay valid for the life of this process, although the reply gives EXPIRES_IN
            // as 3600.
            tokens[token] = appId;
            return Success(new { ACCESS_TOKEN = token, EXPIRES_IN = "3600", TOKEN_TYPE = "bearer" });
        }

        private static object Process(string method, JsonObject input, string appId, string keyId)
        {
            JsonObject accounts = data["fundingAccounts"].AsObject();
            switch (method)
            {
                case "GET_CONVERSION":
                    JsonNode destination = data["rates"][(string)input["DEST_CCY"] ?? ""];
                    JsonNode source = data["rates"][(string)input["SRC_CCY"] ?? ""];
                    if (destination == null || source == null)
                    {
                        return Failure("12");
                    }
                    decimal rate = (decimal)destination / (decimal)source;
                    return Success(new { CONVERTED_AMOUNT = Text(Math.Round(Amount(input) * rate, 3)), RATE = Text(Math.Round(rate, 6)) });
                case "GET_FUNDING_BALANCE":
                    JsonNode account = accounts[(string)input["ACCOUNT_ID"] ?? ""];
                    return account == null ? Failure("14") : Success(new { AVAIL_BAL = Text((decimal)account["balance"]) });
                case "CREATE_VCN":
                    return CreateCard(input, appId, keyId);
                case "LOAD_UNLOAD":
                    Card loaded = cards.FirstOrDefault(c => c.AccountId == (string)input["INPUT_ID"]);
                    if (loaded == null || loaded.Unloaded)
                    {
                        return Failure("14");
                    }
                    loaded.Unloaded = true;
                    decimal balance = (decimal)accounts[loaded.FundingAccount]["balance"] + loaded.Amount;
                    accounts[loaded.FundingAccount]["balance"] = balance;
                    return Success(new { TXN_ID = Guid.NewGuid().ToString("N"), AVAIL_BAL = Text(balance) });
                case "GET_SET_STATUS":
                    Card asked = cards.FirstOrDefault(c => c.PublicToken == (string)input["INPUT_ID"]);
                    return asked == null ? Failure("14") : Success(new { STATUS = asked.Unloaded ? "B" : "A" });
                case "CREATE_UPDATE_EXTERNAL_ACTIVITY":
                    Card updated = cards.FirstOrDefault(c => c.PublicToken == (string)input["INPUT_ID"]);
                    if (updated == null)
                    {
                        return Failure("14");
                    }
                    updated.ExternalReferences = Enumerable.Range(1, 6).Select(i => (string)input["EXTERNAL_REF" + i]).ToArray();
                    return Success(new { TXN_ID = Guid.NewGuid().ToString("N") });
                default:
                    return Failure("12");
            }
        }

        // AMOUNT taken from the funding account PARENT_ACCOUNT; PAN, CVV and EXPIRY (YYMM) AES-encrypted (ECB, zero
        // padding) under the key of the request's KEY_ID, as upper-case hex.
        private static object CreateCard(JsonObject input, string appId, string keyId)
        {
            JsonNode account = data["fundingAccounts"][(string)input["PARENT_ACCOUNT"] ?? ""];
            JsonNode key = data["keys"][keyId ?? ""];
            decimal amount = Amount(input);
            if (account == null || key == null || amount <= 0)
            {
                return Failure("12");
            }
            if ((decimal)account["balance"] < amount)
            {
                return Failure("51", new { ReturnLabel = "Insufficient fund for the transaction." });
            }
            account["balance"] = (decimal)account["balance"] - amount;

            string pan = "4" + string.Concat(Enumerable.Range(0, 14).Select(i => RandomNumberGenerator.GetInt32(10)));
            int sum = pan.Reverse().Select((c, i) => i % 2 == 0 ? (c - '0') * 2 % 9 + ((c - '0') == 9 ? 9 : 0) : c - '0').Sum();
            pan += (10 - sum % 10) % 10;
            Card card = new Card { AccountId = "VA" + (100000 + cards.Count), PublicToken = Guid.NewGuid().ToString("N"), FundingAccount = (string)input["PARENT_ACCOUNT"], Amount = amount };
            cards.Add(card);

            Aes aes = Aes.Create();
            aes.Key = Convert.FromHexString((string)key);
            Func<string, string> encrypt = text => Convert.ToHexString(aes.EncryptEcb(Encoding.ASCII.GetBytes(text), PaddingMode.Zeros));
            string customer = (string)data["clients"].AsArray().First(c => (string)c["appId"] == appId)["customerId"];
            return Success(new
            {
                PUB_TOK = card.PublicToken,
                ACCOUNT_ID = card.AccountId,
                CUSTOMER_ID = customer,
                PAN = encrypt(pan),
                CVV = encrypt(RandomNumberGenerator.GetInt32(1000).ToString("000")),
                EXPIRY = encrypt(DateTime.UtcNow.AddYears(2).ToString("yyMM")),
                EMBOSSED_NAME = (string)input["EMBOSSED_NAME"],
                VCN_ID = "VCN" + (100000 + cards.Count)
            });
        }

        private static decimal Amount(JsonObject input)
        {
            return decimal.Parse((string)input["AMOUNT"] ?? "0", NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        private static string Text(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
