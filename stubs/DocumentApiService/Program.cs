// Small working replacement of the vendor's cloud API (used by 002, under /api/v1/, bearer token
// from account/token) and of the enterprise web API (used by 003, under /, cookie session from
// account/jsonlogin with a heartbeat), which cannot be had here. Each account of its accounts file
// has its own in-memory store of label groups, labels, documents, files, versions and audit
// entries. Status codes are the ones the clients check: 404 for a missing item, 402 when an upload
// exceeds the account's quota, 417 for a bad checksum, 401 without a login.
//   dotnet DocumentApiService.dll --urls http://127.0.0.1:5640 --Accounts accounts.json [--ClientVersion 0.0.0.0]
// accounts.json: [ { "UserName": "...", "Password": "...", "Permissions": 127, "QuotaBytes": 100000000 } ]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using DocumentApiService;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PriroRo.Organizer.Entities;
using PriroRo.Organizer.IDataAccess;

var builder = WebApplication.CreateBuilder(args);
builder.Services.Configure<JsonOptions>(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
var stores = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(app.Configuration["Accounts"]))
    .ToDictionary(a => a.UserName, a => new Store(a), StringComparer.OrdinalIgnoreCase);
var sessions = new ConcurrentDictionary<string, Store>();
var readOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

Store Login(IFormCollection form)
{
    return stores.TryGetValue(form["Username"].ToString(), out var store) && store.Account.Password == form["Password"] ? store : null;
}

string NewSession(Store store)
{
    var session = Convert.ToHexString(RandomNumberGenerator.GetBytes(20));
    sessions[session] = store;
    return session;
}

// The store of the request's login: a bearer token under /api/v1/, the session cookie elsewhere.
app.Use(async (context, next) =>
{
    var path = context.Request.Path.Value.ToLowerInvariant().TrimEnd('/');
    var open = new[] { "/api/v1/account/verify", "/api/v1/account/token", "/account/verify", "/account/jsonlogin", "/account/clientversion" };
    string session = path.StartsWith("/api/v1/")
        ? context.Request.Headers.Authorization.ToString().Replace("Bearer ", "")
        : context.Request.Cookies["session"];
    if (session != null && sessions.TryGetValue(session, out var store))
        context.Items["store"] = store;
    else if (!open.Contains(path))
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});

Store S(HttpContext context) => (Store)context.Items["store"];
T Body<T>(HttpContext context) => JsonSerializer.Deserialize<T>(new StreamReader(context.Request.Body).ReadToEndAsync().Result, readOptions);

// The same jobs for both APIs, each at its own path.
void MapJobs(string labelGroupsAll, string labelGroupsGet, string labelGroupsInsert, string labelGroupsUpdate, string labelGroupsDelete,
             string labelsAll, string labelsGet, string labelsInsert, string labelsUpdate, string labelsDelete,
             string documentsInsert, string documentsUpdate, string documentsGet, string documentsDelete, string sortAndFilter,
             string filesPrefix, string versionsGet, string versionsPrefix, string auditGet)
{
    app.MapGet(labelGroupsAll, (HttpContext c) => { lock (S(c)) return Results.Json(S(c).LabelGroups.Values.ToList()); });
    app.MapGet(labelGroupsGet, (HttpContext c, Guid id) => { lock (S(c)) return S(c).LabelGroups.TryGetValue(id, out var g) ? Results.Json(g) : Results.NotFound(); });
    app.MapPost(labelGroupsInsert, (HttpContext c) =>
    {
        var group = Body<LabelGroup>(c);
        lock (S(c)) { if (!S(c).LabelGroups.TryAdd(group.ID, group)) return Results.Conflict(); }
        return Results.Ok();
    });
    app.MapMethods(labelGroupsUpdate, new[] { labelGroupsUpdate.StartsWith("/api/v1") ? "PUT" : "POST" }, (HttpContext c, Guid id) =>
    {
        var group = Body<LabelGroup>(c);
        lock (S(c)) { if (!S(c).LabelGroups.ContainsKey(id)) return Results.NotFound(); S(c).LabelGroups[id] = group; }
        return Results.Ok();
    });
    app.MapDelete(labelGroupsDelete, (HttpContext c, Guid id) =>
    {
        lock (S(c))
        {
            if (!S(c).LabelGroups.Remove(id)) return Results.NotFound();
            foreach (var label in S(c).Labels.Values.Where(l => l.LabelGroupID == id).ToList()) S(c).DeleteLabel(label.ID);
        }
        return Results.Ok();
    });

    app.MapGet(labelsAll, (HttpContext c) => { lock (S(c)) return Results.Json(S(c).Labels.Values.Select(S(c).LabelWithGroup).ToList()); });
    app.MapGet(labelsGet, (HttpContext c, Guid id) => { lock (S(c)) return S(c).Labels.TryGetValue(id, out var l) ? Results.Json(S(c).LabelWithGroup(l)) : Results.NotFound(); });
    app.MapPost(labelsInsert, (HttpContext c) =>
    {
        var label = Body<Label>(c);
        lock (S(c)) { if (!S(c).Labels.TryAdd(label.ID, label)) return Results.Conflict(); }
        return Results.Ok();
    });
    app.MapMethods(labelsUpdate, new[] { labelsUpdate.StartsWith("/api/v1") ? "PUT" : "POST" }, (HttpContext c, Guid id) =>
    {
        var label = Body<Label>(c);
        lock (S(c)) { if (!S(c).Labels.ContainsKey(id)) return Results.NotFound(); S(c).Labels[id] = label; }
        return Results.Ok();
    });
    app.MapDelete(labelsDelete, (HttpContext c, Guid id) => { lock (S(c)) { if (!S(c).Labels.ContainsKey(id)) return Results.NotFound(); S(c).DeleteLabel(id); } return Results.Ok(); });

    app.MapPost(documentsInsert, (HttpContext c) =>
    {
        var document = Body<Document>(c);
        lock (S(c)) { if (S(c).GetDocument(document.ID) != null) return Results.Conflict(); S(c).SaveDocument(document, "Add"); }
        return Results.Ok();
    });
    app.MapMethods(documentsUpdate, new[] { documentsUpdate.StartsWith("/api/v1") ? "PUT" : "POST" }, (HttpContext c, Guid id) =>
    {
        var document = Body<Document>(c);
        lock (S(c)) { if (S(c).GetDocument(id) == null) return Results.NotFound(); S(c).SaveDocument(document, "Update"); }
        return Results.Ok();
    });
    app.MapGet(documentsGet, (HttpContext c, Guid id) => { lock (S(c)) { var d = S(c).GetDocument(id); return d == null ? Results.NotFound() : Results.Json(d); } });
    app.MapDelete(documentsDelete, (HttpContext c, Guid id) => { lock (S(c)) return S(c).DeleteDocument(id) ? Results.Ok() : Results.NotFound(); });
    app.MapPost(sortAndFilter, (HttpContext c) => { var criteria = Body<Criteria>(c); lock (S(c)) return Results.Json(S(c).SortAndFilter(criteria)); });

    app.MapGet(filesPrefix + "getfilechunk", (HttpContext c, string path, long offset, int length) =>
    {
        lock (S(c))
        {
            var content = S(c).File(path);
            if (content == null) return Results.NotFound();
            if (offset == 0)
                foreach (var id in S(c).AuditOwners(path)) S(c).Audit(id, "Open");
            return Results.Bytes(content.Skip((int)offset).Take(length).ToArray(), "application/octet-stream");
        }
    });
    app.MapPost(filesPrefix + "fileupload", (HttpContext c) =>
    {
        var chunk = Body<FileData>(c);
        lock (S(c)) return S(c).AppendChunk(chunk) ? Results.Ok() : Results.StatusCode(StatusCodes.Status402PaymentRequired);
    });
    app.MapPost(filesPrefix + "fileuploaddone", (HttpContext c) =>
    {
        var done = Body<FileUploadDone>(c);
        lock (S(c)) return S(c).FinishUpload(done) ? Results.Ok() : Results.StatusCode(StatusCodes.Status417ExpectationFailed);
    });
    app.MapGet(filesPrefix + "getfilesize", (HttpContext c, string path) => { lock (S(c)) { var f = S(c).File(path); return f == null ? Results.NotFound() : Results.Json((long)f.Length); } });
    app.MapGet(filesPrefix + "getfilemd5", (HttpContext c, string path) => { lock (S(c)) { var f = S(c).File(path); return f == null ? Results.NotFound() : Results.Json(Convert.ToBase64String(MD5.HashData(f))); } });
    app.MapGet(filesPrefix + "getfilecrc", (HttpContext c, string path) => { lock (S(c)) { var f = S(c).File(path); return f == null ? Results.NotFound() : Results.Json(Convert.ToBase64String(MD5.HashData(f))); } });
    app.MapGet(filesPrefix + "fileexists", (HttpContext c, string path) => { lock (S(c)) return Results.Json(S(c).File(path) != null); });

    app.MapGet(versionsGet, (HttpContext c, Guid id) => { lock (S(c)) return Results.Json(S(c).Versions(id)); });
    app.MapGet(versionsPrefix + "isenabled", () => Results.Json(true));
    app.MapPost(versionsPrefix + "makecurrent", (HttpContext c) =>
    {
        var request = Body<JsonElement>(c);
        lock (S(c)) return S(c).MakeCurrent(request.GetProperty("id").GetGuid(), request.GetProperty("version").GetInt32()) ? Results.Ok() : Results.NotFound();
    });
    app.MapGet(auditGet, (HttpContext c, Guid id) => { lock (S(c)) return Results.Json(S(c).AuditLogs(id)); });
}

// The cloud API.
MapJobs("/api/v1/labelgroups", "/api/v1/labelgroups/{id:guid}", "/api/v1/labelgroups", "/api/v1/labelgroups/{id:guid}", "/api/v1/labelgroups/{id:guid}",
        "/api/v1/labels", "/api/v1/labels/{id:guid}", "/api/v1/labels", "/api/v1/labels/{id:guid}", "/api/v1/labels/{id:guid}",
        "/api/v1/documents", "/api/v1/documents/{id:guid}", "/api/v1/documents/{id:guid}", "/api/v1/documents/{id:guid}", "/api/v1/documents/getsortedandfiltereddocuments",
        "/api/v1/files/", "/api/v1/documentversions/{id:guid}", "/api/v1/documentversions/", "/api/v1/auditlogs/{id:guid}");
app.MapGet("/api/v1/auditlogs/isenabled", () => Results.Json(true));
app.MapPost("/api/v1/documents/{id:guid}/addlabel/{labelId:guid}", (HttpContext c, Guid id, Guid labelId) => { lock (S(c)) return S(c).AddLabel(id, labelId) ? Results.Ok() : Results.NotFound(); });
app.MapGet("/api/v1/account/verify", () => Results.Ok());
app.MapPost("/api/v1/account/token", async (HttpContext c) =>
{
    var store = Login(await c.Request.ReadFormAsync());
    return store == null
        ? Results.Json(new { Errors = "The user name or password is incorrect." }, statusCode: StatusCodes.Status400BadRequest)
        : Results.Json(new { AccessToken = NewSession(store) });
});
app.MapGet("/api/v1/account/permissions", (HttpContext c) => Results.Json(S(c).Account.Permissions));

// The enterprise web API.
MapJobs("/api/labelgroups/getall", "/api/labelgroups/get/{id:guid}", "/api/labelgroups/insert", "/api/labelgroups/update/{id:guid}", "/api/labelgroups/delete/{id:guid}",
        "/api/labels/getall", "/api/labels/get/{id:guid}", "/api/labels/insert", "/api/labels/update/{id:guid}", "/api/labels/delete/{id:guid}",
        "/api/documents/insert", "/api/documents/update/{id:guid}", "/api/documents/get/{id:guid}", "/api/documents/delete/{id:guid}", "/api/documents/getsortedandfiltereddocuments",
        "/api/files/", "/api/documentversions/get/{id:guid}", "/api/documentversions/", "/api/auditlogs/get/{id:guid}");
app.MapPost("/api/documents/addlabel", (HttpContext c) =>
{
    var request = Body<JsonElement>(c);
    lock (S(c)) return S(c).AddLabel(request.GetProperty("documentId").GetGuid(), request.GetProperty("labelId").GetGuid()) ? Results.Ok() : Results.NotFound();
});
app.MapGet("/account/verify", () => Results.Ok());
app.MapGet("/account/clientversion", () => Results.Json(app.Configuration["ClientVersion"] ?? "0.0.0.0"));
app.MapPost("/account/jsonlogin", async (HttpContext c) =>
{
    var store = Login(await c.Request.ReadFormAsync());
    if (store == null)
        return Results.Json(new { success = false, error = "The user name or password is incorrect." });
    c.Response.Cookies.Append("session", NewSession(store));
    return Results.Json(new { success = true, error = "" });
});
app.MapGet("/account/heartbeat", () => Results.Ok());
app.MapPost("/account/jsonlogoff", (HttpContext c) => { sessions.TryRemove(c.Request.Cookies["session"], out _); return Results.Ok(); });
app.MapGet("/account/getpermissions", (HttpContext c) => Results.Json(new { Permissions = S(c).Account.Permissions }));

app.Run();
