// Takes one phone-order card payment with FreewayService and one sale on the device with
// POSService, against the running stand-in.
// Usage: dotnet run --project examples/GALDELOR.FreedomPay.Example -- [gateway port] [device port] [certificate file]
using System.Security.Cryptography.X509Certificates;
using GALDELOR.FreedomPay.Domain;
using GALDELOR.FreedomPay.Domain.Freeway;
using GALDELOR.FreedomPay.Domain.POS;
using GALDELOR.FreedomPay.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

var gatewayPort = args.Length > 0 ? args[0] : "5443";
var devicePort = args.Length > 1 ? args[1] : "1011";
var certificatePath = args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), $"galdelor-standin-{gatewayPort}.cer");

// Trust only the certificate that the stand-in wrote.
var trusted = X509Certificate2.CreateFromPem(File.ReadAllText(certificatePath));
var services = new ServiceCollection();
services.AddHttpClient();
// Every HttpClient the factory makes gets this handler. The callback replaces the usual chain
// check, which a self-signed certificate would fail, and accepts only a server certificate whose
// raw bytes equal the file's.
services.ConfigureHttpClientDefaults(client => client.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
{
    ServerCertificateCustomValidationCallback = (_, certificate, _, _) => certificate != null && certificate.RawData.AsSpan().SequenceEqual(trusted.RawData),
}));
var factory = services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>();

var config = new ConfigInfo
{
    StoreId = "1000000001",
    TerminalId = "2000000001",
    ESKey = "example-es-key",
    FreewayUrlDomain = $"localhost:{gatewayPort}",
};

using (var freeway = new FreewayService(NullLogger.Instance, config, factory))
{
    // The id carries the UTC time to the second, so runs at least a second apart send distinct
    // ids. The expiry is December two years ahead, so the card is still valid whenever the example
    // runs.
    var payment = await freeway.MakeMotoPaymentAsync(new FWSaleInput
    {
        TransactionID = "EXAMPLE-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss"),
        Amount = 125.50m,
        TaxAmount = 20.92m,
        CreateToken = true,
        Card = new FWCardInput { CardNo = "4111111111111111", ExipryDate = new DateTime(DateTime.Today.Year + 2, 12, 1), CvNumber = "123" },
    });
    // When the call fails, Result may be null, so each field is read with ?. and prints as empty
    // text.
    Print("Phone-order payment (FreewayService)", payment.IsSuccess, payment.ErrorMessage, payment.Result?.TransactionStatus,
        payment.Result?.ApprovedAmount, payment.Result?.GatewayTransactionID, payment.Result?.Card?.MaskedCardNo);
}

using (var pos = new POSService(NullLogger.Instance, config, 1, $"127.0.0.1:{devicePort}", factory))
{
    var sale = await pos.SaleAsync(new POSSaleInput
    {
        TransactionID = "EXAMPLE-POS-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss"),
        Amount = 42.00m,
    });
    Print("Device sale (POSService)", sale.IsSuccess, sale.ErrorMessage, sale.Result?.TransactionStatus,
        sale.Result?.ApprovedAmount, sale.Result?.GatewayTransactionID, sale.Result?.Card?.MaskedCardNo);
}

// The fields are printed even after a failure line. The amount uses the current culture's decimal
// separator: 125.5 prints as 125.50, and a null amount prints nothing.
static void Print(string title, bool isSuccess, string? error, string? decision, decimal? amount, string? id, string? maskedCard)
{
    Console.WriteLine(title);
    if (!isSuccess)
        Console.WriteLine($"  failed: {error}");
    Console.WriteLine($"  decision:        {decision}");
    Console.WriteLine($"  approved amount: {amount:0.00}");
    Console.WriteLine($"  transaction id:  {id}");
    Console.WriteLine($"  masked card:     {maskedCard}");
}
