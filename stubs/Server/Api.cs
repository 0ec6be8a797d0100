// Stands in for the retailer's back end: the JSON calls the app makes, each answer computed from the data and the request.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BralaVik.Server;

public partial class Api
{
    public static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null };
    static readonly string[] ApiNames = { "Billing", "Usage", "Prepaid", "Network", "Outages", "Notification", "Analytics", "Payment" };
    static readonly string[] NotificationTypes = { "Outages", "Usage", "Billing", "Payments", "BillPrediction" };

    readonly Store _store;
    DataFile Data => _store.Data;
    // The outages' times count from the server's start, so a fixed outage drops off the list.
    readonly DateTime _started = DateTime.Now;

    public Api(Store store) { _store = store; }

    #region Helpers

    public static string Base(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

    static async Task<JsonObject> Body(HttpContext ctx)
    {
        using var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8);
        var text = await reader.ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(text)) return new JsonObject();
        try { return JsonNode.Parse(text) as JsonObject ?? new JsonObject(); }
        catch (JsonException) { return null; }
    }

    /// <summary>A request member by name, whatever its casing (the app sends PascalCase, camelCase or snake_case).</summary>
    static string S(JsonObject o, string name)
    {
        foreach (var kv in o)
            if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase))
                return kv.Value is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : kv.Value?.ToJsonString();
        return null;
    }

    static double? D(JsonObject o, string name) =>
        double.TryParse(S(o, name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : null;

    static DateTime? T(JsonObject o, string name) => DateTime.TryParse(S(o, name), out var d) ? d : null;

    static IResult Ok(object o) => Results.Json(o, Json);

    Customer Auth(HttpContext ctx)
    {
        string token = ctx.Request.Headers["Auth-Token"].FirstOrDefault() ?? ctx.Request.Query["token"].FirstOrDefault();
        if (string.IsNullOrEmpty(token)) return null;
        lock (_store.Lock)
        {
            if (_store.Sessions.TryGetValue(token, out var s) && s.Expires > DateTime.Now) return s.Customer;
            _store.Sessions.Remove(token);
            return null;
        }
    }

    /// <summary>A call that needs the Auth-Token header: 401 without a valid one.</summary>
    void Customer(RouteGroupBuilder g, string path, Func<Customer, JsonObject, HttpContext, object> handler) =>
        g.MapPost(path, async (HttpContext ctx) =>
        {
            var c = Auth(ctx);
            if (c == null) return Results.StatusCode(401);
            var body = await Body(ctx);
            if (body == null) return Results.BadRequest();
            var r = handler(c, body, ctx);
            return r as IResult ?? Ok(r);
        });

    /// <summary>A call that anyone may make; the customer is passed when a valid token comes with it.</summary>
    void Anyone(RouteGroupBuilder g, string path, Func<Customer, JsonObject, HttpContext, object> handler) =>
        g.MapPost(path, async (HttpContext ctx) =>
        {
            var body = await Body(ctx);
            if (body == null) return Results.BadRequest();
            var r = handler(Auth(ctx), body, ctx);
            return r as IResult ?? Ok(r);
        });

    /// <summary>The customer's own account by number, or null.</summary>
    Account Own(Customer c, string accountNumber) =>
        _store.AccountsOf(c).FirstOrDefault(a => a.AccountNumber == accountNumber?.Trim());

    static IResult NotYours() => Results.NotFound();

    static double R2(double v) => Math.Round(v, 2);

    /// <summary>Strings of the data file with {base} made the server's own address.</summary>
    static string Expand(string s, HttpContext ctx) => s?.Replace("{base}", Base(ctx));

    #endregion

    public void Map(WebApplication app)
    {
        MapMain(app.MapGroup("/main"));
        MapBilling(app.MapGroup("/billing"));
        MapUsage(app.MapGroup("/usage"));
        MapPrepaid(app.MapGroup("/prepaid"), app.MapGroup("/network"), app.MapGroup("/outages"));
        MapNotification(app.MapGroup("/notification"), app.MapGroup("/analytics"));
        MapPayment(app.MapGroup("/payment"));
        MapPages(app.MapGroup("/main/web"));
    }

    #region Initialising host: config, help, auth

    void MapMain(RouteGroupBuilder g)
    {
        Anyone(g, "config/get", (c, b, ctx) => new
        {
            Apis = ApiNames.Select(n => new { Name = n, Url = $"{Base(ctx)}/{n.ToLowerInvariant()}/" }),
            Urls = Data.Pages.Keys.Select(id => new { Id = id, Url = PageUrl(ctx, id) })
        });
        Anyone(g, "tracker/rules", (c, b, ctx) => Data.TrackerRules);
        Anyone(g, "help/contactsex", (c, b, ctx) => Data.Contacts);
        Anyone(g, "help/tips", (c, b, ctx) => Data.Tips);
        Anyone(g, "help/energytips", (c, b, ctx) => Data.EnergyTips);
        Anyone(g, "help/appliances", (c, b, ctx) => Data.Appliances);
        Anyone(g, "help/outagetips", (c, b, ctx) => Data.OutageTips);
        Anyone(g, "help/stringtable", (c, b, ctx) =>
            Data.Strings.Select(kv => new { StringName = kv.Key, StringContent = Expand(kv.Value, ctx) }));

        Anyone(g, "auth/loginmode", (c, b, ctx) => LoginMode(S(b, "AccountNumber")));
        Anyone(g, "auth/preregisterprepaid", (c, b, ctx) => RegisterPrepaid(b, false));
        Anyone(g, "auth/registerprepaid", (c, b, ctx) => RegisterPrepaid(b, true));
        Anyone(g, "auth/login", (c, b, ctx) => Login(S(b, "UserName"), S(b, "Password")));
        Anyone(g, "auth/logout", (c, b, ctx) =>
        {
            lock (_store.Lock) _store.Sessions.Remove(ctx.Request.Headers["Auth-Token"].FirstOrDefault() ?? "");
            return new { Success = true };
        });
        Customer(g, "auth/personaldetails", (c, b, ctx) => new { c.Name, c.Email, c.PreferredName, c.HomePhone, c.WorkPhone, c.MobilePhone });

        // Adding and removing accounts of the signed-in customer.
        Anyone(g, "auth/accountverify", (c, b, ctx) =>
        {
            var (owner, a) = _store.FindAccount(S(b, "AccountNumber"));
            return a == null
                ? new { Success = false, ErrorMessage = "Account not found", RegistrationToken = (string)null }
                : new { Success = true, ErrorMessage = (string)null, RegistrationToken = Convert.ToBase64String(Encoding.UTF8.GetBytes(a.AccountNumber)) };
        });
        Anyone(g, "auth/passcoderequest", (c, b, ctx) => new { Success = AccountOfToken(S(b, "RegistrationToken")) != null });
        Customer(g, "auth/accountadd", (c, b, ctx) =>
        {
            var a = AccountOfToken(S(b, "RegistrationToken"));
            bool ok = a != null && S(b, "MyAccountPassword") == c.Password && c.Accounts.Contains(a);
            if (ok) lock (_store.Lock) _store.RemovedAccounts.Remove(a.AccountNumber);
            return new { Success = ok };
        });
        Customer(g, "auth/accountremove", (c, b, ctx) =>
        {
            var a = Own(c, S(b, "AccountNumber"));
            bool ok = a != null && _store.AccountsOf(c).Count() > 1;
            if (ok) lock (_store.Lock) _store.RemovedAccounts.Add(a.AccountNumber);
            return new { Success = ok };
        });
    }

    Account AccountOfToken(string token)
    {
        try { return _store.FindAccount(Encoding.UTF8.GetString(Convert.FromBase64String(token ?? ""))).Item2; }
        catch (FormatException) { return null; }
    }

    object LoginMode(string accountNumber)
    {
        var (c, a) = _store.FindAccount(accountNumber);
        if (a == null || _store.RemovedAccounts.Contains(a.AccountNumber))
            return new { ErrorMessage = "We couldn't find that account number.", ErrorCode = 1 };
        bool active = a.Properties.Any(p => p.FinalDate == null || p.FinalDate >= _store.Today);
        bool isParent = Data.Customers.SelectMany(x => x.Accounts).Any(x => x.ParentAccount == a.AccountNumber);
        string mode = a.IsPrepaid ? "Prepaid" : isParent ? "ParentAccount" : "Postpaid";
        return new
        {
            a.AccountNumber, LoginMode = mode, AccountStatus = active ? "Active" : "Closed",
            UserExists = !string.IsNullOrEmpty(c.UserName) && !string.IsNullOrEmpty(c.Password)
        };
    }

    static string Norm(string s) => string.Join(' ', (s ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToLowerInvariant();

    static string Digits(string s)
    {
        var d = new string((s ?? "").Where(char.IsDigit).ToArray());
        return d.StartsWith("61") && d.Length == 11 ? "0" + d[2..] : d;
    }

    /// <summary>Prepaid self-registration: the name must match the account holder; the full step needs one more detail (date of birth, phone or e-mail).</summary>
    object RegisterPrepaid(JsonObject b, bool full)
    {
        var (c, a) = _store.FindAccount(S(b, "account_number"));
        string name = Norm(S(b, "name"));
        bool ok = a != null && a.IsPrepaid && name.Length > 0 && (name == Norm(c.Name) || name == Norm(a.AccountName));
        if (ok && full)
        {
            string dob = S(b, "dob"), phone = S(b, "phone"), email = S(b, "email");
            ok = (dob != null && DateTime.TryParse(dob, out var d1) && DateTime.TryParse(c.DateOfBirth, out var d2) && d1.Date == d2.Date)
                 || (phone != null && Digits(phone).Length > 0 && new[] { c.MobilePhone, c.HomePhone, c.WorkPhone }.Any(p => Digits(p) == Digits(phone)))
                 || (email != null && string.Equals(email.Trim(), c.Email, StringComparison.OrdinalIgnoreCase));
        }
        if (!ok)
            return new { Success = false, ErrorMessage = "The details don't match our records.", UserName = (string)null, Password = (string)null };
        if (!full)
            return new { Success = true, ErrorMessage = (string)null, UserName = (string)null, Password = (string)null };
        lock (_store.Lock)
        {
            c.UserName ??= c.Email;
            c.Password ??= "Pp-" + Guid.NewGuid().ToString("N")[..10];
        }
        return new { Success = true, ErrorMessage = (string)null, c.UserName, c.Password };
    }

    /// <summary>Checks the password; failed attempts count towards a lock-out of LockMinutes after MaxAttempts.</summary>
    object Login(string userName, string password)
    {
        var policy = Data.Login;
        var key = (userName ?? "").Trim();
        lock (_store.Lock)
        {
            if (!_store.LoginAttempts.TryGetValue(key, out var attempts))
                _store.LoginAttempts[key] = attempts = new Attempts();
            if (attempts.LockedUntil.HasValue && attempts.LockedUntil <= DateTime.Now)
                attempts = _store.LoginAttempts[key] = new Attempts();
            if (attempts.LockedUntil.HasValue)
                return new
                {
                    Success = false, policy.MaxAttempts, NumOfCurrentAttempts = attempts.Count,
                    RemainingTimeUntilNextRetry = TimeSpan.FromMinutes(Math.Ceiling((attempts.LockedUntil.Value - DateTime.Now).TotalMinutes)),
                    LockedOutTime = attempts.LockedUntil, ErrorMessage = "Too many failed attempts", Token = (string)null
                };

            var c = Data.Customers.FirstOrDefault(x => !string.IsNullOrEmpty(x.Password) &&
                (string.Equals(x.UserName, key, StringComparison.OrdinalIgnoreCase) || _store.AccountsOf(x).Any(a => a.AccountNumber == key)));
            if (c != null && password == c.Password)
            {
                _store.LoginAttempts.Remove(key);
                var token = Guid.NewGuid().ToString("N");
                _store.Sessions[token] = new Session { Customer = c, Expires = DateTime.Now.AddHours(policy.TokenHours) };
                return new { Success = true, policy.MaxAttempts, NumOfCurrentAttempts = 0, RemainingTimeUntilNextRetry = (TimeSpan?)null, LockedOutTime = (DateTime?)null, ErrorMessage = (string)null, Token = token };
            }

            attempts.Count++;
            if (attempts.Count >= policy.MaxAttempts)
                attempts.LockedUntil = DateTime.Now.AddMinutes(policy.LockMinutes);
            return new
            {
                Success = false, policy.MaxAttempts, NumOfCurrentAttempts = attempts.Count,
                RemainingTimeUntilNextRetry = (TimeSpan?)TimeSpan.FromMinutes(policy.LockMinutes),
                LockedOutTime = attempts.LockedUntil, ErrorMessage = "Invalid user name or password", Token = (string)null
            };
        }
    }

    #endregion

    #region Billing host

    void MapBilling(RouteGroupBuilder g)
    {
        Customer(g, "plan/get", (c, b, ctx) => Data.Plans);
        Customer(g, "account/get", (c, b, ctx) => _store.AccountsOf(c).Select(a => new
        {
            a.Id, a.AccountName, a.AccountNumber, a.ParentAccount, a.PaymentNumber, a.PaymentExtension, a.Location, a.ABN, a.GstNumber,
            a.PostalAddress, a.DeliveryChannels, a.PayAsYouGoPaymentType, a.PayByDueDatePaymentType,
            Properties = a.Properties.Select(p => new
            {
                p.ConsumerNumber, p.NMI, p.Location, p.Region, p.Area, p.PlanCode, p.LowerPlanCode, p.RenewableType, p.PropertyType,
                p.ContractType, p.IsMilaTro, p.IsPrePaid, IsActive = !string.IsNullOrEmpty(p.ConsumerNumber) && (p.FinalDate == null || p.FinalDate >= DateTime.Now),
                p.EntryDate, p.FinalDate, p.PeakHourStart, p.PeakHourEnd, p.PeakSeasonMonth, ConcessionCards = Array.Empty<object>(),
                p.PlanHistory, p.PlanStart
            })
        }));
        Customer(g, "statement/get", (c, b, ctx) => Postpaid(c).SelectMany(_store.Statements).Select(s => new
        {
            s.StatementId, s.AccountNumber, s.OpenBalance, s.CloseBalance, s.StatementDate, s.DueDate
        }));
        Customer(g, "balance", (c, b, ctx) => Postpaid(c).Select(a =>
        {
            var (balance, overdue, earliest) = _store.Balance(a);
            return new { a.AccountNumber, Balance = balance, EarliestOverdueDate = earliest, OverdueAmount = overdue };
        }));
        Customer(g, "transactions", (c, b, ctx) => Postpaid(c).SelectMany(_store.Transactions).Select(t => new
        {
            t.TransactionId, t.AccountNumber, Amount = R2(t.Amount), t.Description, t.TransactionDate
        }));
        Customer(g, "payment/arrangements", (c, b, ctx) => new
        {
            PaymentArrangements = Postpaid(c).Where(a => a.PaymentArrangement != null && _store.Balance(a).balance > 0).Select(a => new
            {
                a.AccountNumber,
                StandardPayments = a.PaymentArrangement.StandardPayments.Select(i => new { i.Amount, i.Description, DueDate = _store.Today.AddDays(i.DaysAhead) }),
                DirectDebitPayments = a.PaymentArrangement.DirectDebitPayments.Select(i => new { i.Amount, i.Description, DueDate = _store.Today.AddDays(i.DaysAhead) })
            })
        });
        Customer(g, "statement/report", (c, b, ctx) =>
        {
            long.TryParse(S(b, "StatementId"), out var id);
            var pdf = StatementPdf(c, id);
            return new { Success = pdf != null, Data = pdf };
        });
        g.MapGet("statement/{id}.pdf", (HttpContext ctx, long id) =>
        {
            var c = Auth(ctx);
            if (c == null) return Results.StatusCode(401);
            var pdf = StatementPdf(c, id);
            return pdf == null ? Results.NotFound() : Results.File(pdf, "application/pdf", $"{id}.pdf");
        });
        Anyone(g, "account/verify", (c, b, ctx) =>
        {
            var (owner, a) = _store.FindAccount(S(b, "AccountNumber"));
            if (a == null)
                return new { ErrorCode = 1, AccountType = (string)null, IsMyAccount = false, PaymentReference = (string)null };
            return new { ErrorCode = 0, AccountType = a.IsPrepaid ? "prepaid" : "postpaid", IsMyAccount = c != null && c == owner, PaymentReference = a.PaymentNumber };
        });
        Customer(g, "milatro/dashboard", (c, b, ctx) => MilaTro(c).Select(x => Dashboard(x.a, x.p)));
        Customer(g, "milatro/ledger", (c, b, ctx) => MilaTro(c).Select(x => Ledger(x.a, x.p)));
    }

    IEnumerable<Account> Postpaid(Customer c) => _store.AccountsOf(c).Where(a => a.Billing != null);

    IEnumerable<(Account a, PropertyData p)> MilaTro(Customer c) =>
        _store.AccountsOf(c).SelectMany(a => a.Properties.Where(p => p.IsMilaTro).Select(p => (a, p)));

    byte[] StatementPdf(Customer c, long id)
    {
        foreach (var a in Postpaid(c))
        {
            var s = _store.Statements(a).FirstOrDefault(x => x.StatementId == id);
            if (s == null) continue;
            var addr = a.PostalAddress;
            string Part(string k) => addr?[k]?.GetValue<string>();
            var lines = new List<string>
            {
                $"Statement {s.StatementId}   Account {a.AccountNumber}",
                a.AccountName,
                string.Join(" ", new[] { Part("PoBox"), Part("Unit") is string u ? u + "/" : null, Part("House"), Part("Street") }.Where(x => !string.IsNullOrEmpty(x))),
                string.Join(" ", new[] { Part("Suburb"), Part("State"), Part("PostCode") }.Where(x => !string.IsNullOrEmpty(x))),
                "",
                $"Supply address: {a.Location}",
                $"Billing period: {s.PeriodStart:dd MMM yyyy} - {s.StatementDate.AddDays(-1):dd MMM yyyy}",
                $"Statement date: {s.StatementDate:dd MMM yyyy}",
                "",
                $"Opening balance:        ${s.OpenBalance,10:0.00}",
                $"Payments received:      ${s.Payments,10:0.00}",
                $"New charges ({s.Kwh:0.0} kWh): ${s.Charges,10:0.00}",
                $"Closing balance:        ${s.CloseBalance,10:0.00}",
                "",
                $"Please pay by {s.DueDate:dd MMM yyyy}. Payment reference {a.PaymentNumber}."
            };
            return Pdf.Render("Electricity statement", lines);
        }
        return null;
    }

    /// <summary>Peak status now: the usage of this hour so far (the app charts it as the running hour); the figures of the last weekday peak hour.</summary>
    object Dashboard(Account a, PropertyData p)
    {
        var plan = _store.PlanOf(p).MilaTro;
        var now = DateTime.Now;
        var hour = now.Date.AddHours(now.Hour);
        bool weekend = now.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday;
        bool onPeak = !weekend && now.Hour >= p.PeakHourStart && now.Hour < p.PeakHourEnd;
        var lastPeak = hour.AddHours(-1);
        while (lastPeak.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday || lastPeak.Hour < p.PeakHourStart || lastPeak.Hour >= p.PeakHourEnd)
            lastPeak = lastPeak.AddHours(-1);
        double lastUsed = _store.Reading(p, lastPeak).kwh;
        double used = _store.Reading(p, hour).kwh * (now - hour).TotalHours;
        return new
        {
            a.AccountNumber, p.ConsumerNumber, LastUpdated = now, Type = weekend ? "peakfree" : onPeak ? "onpeak" : "offpeak",
            OnPeak = new
            {
                UsageStatus = used > plan.PeakAllowance ? "Exceeded" : "OnTrack", UnitsUsed = Math.Round(used, 2),
                MinutesLeft = onPeak ? Math.Round(60 - now.Minute - now.Second / 60.0, 1) : 0, LastPeakUsed = Math.Round(lastUsed, 2)
            },
            Message = (object)null
        };
    }

    /// <summary>Per month: the usage charge, the monthly payment and the discount earned by staying within the peak allowance.</summary>
    object Ledger(Account a, PropertyData p)
    {
        var plan = _store.PlanOf(p).MilaTro;
        var thisMonth = new DateTime(_store.Today.Year, _store.Today.Month, 1);
        var entries = new List<object>();
        double balance = 0;
        int level = 0;
        for (int m = 6; m >= 1; m--)
        {
            var from = thisMonth.AddMonths(-m);
            var to = from.AddMonths(1);
            var cost = _store.Sum(p, from, to).cost;
            level = DiscountLevel(p, plan, from, to);
            balance += cost;
            entries.Add(new { DateTime = to.AddDays(-1), Description = $"Usage {from:MMMM yyyy}", Amount = R2(cost), Balance = R2(balance) });
            balance -= plan.MonthlyPayment;
            entries.Add(new { DateTime = to, Description = "Monthly payment", Amount = R2(-plan.MonthlyPayment), Balance = R2(balance) });
            if (level > 0)
            {
                balance -= plan.Discounts[level - 1];
                entries.Add(new { DateTime = to, Description = $"Peak allowance discount (level {level})", Amount = R2(-plan.Discounts[level - 1]), Balance = R2(balance) });
            }
        }
        bool breached = false;
        for (var d = thisMonth; d < _store.Today && !breached; d = d.AddDays(1))
            if (d.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday))
                for (int h = p.PeakHourStart; h < p.PeakHourEnd; h++)
                    breached |= _store.Reading(p, d.AddHours(h)).kwh > plan.PeakAllowance;
        return new
        {
            a.AccountNumber, p.ConsumerNumber, BreachState = breached ? "Breached" : "NoBreach",
            Ledger = entries.AsEnumerable().Reverse(),
            Discounts = plan.Discounts.Select((amount, i) => new { Amount = amount, Active = i == level - 1, Order = i + 1 })
        };
    }

    /// <summary>1-3 by the share of weekday peak hours in [from, to) that stayed within the allowance (50%, 70%, 90%).</summary>
    int DiscountLevel(PropertyData p, MilaTroPlan plan, DateTime from, DateTime to)
    {
        int hours = 0, within = 0;
        for (var d = from; d < to && d < _store.Today; d = d.AddDays(1))
            if (d.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday))
                for (int h = p.PeakHourStart; h < p.PeakHourEnd; h++)
                {
                    hours++;
                    if (_store.Reading(p, d.AddHours(h)).kwh <= plan.PeakAllowance) within++;
                }
        double share = hours == 0 ? 0 : (double)within / hours;
        return share >= 0.9 ? 3 : share >= 0.7 ? 2 : share >= 0.5 ? 1 : 0;
    }

    #endregion

    #region Usage host

    void MapUsage(RouteGroupBuilder g)
    {
        Customer(g, "get", (c, b, ctx) =>
        {
            var (a, p) = _store.FindProperty(c, S(b, "ConsumerNumber"));
            if (p == null) return NotYours();
            var res = S(b, "Resolution") switch
            {
                "0" => "Hourly", "1" => "Daily", "2" => "Monthly",
                string r when new[] { "Hourly", "Daily", "Monthly" }.Contains(r, StringComparer.OrdinalIgnoreCase) => char.ToUpper(r[0]) + r[1..].ToLower(),
                _ => null
            };
            if (res == null) return Results.BadRequest();
            return new { p.ConsumerNumber, Resolution = res, UsageList = Usage(p, res) };
        });
        Customer(g, "stats/forecast", (c, b, ctx) =>
        {
            var a = Own(c, S(b, "AccountNumber"));
            if (a == null) return NotYours();
            if (a.Billing == null) return Array.Empty<object>();
            var last = _store.Statements(a).LastOrDefault();
            var start = last?.StatementDate ?? _store.Today.AddDays(-a.Billing.CycleDays);
            var end = start.AddDays(a.Billing.CycleDays - 1);
            int days = Math.Max(1, (_store.Today - start).Days);
            return a.Properties.Where(p => p.FinalDate == null || p.FinalDate >= _store.Today).Select(p =>
            {
                var s = _store.Sum(p, start, _store.Today);
                var perDay = (_store.Today - start).Days > 0 ? s.cost / days : _store.Sum(p, _store.Today.AddDays(-7), _store.Today).cost / 7;
                return new
                {
                    a.AccountNumber, p.ConsumerNumber, PropertyAddress = p.Location, CurrentUsage = Math.Round(s.kwh, 1), CurrentSpend = R2(s.cost),
                    SpendPerDay = R2(perDay), CycleEndSpendEstimate = R2(perDay * a.Billing.CycleDays), CycleStartDate = start, CycleEndDate = end
                };
            }).ToList();
        });
        Customer(g, "stats/download", (c, b, ctx) =>
        {
            var a = Own(c, S(b, "AccountNumber"));
            var (pa, p) = _store.FindProperty(c, S(b, "ConsumerNumber"));
            DateTime? from = T(b, "StartDate"), to = T(b, "EndDate");
            string result = a == null || p == null || pa != a ? "InvalidAccount"
                : from == null || to == null || from.Value.Date > to.Value.Date ? "InvalidDateRange"
                : from.Value.Date < _store.Start || to.Value.Date >= _store.Today ? "DateRangeOutsideData"
                : "Ok";
            if (result == "Ok")
                Console.WriteLine($"usage of {p.ConsumerNumber} from {from:yyyy-MM-dd} to {to:yyyy-MM-dd} sent to {c.Email}");
            return new { ProcessResult = result };
        });
    }

    IEnumerable<object> Usage(PropertyData p, string resolution)
    {
        bool solar = p.SolarKwh > 0;
        object Item(DateTime date, (double kwh, double buyback, double cost) s) =>
            new { AggregateDate = date, Usage = (double?)Math.Round(s.kwh, 3), Cost = (double?)Math.Round(s.cost, 2), Buyback = solar ? (double?)Math.Round(s.buyback, 3) : null };
        switch (resolution)
        {
            case "Hourly":
                for (var h = _store.Today.AddDays(-31); h < _store.Today; h = h.AddHours(1))
                    yield return Item(h, _store.Sum(p, h, h.AddHours(1)));
                // Today so far (the hour now running in part), for the charts of today's hours.
                for (var h = _store.Today; h < DateTime.Now; h = h.AddHours(1))
                {
                    var r = _store.Reading(p, h);
                    double part = Math.Min(1, (DateTime.Now - h).TotalHours);
                    yield return Item(h, (r.kwh * part, r.buyback * part, r.cost * part));
                }
                break;
            case "Daily":
                for (var d = _store.Start; d < _store.Today; d = d.AddDays(1))
                    yield return Item(d, _store.Sum(p, d, d.AddDays(1)));
                break;
            default:
                for (var m = new DateTime(_store.Start.Year, _store.Start.Month, 1); m < _store.Today; m = m.AddMonths(1))
                    yield return Item(m, _store.Sum(p, m, m.AddMonths(1)));
                break;
        }
    }

    #endregion

    #region Prepaid, network and outage hosts

    void MapPrepaid(RouteGroupBuilder prepaid, RouteGroupBuilder network, RouteGroupBuilder outages)
    {
        Customer(prepaid, "balance", (c, b, ctx) =>
        {
            var a = Own(c, S(b, "AccountNumber"));
            if (a?.Prepaid == null) return NotYours();
            var (balance, days, yesterday, emergency) = _store.PrepaidBalance(a);
            return new
            {
                a.AccountNumber, AccountBalance = balance, DaysRemaining = days, FullCreditBalance = R2(balance + emergency),
                PreviousDayCost = yesterday, EmergencyCredit = emergency
            };
        });
        Customer(network, "meter", (c, b, ctx) =>
        {
            var a = Own(c, S(b, "AccountNumber"));
            if (a == null) return NotYours();
            bool depleted = a.Prepaid != null && _store.PrepaidBalance(a) is var pb && pb.balance + pb.emergency <= 0;
            return new
            {
                a.AccountNumber,
                Properties = a.Properties.Select(p => new
                {
                    p.ConsumerNumber,
                    Meters = p.Meters.Select(m => new { m.MeterNumber, MeterConnectionState = depleted ? "RMT_PROV_RES_STAT_DISCONNECTED" : m.MeterConnectionState })
                })
            };
        });
        Anyone(outages, "api/Outages", (c, b, ctx) =>
        {
            var now = DateTime.Now;
            var list = Data.Outages
                .Select(o => (o, start: _started.AddHours(-o.HoursAgo), fix: o.FixInHours.HasValue ? _started.AddHours(-o.HoursAgo + o.FixInHours.Value) : (DateTime?)null))
                .Where(x => x.fix == null || x.fix > now)
                .Select(x => new
                {
                    x.o.OutageSK, x.o.OutageType, CreatedDate = (x.start <= _started ? x.start : _started.AddDays(-3)).AddMinutes(-10), StartDateTime = x.start,
                    EstimatedFixDateTime = x.fix, UpdatedDateTime = _started.AddMinutes(-(x.o.OutageSK % 20)), x.o.CustomersAffected,
                    x.o.CenterLatitude, x.o.CenterLongitude, x.o.Radius, x.o.Status, x.o.Region, x.o.DepotName, x.o.DepotContactNumber, x.o.ServiceArea
                });
            return new { Result = new { Outages = list } };
        });
    }

    #endregion

    #region Notification and analytics hosts

    void MapNotification(RouteGroupBuilder g, RouteGroupBuilder analytics)
    {
        Anyone(g, "management/register", (c, b, ctx) =>
        {
            string device = S(b, "DeviceId"), handle = S(b, "PnsHandle");
            bool ok = !string.IsNullOrEmpty(device) && !string.IsNullOrEmpty(handle);
            if (ok) lock (_store.Lock) _store.DeviceRegistrations[device] = b;
            return new { Success = ok };
        });
        Customer(g, "history", (c, b, ctx) => History(c, S(b, "ContinuationToken")));
        Customer(g, "management/acknowledge", (c, b, ctx) =>
        {
            var id = S(b, "NotificationId");
            bool ok = c.Notifications.Any(n => n.Id == id);
            if (ok) lock (_store.Lock) _store.Acknowledged.TryAdd(id, DateTime.Now);
            return new { Success = ok };
        });
        Customer(g, "config", (c, b, ctx) =>
        {
            string type = S(b, "NotificationType"), acct = S(b, "AccountNumber"), consumer = S(b, "ConsumerNumber");
            if (!NotificationTypes.Contains(type))
                return new { Success = false, ErrorMessage = $"Unknown notification type '{type}'" };
            if (!string.IsNullOrEmpty(acct) && Own(c, acct) == null || !string.IsNullOrEmpty(consumer) && _store.FindProperty(c, consumer).Item2 == null)
                return new { Success = false, ErrorMessage = "Not your account" };
            lock (_store.Lock) _store.NotificationSettings[$"{c.UserName}|{type}|{acct}|{consumer}"] = b;
            Console.WriteLine($"notification setting of {c.UserName}: {b.ToJsonString()}");
            return new { Success = true, ErrorMessage = (string)null };
        });
        Anyone(analytics, "userfeedback", (c, b, ctx) =>
        {
            var stars = D(b, "StarRating");
            if (stars is < 0 or > 5 || string.IsNullOrWhiteSpace(S(b, "SelectedTopic")) && string.IsNullOrWhiteSpace(S(b, "CommentEditor")))
                return new { Success = false, ErrorMessage = "Please choose a topic or write a comment" };
            lock (_store.Lock) _store.Feedback.Add(b);
            Console.WriteLine($"feedback from {c?.UserName ?? "a guest"}: {b.ToJsonString()}");
            return new { Success = true, ErrorMessage = (string)null };
        });
    }

    /// <summary>The customer's notifications, newest first, a page at a time; the continuation token says where the next page starts.</summary>
    object History(Customer c, string token)
    {
        int offset = 0;
        if (!string.IsNullOrEmpty(token))
        {
            try
            {
                var parts = Encoding.UTF8.GetString(Convert.FromBase64String(token)).Split('|');
                if (parts.Length == 2 && parts[0] == c.UserName) int.TryParse(parts[1], out offset);
            }
            catch (FormatException) { }
        }
        var all = c.Notifications.OrderBy(n => n.DaysAgo).ToList();
        int size = Math.Max(1, Data.NotificationPageSize);
        var page = all.Skip(offset).Take(size).Select(n =>
        {
            var details = n.Details == null ? null : JsonNode.Parse(n.Details.ToJsonString()).AsObject();
            if (details?["StatementId"]?.ToString() == "latest")
                details["StatementId"] = Postpaid(c).SelectMany(_store.Statements).Select(s => s.StatementId).LastOrDefault();
            DateTime? ack;
            lock (_store.Lock) ack = _store.Acknowledged.TryGetValue(n.Id, out var t) ? t : null;
            return new
            {
                n.Id, n.Title, n.Body, n.Type, CreatedDateTime = n.DaysAgo == 0 ? DateTime.Now.AddHours(-1) : _store.Today.AddDays(-n.DaysAgo).AddHours(9),
                n.AcknowledgementRequired, AcknowledgementDateTime = ack, Details = details
            };
        }).ToList();
        string next = offset + size < all.Count ? Convert.ToBase64String(Encoding.UTF8.GetBytes($"{c.UserName}|{offset + size}")) : null;
        return new { ContinuationToken = next, Notifications = page };
    }

    #endregion
}
