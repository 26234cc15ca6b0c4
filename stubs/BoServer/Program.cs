// Stand-in for the BO server, another program of the back end that cannot be had here. It serves
// the two routes that DWDataProtectionKeyRepository posts to and keeps the stored key elements in
// memory while it runs:
//   POST {base}/StoreDataProtectionInfo   body {"Element": ..., "Key": ...}; the Element is kept
//   POST {base}/GetAllDataProtectionInfos answers a JSON array of the kept Elements
// Start: dotnet BoServer.dll --urls http://127.0.0.1:PORT
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System.Collections.Concurrent;
using System.Text.Json;

var app = WebApplication.Create(args);
var elements = new ConcurrentQueue<string>();

app.MapPost("/StoreDataProtectionInfo", async (HttpRequest request) =>
{
    // The body comes from Newtonsoft.Json, which writes the key's XML comment as a /* */ comment.
    using var body = await JsonDocument.ParseAsync(request.Body, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
    elements.Enqueue(body.RootElement.GetProperty("Element").GetRawText());
    return Results.Ok();
});
app.MapPost("/GetAllDataProtectionInfos", () => Results.Text("[" + string.Join(",", elements) + "]", "application/json"));

app.Run();
