// Stand-in for the maker's update server, which cannot be had here. It listens on 127.0.0.1 and
// serves, for one package file and version given on the command line, the answer OTAManager reads
// at /version (version, download address, signature) and the package itself at its file name; each
// further file named after the version (the BYOM driver, say) is served at its own file name. The
// signature is RSA SHA-256 with the private half of the key pair whose public half is in the BeamOp
// stand-in, so MyBeamOpClient.ManagedVerifySignature passes for these bytes and fails for others.
// Usage: dotnet run --project stubs/OtaServer -- PORT PACKAGE.msi.zip VERSION [FILE ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

if (args.Length < 3 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: OtaServer PORT PACKAGE.msi.zip VERSION [FILE ...]");
    return 2;
}

var package = File.ReadAllBytes(args[1]);
var fileName = Path.GetFileName(args[1]);
var version = Version.Parse(args[2]).ToString();
var files = new Dictionary<string, byte[]> { [fileName] = package };
for (var i = 3; i < args.Length; i++)
{
    files[Path.GetFileName(args[i])] = File.ReadAllBytes(args[i]);
}

string signature;
using (var rsa = RSA.Create())
{
    rsa.ImportFromPem(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ota_private_key.pem")));
    signature = Convert.ToBase64String(rsa.SignData(package, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
}

var prefix = string.Format("http://127.0.0.1:{0}/", port);
var answer = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new
{
    version,
    url = prefix + Uri.EscapeDataString(fileName),
    sign = signature
}));

var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine("Serving {0} as version {1} at {2}", fileName, version, prefix);

while (true)
{
    var context = listener.GetContext();
    var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
    byte[] body = null;
    if (path == "version")
    {
        context.Response.ContentType = "application/json";
        body = answer;
    }
    else if (files.TryGetValue(path, out body))
    {
        context.Response.ContentType = "application/octet-stream";
    }

    if (body == null)
    {
        context.Response.StatusCode = 404;
    }
    else
    {
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
    }
    Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Response.StatusCode);
    context.Response.Close();
}
