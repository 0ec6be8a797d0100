// Stands in for the retailer's back end: the payment host (card page, postpaid and prepaid payments, receipts) and the web pages that config/get hands out.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace BralaVik.Server;

public partial class Api
{
    const int ErrNoAccount = 1, ErrBelowMinimum = 2, ErrAboveMaximum = 3, ErrNoTransaction = 4, ErrNoCard = 5, ErrWrongAccountType = 6;

    #region Payment host

    void MapPayment(RouteGroupBuilder g)
    {
        g.MapGet("config", () => Ok(Data.PaymentConfig));
        Customer(g, "receipts", (c, b, ctx) =>
        {
            var a = Own(c, S(b, "AccountNumber"));
            if (a == null) return NotYours();
            return _store.Receipts(a).Select(r => new
            {
                r.AccountNumber, r.AmountPaid, r.MaskedCardNumber, r.CardType, r.Fee, r.FeePercentage, r.GST, r.TransactionId, r.ReceiptNumber,
                ReceiptURL = ReceiptUrl(ctx, r.ReceiptNumber), r.TransactionDateTime
            });
        });
        g.MapGet("receipt/{number}.pdf", (string number) =>
        {
            var r = Data.Customers.SelectMany(c => c.Accounts).SelectMany(_store.Receipts).FirstOrDefault(x => x.ReceiptNumber == number);
            return r == null ? Results.NotFound() : Results.File(ReceiptPdf(r), "application/pdf", $"receipt-{number}.pdf");
        });

        // Postpaid: the app starts a payment, shows the card page and, once the page goes to postpaid/userresult, polls postpaid/details.
        Anyone(g, "postpaid/pay", (c, b, ctx) =>
        {
            var (p, error) = StartPayment(S(b, "accountNumber"), D(b, "amount"), false);
            return p == null
                ? new { Success = false, ErrorCode = (int?)error, ErrorMessage = ErrorText(error), TransactionId = (string)null, PaymentProviderURL = (string)null }
                : new { Success = true, ErrorCode = (int?)null, ErrorMessage = (string)null, p.TransactionId, PaymentProviderURL = CardUrl(ctx, p) };
        });
        Anyone(g, "postpaid/details", (c, b, ctx) =>
        {
            var p = FindPayment(S(b, "transactionId"));
            if (p == null)
                return new { ErrorCode = ErrNoTransaction, ErrorMessage = ErrorText(ErrNoTransaction), TransactionFinished = true };
            if (!p.Finished)
                return new { ErrorCode = 0, ErrorMessage = (string)null, TransactionFinished = false };
            return Details(ctx, p);
        });

        // Prepaid: validate the account, start a payment, the card page takes the card, prepaid/submit confirms, prepaid/payment/details reports.
        Anyone(g, "prepaid/account/validate", (c, b, ctx) =>
        {
            var (owner, a) = _store.FindAccount(S(b, "AccountNumber"));
            int error = a == null ? ErrNoAccount : a.Prepaid == null ? ErrWrongAccountType : 0;
            return new { Success = error == 0, ErrorCode = error, ErrorMessage = error == 0 ? null : ErrorText(error) };
        });
        Anyone(g, "prepaid", (c, b, ctx) =>
        {
            var (p, error) = StartPayment(S(b, "AccountNumber"), D(b, "Amount"), true);
            return p == null
                ? new { Success = false, ErrorCode = error, ErrorMessage = ErrorText(error), TransactionId = (string)null, PaymentProviderURL = (string)null }
                : new { Success = true, ErrorCode = 0, ErrorMessage = (string)null, p.TransactionId, PaymentProviderURL = CardUrl(ctx, p) };
        });
        Anyone(g, "prepaid/submit", (c, b, ctx) =>
        {
            var p = FindPayment(S(b, "TransactionId"));
            int error = p == null ? ErrNoTransaction : !p.Finished ? ErrNoCard : 0;
            return new { Success = error == 0, ErrorCode = error, ErrorMessage = error == 0 ? null : ErrorText(error) };
        });
        Anyone(g, "prepaid/payment/details", (c, b, ctx) =>
        {
            var p = FindPayment(S(b, "TransactionId"));
            if (p == null)
                return new { Success = false, ErrorCode = ErrNoTransaction, ErrorMessage = ErrorText(ErrNoTransaction), TransactionFinished = false };
            if (!p.Finished)
                return new { Success = true, ErrorCode = 0, ErrorMessage = (string)null, TransactionFinished = false };
            return new
            {
                Success = true, ErrorCode = 0, TransactionFinished = true, p.TransactionId, p.AccountNumber, p.ReceiptNumber, p.CardType, p.MaskedCardNumber,
                AmountPaid = p.Amount, p.Fee, p.FeePercentage, p.GST, ReceiptURL = ReceiptUrl(ctx, p.ReceiptNumber), p.TransactionDateTime
            };
        });

        // The card page standing in for the payment provider's hosted form.
        g.MapGet("card/{id}", (HttpContext ctx, string id) =>
        {
            var p = FindPayment(id);
            if (p == null) return Html("Card payment", "<p>This payment session has ended. Please restart the payment in the app.</p>", 404);
            if (p.Finished) return Html("Card payment", $"<p>This payment is complete. Receipt number {p.ReceiptNumber}.</p>");
            return CardForm(ctx, p, new JsonObject(), new Dictionary<string, string>());
        });
        g.MapPost("card/{id}", async (HttpContext ctx, string id) =>
        {
            var p = FindPayment(id);
            if (p == null) return Html("Card payment", "<p>This payment session has ended. Please restart the payment in the app.</p>", 404);
            var form = await ReadForm(ctx);
            if (!p.Finished)
            {
                var errors = CheckCard(form);
                if (errors.Count > 0) return CardForm(ctx, p, form, errors);
                // No card is charged in this stub: once the posted fields pass CheckCard, Complete
                // marks the payment finished and records a receipt, while a real payment provider
                // would first take the money from the card.
                Complete(p, form);
            }
            return Results.Redirect($"{Base(ctx)}/payment/{p.Kind}/userresult?transactionId={p.TransactionId}");
        });
        g.MapGet("{kind}/userresult", (string kind, string transactionId) =>
        {
            var p = FindPayment(transactionId);
            if (p == null || !p.Finished) return Html("Payment", "<p>This payment has not been completed. Please restart the payment in the app.</p>", 404);
            return Html("Payment received", $"<p>Thank you. ${p.Amount:0.00} has been paid to account {p.AccountNumber}.</p>" +
                $"<p>Receipt number {p.ReceiptNumber}.</p>" + (p.Kind == "prepaid" ? "<p>Tap Pay now to finish.</p>" : ""));
        });
    }

    string CardUrl(HttpContext ctx, Payment p) => $"{Base(ctx)}/payment/card/{p.TransactionId}";

    static string ReceiptUrl(HttpContext ctx, string receiptNumber) => receiptNumber == null ? null : $"{Base(ctx)}/payment/receipt/{receiptNumber}.pdf";

    Payment FindPayment(string id)
    {
        lock (_store.Lock) return id != null && _store.Payments.TryGetValue(id, out var p) ? p : null;
    }

    string ErrorText(int code)
    {
        try
        {
            var list = JsonNode.Parse(Data.Strings["Payments_Error_Messages"])["paymentErrors"].AsArray();
            return list.FirstOrDefault(e => (int)e["code"] == code)?["message"]?.ToString() ?? "Payment error";
        }
        catch (Exception) { return "Payment error"; }
    }

    /// <summary>A pending payment for an account, if the account takes this kind of payment and the amount is within the limits.</summary>
    (Payment, int) StartPayment(string accountNumber, double? amount, bool prepaid)
    {
        var (owner, a) = _store.FindAccount(accountNumber);
        if (a == null) return (null, ErrNoAccount);
        if ((a.Prepaid != null) != prepaid) return (null, ErrWrongAccountType);
        var cfg = Data.PaymentConfig;
        decimal min = prepaid ? cfg.MinimalPaymentAmountPrepaid : cfg.MinimalPaymentAmountPostPaid;
        decimal max = prepaid ? cfg.MaximumPaymentAmountPrepaid : cfg.MaximumPaymentAmountPostPaid;
        if (amount == null || (decimal)amount.Value < min) return (null, ErrBelowMinimum);
        if ((decimal)amount.Value > max) return (null, ErrAboveMaximum);
        double surcharge = (double)(prepaid ? cfg.SurchargePercentagePrepaid : cfg.SurchargePercentagePostpaid);
        var fee = R2(amount.Value * surcharge);
        var p = new Payment
        {
            TransactionId = _store.NextId("TX"), Kind = prepaid ? "prepaid" : "postpaid", AccountNumber = a.AccountNumber, Amount = R2(amount.Value),
            FeePercentage = Math.Round(surcharge * 100, 3), Fee = fee, GST = R2(fee / 11), Created = DateTime.Now
        };
        lock (_store.Lock) _store.Payments[p.TransactionId] = p;
        return (p, 0);
    }

    /// <summary>Finishes a payment: a receipt, and for a postpaid account a payment transaction that lowers its balance (a prepaid top-up raises the credit through its receipt).</summary>
    void Complete(Payment p, JsonObject form)
    {
        var digits = new string((S(form, "CardNumber") ?? "").Where(char.IsDigit).ToArray());
        lock (_store.Lock)
        {
            if (p.Finished) return;
            p.Finished = true;
            p.TransactionDateTime = DateTime.Now;
            p.ReceiptNumber = $"{DateTime.Now:yyMMdd}{_store.NextId("")}";
            p.CardType = digits[0] switch { '4' => "Visa", '5' or '2' => "MasterCard", '3' => "Amex", _ => "Card" };
            p.MaskedCardNumber = digits[..6] + new string('*', digits.Length - 10) + digits[^4..];
            p.CardName = S(form, "CardName");
            _store.RunReceipts.Add(new Receipt
            {
                AccountNumber = p.AccountNumber, TransactionId = p.TransactionId, ReceiptNumber = p.ReceiptNumber, CardType = p.CardType,
                MaskedCardNumber = p.MaskedCardNumber, AmountPaid = p.Amount, Fee = p.Fee, FeePercentage = p.FeePercentage, GST = p.GST, TransactionDateTime = p.TransactionDateTime
            });
            if (p.Kind == "postpaid")
                _store.RunTransactions.Add(new Txn
                {
                    TransactionId = p.TransactionId, AccountNumber = p.AccountNumber, Amount = -p.Amount, Description = "Card payment - thank you",
                    TransactionDate = new DateTimeOffset(p.TransactionDateTime)
                });
        }
        Console.WriteLine($"payment {p.TransactionId}: ${p.Amount:0.00} to {p.AccountNumber} by {p.CardType} {p.MaskedCardNumber}, receipt {p.ReceiptNumber}");
    }

    object Details(HttpContext ctx, Payment p) => new
    {
        ErrorCode = 0, ErrorMessage = (string)null, TransactionFinished = true, p.TransactionId, p.ReceiptNumber, p.AccountNumber, p.CardType,
        CardNumber = p.MaskedCardNumber, p.TransactionDateTime, AmountPaid = p.Amount, p.Fee, p.FeePercentage, p.GST,
        ReceiptURL = ReceiptUrl(ctx, p.ReceiptNumber), HasPaidWithOtherCard = true
    };

    static Dictionary<string, string> CheckCard(JsonObject form)
    {
        var errors = new Dictionary<string, string>();
        if (string.IsNullOrWhiteSpace(S(form, "CardName"))) errors["CardName"] = "Enter the name on the card";
        var digits = new string((S(form, "CardNumber") ?? "").Where(char.IsDigit).ToArray());
        if (digits.Length < 13 || digits.Length > 19 || !Luhn(digits)) errors["CardNumber"] = "Enter a valid card number";
        var expiry = (S(form, "Expiry") ?? "").Split('/');
        if (expiry.Length != 2 || !int.TryParse(expiry[0], out var mm) || !int.TryParse(expiry[1], out var yy) || mm < 1 || mm > 12
            || new DateTime(2000 + yy % 100, mm, 1).AddMonths(1) <= DateTime.Today)
            errors["Expiry"] = "Enter a valid expiry date (MM/YY)";
        var cvv = S(form, "Cvv") ?? "";
        if (cvv.Length is < 3 or > 4 || !cvv.All(char.IsDigit)) errors["Cvv"] = "Enter the 3 or 4 digit security code";
        return errors;
    }

    static bool Luhn(string digits)
    {
        int sum = 0;
        for (int i = 0; i < digits.Length; i++)
        {
            int d = digits[digits.Length - 1 - i] - '0';
            if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; }
            sum += d;
        }
        return sum % 10 == 0;
    }

    static async Task<JsonObject> ReadForm(HttpContext ctx)
    {
        var o = new JsonObject();
        if (ctx.Request.HasFormContentType)
            foreach (var kv in await ctx.Request.ReadFormAsync())
                o[kv.Key] = kv.Value.ToString();
        return o;
    }

    static string Field(JsonObject form, Dictionary<string, string> errors, string name, string label, string fallback, string type = "text")
    {
        var value = WebUtility.HtmlEncode(S(form, name) ?? fallback ?? "");
        var error = errors.TryGetValue(name, out var e) ? $"<span class=\"field-validation-error\">{WebUtility.HtmlEncode(e)}</span>" : "";
        return $"<p><label for=\"{name}\">{label}</label><br/><input type=\"{type}\" id=\"{name}\" name=\"{name}\" value=\"{value}\"/>{error}</p>";
    }

    /// <summary>The card form, filled with a test card; its fields are checked when it is posted.</summary>
    IResult CardForm(HttpContext ctx, Payment p, JsonObject form, Dictionary<string, string> errors)
    {
        var (owner, a) = _store.FindAccount(p.AccountNumber);
        var body = new StringBuilder();
        body.Append($"<p>Account {p.AccountNumber} ({WebUtility.HtmlEncode(a.AccountName)})<br/>Amount ${p.Amount:0.00}");
        if (p.Fee > 0) body.Append($" plus card surcharge {p.FeePercentage:0.###}% ${p.Fee:0.00}");
        body.Append("</p>");
        body.Append($"<form method=\"post\" action=\"{CardUrl(ctx, p)}\">");
        body.Append(Field(form, errors, "CardName", "Name on card", a.AccountName.ToUpperInvariant()));
        body.Append(Field(form, errors, "CardNumber", "Card number", "4111 1111 1111 1111"));
        body.Append(Field(form, errors, "Expiry", "Expiry (MM/YY)", $"12/{(DateTime.Today.Year + 3) % 100:00}"));
        body.Append(Field(form, errors, "Cvv", "Security code", "123"));
        body.Append("<p><button type=\"submit\">Submit</button></p></form>");
        return Html("Card payment", body.ToString());
    }

    static byte[] ReceiptPdf(Receipt r) => Pdf.Render("Payment receipt", new[]
    {
        $"Receipt number: {r.ReceiptNumber}",
        $"Account: {r.AccountNumber}",
        $"Date: {r.TransactionDateTime:dd MMM yyyy HH:mm}",
        $"Card: {r.CardType} {r.MaskedCardNumber}",
        "",
        $"Amount paid:   ${r.AmountPaid,9:0.00}",
        $"Card surcharge ({r.FeePercentage:0.###}%): ${r.Fee:0.00} (incl. GST ${r.GST:0.00})",
        $"Total charged: ${r.AmountPaid + r.Fee,9:0.00}",
        "",
        "Thank you for your payment."
    });

    #endregion

    #region Web pages (the page ids of config/get)

    static IResult Html(string title, string body, int status = 200) => Results.Content(
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"/><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1>{body}</body></html>",
        "text/html; charset=utf-8", Encoding.UTF8, status);

    string PageUrl(HttpContext ctx, string id) =>
        id == "TermsAndConditionsPdf" ? $"{Base(ctx)}/main/web/TermsAndConditions.pdf" : $"{Base(ctx)}/main/web/{id}";

    static readonly string[] EnquiryPages = { "GeneralEnquiries", "ReportAFault", "MakeAClaim" };

    void MapPages(RouteGroupBuilder g)
    {
        g.MapGet("TermsAndConditions.pdf", () =>
        {
            var page = Data.Pages["TermsAndConditionsPdf"];
            return Results.File(Pdf.Render(page.Title, Pdf.Wrap(page.Body)), "application/pdf", "TermsAndConditions.pdf");
        });
        g.MapGet("{id}", (HttpContext ctx, string id) =>
        {
            if (!Data.Pages.TryGetValue(id, out var page)) return Html("Not found", "<p>There is no such page.</p>", 404);
            var text = $"<p>{WebUtility.HtmlEncode(page.Body)}</p>";
            var none = new Dictionary<string, string>();
            var empty = new JsonObject();
            string Form(string fields, string button) => $"<form method=\"post\" action=\"{PageUrl(ctx, id)}\">{fields}<p><button type=\"submit\">{button}</button></p></form>";
            return id switch
            {
                "PayNow" => Html(page.Title, text + Form(Field(empty, none, "reference", "Payment reference", "") + Field(empty, none, "amount", "Amount ($)", "")
                    + Field(empty, none, "CardName", "Name on card", "") + Field(empty, none, "CardNumber", "Card number", "4111 1111 1111 1111")
                    + Field(empty, none, "Expiry", "Expiry (MM/YY)", $"12/{(DateTime.Today.Year + 3) % 100:00}") + Field(empty, none, "Cvv", "Security code", "123"), "Pay")),
                "MyAccountRegister" => Html(page.Title, text + Form(Field(empty, none, "AccountNumber", "Account number", "")
                    + Field(empty, none, "UserName", "User name (e-mail)", "") + Field(empty, none, "Password", "Password (8 or more characters)", "", "password"), "Register")),
                "MyAccountPasswordRecovery" => Html(page.Title, text + Form(Field(empty, none, "UserName", "User name", ""), "Send reset link")),
                "PaymentExtension" => Html(page.Title, text + Form(Field(empty, none, "AccountNumber", "Account number", "") + Field(empty, none, "Days", "Days (1-30)", "14"), "Request extension")),
                _ when EnquiryPages.Contains(id) => Html(page.Title, text + Form(Field(empty, none, "Name", "Your name", "") + Field(empty, none, "Contact", "Phone or e-mail", "")
                    + Field(empty, none, "Message", "Message", ""), "Send")),
                _ => Html(page.Title, text)
            };
        });
        g.MapPost("{id}", async (HttpContext ctx, string id) =>
        {
            var form = await ReadForm(ctx);
            switch (id)
            {
                case "PayNow":
                {
                    var a = Data.Customers.SelectMany(c => c.Accounts).FirstOrDefault(x => x.PaymentNumber == S(form, "reference")?.Trim() || x.AccountNumber == S(form, "reference")?.Trim());
                    var errors = a == null ? new Dictionary<string, string> { ["reference"] = "We couldn't find that payment reference" } : CheckCard(form);
                    Payment p = null;
                    if (errors.Count == 0)
                    {
                        (p, var error) = StartPayment(a.AccountNumber, D(form, "amount"), a.Prepaid != null);
                        if (p == null) errors["amount"] = ErrorText(error);
                    }
                    if (errors.Count > 0)
                        return Html("Pay now", $"<form method=\"post\" action=\"{PageUrl(ctx, id)}\">" + Field(form, errors, "reference", "Payment reference", "") + Field(form, errors, "amount", "Amount ($)", "")
                            + Field(form, errors, "CardName", "Name on card", "") + Field(form, errors, "CardNumber", "Card number", "") + Field(form, errors, "Expiry", "Expiry (MM/YY)", "")
                            + Field(form, errors, "Cvv", "Security code", "") + "<p><button type=\"submit\">Pay</button></p></form>");
                    Complete(p, form);
                    return Html("Payment received", $"<p>Thank you. ${p.Amount:0.00} has been paid to account {p.AccountNumber}.</p><p>Receipt number {p.ReceiptNumber}: <a href=\"{ReceiptUrl(ctx, p.ReceiptNumber)}\">receipt</a></p>");
                }
                case "MyAccountRegister":
                {
                    var (c, a) = _store.FindAccount(S(form, "AccountNumber"));
                    string user = S(form, "UserName")?.Trim(), password = S(form, "Password") ?? "";
                    string problem = a == null ? "We couldn't find that account number."
                        : a.Prepaid != null ? "Prepaid accounts register in the app."
                        : !string.IsNullOrEmpty(c.Password) ? "This account is already registered. Please log in."
                        : string.IsNullOrEmpty(user) || !user.Contains('@') ? "Please enter your e-mail address as user name."
                        : Data.Customers.Any(x => string.Equals(x.UserName, user, StringComparison.OrdinalIgnoreCase)) ? "That user name is taken."
                        : password.Length < 8 ? "Your password needs 8 or more characters."
                        : null;
                    if (problem != null) return Html("Register for My Account", $"<p><span class=\"field-validation-error\">{WebUtility.HtmlEncode(problem)}</span></p><p><a href=\"{PageUrl(ctx, id)}\">Try again</a></p>");
                    lock (_store.Lock) { c.UserName = user; c.Password = password; }
                    return Html("Registered", $"<p>You're registered. Log in to the app as {WebUtility.HtmlEncode(user)}.</p>");
                }
                case "MyAccountPasswordRecovery":
                    // No e-mail is sent in this stub, unlike a real password reset service: the
                    // page only echoes the user name back, whether or not it is registered.
                    return Html("Password reset", $"<p>If {WebUtility.HtmlEncode(S(form, "UserName"))} is registered, we have e-mailed a link to reset the password.</p>");
                case "PaymentExtension":
                {
                    var (c, a) = _store.FindAccount(S(form, "AccountNumber"));
                    int.TryParse(S(form, "Days"), out var days);
                    if (a?.Billing == null || days < 1 || days > 30)
                        return Html("Payment extension", "<p><span class=\"field-validation-error\">Please enter a postpaid account number and 1 to 30 days.</span></p>");
                    var due = _store.Statements(a).Last().DueDate;
                    lock (_store.Lock) a.PaymentExtension = (due > _store.Today ? due : _store.Today).AddDays(days);
                    return Html("Payment extension", $"<p>Your bill for account {a.AccountNumber} can now be paid by {a.PaymentExtension:dd MMM yyyy}.</p>");
                }
                default:
                    if (!EnquiryPages.Contains(id)) return Html("Not found", "<p>There is no such page.</p>", 404);
                    if (string.IsNullOrWhiteSpace(S(form, "Message")))
                        return Html(Data.Pages[id].Title, "<p><span class=\"field-validation-error\">Please write a message.</span></p>");
                    var reference = _store.NextId("E");
                    form["Page"] = id;
                    lock (_store.Lock) _store.Feedback.Add(form);
                    Console.WriteLine($"{id} {reference}: {form.ToJsonString()}");
                    return Html(Data.Pages[id].Title, $"<p>Thank you. Your reference is {reference}.</p>");
            }
        });
    }

    #endregion
}
