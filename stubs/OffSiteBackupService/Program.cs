// Small working replacement of the vendor's online archive service (off-site backup), which cannot
// be had here. It checks the accounts of its own store (a JSON file), keeps a cookie session, grants
// the logged-in account a time-limited token for its own container in blob storage (azurite), and
// lists the account's backups.
//   dotnet OffSiteBackupService.dll --urls http://127.0.0.1:5630 --Accounts accounts.json
//       [--Storage "<blob storage connection string>"]   (default: azurite on 127.0.0.1:10000)
// accounts.json: [ { "Email": "...", "Password": "...", "Limit": 1000000 } ]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

var app = WebApplication.CreateBuilder(args).Build();
var accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(app.Configuration["Accounts"]));
var storage = new BlobServiceClient(app.Configuration["Storage"] ?? "UseDevelopmentStorage=true");
var sessions = new ConcurrentDictionary<string, Account>();

Account CurrentAccount(HttpContext context) =>
    context.Request.Cookies.TryGetValue("session", out var session) && sessions.TryGetValue(session, out var account) ? account : null;

BlobContainerClient ContainerOf(Account account) =>
    storage.GetBlobContainerClient("account-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(account.Email))).Substring(0, 40).ToLowerInvariant());

app.MapPost("/account/jsonlogin", async (HttpContext context) =>
{
    var form = await context.Request.ReadFormAsync();
    var account = accounts.FirstOrDefault(a => a.Email == form["Email"] && a.Password == form["Password"]);
    if (account == null)
        return Results.Json(new { errors = new[] { "The user name or password provided is incorrect." } });
    var session = Guid.NewGuid().ToString("N");
    sessions[session] = account;
    context.Response.Cookies.Append("session", session);
    return Results.Json(new { success = true });
});

// "limit,container,token": the account's storage limit in bytes, its container and a token for it.
app.MapGet("/api/access", (HttpContext context) =>
{
    var account = CurrentAccount(context);
    if (account == null)
        return Results.Unauthorized();
    var container = ContainerOf(account);
    container.CreateIfNotExists();
    var token = container.GenerateSasUri(BlobContainerSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1)).Query.TrimStart('?');
    return Results.Text("\"" + account.Limit + "," + container.Name + "," + token + "\"", "application/json");
});

// The database backups at the top of the container, newest first.
app.MapGet("/api/backups", (HttpContext context) =>
{
    var account = CurrentAccount(context);
    if (account == null)
        return Results.Unauthorized();
    var container = ContainerOf(account);
    container.CreateIfNotExists();
    var backups = container.GetBlobsByHierarchy(BlobTraits.Metadata, BlobStates.None, "/", null, default)
        .Where(item => item.IsBlob)
        .Select(item => new
        {
            Name = item.Blob.Name,
            CreatedOn = item.Blob.Metadata.TryGetValue("BackupTime", out var time)
                ? DateTime.Parse(time, null, System.Globalization.DateTimeStyles.RoundtripKind)
                : item.Blob.Properties.LastModified.GetValueOrDefault().LocalDateTime
        })
        .OrderByDescending(b => b.CreatedOn)
        .ToList();
    return Results.Json(backups);
});

app.Run();

class Account
{
    public string Email { get; set; }
    public string Password { get; set; }
    public long Limit { get; set; }
}
