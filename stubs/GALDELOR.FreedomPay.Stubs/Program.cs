// Stand-in for the payment gateway and the payment device, for trying and testing the library.
// Usage: dotnet run --project stubs/GALDELOR.FreedomPay.Stubs -- [gateway port] [device port] [test card number] [test card expiry MMyy]
using GALDELOR.FreedomPay.Stubs;

var gatewayPort = args.Length > 0 ? int.Parse(args[0]) : 5443;
var devicePort = args.Length > 1 ? int.Parse(args[1]) : 1011;
await using var standIn = await StandIn.StartAsync(gatewayPort, devicePort,
    testCardNumber: args.Length > 2 ? args[2] : null, testCardExpiry: args.Length > 3 ? args[3] : null);

Console.WriteLine($"Gateway (HTTPS): https://localhost:{standIn.GatewayPort}");
Console.WriteLine($"Device (HTTP):   http://127.0.0.1:{standIn.DevicePort}/");
Console.WriteLine($"Gateway certificate: {standIn.CertificatePath}");
Console.WriteLine("Press Ctrl+C to stop.");
await standIn.WaitForShutdownAsync();
