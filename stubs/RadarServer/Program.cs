// Stand-in of the radar image server: serves the image files of a folder (--folder, default stubs/radar)
// at /radar/NAME, and 404 for a missing one. Bound to 127.0.0.1 with --urls, Kestrel also answers the
// proxy-style requests that the app sends when its http_proxy points here.
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

WebApplication app = WebApplication.Create(args);
string folder = Path.GetFullPath(app.Configuration["folder"] ?? "stubs/radar");

app.MapGet("/radar/{name}", (string name) =>
{
	string path = Path.Combine(folder, Path.GetFileName(name));
	return File.Exists(path) ? Results.File(path, "image/" + Path.GetExtension(path).TrimStart('.')) : Results.NotFound();
});

app.Run();
