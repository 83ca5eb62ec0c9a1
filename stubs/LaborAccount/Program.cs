// Stand-in for the Labor account service, which can't be had here: it answers the two endpoints that
// VelraTro.Services calls (GetInfo and GetPersonnelIdByIdCard) from accounts.json beside this file.
// It listens where --urls says, e.g. dotnet run -- --urls http://127.0.0.1:5080
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var accounts = JsonSerializer.Deserialize<List<Account>>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")),
    new JsonSerializerOptions(JsonSerializerDefaults.Web));

app.MapGet("/Labor/Account/GetInfo", (long personnelId, long projectId, long ownerId) =>
{
    var account = accounts.FirstOrDefault(a => a.PersonnelId == personnelId && a.ProjectId == projectId && a.OwnerId == ownerId);
    return account is null
        ? Results.Json(new { isSuccessful = false })
        : Results.Json(new { isSuccessful = true, data = new { accountName = account.AccountName } });
});

app.MapGet("/Labor/Account/GetPersonnelIdByIdCard", (sbyte type, string idNum) =>
{
    var account = accounts.FirstOrDefault(a => a.CardType == type && a.CardNumber == idNum);
    return account is null
        ? Results.Json(new { isSuccessful = false })
        : Results.Json(new { isSuccessful = true, data = new { value = account.PersonnelId } });
});

app.Run();

record Account(long PersonnelId, long ProjectId, long OwnerId, string AccountName, sbyte CardType, string CardNumber);
