// Stands in for the retailer's back end: starts the web server that answers the app's calls from data.json.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080   (the app's initialising base is then http://127.0.0.1:5080/main/)
using BralaVik.Server;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

var dataFile = args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault() ?? Path.Combine(AppContext.BaseDirectory, "data.json");
var store = new Store(dataFile);

// One line per call, so a run of the app can be followed.
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});

new Api(store).Map(app);
app.MapGet("/", () => Results.Text("Back-end stand-in. The app's initialising base address is /main/ on this server.\n"));

Console.WriteLine($"Data: {dataFile}; readings {store.Start:yyyy-MM-dd} to {store.Today.AddDays(-1):yyyy-MM-dd}");
foreach (var c in store.Data.Customers)
    Console.WriteLine($"  {string.Join(", ", c.Accounts.Select(a => a.AccountNumber + " " + a.Properties[0].ContractType))}: {c.UserName ?? "(not registered)"} / {c.Password ?? "-"}");
app.Run();
