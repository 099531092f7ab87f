// EBossStub: the stand-in for the remote eBoss accounting service, which can't be had here.
// It keeps each agency/branch account in memory (currency, deposit balance, credit limit, payment-cycle
// days, and the receipts, invoices and credit notes booked on it) and answers, from those accounts, the
// XML requests that DisplayMyBalance and CallEBoss POST. Request and reply shapes: REQUESTS.md.
// Usage: dotnet EBossStub.dll <port> <userId> <password>   (listens on http://127.0.0.1:<port>/, any path)

using System.Globalization;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace EBossStub;

/// <summary>One entry booked on an account: the opening deposit, a receipt, an invoice or a credit note.</summary>
sealed class Booking
{
    public string Kind = "";          // Opening, Receipt, Invoice, CreditNote
    public string Number = "";        // RC000001, IN000001, CN000001 ("" for Opening)
    public decimal Amount;
    public string Reference = "";
    public string InvoiceNumber = ""; // a credit note: the invoice it credits
    public decimal Credited;          // an invoice: how much credit notes have put back so far
    public DateTime Date = DateTime.Now;
}

/// <summary>An agency account (BranchCode "") or a branch account of an agency.</summary>
sealed class Account
{
    public string AgencyCode = "", AgencyName = "", BranchCode = "", BranchName = "", Currency = "";
    public decimal Deposit;           // goes below zero only while credit is in use
    public decimal CreditLimit;
    public int CycleDays;
    public readonly List<Booking> Bookings = new();
    public decimal AvailableCredit => CreditLimit + Math.Min(Deposit, 0);
}

sealed class RequestError(string message) : Exception(message);

static class Program
{
    static string user = "", password = "";
    static readonly object gate = new();
    static readonly Dictionary<string, Account> accounts = new();
    static readonly Dictionary<string, (Account Account, Booking Booking)> numbers = new();
    static int receiptSeq, invoiceSeq, creditNoteSeq;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static int Main(string[] args)
    {
        if (args.Length != 3 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: EBossStub <port> <userId> <password>");
            return 2;
        }
        user = args[1];
        password = args[2];
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
        listener.Start();
        Console.WriteLine($"eBoss stand-in listening on http://127.0.0.1:{port}/");
        while (true)
        {
            var ctx = listener.GetContext();
            Task.Run(() => Handle(ctx));
        }
    }

    static void Handle(HttpListenerContext ctx)
    {
        try
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            if (!Authorized(ctx.Request.Headers["Authorization"]))
            {
                ctx.Response.StatusCode = 401;
                ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"eBoss\"");
                Send(ctx, "Unauthorized", "text/plain");
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} 401 challenge");
                return;
            }
            string kind = "?", reply;
            try
            {
                lock (gate) reply = Answer(body, ref kind);
            }
            catch (RequestError e) { reply = ErrorReply(e.Message); }
            catch (XmlException e) { reply = ErrorReply("The request is not well-formed XML: " + e.Message); }
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {kind}: {(reply.Contains("Processing Error") ? "error " + reply : "ok")}");
            Send(ctx, reply, "text/xml; charset=utf-8");
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
            try { ctx.Response.Abort(); } catch { }
        }
    }

    static void Send(HttpListenerContext ctx, string text, string contentType)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        ctx.Response.ContentType = contentType;
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        ctx.Response.OutputStream.Close();
    }

    /// <summary>Basic credentials, checked against the command line's user and password.</summary>
    static bool Authorized(string? header)
    {
        if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
        try
        {
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            int colon = pair.IndexOf(':');
            return colon >= 0 && pair.Substring(0, colon) == user && pair.Substring(colon + 1) == password;
        }
        catch (FormatException) { return false; }
    }

    // ---- requests ----

    static string Answer(string body, ref string kind)
    {
        var doc = XDocument.Parse(body);
        kind = Required(doc, "TblName");
        string? uid = Text(doc, "UserId"), pwd = Text(doc, "Password");
        if ((uid != null && uid != user) || (pwd != null && pwd != password))
            throw new RequestError("Invalid user id or password");
        return kind.ToLowerInvariant() switch
        {
            "agency" => OpenAgency(doc),
            "branch" => OpenBranch(doc),
            "receipt" => Receipt(doc),
            "creditcheck" => Reply(BalanceBody(Find(doc), new XElement("Status", "Active"))),
            "htl_invoice" => Invoice(doc),
            "htl_creditnote" => CreditNote(doc),
            "htl_invoicedetails" => InvoiceDetails(doc),
            "htl_creditnotestatus" => CreditNoteStatus(doc),
            "recieptstatus" or "receiptstatus" => ReceiptStatus(doc),
            "depositstatus" => DepositStatus(doc),
            "statementofaccounts" => Statement(doc),
            _ => throw new RequestError($"Unknown TblName '{kind}'"),
        };
    }

    static string OpenAgency(XDocument doc)
    {
        string code = Required(doc, "AgencyCode");
        if (accounts.ContainsKey(Key(code, ""))) throw new RequestError($"Agency {code} already has an account");
        var a = new Account { AgencyCode = code, AgencyName = Text(doc, "AgencyName") ?? "", Currency = Required(doc, "Currency").ToUpperInvariant() };
        Open(doc, a);
        return Reply(new XElement("Body", new XElement("AgencyCode", a.AgencyCode), new XElement("AgencyName", a.AgencyName),
            new XElement("Message", $"Agency account {code} created successfully")));
    }

    static string OpenBranch(XDocument doc)
    {
        string code = Required(doc, "AgencyCode"), branch = Required(doc, "BranchCode");
        if (!accounts.TryGetValue(Key(code, ""), out var agency)) throw new RequestError($"No account for agency {code}");
        if (accounts.ContainsKey(Key(code, branch))) throw new RequestError($"Branch {branch} of agency {code} already has an account");
        string? cur = Text(doc, "Currency");
        var a = new Account
        {
            AgencyCode = agency.AgencyCode, AgencyName = agency.AgencyName, BranchCode = branch, BranchName = Text(doc, "BranchName") ?? "",
            Currency = string.IsNullOrEmpty(cur) ? agency.Currency : cur.ToUpperInvariant(),
        };
        Open(doc, a);
        return Reply(new XElement("Body", new XElement("AgencyCode", a.AgencyCode), new XElement("BranchCode", a.BranchCode),
            new XElement("BranchName", a.BranchName), new XElement("Message", $"Branch account {branch} of agency {code} created successfully")));
    }

    /// <summary>The optional opening figures: Deposit, CreditLimit, PaymentCycleDays (all default 0).</summary>
    static void Open(XDocument doc, Account a)
    {
        a.Deposit = Amount(doc, "Deposit", optional: true);
        a.CreditLimit = Amount(doc, "CreditLimit", optional: true);
        string? days = Text(doc, "PaymentCycleDays");
        if (!string.IsNullOrEmpty(days) && (!int.TryParse(days, NumberStyles.None, Inv, out a.CycleDays)))
            throw new RequestError("PaymentCycleDays must be a whole number of days");
        if (a.Deposit > 0) a.Bookings.Add(new Booking { Kind = "Opening", Amount = a.Deposit, Reference = "Opening deposit" });
        accounts[Key(a.AgencyCode, a.BranchCode)] = a;
    }

    static string Receipt(XDocument doc)
    {
        var a = Find(doc);
        decimal amount = Amount(doc, "Amount");
        CheckCurrency(doc, a);
        var r = Book(a, "Receipt", "RC" + (++receiptSeq).ToString("D6"), amount, doc);
        a.Deposit += amount;
        return Reply(new XElement("Body", Codes(a), new XElement("ReceiptNumber", r.Number), new XElement("Amount", Money(amount)),
            new XElement("AgencyGlobalBalance", new XElement("Currency", a.Currency), new XElement("Amount", Money(a.Deposit)))));
    }

    static string Invoice(XDocument doc)
    {
        var a = Find(doc);
        decimal amount = Amount(doc, "Amount");
        CheckCurrency(doc, a);
        if (a.Deposit - amount < -a.CreditLimit)
            throw new RequestError($"Insufficient balance: invoice {Money(amount)} exceeds deposit {Money(Math.Max(a.Deposit, 0))} plus available credit {Money(a.AvailableCredit)} {a.Currency}");
        var inv = Book(a, "Invoice", "IN" + (++invoiceSeq).ToString("D6"), amount, doc);
        a.Deposit -= amount;
        return Reply(BalanceBody(a, new XElement("InvoiceNumber", inv.Number), new XElement("Amount", Money(amount))));
    }

    static string CreditNote(XDocument doc)
    {
        var a = Find(doc);
        var inv = Numbered(a, "Invoice", Required(doc, "InvoiceNumber"));
        decimal left = inv.Amount - inv.Credited;
        if (left <= 0) throw new RequestError($"Invoice {inv.Number} is already fully credited");
        decimal amount = Text(doc, "Amount") is { Length: > 0 } ? Amount(doc, "Amount") : left;
        if (amount > left) throw new RequestError($"Credit note {Money(amount)} exceeds the {Money(left)} left on invoice {inv.Number}");
        CheckCurrency(doc, a);
        var cn = Book(a, "CreditNote", "CN" + (++creditNoteSeq).ToString("D6"), amount, doc);
        cn.InvoiceNumber = inv.Number;
        inv.Credited += amount;
        a.Deposit += amount;
        return Reply(BalanceBody(a, new XElement("CreditNoteNumber", cn.Number),
            new XElement("InvoiceNumber", inv.Number), new XElement("Amount", Money(amount))));
    }

    static string InvoiceDetails(XDocument doc)
    {
        var a = Find(doc);
        var list = Selected(doc, a, "Invoice", "InvoiceNumber");
        return Reply(new XElement("Body", list.Select(b => new XElement("InvoiceDetails",
            new XElement("InvoiceNumber", b.Number), Codes(a), new XElement("Date", Stamp(b.Date)), new XElement("Reference", b.Reference),
            new XElement("Currency", a.Currency), new XElement("Amount", Money(b.Amount)), new XElement("CreditedAmount", Money(b.Credited)),
            new XElement("AgencyBalanceCurrency", a.Currency), new XElement("AgencyBalance", Money(a.Deposit))))));
    }

    static string CreditNoteStatus(XDocument doc)
    {
        var a = Find(doc);
        var list = Selected(doc, a, "CreditNote", "CreditNoteNumber");
        // Columns [4] and [5] (AgencyBalanceCurrency, AgencyBalance) are what CallEBoss reads.
        return Reply(new XElement("Body", list.Select(b => new XElement("CreditNoteDetails",
            new XElement("CreditNoteNumber", b.Number), new XElement("InvoiceNumber", b.InvoiceNumber), new XElement("Date", Stamp(b.Date)),
            new XElement("Status", "Booked"), new XElement("AgencyBalanceCurrency", a.Currency), new XElement("AgencyBalance", Money(a.Deposit)),
            new XElement("Currency", a.Currency), new XElement("Amount", Money(b.Amount))))));
    }

    static string ReceiptStatus(XDocument doc)
    {
        var a = Find(doc);
        var r = Selected(doc, a, "Receipt", "ReceiptNumber").Last();
        // Body is the second table (after Header); CallEBoss reads its column [7], Status.
        return Reply(new XElement("Body", new XElement("ReceiptNumber", r.Number), Codes(a), new XElement("Date", Stamp(r.Date)),
            new XElement("Reference", r.Reference), new XElement("Currency", a.Currency), new XElement("Amount", Money(r.Amount)),
            new XElement("Status", "Posted")));
    }

    static string DepositStatus(XDocument doc)
    {
        var a = Find(doc);
        var receipts = a.Bookings.Where(b => b.Kind == "Receipt").ToList();
        return Reply(new XElement("Body", Names(a), new XElement("Currency", a.Currency),
            new XElement("DepositBalance", Money(a.Deposit)), new XElement("AvailableCreditBalance", Money(a.AvailableCredit)),
            new XElement("PaymentCycleDays", a.CycleDays), new XElement("TotalReceipts", Money(receipts.Sum(b => b.Amount))),
            new XElement("Receipts", receipts.Select(b => new XElement("Receipt", new XElement("ReceiptNumber", b.Number),
                new XElement("Date", Stamp(b.Date)), new XElement("Reference", b.Reference), new XElement("Amount", Money(b.Amount)))))));
    }

    static string Statement(XDocument doc)
    {
        var a = Find(doc);
        DateTime from = Day(doc, "FromDate") ?? DateTime.MinValue, to = Day(doc, "ToDate") ?? DateTime.MaxValue.Date;
        decimal running = 0, opening = 0;
        var lines = new List<XElement>();
        foreach (var b in a.Bookings)
        {
            decimal signed = b.Kind == "Invoice" ? -b.Amount : b.Amount;
            if (b.Date.Date < from) { running += signed; opening = running; continue; }
            if (b.Date.Date > to) break;
            running += signed;
            lines.Add(new XElement("Transaction", new XElement("Date", Stamp(b.Date)), new XElement("Type", b.Kind),
                new XElement("Number", b.Number), new XElement("Reference", b.Reference),
                new XElement("Debit", Money(signed < 0 ? -signed : 0)), new XElement("Credit", Money(signed > 0 ? signed : 0)),
                new XElement("Balance", Money(running))));
        }
        return Reply(new XElement("Body", Names(a), new XElement("Currency", a.Currency), new XElement("OpeningBalance", Money(opening)),
            new XElement("Transactions", lines), new XElement("ClosingBalance", Money(running))));
    }

    // ---- accounts ----

    static string Key(string agency, string branch) => agency.Trim().ToUpperInvariant() + "|" + branch.Trim().ToUpperInvariant();

    /// <summary>The account named by AgencyCode and BranchCode (empty or absent: the agency's own account).</summary>
    static Account Find(XDocument doc)
    {
        string code = Required(doc, "AgencyCode"), branch = Text(doc, "BranchCode") ?? "";
        if (!accounts.TryGetValue(Key(code, ""), out var agency)) throw new RequestError($"No account for agency {code}");
        if (branch == "") return agency;
        return accounts.TryGetValue(Key(code, branch), out var a) ? a : throw new RequestError($"No account for branch {branch} of agency {code}");
    }

    static Booking Book(Account a, string kind, string number, decimal amount, XDocument doc)
    {
        var b = new Booking { Kind = kind, Number = number, Amount = amount, Reference = Text(doc, "Reference") ?? "" };
        a.Bookings.Add(b);
        numbers[number] = (a, b);
        return b;
    }

    static Booking Numbered(Account a, string kind, string number)
    {
        if (numbers.TryGetValue(number.ToUpperInvariant(), out var found) && found.Account == a && found.Booking.Kind == kind)
            return found.Booking;
        throw new RequestError($"No {Label(kind)} {number} on the account of {Who(a)}");
    }

    /// <summary>The booking named by numberField, or every booking of that kind when the field is absent.</summary>
    static List<Booking> Selected(XDocument doc, Account a, string kind, string numberField)
    {
        string? number = Text(doc, numberField);
        if (!string.IsNullOrEmpty(number)) return new List<Booking> { Numbered(a, kind, number) };
        var all = a.Bookings.Where(b => b.Kind == kind).ToList();
        return all.Count > 0 ? all : throw new RequestError($"No {Label(kind)} booked on the account of {Who(a)}");
    }

    static string Label(string kind) => kind switch { "CreditNote" => "credit note", _ => kind.ToLowerInvariant() };
    static string Who(Account a) => a.BranchCode == "" ? $"agency {a.AgencyCode}" : $"branch {a.BranchCode} of agency {a.AgencyCode}";

    static void CheckCurrency(XDocument doc, Account a)
    {
        string? cur = Text(doc, "Currency");
        if (!string.IsNullOrEmpty(cur) && !cur.Equals(a.Currency, StringComparison.OrdinalIgnoreCase))
            throw new RequestError($"Currency {cur} does not match the account currency {a.Currency}");
    }

    // ---- replies ----

    /// <summary>
    /// The balance reply's Body: four text fields, the caller's fifth, PaymentCycleDays as column [5], then the
    /// DepositBalance and AvailableCreditBalance tables (Currency, Amount), then any further text fields.
    /// </summary>
    static XElement BalanceBody(Account a, XElement fifth, params XElement[] after) =>
        new("Body", Names(a), fifth, new XElement("PaymentCycleDays", a.CycleDays),
            new XElement("DepositBalance", new XElement("Currency", a.Currency), new XElement("Amount", Money(a.Deposit))),
            new XElement("AvailableCreditBalance", new XElement("Currency", a.Currency), new XElement("Amount", Money(a.AvailableCredit))),
            after);

    static XElement[] Names(Account a) => new[] { new XElement("AgencyCode", a.AgencyCode), new XElement("AgencyName", a.AgencyName),
        new XElement("BranchCode", a.BranchCode), new XElement("BranchName", a.BranchName) };

    static XElement[] Codes(Account a) => new[] { new XElement("AgencyCode", a.AgencyCode), new XElement("BranchCode", a.BranchCode) };

    static string Reply(XElement body) =>
        new XElement("Response", new XElement("Header", new XElement("Status", "OK")), body).ToString(SaveOptions.DisableFormatting);

    static string ErrorReply(string message) =>
        new XElement("Response", new XElement("Header", new XElement("Status", "Processing Error")),
            new XElement("Body", new XElement("detail", new XElement("Message", message)))).ToString(SaveOptions.DisableFormatting);

    static string Money(decimal d) => d.ToString("0.00", Inv);
    static string Stamp(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", Inv);

    // ---- request fields ----

    /// <summary>The trimmed text of the first element with this local name anywhere in the request, or null.</summary>
    static string? Text(XDocument doc, string name) =>
        doc.Descendants().FirstOrDefault(e => e.Name.LocalName.Equals(name, StringComparison.OrdinalIgnoreCase))?.Value.Trim();

    static string Required(XDocument doc, string name)
    {
        string? v = Text(doc, name);
        return string.IsNullOrEmpty(v) ? throw new RequestError($"{name} is required") : v;
    }

    static decimal Amount(XDocument doc, string name, bool optional = false)
    {
        string? v = Text(doc, name);
        if (string.IsNullOrEmpty(v))
            return optional ? 0 : throw new RequestError($"{name} is required");
        if (!decimal.TryParse(v, NumberStyles.Number, Inv, out decimal d) || d < 0 || (d == 0 && !optional))
            throw new RequestError($"{name} must be a {(optional ? "non-negative" : "positive")} number");
        return d;
    }

    static DateTime? Day(XDocument doc, string name)
    {
        string? v = Text(doc, name);
        if (string.IsNullOrEmpty(v)) return null;
        return DateTime.TryParseExact(v, "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d) ? d : throw new RequestError($"{name} must be yyyy-MM-dd");
    }
}
