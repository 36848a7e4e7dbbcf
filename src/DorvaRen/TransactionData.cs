/*
 * Reads and writes credential, funding, virtual-card and airline records through stored procedures
 * on the database named by the application's connection-string setting. Readers run a procedure
 * through SqlHelper.ExecuteDataset, take the first returned table and map each row by column name
 * into DTOs. The credential reader also pivots key/value rows into one CredentialsDTO per
 * PCC/signon/country/currency combination, using reflection. Writers open their own SqlConnection
 * and SqlTransaction, fill a fixed SqlParameter array by position, and commit only when the
 * procedure reports more than zero affected rows; otherwise they roll back. Exceptions inside the
 * try blocks are absorbed, so writers return false and readers return null or a partial list. No
 * state is shared between calls except the connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
namespace DorvaRen
{
    /// <summary>
    /// Stateless holder of static data-access methods; each call opens and disposes its own
    /// connection, so the methods can be called in any order.
    /// </summary>
    internal sealed class TransactionData
    {
        /// <summary>
        /// Read from application settings on every access, so every method uses whatever connection
        /// string is configured at call time.
        /// </summary>
        private static string ConnectionSring => Properties.Settings.Default.VCDataConnectionString;

        /// <summary>
        /// Builds one CredentialsDTO per combination of distinct SignonPcc, SignonId, CountryCode
        /// and CurrencyCode found in the key/value rows, then sets DTO properties by name from each
        /// row's Key and Value. Returns null if any exception occurs. Otherwise it returns only the
        /// DTOs whose FundingID ended up non-null.
        /// </summary>
        static internal List<CredentialsDTO> GetCYVIVOCredentials()
        {
            Dictionary<string, object> prms = new Dictionary<string, object>();
            List<CredentialsDTO> credentailsDTOs = new List<CredentialsDTO>();
            List<MappingDTO> mappingDTOs = new List<MappingDTO>();
            try
            {
                // The procedure takes no parameters, and only the first result table is read; any
                // exception from the query or from the mapping below ends in the catch, which
                // returns null.
                DataTable dt = SqlHelper.ExecuteDataset(ConnectionSring, CommandType.StoredProcedure, DBDetails.StoredProcedures.GetCYVIVOCredentials, null).Tables[0];
                Type myType = typeof(CredentialsDTO);
                object instance = null;
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Each row becomes one MappingDTO; a DBNull column becomes an empty string
                        // through ToString, so missing codes group together as "".
                        mappingDTOs.Add(new MappingDTO() { Key = dt.Rows[i]["Key"].ToString(), Value = dt.Rows[i]["Value"].ToString(), SignonId = dt.Rows[i]["SignonId"].ToString(), SignonName = dt.Rows[i]["SignonName"].ToString(), CountryCode = dt.Rows[i]["CountryCode"].ToString(), CurrencyCode = dt.Rows[i]["CurrencyCode"].ToString(), SignonPcc = dt.Rows[i]["SignonPcc"].ToString() });

                    }

                    List<string> SignonId = new List<string>();
                    List<string> SignonPcc = new List<string>();
                    List<string> CountryCode = new List<string>();
                    List<string> CurrencyCode = new List<string>();
                    // The four distinct lists are built independently, so the nested loops below
                    // walk their full cartesian product, including combinations that never occur
                    // together in the data. Example: 2 PCCs, 3 signons, 1 country and 2 currencies
                    // give 2×3×1×2 = 12 DTOs, whether or not each combination has rows.
                    SignonId = mappingDTOs.Select(signon => signon.SignonId).Distinct().ToList();
                    SignonPcc = mappingDTOs.Select(signon => signon.SignonPcc).Distinct().ToList();
                    CountryCode = mappingDTOs.Select(country => country.CountryCode).Distinct().ToList();
                    CurrencyCode = mappingDTOs.Select(currency => currency.CurrencyCode).Distinct().ToList();
                    for (int pcc = 0; pcc < SignonPcc.Count; pcc++)
                    {
                        for (int signon = 0; signon < SignonId.Count; signon++)
                        {
                            for (int country = 0; country < CountryCode.Count; country++)
                            {
                                // Narrows the rows to the current PCC, signon and country once, so
                                // the currency loop scans only that subset instead of every
                                // mapping row.
                                List<MappingDTO> filtered = mappingDTOs.Where(item => item.SignonPcc == SignonPcc[pcc] && item.SignonId == SignonId[signon] && item.CountryCode == CountryCode[country]).ToList();
                                for (int currency = 0; currency < CurrencyCode.Count; currency++)
                                {
                                    // The PCC, signon and country tests already hold for every
                                    // item in filtered; only the currency test narrows the list
                                    // further. It can be empty.
                                    List<MappingDTO> credentials = filtered.Where(mapping => mapping.SignonPcc == SignonPcc[pcc] && mapping.SignonId == SignonId[signon] && mapping.CountryCode == CountryCode[country] && mapping.CurrencyCode == CurrencyCode[currency]).ToList();
                                    // A fresh DTO is created for every combination, even one with
                                    // no rows, so its properties start at CredentialsDTO's
                                    // defaults.
                                    instance = Activator.CreateInstance(myType);
                                    for (int credential = 0; credential < credentials.Count; credential++)
                                    {
                                        int n = 0;
                                        bool b = false;
                                        // Key must match a CredentialsDTO property name exactly
                                        // (GetProperty is case-sensitive here); rows whose key
                                        // matches no property contribute nothing except the
                                        // CurrencyCode copy below.
                                        if (myType.GetProperty(credentials[credential].Key) != null)
                                        {
                                            // Conversion order is int, then bool, then raw string.
                                            // Example: Value "42" goes to an int property as 42
                                            // but to any other property type as the string "42";
                                            // "true" is stored as a bool; "abc" is stored as the
                                            // string.
                                            if (int.TryParse(credentials[credential].Value.ToString(), out n))
                                            {
                                                if (myType.GetProperty(credentials[credential].Key).PropertyType == typeof(int))
                                                {
                                                    myType.GetProperty(credentials[credential].Key).SetValue(instance, n, null);
                                                }
                                                else
                                                {
                                                    myType.GetProperty(credentials[credential].Key).SetValue(instance, credentials[credential].Value, null);
                                                }
                                            }
                                            else if (bool.TryParse(credentials[credential].Value.ToString(), out b))
                                            {
                                                myType.GetProperty(credentials[credential].Key).SetValue(instance, b, null);
                                            }
                                            else
                                            {
                                                myType.GetProperty(credentials[credential].Key).SetValue(instance, credentials[credential].Value, null);
                                            }
                                        }
                                        // Every row in credentials shares the current currency, so
                                        // repeating this per row always writes the same value as
                                        // CurrencyCode[currency].
                                        if (myType.GetProperty("CurrencyCode") != null)
                                        {
                                            myType.GetProperty("CurrencyCode").SetValue(instance, credentials[credential].CurrencyCode, null);
                                        }

                                    }
                                    // The three grouping keys are set after the row loop, from the
                                    // loop variables. These property names must exist on
                                    // CredentialsDTO; otherwise GetProperty returns null, the call
                                    // throws, and the whole method returns null.
                                    myType.GetProperty("SignonId").SetValue(instance, SignonId[signon], null);
                                    myType.GetProperty("SignonPcc").SetValue(instance, SignonPcc[pcc], null);
                                    myType.GetProperty("CountryCode").SetValue(instance, CountryCode[country], null);
                                    // Each combination's DTO is added here, including ones that
                                    // received no key/value rows; the filter after the try removes
                                    // those left without a FundingID.
                                    credentailsDTOs.Add((CredentialsDTO)instance);

                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure discards everything built so far; callers get null rather than a
                // partial list.
                credentailsDTOs = null;
            }

            // The null-conditional leaves a null result unchanged. Otherwise it drops DTOs whose
            // FundingID is null, typically combinations that had no FundingID row.
            credentailsDTOs?.RemoveAll(funding => funding.FundingID == null);
            return credentailsDTOs;

        }


        /// <summary>
        /// Inserts every credential mapping, then every fund, through two procedures inside one
        /// transaction. It commits only if each executed call affected at least one row and returns
        /// true only on commit.
        /// </summary>
        static internal bool InsertCyvivoCredentials(List<MappingDTO> avcCredentials, List<AVCFund> AVCFunds)
        {
            bool isSuccess = false;
            // Starts at 1 so the first insert runs. Once any call returns 0 or less, the guards
            // skip all later calls while the loops keep running, and the transaction is rolled
            // back. Example: with five credentials, if the third returns 0, the fourth, fifth and
            // all fund inserts never execute.
            int rowsEffected = 1;
            // conn.Open and BeginTransaction sit outside the try, so connection failures propagate
            // to the caller instead of returning false.
            using (SqlConnection conn = new SqlConnection(ConnectionSring))
            {
                conn.Open();
                using (SqlTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // One parameter array is reused for every row; the indices used below must
                        // stay in this declaration order.
                        SqlParameter[] prms = new SqlParameter[]
                        {
                    new SqlParameter("@Key",SqlDbType.NVarChar),
                    new SqlParameter("@Value",SqlDbType.NVarChar),
                    new SqlParameter("@SignonId",SqlDbType.NVarChar),
                    new SqlParameter("@SignonName",SqlDbType.VarChar),
                    new SqlParameter("@CurrencyCode",SqlDbType.VarChar),
                    new SqlParameter("@CountryCode",SqlDbType.VarChar),
                    new SqlParameter("@SignonPcc",SqlDbType.NVarChar),
                        };

                        for (int i = 0; i < avcCredentials.Count; i++)
                        {

                            prms[0].Value = avcCredentials[i].Key;
                            prms[1].Value = avcCredentials[i].Value;
                            prms[2].Value = avcCredentials[i].SignonId;
                            prms[3].Value = avcCredentials[i].SignonName;
                            prms[4].Value = avcCredentials[i].CurrencyCode;
                            prms[5].Value = avcCredentials[i].CountryCode;
                            prms[6].Value = avcCredentials[i].SignonPcc;
                            // The result of the latest executed call decides whether the next one
                            // runs, so one failed insert stops the chain.
                            if (rowsEffected > 0)
                            {
                                rowsEffected = SqlHelper.ExecuteNonQuery(transaction, CommandType.StoredProcedure, DBDetails.StoredProcedures.InsertCyvivoCredentials, prms);
                            }
                            // Parameters are reset to DBNull after each call, so no value from one
                            // row can reach the next call unset.
                            prms[0].Value = DBNull.Value;
                            prms[1].Value = DBNull.Value;
                            prms[2].Value = DBNull.Value;
                            prms[3].Value = DBNull.Value;
                            prms[4].Value = DBNull.Value;
                            prms[5].Value = DBNull.Value;
                            prms[6].Value = DBNull.Value;

                        }

                        // Reached with rowsEffected still 1 when avcCredentials is empty, so funds
                        // are still inserted. If both lists are empty, nothing executes and the
                        // empty transaction commits with a true result.
                        if (rowsEffected > 0)
                        {
                            // A new, separate parameter set for the funding procedure; the
                            // credential parameters are no longer used.
                            prms = new SqlParameter[]
                            {
                    new SqlParameter("@SignonId",SqlDbType.NVarChar),
                    new SqlParameter("@FundingId",SqlDbType.VarChar),
                    new SqlParameter("@FundingName",SqlDbType.VarChar),
                    new SqlParameter("@CurrencyCode",SqlDbType.VarChar),
                    new SqlParameter("@SignonPcc",SqlDbType.NVarChar),
                            };


                            for (int fund = 0; fund < AVCFunds.Count; fund++)
                            {
                                // AVCFund's fundingAccount, fundingAccountName and fundingCurrency
                                // map to @FundingId, @FundingName and @CurrencyCode; SignonId and
                                // SignonPcc link each fund to its credentials.
                                prms[0].Value = AVCFunds[fund].SignonId;
                                prms[1].Value = AVCFunds[fund].fundingAccount;
                                prms[2].Value = AVCFunds[fund].fundingAccountName;
                                prms[3].Value = AVCFunds[fund].fundingCurrency;
                                prms[4].Value = AVCFunds[fund].SignonPcc;

                                // Same chaining rule as the credential loop: after the first
                                // non-positive result, the remaining funds are skipped.
                                if (rowsEffected > 0)
                                {
                                    rowsEffected = SqlHelper.ExecuteNonQuery(transaction, CommandType.StoredProcedure, DBDetails.StoredProcedures.InsertCyvivoFundingIds, prms);
                                }
                                prms[0].Value = DBNull.Value;
                                prms[1].Value = DBNull.Value;
                                prms[2].Value = DBNull.Value;
                                prms[3].Value = DBNull.Value;
                                prms[4].Value = DBNull.Value;

                            }

                            // Commits only if the last executed fund insert affected rows; if
                            // AVCFunds is empty, rowsEffected keeps the last credential result,
                            // which is positive here.
                            if (rowsEffected > 0) { transaction.Commit(); conn.Close(); isSuccess = true; } else { transaction.Rollback(); conn.Close(); isSuccess = false; }

                        }
                        else { transaction.Rollback(); conn.Close(); isSuccess = false; }


                    }
                    catch (Exception ex)
                    {
                        // Any exception in the inserts rolls back all of them; the exception is
                        // not rethrown, so callers see only false.
                        transaction.Rollback();
                        conn.Close();
                        isSuccess = false;
                        ex.Source = null;
                    }
                }
            }
            return isSuccess;
        }
        /// <summary>
        /// Inserts one virtual-card record in its own transaction and returns true only if the
        /// procedure reports at least one affected row and the transaction commits.
        /// </summary>
        static internal bool InsertVirtualCardDetails(VirtualCardResponseDetails CardResponseDetails)
        {
            bool isSuccess = false;
            using (SqlConnection conn = new SqlConnection(ConnectionSring))
            {
                conn.Open();
                using (SqlTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // Twenty-nine parameters; the index assignments below depend on this exact
                        // order, so adding or moving a parameter means renumbering every later
                        // index.
                        SqlParameter[] prms = new SqlParameter[]
                        {
                    new SqlParameter("@TransactionId",SqlDbType.BigInt),
                    new SqlParameter("@PNR",SqlDbType.NVarChar),
                    new SqlParameter("@Tocken",SqlDbType.NVarChar),
                    new SqlParameter("@AccountNumber",SqlDbType.NVarChar),
                    new SqlParameter("@ExpiryDate",SqlDbType.VarChar),
                    new SqlParameter("@ExpiryMonth",SqlDbType.VarChar),
                    new SqlParameter("@CVV",SqlDbType.VarChar),
                    new SqlParameter("@PanNumber",SqlDbType.VarChar),
                    new SqlParameter("@CustomerId",SqlDbType.VarChar),
                    new SqlParameter("@AccountHolder",SqlDbType.VarChar),
                    new SqlParameter("@VCNId",SqlDbType.NVarChar),
                    new SqlParameter("@PubToken",SqlDbType.NVarChar),
                    new SqlParameter("@Status",SqlDbType.NVarChar),
                    new SqlParameter("@ReturnLabel",SqlDbType.NVarChar),
                    new SqlParameter("@ModifiedDate",SqlDbType.DateTime),
                    new SqlParameter("@Amount",SqlDbType.Decimal),
                    new SqlParameter("@VirtualCardCurrency",SqlDbType.VarChar),
                    new SqlParameter("@IsUnloaded",SqlDbType.Bit),
                    new SqlParameter("@AccountID",SqlDbType.NVarChar),
                    new SqlParameter("@CreatorSignOn",SqlDbType.NVarChar),
                    new SqlParameter("@FundingId",SqlDbType.NVarChar),
                    new SqlParameter("@TicketingDate",SqlDbType.DateTime),
                    new SqlParameter("@FOPType",SqlDbType.NVarChar),
                    new SqlParameter("@Remarks",SqlDbType.NVarChar),
                    new SqlParameter("@ProductID",SqlDbType.NVarChar),
                    new SqlParameter("@PNRCurrency",SqlDbType.NVarChar),
                    new SqlParameter("@ConversionRate",SqlDbType.Decimal),
                    new SqlParameter("@PNRAmount",SqlDbType.Decimal),
                    new SqlParameter("@CreatorSignOnPcc",SqlDbType.NVarChar)
                        };
                        // Values are assigned as the DTO holds them; a null property value is
                        // passed as a null parameter value, not converted to DBNull, except for
                        // Remarks below.
                        prms[0].Value = CardResponseDetails.TransactionId;
                        prms[1].Value = CardResponseDetails.PNR;
                        prms[2].Value = CardResponseDetails.Tocken;
                        prms[3].Value = CardResponseDetails.AccountNumber;
                        prms[4].Value = CardResponseDetails.ExpiryDate;
                        prms[5].Value = CardResponseDetails.ExpiryMonth;
                        prms[6].Value = CardResponseDetails.CVV;
                        prms[7].Value = CardResponseDetails.PanNumber;
                        prms[8].Value = CardResponseDetails.CustomerId;
                        prms[9].Value = CardResponseDetails.AccountHolder;
                        prms[10].Value = CardResponseDetails.VCNId;
                        prms[11].Value = CardResponseDetails.PubToken;
                        prms[12].Value = CardResponseDetails.Status;
                        prms[13].Value = CardResponseDetails.ReturnLabel;
                        prms[14].Value = CardResponseDetails.ModifiedDate;
                        prms[15].Value = CardResponseDetails.Amount;
                        prms[16].Value = CardResponseDetails.VirtualCardCurrency;
                        // IsUnloaded is always written as 0 on insert; only
                        // UpdateVirtualCardDetails sets it from the DTO.
                        prms[17].Value = 0;
                        prms[18].Value = CardResponseDetails.AccountID;
                        prms[19].Value = CardResponseDetails.CreatorSignOn;
                        prms[20].Value = CardResponseDetails.FundingId;
                        // TicketingDate and FOPType are always stored as NULL on insert;
                        // UpdateVirtualCardFOP fills them later.
                        prms[21].Value = DBNull.Value;
                        prms[22].Value = DBNull.Value;
                        // Both null and empty Remarks are stored as NULL, so the readers get an
                        // empty string back for either.
                        if (string.IsNullOrEmpty(CardResponseDetails.Remarks))
                        {
                            prms[23].Value = DBNull.Value;
                        }
                        else
                        {
                            prms[23].Value = CardResponseDetails.Remarks;
                        }
                        prms[24].Value = CardResponseDetails.ProductID;
                        prms[25].Value = CardResponseDetails.PNRCurrency;
                        prms[26].Value = CardResponseDetails.ConversionRate;
                        prms[27].Value = CardResponseDetails.PNRAmount;
                        prms[28].Value = CardResponseDetails.CreatorSignOnPcc;

                        // Commit requires a positive affected-row count from the procedure. A zero
                        // count rolls back and returns false, although nothing threw.
                        if (SqlHelper.ExecuteNonQuery(transaction, CommandType.StoredProcedure, DBDetails.StoredProcedures.InsertVirtualCardDetails, prms) > 0) { transaction.Commit(); conn.Close(); isSuccess = true; } else { transaction.Rollback(); conn.Close(); isSuccess = false; }


                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        conn.Close();
                        isSuccess = false;
                        ex.Source = null;
                    }
                }
            }
            return isSuccess;
        }
        /// <summary>
        /// Updates the return label, unload flag, creator, funding and remarks of the card
        /// identified by the key fields, in its own transaction, returning true only on a positive
        /// row count and commit.
        /// </summary>
        static internal bool UpdateVirtualCardDetails(VirtualCardResponseDetails CardResponseDetails)
        {
            bool isSuccess = false;
            using (SqlConnection conn = new SqlConnection(ConnectionSring))
            {
                conn.Open();
                using (SqlTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        SqlParameter[] prms = new SqlParameter[]
                        {
                    new SqlParameter("@TransactionId",SqlDbType.BigInt),
                    new SqlParameter("@PNR",SqlDbType.NVarChar),
                    new SqlParameter("@AccountNumber",SqlDbType.NVarChar),
                    new SqlParameter("@ReturnLabel",SqlDbType.NVarChar),
                    new SqlParameter("@IsUnloaded",SqlDbType.Bit),
                    new SqlParameter("@CreatorSignOn",SqlDbType.NVarChar),
                    new SqlParameter("@FundingId",SqlDbType.NVarChar),
                    new SqlParameter("@Remarks",SqlDbType.NVarChar),
                    new SqlParameter("@CreatorSignOnPcc",SqlDbType.NVarChar)
                        };
                        prms[0].Value = CardResponseDetails.TransactionId;
                        prms[1].Value = CardResponseDetails.PNR;
                        prms[2].Value = CardResponseDetails.AccountNumber;
                        prms[3].Value = CardResponseDetails.ReturnLabel;
                        // The bool is sent as 1 or 0 for the Bit parameter.
                        prms[4].Value = CardResponseDetails.IsUnloaded ? 1 : 0;
                        prms[5].Value = CardResponseDetails.CreatorSignOn;
                        prms[6].Value = CardResponseDetails.FundingId;
                        // Same Remarks rule as the insert: null or empty is written as NULL.
                        if (string.IsNullOrEmpty(CardResponseDetails.Remarks))
                        {
                            prms[7].Value = DBNull.Value;
                        }
                        else
                        {
                            prms[7].Value = CardResponseDetails.Remarks;
                        }
                        prms[8].Value = CardResponseDetails.CreatorSignOnPcc;


                        // A procedure that matches no row returns 0, which rolls back and reports
                        // false, as it does for an exception.
                        if (SqlHelper.ExecuteNonQuery(transaction, CommandType.StoredProcedure, DBDetails.StoredProcedures.UpdateVirtualCardDetails, prms) > 0) { transaction.Commit(); conn.Close(); isSuccess = true; } else { transaction.Rollback(); conn.Close(); isSuccess = false; }


                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        conn.Close();
                        isSuccess = false;
                        ex.Source = null;
                    }
                }
            }
            return isSuccess;
        }
        /// <summary>
        /// Sets the form-of-payment type and ticketing date for a card identified by PNR, account
        /// number, creator and funding id, committing only when rows are affected.
        /// </summary>
        static internal bool UpdateVirtualCardFOP(VirtualCardResponseDetails CardResponseDetails)
        {
            bool isSuccess = false;
            using (SqlConnection conn = new SqlConnection(ConnectionSring))
            {
                conn.Open();
                using (SqlTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        SqlParameter[] prms = new SqlParameter[]
                        {
                    new SqlParameter("@PNR",SqlDbType.NVarChar),
                    new SqlParameter("@AccountNumber",SqlDbType.NVarChar),
                    new SqlParameter("@CreatorSignOn",SqlDbType.NVarChar),
                    new SqlParameter("@FundingId",SqlDbType.NVarChar),
                    new SqlParameter("@FOPType",SqlDbType.NVarChar),
                    new SqlParameter("@TicketingDate",SqlDbType.DateTime)

                        };
                        prms[0].Value = CardResponseDetails.PNR;
                        prms[1].Value = CardResponseDetails.AccountNumber;
                        prms[2].Value = CardResponseDetails.CreatorSignOn;
                        prms[3].Value = CardResponseDetails.FundingId;
                        prms[4].Value = CardResponseDetails.FOPType;
                        // TicketingDate is a string on the DTO; the readers fill it as
                        // "yyyy-MM-dd" or "". It is handed to a DateTime parameter, and SqlClient
                        // converts it when the command executes.
                        prms[5].Value = CardResponseDetails.TicketingDate;

                        // Any exception, including a conversion failure at execution, goes to the
                        // catch and yields false.
                        if (SqlHelper.ExecuteNonQuery(transaction, CommandType.StoredProcedure, DBDetails.StoredProcedures.UpdateVirtualCardFOP, prms) > 0) { transaction.Commit(); conn.Close(); isSuccess = true; } else { transaction.Rollback(); conn.Close(); isSuccess = false; }


                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        conn.Close();
                        isSuccess = false;
                        ex.Source = null;
                    }
                }
            }
            return isSuccess;
        }
        /// <summary>
        /// Records the Cyvivo-update result and the Trans* details for one card, committing only
        /// when the procedure reports affected rows.
        /// </summary>
        static internal bool UpdateVirtualCardCyvivoUpdate(VirtualCardResponseDetails CardResponseDetails)
        {
            bool isSuccess = false;
            using (SqlConnection conn = new SqlConnection(ConnectionSring))
            {
                conn.Open();
                using (SqlTransaction transaction = conn.BeginTransaction())
                {
                    try
                    {
                        SqlParameter[] prms = new SqlParameter[]
                        {
                    new SqlParameter("@PNR",SqlDbType.NVarChar),
                    new SqlParameter("@AccountNumber",SqlDbType.NVarChar),
                    new SqlParameter("@TransactionId",SqlDbType.BigInt),
                    new SqlParameter("@PubToken",SqlDbType.NVarChar),
                    new SqlParameter("@FOPType",SqlDbType.NVarChar),
                    new SqlParameter("@IsCyvivoUpdated",SqlDbType.Bit),
                    new SqlParameter("@TransNumber",SqlDbType.NVarChar),
                    new SqlParameter("@TransName",SqlDbType.NVarChar),
                     new SqlParameter("@TransCardNumber",SqlDbType.NVarChar),
                    new SqlParameter("@TransSignOn",SqlDbType.NVarChar),
                    new SqlParameter("@TransPCC",SqlDbType.NVarChar),
                       new SqlParameter("@TransAirLine",SqlDbType.NVarChar)
                        };
                        prms[0].Value = CardResponseDetails.PNR;
                        prms[1].Value = CardResponseDetails.AccountNumber;
                        prms[2].Value = CardResponseDetails.TransactionId;
                        prms[3].Value = CardResponseDetails.PubToken;
                        prms[4].Value = CardResponseDetails.FOPType;
                        // IsCyvivoUpdated is compared with true, so both false and null are
                        // written as 0.
                        prms[5].Value = CardResponseDetails.IsCyvivoUpdated == true ? 1 : 0;
                        prms[6].Value = CardResponseDetails.TransNumber;
                        prms[7].Value = CardResponseDetails.TransName;
                        prms[8].Value = CardResponseDetails.TransCardNumber;
                        prms[9].Value = CardResponseDetails.TransSignOn;
                        prms[10].Value = CardResponseDetails.TransPCC;
                        prms[11].Value = CardResponseDetails.TransAirLine;

                        if (SqlHelper.ExecuteNonQuery(transaction, CommandType.StoredProcedure, DBDetails.StoredProcedures.UpdateVirtualCardCyvivoUpdate, prms) > 0) { transaction.Commit(); conn.Close(); isSuccess = true; } else { transaction.Rollback(); conn.Close(); isSuccess = false; }


                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        conn.Close();
                        isSuccess = false;
                        ex.Source = null;
                    }
                }
            }
            return isSuccess;
        }
        /// <summary>
        /// Returns the cards for one creator signon, PCC and funding id. The result is an empty
        /// list when the procedure returns no rows and null when any exception occurs.
        /// </summary>
        static internal List<VirtualCardResponseDetails> GetCYVIVOVirtualCardDetails(string CreatorSignOn, string CreatorSignOnPcc, string FundingId)
        {
            List<VirtualCardResponseDetails> VCs = new List<VirtualCardResponseDetails>();
            try
            {
                // Parameter order differs from the method signature: FundingId is bound at index 1
                // and CreatorSignOnPcc at index 2.
                SqlParameter[] prms = new SqlParameter[]
            {
                    new SqlParameter("@CreatorSignOn",SqlDbType.NVarChar),
                    new SqlParameter("@FundingId",SqlDbType.NVarChar),
                     new SqlParameter("@CreatorSignOnPcc",SqlDbType.NVarChar)
            };
                prms[0].Value = CreatorSignOn;
                prms[1].Value = FundingId;
                prms[2].Value = CreatorSignOnPcc;
                DataTable dt = SqlHelper.ExecuteDataset(ConnectionSring, CommandType.StoredProcedure, DBDetails.StoredProcedures.GetCYVIVOVirtualCardDetails, prms).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // ExpiryDate is rebuilt as ExpiryMonth + "/" + characters 2–3 of the
                        // stored ExpiryDate; for example, month "07" and stored "2027" give
                        // "07/27". A stored value shorter than four characters throws. So does a
                        // DBNull in TransactionId, ModifiedDate or Amount under Convert. Either
                        // sends the method to the catch. CreatorSignOnPcc is read from the
                        // SignonPcc column, and a NULL TicketingDate becomes "".
                        VirtualCardResponseDetails detals = new VirtualCardResponseDetails()
                        {
                            TransactionId = Convert.ToInt64(dt.Rows[i]["TransactionId"]),
                            PNR = dt.Rows[i]["PNR"].ToString(),
                            Tocken = dt.Rows[i]["Tocken"].ToString(),
                            AccountNumber = dt.Rows[i]["AccountNumber"].ToString(),
                            ExpiryDate = dt.Rows[i]["ExpiryMonth"].ToString() + "/" + dt.Rows[i]["ExpiryDate"].ToString().Substring(2, 2),
                            ExpiryMonth = dt.Rows[i]["ExpiryMonth"].ToString(),
                            CVV = dt.Rows[i]["CVV"].ToString(),
                            PanNumber = dt.Rows[i]["PanNumber"].ToString(),
                            CustomerId = dt.Rows[i]["CustomerId"].ToString(),
                            AccountHolder = dt.Rows[i]["AccountHolder"].ToString(),
                            VCNId = dt.Rows[i]["VCNId"].ToString(),
                            PubToken = dt.Rows[i]["PubToken"].ToString(),
                            Status = dt.Rows[i]["Status"].ToString(),
                            ReturnLabel = dt.Rows[i]["ReturnLabel"].ToString(),
                            ModifiedDate = Convert.ToDateTime(dt.Rows[i]["ModifiedDate"]),
                            Amount = Convert.ToDouble(dt.Rows[i]["Amount"]),
                            VirtualCardCurrency = dt.Rows[i]["VirtualCardCurrency"].ToString(),
                            AccountID = dt.Rows[i]["AccountID"].ToString(),
                            CreatorSignOn = dt.Rows[i]["CreatorSignOn"].ToString(),
                            CreatorSignOnPcc = dt.Rows[i]["SignonPcc"].ToString(),
                            FundingId = dt.Rows[i]["FundingId"].ToString(),
                            TicketingDate =  dt.Rows[i]["TicketingDate"] != DBNull.Value ? Convert.ToDateTime(dt.Rows[i]["TicketingDate"]).ToString("yyyy-MM-dd"):"",
                            FOPType = dt.Rows[i]["FOPType"].ToString(),
                            Remarks = dt.Rows[i]["Remarks"].ToString()
                        };
                        // IsCyvivoUpdated stays three-state: NULL in the database remains null on
                        // the DTO. The direct cast requires the column to come back as bit.
                        if (dt.Rows[i]["IsCyvivoUpdated"] != DBNull.Value)
                        {
                            detals.IsCyvivoUpdated = (bool)dt.Rows[i]["IsCyvivoUpdated"];
                        }
                        else
                        {
                            detals.IsCyvivoUpdated = null;
                        }
                        VCs.Add(detals);
                    }

                }

            }
            catch (Exception ex)
            {
                ex.Source = null;
                // One bad row discards the whole list, so the caller receives null instead of the
                // rows already mapped.
                VCs = null;
            }
            return VCs;
        }
        /// <summary>
        /// Returns the cards for one creator signon and card currency. The result is null when no
        /// rows come back; the list is created only after rows are found.
        /// </summary>
        static internal List<VirtualCardResponseDetails> GetCYVIVOVirtualCards(string CreatorSignOn, string CardCurrency)
        {
            // Starts as null and becomes a list only when rows exist, so callers must treat null
            // as "no cards" as well as "error".
            List<VirtualCardResponseDetails> VCs = null;
            try
            {
                SqlParameter[] prms = new SqlParameter[]
            {
                    new SqlParameter("@CreatorSignOn",SqlDbType.NVarChar),
                      new SqlParameter("@VirtualCardCurrency",SqlDbType.NVarChar),
            };
                prms[0].Value = CreatorSignOn;
                prms[1].Value = CardCurrency;
                DataTable dt = SqlHelper.ExecuteDataset(ConnectionSring, CommandType.StoredProcedure, DBDetails.StoredProcedures.GetCYVIVOVirtualCards, prms).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    VCs = new List<VirtualCardResponseDetails>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Same column mapping and ExpiryDate rule as GetCYVIVOVirtualCardDetails,
                        // except that CreatorSignOnPcc and IsCyvivoUpdated are not read and keep
                        // the DTO defaults.
                        VirtualCardResponseDetails detals = new VirtualCardResponseDetails()
                        {
                            TransactionId = Convert.ToInt64(dt.Rows[i]["TransactionId"]),
                            PNR = dt.Rows[i]["PNR"].ToString(),
                            Tocken = dt.Rows[i]["Tocken"].ToString(),
                            AccountNumber = dt.Rows[i]["AccountNumber"].ToString(),
                            ExpiryDate = dt.Rows[i]["ExpiryMonth"].ToString() + "/" + dt.Rows[i]["ExpiryDate"].ToString().Substring(2, 2),
                            ExpiryMonth = dt.Rows[i]["ExpiryMonth"].ToString(),
                            CVV = dt.Rows[i]["CVV"].ToString(),
                            PanNumber = dt.Rows[i]["PanNumber"].ToString(),
                            CustomerId = dt.Rows[i]["CustomerId"].ToString(),
                            AccountHolder = dt.Rows[i]["AccountHolder"].ToString(),
                            VCNId = dt.Rows[i]["VCNId"].ToString(),
                            PubToken = dt.Rows[i]["PubToken"].ToString(),
                            Status = dt.Rows[i]["Status"].ToString(),
                            ReturnLabel = dt.Rows[i]["ReturnLabel"].ToString(),
                            ModifiedDate = Convert.ToDateTime(dt.Rows[i]["ModifiedDate"]),
                            Amount = Convert.ToDouble(dt.Rows[i]["Amount"]),
                            VirtualCardCurrency = dt.Rows[i]["VirtualCardCurrency"].ToString(),
                            AccountID = dt.Rows[i]["AccountID"].ToString(),
                            CreatorSignOn = dt.Rows[i]["CreatorSignOn"].ToString(),
                            FundingId = dt.Rows[i]["FundingId"].ToString(),
                            TicketingDate = dt.Rows[i]["TicketingDate"] != DBNull.Value ? Convert.ToDateTime(dt.Rows[i]["TicketingDate"]).ToString("yyyy-MM-dd") : "",
                            FOPType = dt.Rows[i]["FOPType"].ToString(),
                            Remarks = dt.Rows[i]["Remarks"].ToString(),
                        };
                        VCs.Add(detals);
                    }

                }
            }
            catch (Exception ex)
            {
                // VCs is not cleared here, so a failure partway through returns the rows mapped
                // before it; a failure before any row returns null.
                ex.Source = null;
            }
            return VCs;
        }
        /// <summary>
        /// Lists the supported airlines. The result is null when the procedure returns no rows or
        /// the call fails before the list is created; a failure partway through returns the
        /// airlines read so far.
        /// </summary>
        static internal List<AirlineCodes> GetCyvivoSupportedAirlines()
        {
            List<AirlineCodes> VCs = null;
            try
            {
                DataTable dt = SqlHelper.ExecuteDataset(ConnectionSring, CommandType.StoredProcedure, DBDetails.StoredProcedures.GetCyvivoSupportedAirlines, null).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    VCs = new List<AirlineCodes>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // AirlineCode and AirlineName map to Code and Name; a NULL in either
                        // becomes an empty string.
                        VCs.Add(new AirlineCodes()
                        {
                            Code = dt.Rows[i]["AirlineCode"].ToString(),
                            Name = dt.Rows[i]["AirlineName"].ToString()
                        });
                    }

                }

            }
            catch (Exception ex)
            {

            }
            // Returns the list, which may be partial; any exception is absorbed silently, with no
            // signal to the caller.
            return VCs;
        }
    }
}
