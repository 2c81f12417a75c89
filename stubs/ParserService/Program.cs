// 链接解析服务的替身（stand-in）：这里连不上真正的解析服务，本程序在 127.0.0.1:6401 上代替它，
// 把分享链接解析成本机一个文件夹里的文件，并提供这些文件的下载（支持 HEAD 与 Range 续传）。
// 用法：dotnet run --project stubs/ParserService -- <文件夹>
string folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");

WebApplicationBuilder builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls("http://127.0.0.1:6401");
WebApplication app = builder.Build();

// 分享链接的最后一段路径就是文件夹里的文件名
app.MapGet("/json/parser", (string? url, HttpRequest request) =>
{
    string name = Uri.TryCreate(url, UriKind.Absolute, out Uri? shareUri)
        ? Path.GetFileName(Uri.UnescapeDataString(shareUri.AbsolutePath))
        : "";
    if (name.Length == 0 || !File.Exists(Path.Combine(folder, name)))
    {
        return Results.Json(new { success = false, msg = "文件不存在: " + url });
    }
    string directLink = $"http://{request.Host}/files/{Uri.EscapeDataString(name)}";
    return Results.Json(new { success = true, data = new { directLink } });
});

// 文件下载：GET 与 HEAD，带 Content-Length；Range 请求得到 206 与 Content-Range
app.MapMethods("/files/{name}", new[] { "GET", "HEAD" }, (string name) =>
{
    string path = Path.Combine(folder, Path.GetFileName(name));
    return File.Exists(path)
        ? Results.File(path, "application/octet-stream", enableRangeProcessing: true)
        : Results.NotFound();
});

Console.WriteLine("解析服务替身：提供 " + folder + " 中的文件");
app.Run();
