// Replacement for SQL Server (see Program.cs): the tables of DorvaRen.sql in memory, their NOT NULL columns and keys,
// transactions, and what each stored procedure of the script does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerReplacement
{
    public sealed class SqlError : Exception
    {
        public SqlError(int number, byte severity, string message) : base(message)
        {
            Number = number;
            Severity = severity;
        }

        public int Number { get; }
        public byte Severity { get; }
    }

    public sealed class Column
    {
        public string Name;
        public string Type;
        public bool NotNull;
        public bool Identity;
    }

    public sealed class Table
    {
        public string Name;
        public List<Column> Columns = new List<Column>();
        public List<(string Kind, string Name, string[] Columns)> Keys = new List<(string, string, string[])>();
        public List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();
        public long NextIdentity = 1;

        public Column Column(string name)
        {
            return Columns.First(column => column.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }

    // Columns and rows of a result set, or the rows affected by a statement.
    public sealed class Result
    {
        public List<(string Name, string Type)> Columns;
        public List<object[]> Rows;
        public int RowsAffected;
    }

    public sealed class Database
    {
        private readonly Dictionary<string, Table> tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string[]> procedures = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Rows live in shared lists that every session reads and changes directly, so a row
        /// inserted or updated inside an open transaction is seen by other connections before
        /// commit, unlike SQL Server, whose default READ COMMITTED level keeps uncommitted changes
        /// from other readers.
        /// </summary>
        private readonly Dictionary<long, List<Action>> transactions = new Dictionary<long, List<Action>>();
        private long lastTransaction;

        public Database(string script)
        {
            foreach (Match table in Regex.Matches(script, @"^CREATE TABLE dbo\.(\w+)\s*\((.*?)^\);", RegexOptions.Multiline | RegexOptions.Singleline))
            {
                Table t = new Table { Name = table.Groups[1].Value };
                foreach (string line in table.Groups[2].Value.Split('\n').Select(l => l.Trim().TrimEnd(',')).Where(l => l.Length > 0))
                {
                    Match key = Regex.Match(line, @"^CONSTRAINT (\w+) (UNIQUE|PRIMARY KEY) \(([^)]*)\)");
                    if (key.Success)
                    {
                        t.Keys.Add((key.Groups[2].Value, key.Groups[1].Value, key.Groups[3].Value.Split(',').Select(c => c.Trim(' ', '[', ']')).ToArray()));
                        continue;
                    }
                    Match column = Regex.Match(line, @"^\[?(\w+)\]? (\w+)");
                    // Only the base type name is kept, without length, precision or scale, so a
                    // string longer than its column is stored whole, where SQL Server refuses it
                    // with a truncation error.
                    t.Columns.Add(new Column { Name = column.Groups[1].Value, Type = column.Groups[2].Value.ToUpperInvariant(), NotNull = line.Contains("NOT NULL"), Identity = line.Contains("IDENTITY") });
                    if (line.Contains("PRIMARY KEY"))
                    {
                        t.Keys.Add(("PRIMARY KEY", "PK_" + t.Name, new[] { column.Groups[1].Value }));
                    }
                }
                tables[t.Name] = t;
            }
            foreach (Match procedure in Regex.Matches(script, @"^CREATE PROCEDURE dbo\.(\w+)(.*?)^AS$", RegexOptions.Multiline | RegexOptions.Singleline))
            {
                procedures[procedure.Groups[1].Value] = Regex.Matches(procedure.Groups[2].Value, @"@(\w+)").Select(p => p.Groups[1].Value).ToArray();
            }
            foreach (Match insert in Regex.Matches(script, @"^INSERT INTO dbo\.(\w+) \(([^)]*)\) VALUES \((.*)\);$", RegexOptions.Multiline))
            {
                string[] names = insert.Groups[2].Value.Split(',').Select(c => c.Trim()).ToArray();
                string[] values = Regex.Matches(insert.Groups[3].Value, @"'((?:[^']|'')*)'").Select(v => v.Groups[1].Value.Replace("''", "'")).ToArray();
                Insert(tables[insert.Groups[1].Value], names.Zip(values, (n, v) => (n, (object)v)).ToDictionary(p => p.n, p => p.Item2, StringComparer.OrdinalIgnoreCase), null);
            }
        }

        public long Begin()
        {
            lock (this)
            {
                transactions[++lastTransaction] = new List<Action>();
                return lastTransaction;
            }
        }

        public void End(long transaction, bool commit)
        {
            lock (this)
            {
                if (transactions.TryGetValue(transaction, out List<Action> undo) && !commit)
                {
                    for (int i = undo.Count - 1; i >= 0; i--)
                    {
                        undo[i]();
                    }
                }
                transactions.Remove(transaction);
            }
        }

        public Result Execute(string name, Dictionary<string, object> parameters, long transaction)
        {
            lock (this)
            {
                name = Regex.Replace(name, @"^(\[?dbo\]?\.)", "").Trim('[', ']');
                if (!procedures.TryGetValue(name, out string[] declared))
                {
                    throw new SqlError(2812, 16, "Could not find stored procedure '" + name + "'.");
                }
                string extra = parameters.Keys.FirstOrDefault(p => !declared.Contains(p, StringComparer.OrdinalIgnoreCase));
                if (extra != null)
                {
                    throw new SqlError(8145, 16, "@" + extra + " is not a parameter for procedure " + name + ".");
                }
                // Every declared parameter has to be sent: default values in the script are not
                // read, so leaving out a parameter that has one gives error 201 here, while SQL
                // Server would use the default.
                string missing = declared.FirstOrDefault(p => !parameters.ContainsKey(p));
                if (missing != null)
                {
                    throw new SqlError(201, 16, "Procedure or function '" + name + "' expects parameter '@" + missing + "', which was not supplied.");
                }
                transactions.TryGetValue(transaction, out List<Action> undo);
                Dictionary<string, object> p = new Dictionary<string, object>(parameters, StringComparer.OrdinalIgnoreCase);
                switch (name.ToLowerInvariant())
                {
                    case "insertcyvivocredentials":
                        return Insert(tables["CyvivoCredentials"], p, undo);
                    case "insertcyvivofundingids":
                        return Insert(tables["CyvivoFundingIds"], p, undo);
                    case "insertvirtualcarddetails":
                        return Insert(tables["VirtualCardDetails"], p, undo);
                    case "getcyvivocredentials":
                        return Credentials();
                    case "getcyvivosupportedairlines":
                        return Select(tables["CyvivoSupportedAirlines"], new[] { "AirlineCode", "AirlineName" }, row => true);
                    case "updatevirtualcardfop":
                        return Update(p, new[] { "PNR", "AccountNumber", "CreatorSignOn", "FundingId" }, new[] { "FOPType", "TicketingDate" }, undo);
                    case "updatevirtualcarddetails":
                        return Update(p, new[] { "TransactionId", "PNR", "AccountNumber", "CreatorSignOn", "FundingId", "CreatorSignOnPcc" }, new[] { "ReturnLabel", "IsUnloaded", "Remarks" }, undo);
                    case "updatevirtualcardcyvivoupdate":
                        return Update(p, new[] { "TransactionId", "PNR", "AccountNumber", "PubToken", "FOPType" }, new[] { "IsCyvivoUpdated", "TransNumber", "TransName", "TransCardNumber", "TransSignOn", "TransPCC", "TransAirLine" }, undo);
                    case "getcyvivovirtualcarddetails":
                        DateTime since = DateTime.Now.AddDays(-30);
                        Result cards = Select(tables["VirtualCardDetails"], new[] { "TransactionId", "PNR", "Tocken", "AccountNumber", "ExpiryDate", "ExpiryMonth", "CVV", "PanNumber", "CustomerId", "AccountHolder", "VCNId", "PubToken", "Status", "ReturnLabel", "ModifiedDate", "Amount", "VirtualCardCurrency", "AccountID", "CreatorSignOn", "CreatorSignOnPcc AS SignonPcc", "FundingId", "TicketingDate", "FOPType", "Remarks", "IsCyvivoUpdated" },
                            row => Equal(row["CreatorSignOn"], p["CreatorSignOn"]) && Equal(row["CreatorSignOnPcc"], p["CreatorSignOnPcc"]) && Equal(row["FundingId"], p["FundingId"]) && (DateTime)row["ModifiedDate"] >= since);
                        cards.Rows = cards.Rows.OrderByDescending(row => (DateTime)row[14]).ToList();
                        return cards;
                    case "getcyvivovirtualcards":
                        return Select(tables["VirtualCardDetails"], new[] { "TransactionId", "PNR", "Tocken", "AccountNumber", "ExpiryDate", "ExpiryMonth", "CVV", "PanNumber", "CustomerId", "AccountHolder", "VCNId", "PubToken", "Status", "ReturnLabel", "ModifiedDate", "Amount", "VirtualCardCurrency", "AccountID", "CreatorSignOn", "FundingId", "TicketingDate", "FOPType", "Remarks" },
                            row => Equal(row["CreatorSignOn"], p["CreatorSignOn"]) && Equal(row["VirtualCardCurrency"], p["VirtualCardCurrency"]));
                    default:
                        throw new SqlError(2812, 16, "Stored procedure '" + name + "' is declared in the script but not carried out here.");
                }
            }
        }

        // The credential rows of a signon and PCC once per funding account, under that account's currency.
        private Result Credentials()
        {
            Result result = new Result { Columns = new[] { "Key", "Value", "SignonId", "SignonName", "CountryCode", "CurrencyCode", "SignonPcc" }.Select(c => (c, "NVARCHAR")).ToList(), Rows = new List<object[]>() };
            foreach (Dictionary<string, object> c in tables["CyvivoCredentials"].Rows)
            {
                foreach (Dictionary<string, object> f in tables["CyvivoFundingIds"].Rows.Where(f => Equal(f["SignonId"], c["SignonId"]) && Equal(f["SignonPcc"], c["SignonPcc"])))
                {
                    string key = (string)c["Key"];
                    object value = Equal(key, "FundingID") ? f["FundingId"] : Equal(key, "AccountName") ? f["FundingName"] : c["Value"];
                    result.Rows.Add(new[] { c["Key"], value, c["SignonId"], c["SignonName"], c["CountryCode"], f["CurrencyCode"], c["SignonPcc"] });
                }
            }
            return result;
        }

        private Result Insert(Table table, Dictionary<string, object> values, List<Action> undo)
        {
            Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (Column column in table.Columns)
            {
                // A column the parameters don't name becomes NULL; a DEFAULT in the script is not
                // applied as SQL Server would apply it, so such a NOT NULL column fails the check
                // below.
                row[column.Name] = column.Identity ? table.NextIdentity : values.TryGetValue(column.Name, out object value) ? Coerce(column, value) : null;
            }
            Check(table, row, null);
            if (table.Columns.Any(column => column.Identity))
            {
                // The identity value is used up only after the checks pass, so a failed insert
                // leaves it for the next row, whereas SQL Server consumes it even when the insert
                // fails.
                table.NextIdentity++;
            }
            table.Rows.Add(row);
            undo?.Add(() => table.Rows.Remove(row));
            return new Result { RowsAffected = 1 };
        }

        private Result Update(Dictionary<string, object> p, string[] where, string[] set, List<Action> undo)
        {
            Table table = tables["VirtualCardDetails"];
            Dictionary<string, object> values = set.ToDictionary(c => c, c => Coerce(table.Column(c), p[c]));
            List<Dictionary<string, object>> matched = table.Rows.Where(row => where.All(c => Equal(row[c], p[c]))).ToList();
            foreach (Dictionary<string, object> row in matched)
            {
                Dictionary<string, object> updated = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, object> value in values)
                {
                    updated[value.Key] = value.Value;
                }
                Check(table, updated, row);
            }
            foreach (Dictionary<string, object> row in matched)
            {
                Dictionary<string, object> old = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, object> value in values)
                {
                    row[value.Key] = value.Value;
                }
                undo?.Add(() => { foreach (string c in set) row[c] = old[c]; });
            }
            return new Result { RowsAffected = matched.Count };
        }

        private Result Select(Table table, string[] columns, Func<Dictionary<string, object>, bool> where)
        {
            List<(string Source, string Name)> output = columns.Select(c => c.Split(new[] { " AS " }, StringSplitOptions.None)).Select(c => (c[0], c[c.Length - 1])).ToList();
            return new Result
            {
                Columns = output.Select(c => (c.Name, table.Column(c.Source).Type)).ToList(),
                Rows = table.Rows.Where(where).Select(row => output.Select(c => row[c.Source]).ToArray()).ToList()
            };
        }

        // NOT NULL columns and keys, as SQL Server refuses them.
        private static void Check(Table table, Dictionary<string, object> row, Dictionary<string, object> replaced)
        {
            Column empty = table.Columns.FirstOrDefault(column => column.NotNull && row[column.Name] == null);
            if (empty != null)
            {
                throw new SqlError(515, 16, "Cannot insert the value NULL into column '" + empty.Name + "', table 'DorvaRen.dbo." + table.Name + "'; column does not allow nulls. " + (replaced == null ? "INSERT" : "UPDATE") + " fails.");
            }
            foreach ((string kind, string name, string[] columns) in table.Keys)
            {
                // Equal treats NULL as matching nothing, so several rows may share NULL in a
                // UNIQUE key here, while SQL Server lets a UNIQUE constraint hold at most one
                // NULL.
                if (table.Rows.Any(other => other != replaced && columns.All(c => Equal(other[c], row[c]))))
                {
                    throw new SqlError(2627, 14, "Violation of " + kind + " constraint '" + name + "'. Cannot insert duplicate key in object 'dbo." + table.Name + "'. The duplicate key value is (" + string.Join(", ", columns.Select(c => row[c])) + ").");
                }
            }
        }

        private static object Coerce(Column column, object value)
        {
            if (value == null)
            {
                return null;
            }
            switch (column.Type)
            {
                case "BIGINT":
                    return Convert.ToInt64(value);
                case "BIT":
                    return Convert.ToBoolean(value);
                case "DATETIME":
                    return Convert.ToDateTime(value);
                case "DECIMAL":
                    return Convert.ToDecimal(value);
                default:
                    return Convert.ToString(value);
            }
        }

        // SQL's '=' under a case-insensitive collation: NULL equals nothing, trailing spaces do not count.
        private static bool Equal(object a, object b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            if (a is string || b is string)
            {
                return string.Equals(Convert.ToString(a).TrimEnd(), Convert.ToString(b).TrimEnd(), StringComparison.OrdinalIgnoreCase);
            }
            return Convert.ToDecimal(a) == Convert.ToDecimal(b);
        }
    }
}
