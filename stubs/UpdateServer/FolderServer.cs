// Stand-in for the program's update server: answers with the files of a folder and lists its sub-folders.
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;

namespace UpdateServer;

/// <summary>
/// Serves a folder over HTTP on a loopback address. A file's address gives the file; a folder's
/// address gives the list of its files, each with its name and SHA-256, as JSON.
/// </summary>
public sealed class FolderServer : IDisposable
{
    private readonly string _root;
    private readonly HttpListener _listener = new();

    public FolderServer(string root, string address)
    {
        _root = Path.GetFullPath(root);
        _listener.Prefixes.Add(address);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            using var response = context.Response;
            var path = Path.GetFullPath(Path.Combine(_root, Uri.UnescapeDataString(context.Request.Url!.AbsolutePath.TrimStart('/'))));
            byte[] body;
            if (!path.StartsWith(_root))
            {
                response.StatusCode = 404;
                continue;
            }
            if (File.Exists(path))
            {
                body = File.ReadAllBytes(path);
            }
            else if (Directory.Exists(path))
            {
                response.ContentType = "application/json";
                body = JsonSerializer.SerializeToUtf8Bytes(Directory.GetFiles(path).Select(f => new
                {
                    Name = Path.GetFileName(f),
                    Sha256 = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(f)))
                }));
            }
            else
            {
                response.StatusCode = 404;
                continue;
            }
            response.ContentLength64 = body.Length;
            await response.OutputStream.WriteAsync(body);
        }
    }

    public void Dispose()
    {
        _listener.Stop();
        _listener.Close();
    }
}
