// Stands in for the retailer's back end: its data (read from data.json), the readings, statements and top-ups generated from it, and the run's state.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BralaVik.Server;

public class DataFile
{
    public LoginPolicy Login { get; set; }
    public int NotificationPageSize { get; set; } = 3;
    public PaymentConfig PaymentConfig { get; set; }
    public UsageProfile UsageProfile { get; set; }
    public List<Customer> Customers { get; set; }
    public List<Plan> Plans { get; set; }
    public List<OutageData> Outages { get; set; }
    public JsonObject OutageTips { get; set; }
    public JsonArray Tips { get; set; }
    public JsonArray EnergyTips { get; set; }
    public JsonObject Appliances { get; set; }
    public JsonArray Contacts { get; set; }
    public JsonObject TrackerRules { get; set; }
    public Dictionary<string, PageData> Pages { get; set; }
    public Dictionary<string, string> Strings { get; set; }
}

public class LoginPolicy { public int MaxAttempts { get; set; } public int LockMinutes { get; set; } public int TokenHours { get; set; } }

public class PaymentConfig
{
    public decimal MinimalPaymentAmountPrepaid { get; set; }
    public decimal MaximumPaymentAmountPrepaid { get; set; }
    public decimal MinimalPaymentAmountPostPaid { get; set; }
    public decimal MaximumPaymentAmountPostPaid { get; set; }
    public decimal SurchargePercentagePrepaid { get; set; }
    public decimal SurchargePercentagePostpaid { get; set; }
}

public class UsageProfile
{
    public double[] MonthFactor { get; set; }
    public double[] HourWeights { get; set; }
    public double[] SolarMonthFactor { get; set; }
    public double[] SolarWeights { get; set; }
}

public class Customer
{
    public string UserName { get; set; }
    public string Password { get; set; }
    public string Name { get; set; }
    public string PreferredName { get; set; }
    public string Email { get; set; }
    public string HomePhone { get; set; }
    public string WorkPhone { get; set; }
    public string MobilePhone { get; set; }
    public string DateOfBirth { get; set; }
    public List<Account> Accounts { get; set; }
    public List<NotificationData> Notifications { get; set; } = new();
}

public class Account
{
    public string Id { get; set; }
    public string AccountName { get; set; }
    public string AccountNumber { get; set; }
    public string ParentAccount { get; set; }
    public string PaymentNumber { get; set; }
    public DateTime? PaymentExtension { get; set; }
    public string Location { get; set; }
    public string ABN { get; set; }
    public string GstNumber { get; set; }
    public JsonObject PostalAddress { get; set; }
    public JsonArray DeliveryChannels { get; set; }
    public string PayAsYouGoPaymentType { get; set; }
    public string PayByDueDatePaymentType { get; set; }
    public BillingData Billing { get; set; }
    public PrepaidData Prepaid { get; set; }
    public ArrangementData PaymentArrangement { get; set; }
    public List<PropertyData> Properties { get; set; }

    public bool IsPrepaid => Properties.Any(p => p.IsPrePaid);
}

public class BillingData
{
    public int CycleDays { get; set; }
    public int LastStatementDaysAgo { get; set; }
    public int Count { get; set; }
    public long FirstStatementId { get; set; }
    public int DueDays { get; set; }
    public double OpeningBalance { get; set; }
    public int PayDaysAfter { get; set; }
    public int UnpaidLatest { get; set; }
}

public class PrepaidData
{
    public double OpeningCredit { get; set; }
    public int TopUpEveryDays { get; set; }
    public double TopUpAmount { get; set; }
    public int TopUps { get; set; }
    public double EmergencyCredit { get; set; }
    public long FirstReceiptNumber { get; set; }
    public string CardType { get; set; }
    public string MaskedCardNumber { get; set; }
}

public class ArrangementData
{
    public List<Instalment> StandardPayments { get; set; } = new();
    public List<Instalment> DirectDebitPayments { get; set; } = new();
}

public class Instalment { public int DaysAhead { get; set; } public double Amount { get; set; } public string Description { get; set; } }

public class PropertyData
{
    public string ConsumerNumber { get; set; }
    public string NMI { get; set; }
    public string Location { get; set; }
    public string Region { get; set; }
    public string Area { get; set; }
    public string PlanCode { get; set; }
    public string LowerPlanCode { get; set; }
    public string RenewableType { get; set; }
    public string PropertyType { get; set; }
    public string ContractType { get; set; }
    public bool IsMilaTro { get; set; }
    public bool IsPrePaid { get; set; }
    public DateTime? EntryDate { get; set; }
    public DateTime? FinalDate { get; set; }
    public DateTime? PlanStart { get; set; }
    public JsonArray PlanHistory { get; set; }
    public int PeakHourStart { get; set; }
    public int PeakHourEnd { get; set; }
    public int[] PeakSeasonMonth { get; set; }
    public double DailyKwh { get; set; }
    public double SolarKwh { get; set; }
    public int Seed { get; set; }
    public List<MeterData> Meters { get; set; } = new();

    // Generated at start: one reading per hour from Readings.Start up to the end of yesterday.
    public double[] Kwh;
    public double[] Buyback;
    public double[] Cost;
}

public class MeterData { public string MeterNumber { get; set; } public string MeterConnectionState { get; set; } }

public class NotificationData
{
    public string Id { get; set; }
    public string Type { get; set; }
    public string Title { get; set; }
    public string Body { get; set; }
    public int DaysAgo { get; set; }
    public bool AcknowledgementRequired { get; set; }
    public JsonObject Details { get; set; }
}

public class Plan
{
    public string PlanCode { get; set; }
    public string PlanType { get; set; }
    public string PropertyType { get; set; }
    public double FixedCharge { get; set; }
    public double VariableCharge { get; set; }
    public MilaTroPlan MilaTro { get; set; }
}

public class MilaTroPlan
{
    public string DisplayName { get; set; }
    public double PeakAllowance { get; set; }
    public double[] Discounts { get; set; }
    public double MonthlyPayment { get; set; }
    public double AnnualPayment { get; set; }
}

public class OutageData
{
    public int OutageSK { get; set; }
    public string OutageType { get; set; }
    public double HoursAgo { get; set; }
    public double? FixInHours { get; set; }
    public int CustomersAffected { get; set; }
    public double CenterLatitude { get; set; }
    public double CenterLongitude { get; set; }
    public int Radius { get; set; }
    public string Status { get; set; }
    public string Region { get; set; }
    public string DepotName { get; set; }
    public string DepotContactNumber { get; set; }
    public string ServiceArea { get; set; }
}

public class PageData { public string Title { get; set; } public string Body { get; set; } }

public class Statement
{
    public long StatementId;
    public string AccountNumber;
    public DateTime PeriodStart, StatementDate, DueDate;
    public double OpenBalance, Payments, Charges, CloseBalance, Kwh;
}

public class Txn
{
    public string TransactionId;
    public string AccountNumber;
    public double Amount;
    public string Description;
    public DateTimeOffset TransactionDate;
}

/// <summary>A card payment started by postpaid/pay, prepaid or the PayNow page.</summary>
public class Payment
{
    public string TransactionId;
    public string Kind; // "postpaid", "prepaid"
    public string AccountNumber;
    public double Amount;
    public double FeePercentage; // percent, e.g. 0.45
    public double Fee, GST;
    public bool Finished;
    public string CardType, MaskedCardNumber, CardName, ReceiptNumber;
    public DateTime Created, TransactionDateTime;
}

public class Receipt
{
    public string AccountNumber, TransactionId, ReceiptNumber, CardType, MaskedCardNumber;
    public double AmountPaid, Fee, FeePercentage, GST;
    public DateTime TransactionDateTime;
}

public class Session { public Customer Customer; public DateTime Expires; }

public class Attempts { public int Count; public DateTime? LockedUntil; }

public class Store
{
    public static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };

    public readonly DataFile Data;
    public readonly DateTime Start;  // first reading hour (13 months before today)
    public readonly DateTime Today;  // readings end at the start of today
    public readonly object Lock = new();

    public readonly Dictionary<string, Session> Sessions = new();
    public readonly Dictionary<string, Attempts> LoginAttempts = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, Payment> Payments = new();
    public readonly List<Txn> RunTransactions = new();
    public readonly List<Receipt> RunReceipts = new();
    public readonly Dictionary<string, DateTime> Acknowledged = new();
    public readonly Dictionary<string, JsonObject> NotificationSettings = new();
    public readonly Dictionary<string, JsonObject> DeviceRegistrations = new();
    public readonly List<JsonObject> Feedback = new();
    public readonly HashSet<string> RemovedAccounts = new();
    private long _counter = 1000;

    public Store(string path)
    {
        Data = JsonSerializer.Deserialize<DataFile>(File.ReadAllText(path), ReadOptions);
        Today = DateTime.Today;
        Start = Today.AddMonths(-13);
        foreach (var p in Data.Customers.SelectMany(c => c.Accounts).SelectMany(a => a.Properties))
            GenerateReadings(p);
    }

    public string NextId(string prefix) => prefix + Interlocked.Increment(ref _counter);

    public Plan PlanOf(PropertyData p) => Data.Plans.FirstOrDefault(x => x.PlanCode == p.PlanCode) ?? Data.Plans[0];

    public IEnumerable<Account> AccountsOf(Customer c) => c.Accounts.Where(a => !RemovedAccounts.Contains(a.AccountNumber));

    public (Customer, Account) FindAccount(string accountNumber)
    {
        foreach (var c in Data.Customers)
            foreach (var a in c.Accounts)
                if (a.AccountNumber == accountNumber?.Trim())
                    return (c, a);
        return (null, null);
    }

    public (Account, PropertyData) FindProperty(Customer c, string consumerNumber)
    {
        foreach (var a in AccountsOf(c))
            foreach (var p in a.Properties)
                if (p.ConsumerNumber == consumerNumber)
                    return (a, p);
        return (null, null);
    }

    #region Readings

    static double Noise(int seed, long index)
    {
        ulong z = (ulong)seed * 0x9E3779B97F4A7C15UL + (ulong)index * 0xBF58476D1CE4E5B9UL + 0x94D049BB133111EBUL;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
        z ^= z >> 31;
        return (z >> 11) * (1.0 / (1UL << 53));
    }

    /// <summary>The reading of one hour, worked out from the property's figures: usage kWh, exported kWh, cost in dollars.</summary>
    public (double kwh, double buyback, double cost) Reading(PropertyData p, DateTime hour)
    {
        var prof = Data.UsageProfile;
        long hourIndex = (long)(hour - new DateTime(2000, 1, 1)).TotalHours;
        long dayIndex = hourIndex / 24;
        double dayFactor = 0.8 + 0.4 * Noise(p.Seed, dayIndex * 31 + 7);
        double kwh = p.DailyKwh * prof.MonthFactor[hour.Month - 1] * prof.HourWeights[hour.Hour] / prof.HourWeights.Sum()
                     * dayFactor * (0.75 + 0.5 * Noise(p.Seed, hourIndex));
        double buyback = 0;
        if (p.SolarKwh > 0)
        {
            double cloud = 0.5 + 0.5 * Noise(p.Seed + 1, dayIndex);
            buyback = p.SolarKwh * prof.SolarMonthFactor[hour.Month - 1] * prof.SolarWeights[hour.Hour] / prof.SolarWeights.Sum() * cloud;
        }
        var plan = PlanOf(p);
        double cost = kwh * plan.VariableCharge + plan.FixedCharge / 24.0;
        return (Math.Round(kwh, 3), Math.Round(buyback, 3), Math.Round(cost, 4));
    }

    void GenerateReadings(PropertyData p)
    {
        int hours = (int)(Today - Start).TotalHours;
        p.Kwh = new double[hours];
        p.Buyback = new double[hours];
        p.Cost = new double[hours];
        for (int i = 0; i < hours; i++)
            (p.Kwh[i], p.Buyback[i], p.Cost[i]) = Reading(p, Start.AddHours(i));
    }

    /// <summary>Sums of the readings in [from, to), clipped to the reading window.</summary>
    public (double kwh, double buyback, double cost) Sum(PropertyData p, DateTime from, DateTime to)
    {
        int a = Math.Max(0, (int)(from - Start).TotalHours);
        int b = Math.Min(p.Kwh.Length, (int)(to - Start).TotalHours);
        double k = 0, bb = 0, c = 0;
        for (int i = a; i < b; i++) { k += p.Kwh[i]; bb += p.Buyback[i]; c += p.Cost[i]; }
        return (k, bb, c);
    }

    /// <summary>Peak-hour usage on one day (computed for any day, today included up to now).</summary>
    public double PeakUsage(PropertyData p, DateTime day, DateTime? until = null)
    {
        double sum = 0;
        for (int h = p.PeakHourStart; h < p.PeakHourEnd; h++)
        {
            var hour = day.Date.AddHours(h);
            if (until.HasValue && hour >= until.Value) break;
            double part = until.HasValue && hour.AddHours(1) > until.Value ? (until.Value - hour).TotalHours : 1;
            sum += Reading(p, hour).kwh * part;
        }
        return sum;
    }

    #endregion

    #region Billing

    /// <summary>Statements of a postpaid account: each one bills the cycle's cost from the readings; payments follow the account's payment figures.</summary>
    public List<Statement> Statements(Account a)
    {
        var list = new List<Statement>();
        var b = a.Billing;
        if (b == null) return list;
        double balance = b.OpeningBalance;
        for (int k = 0; k < b.Count; k++)
        {
            var date = Today.AddDays(-b.LastStatementDaysAgo - (b.Count - 1 - k) * b.CycleDays);
            var from = date.AddDays(-b.CycleDays);
            double charges = 0, kwh = 0;
            foreach (var p in a.Properties)
            {
                var s = Sum(p, from, date);
                charges += s.cost;
                kwh += s.kwh;
            }
            var open = balance;
            double paid = PaymentsOf(a).Where(t => t.TransactionDate.LocalDateTime >= from && t.TransactionDate.LocalDateTime < date).Sum(t => t.Amount);
            balance = Math.Round(open + paid + charges, 2);
            list.Add(new Statement
            {
                StatementId = b.FirstStatementId + k, AccountNumber = a.AccountNumber, PeriodStart = from, StatementDate = date,
                DueDate = date.AddDays(b.DueDays), OpenBalance = Math.Round(open, 2), Payments = Math.Round(paid, 2),
                Charges = Math.Round(charges, 2), CloseBalance = balance, Kwh = Math.Round(kwh, 1)
            });
        }
        return list;
    }

    /// <summary>The account's payments: one for each statement that the account's figures say was paid, plus the card payments of this run.</summary>
    public List<Txn> PaymentsOf(Account a)
    {
        var list = new List<Txn>();
        var b = a.Billing;
        if (b != null)
        {
            double balance = b.OpeningBalance;
            for (int k = 0; k < b.Count; k++)
            {
                var date = Today.AddDays(-b.LastStatementDaysAgo - (b.Count - 1 - k) * b.CycleDays);
                double charges = a.Properties.Sum(p => Sum(p, date.AddDays(-b.CycleDays), date).cost);
                balance = Math.Round(balance + charges, 2);
                var payDate = date.AddDays(b.PayDaysAfter).AddHours(10);
                if (k < b.Count - b.UnpaidLatest && payDate < DateTime.Now && balance > 0)
                {
                    list.Add(new Txn { TransactionId = $"P{a.AccountNumber}-{k}", AccountNumber = a.AccountNumber, Amount = -balance, Description = "Payment received - thank you", TransactionDate = new DateTimeOffset(payDate) });
                    balance = 0;
                }
            }
        }
        lock (Lock)
            list.AddRange(RunTransactions.Where(t => t.AccountNumber == a.AccountNumber));
        return list;
    }

    /// <summary>Charges (one per statement) and payments, newest first.</summary>
    public List<Txn> Transactions(Account a)
    {
        var list = PaymentsOf(a);
        foreach (var s in Statements(a))
            list.Add(new Txn { TransactionId = $"S{s.StatementId}", AccountNumber = a.AccountNumber, Amount = s.Charges, Description = $"Bill issued {s.StatementDate:dd MMM yyyy}", TransactionDate = new DateTimeOffset(s.StatementDate) });
        return list.OrderByDescending(t => t.TransactionDate).ToList();
    }

    /// <summary>Balance now: the last statement's closing balance plus the payments made since; overdue is what is still unpaid of a statement whose due date has passed.</summary>
    public (double balance, double overdue, DateTime earliestOverdue) Balance(Account a)
    {
        var statements = Statements(a);
        if (statements.Count == 0) return (0, 0, DateTime.MinValue);
        var last = statements[^1];
        var payments = PaymentsOf(a);
        double balance = Math.Round(last.CloseBalance + payments.Where(t => t.TransactionDate.LocalDateTime >= last.StatementDate).Sum(t => t.Amount), 2);
        var due = statements.LastOrDefault(s => s.DueDate < Today);
        if (due == null || balance <= 0) return (balance, 0, DateTime.MinValue);
        double paidSince = -payments.Where(t => t.TransactionDate.LocalDateTime >= due.StatementDate).Sum(t => t.Amount);
        double overdue = Math.Round(Math.Min(balance, due.CloseBalance - paidSince), 2);
        return overdue > 0 ? (balance, overdue, due.DueDate) : (balance, 0, DateTime.MinValue);
    }

    #endregion

    #region Prepaid

    public DateTime PrepaidWindowStart(Account a) => Today.AddDays(-a.Prepaid.TopUps * a.Prepaid.TopUpEveryDays);

    public List<Receipt> Receipts(Account a)
    {
        var list = new List<Receipt>();
        var pp = a.Prepaid;
        if (pp != null)
            for (int i = 0; i < pp.TopUps; i++)
            {
                var when = PrepaidWindowStart(a).AddDays(i * pp.TopUpEveryDays + 1).AddHours(18.5);
                list.Add(new Receipt
                {
                    AccountNumber = a.AccountNumber, TransactionId = $"TP{a.AccountNumber}-{i}", ReceiptNumber = $"{when:yyMMdd}{pp.FirstReceiptNumber + i}",
                    CardType = pp.CardType, MaskedCardNumber = pp.MaskedCardNumber, AmountPaid = pp.TopUpAmount, TransactionDateTime = when
                });
            }
        lock (Lock)
            list.AddRange(RunReceipts.Where(r => r.AccountNumber == a.AccountNumber));
        return list.OrderByDescending(r => r.TransactionDateTime).ToList();
    }

    /// <summary>Credit now: opening credit plus top-ups, less the cost of the readings since the window start and of today so far.</summary>
    public (double balance, double daysRemaining, double previousDayCost, double emergency) PrepaidBalance(Account a)
    {
        var pp = a.Prepaid;
        double credit = pp.OpeningCredit + Receipts(a).Sum(r => r.AmountPaid);
        double used = 0, yesterday = 0, week = 0;
        foreach (var p in a.Properties)
        {
            used += Sum(p, PrepaidWindowStart(a), Today).cost;
            for (var h = Today; h < DateTime.Now.AddHours(-1); h = h.AddHours(1)) used += Reading(p, h).cost;
            yesterday += Sum(p, Today.AddDays(-1), Today).cost;
            week += Sum(p, Today.AddDays(-7), Today).cost;
        }
        double balance = Math.Round(credit - used, 2);
        double perDay = week / 7;
        double days = balance > 0 && perDay > 0 ? Math.Round(balance / perDay, 1) : 0;
        return (balance, days, Math.Round(yesterday, 2), pp.EmergencyCredit);
    }

    #endregion
}
