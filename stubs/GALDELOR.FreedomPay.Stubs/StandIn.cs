// Stand-in for the payment gateway and the payment device, for trying and testing the library.
// It starts both hosts on localhost: the gateway over HTTPS with a self-signed certificate made at
// start, the device over plain HTTP.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace GALDELOR.FreedomPay.Stubs;

public sealed class StandIn : IAsyncDisposable
{
    private readonly WebApplication _gateway;
    private readonly WebApplication _device;

    private StandIn(WebApplication gateway, WebApplication device, string certificatePath)
    {
        _gateway = gateway;
        _device = device;
        CertificatePath = certificatePath;
        GatewayPort = new Uri(gateway.Urls.First()).Port;
        DevicePort = new Uri(device.Urls.First()).Port;
    }

    public int GatewayPort { get; }
    public int DevicePort { get; }
    /// <summary>The file that holds the public part of the gateway's certificate.</summary>
    public string CertificatePath { get; }

    /// <summary>
    /// Starts the gateway and the device. Port 0 takes a free port. The device reads the test card
    /// given here, or a default one, whenever a request brings no card of its own.
    /// </summary>
    public static async Task<StandIn> StartAsync(int gatewayPort, int devicePort, string? certificatePath = null,
        string? testCardNumber = null, string? testCardExpiry = null)
    {
        var certificate = CreateCertificate();
        var gateway = Build(k => k.Listen(IPAddress.Loopback, gatewayPort, o => o.UseHttps(certificate)));
        new Gateway().Map(gateway);
        var device = Build(k => k.Listen(IPAddress.Loopback, devicePort));
        var defaultExpiry = $"12{(DateTime.UtcNow.Year + 3) % 100:00}";
        var readCard = Card.FromMMyy(testCardNumber ?? "4111111111111111", testCardExpiry ?? defaultExpiry, null);
        device.MapPost("/", new Device(readCard).HandleAsync);

        await gateway.StartAsync();
        await device.StartAsync();
        var port = new Uri(gateway.Urls.First()).Port;
        certificatePath ??= Path.Combine(Path.GetTempPath(), $"galdelor-standin-{port}.cer");
        File.WriteAllText(certificatePath, certificate.ExportCertificatePem());
        return new StandIn(gateway, device, certificatePath);
    }

    public Task WaitForShutdownAsync() => Task.WhenAll(_gateway.WaitForShutdownAsync(), _device.WaitForShutdownAsync());

    public async ValueTask DisposeAsync()
    {
        await _gateway.DisposeAsync();
        await _device.DisposeAsync();
    }

    private static WebApplication Build(Action<KestrelServerOptions> listen)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(listen);
        return builder.Build();
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
    }
}

/// <summary>A card as the stand-in keeps it; Year has two digits.</summary>
internal sealed record Card(string Number, int Month, int Year, string? Name)
{
    public static Card FromMMyy(string number, string? expiry, string? name) =>
        new(number, ParseInt(expiry, 0, 2), ParseInt(expiry, 2, 2), name);

    public string Masked => Number.Length < 10 ? Number : Number[..6] + new string('*', Number.Length - 10) + Number[^4..];

    public string MMyy => $"{Month:00}{Year:00}";

    public string Brand => Number.StartsWith('4') ? "VISA" : Number.StartsWith('5') ? "MASTERCARD"
        : Number.StartsWith("34") || Number.StartsWith("37") ? "AMEX" : Number.StartsWith('6') ? "DISCOVER" : "OTHER";

    private static int ParseInt(string? text, int start, int length) =>
        text != null && text.Length >= start + length && int.TryParse(text.AsSpan(start, length), out var value) ? value : 0;
}

/// <summary>New ids, approval codes and tokens.</summary>
internal static class Ids
{
    public static string NewId() => Guid.NewGuid().ToString("N");
    public static string NewApprovalCode() => Random.Shared.Next(100000, 1000000).ToString();
    public static string NewToken() => "9" + Random.Shared.NextInt64(100000000000000, 1000000000000000).ToString();
}
