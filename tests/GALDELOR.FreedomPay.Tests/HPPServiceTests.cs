/*
 * Tests HPPService's hosted checkout flow. CreateTransactionAsync or CreateVerificationTransaction
 * opens a checkout, and PayAsync plays the customer paying on the hosted page. GetTransactionAsync
 * or CancelTransaction then reads or ends that checkout. Each test keys everything on a fresh
 * TransactionID, which comes back as the checkout's merchant reference code. Other tests replace
 * every reply through the factory to show how errors, retries and timeouts surface in HttpResult.
 */
using System.Net;
using System.Net.Http.Json;
using GALDELOR.FreedomPay.Domain;
using GALDELOR.FreedomPay.Domain.HPC;
using GALDELOR.FreedomPay.Domain.HPP;
using GALDELOR.FreedomPay.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace GALDELOR.FreedomPay.Tests;

[Collection("stand-in")]
public class HPPServiceTests
{
    private readonly StandInFixture _fx;

    public HPPServiceTests(StandInFixture fx)
    {
        _fx = fx;
    }

    private HPPService Service(TestFactory factory) => new(NullLogger.Instance, _fx.Config(), factory);

    /// <summary>
    /// A billing address is expected: leaving it null fails before any request is sent, and its
    /// city is echoed in the stored checkout fields.
    /// </summary>
    private static HPPTransactionInput Checkout(decimal amount) => new()
    {
        TransactionID = "HPP" + Guid.NewGuid().ToString("N")[..12], Amount = amount,
        FirstName = "Ada", LastName = "Lovelace", Email = "ada@example.com", MobilePhone = "+44 20 7946 0000",
        BillingAddress = new FPAddressInfo { Address1 = "1 Main St", City = "London", CountryCode = "GB", PostalCode = "N1 1AA" },
    };

    /// <summary>The customer's part: pays the checkout on the stand-in's hosted page.</summary>
    private async Task PayAsync(string id)
    {
        // Posts straight to the hosted page's pay endpoint with a plain client from the factory,
        // bypassing the service, and fails the test on any non-success status.
        using var client = _fx.Factory().CreateClient("");
        var reply = await client.PostAsJsonAsync($"https://{_fx.Config().HPPUrlDomain}/CheckoutService/pay",
            new { Id = id, CardNumber = "4111111111111111", NameOnCard = "Ada Lovelace", ExpMonth = 2, ExpYear = 2028 });
        reply.EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task CreateTransactionOpensACheckoutForTheAmount()
    {
        using var service = Service(_fx.Factory());
        var input = Checkout(75.25m);

        var output = await service.CreateTransactionAsync(input);

        Assert.True(output.IsSuccess, output.ErrorMessage);
        Assert.Equal(input.TransactionID, output.Result.MerchantReferenceCode);
        Assert.Equal(75.25m, output.Result.OriginalRequest.TransactionTotal);
        Assert.Equal("1464000001", output.Result.OriginalRequest.StoreId);
        Assert.Contains(output.Result.OriginalRequest.Fields, f => f.Key == "BillingCity" && f.Value == "London");
        // A checkout that has only just been created is not yet approved.
        Assert.False(output.IsApproved);
    }

    [Fact]
    public async Task CreateVerificationTransactionOpensACheckoutWithNoAmount()
    {
        using var service = Service(_fx.Factory());
        var input = Checkout(0m);

        var output = await service.CreateVerificationTransaction(new HPPVerificationTransactionInput
        {
            TransactionID = input.TransactionID, FirstName = input.FirstName, LastName = input.LastName, Email = input.Email,
            MobilePhone = input.MobilePhone, BillingAddress = input.BillingAddress,
        });

        Assert.True(output.IsSuccess, output.ErrorMessage);
        Assert.EndsWith("/CheckoutService.svc/CreateVerificationTransaction", output.HttpResult.Url);
        // A verification checkout sends no TransactionTotal at all.
        Assert.DoesNotContain("TransactionTotal", output.HttpResult.RawRequest);
        Assert.Contains(output.Result.OriginalRequest.Fields, f => f.Key == "Email" && f.Value == "ada@example.com");
    }

    [Fact]
    public async Task GetTransactionReadsThePaidCheckout()
    {
        using var service = Service(_fx.Factory());
        var input = Checkout(99.90m);
        await service.CreateTransactionAsync(input);
        // The checkout must be paid before it reads as approved, with card details, a token and
        // the full amount.
        await PayAsync(input.TransactionID);

        var output = await service.GetTransactionAsync(input.TransactionID);

        Assert.True(output.IsSuccess, output.ErrorMessage);
        Assert.True(output.IsApproved);
        Assert.Equal(FPTransactionStatus.Approved, output.Status);
        Assert.Equal("ACCEPT", output.TransactionStatus);
        Assert.Equal(99.90m, output.ApprovedAmount);
        Assert.False(string.IsNullOrEmpty(output.GatewayTransactionID));
        Assert.False(string.IsNullOrEmpty(output.Token));
        Assert.Equal("411111******1111", output.Card.MaskedCardNo);
        Assert.Equal("Ada Lovelace", output.Card.CardholderName);
        Assert.Equal(new DateTime(2028, 2, 29), output.Card.ExpiryDate);
    }

    [Fact]
    public async Task CancelTransactionCancelsTheCheckout()
    {
        using var service = Service(_fx.Factory());
        var input = Checkout(20m);
        await service.CreateTransactionAsync(input);

        var output = await service.CancelTransaction(input.TransactionID);
        // Paying after a cancel still gets a success status from the page, but the checkout then
        // reads as declined.
        await PayAsync(input.TransactionID);
        var after = await service.GetTransactionAsync(input.TransactionID);

        Assert.True(output.IsSuccess, output.ErrorMessage);
        Assert.Equal("Cancelled", output.Result.ResponseMessage);
        Assert.False(after.IsApproved);
        Assert.Equal(FPTransactionStatus.Declined, after.Status);
    }

    [Fact]
    public async Task CheckoutMistakesComeBackAsErrors()
    {
        var factory = _fx.Factory();
        using var service = Service(factory);
        var input = Checkout(10m);
        input.BillingAddress = null;

        var noAddress = await service.CreateTransactionAsync(input);
        Assert.False(noAddress.IsSuccess);
        // The null address surfaces as the exception's type name in ErrorMessage, and Sent stays
        // empty.
        Assert.Contains("NullReferenceException", noAddress.ErrorMessage);
        Assert.Empty(factory.Sent);

        var unknown = await service.GetTransactionAsync("no-such-checkout");
        Assert.False(unknown.IsSuccess);
        // An unknown checkout comes back as a 404 in HttpResult rather than as a thrown exception.
        Assert.Equal(HttpStatusCode.NotFound, unknown.HttpResult.StatusCode);
    }

    [Fact]
    public async Task FailedReplyIsTriedRetryCountTimesKeepingEachMessage()
    {
        // Every reply is a 500, so the service tries three times; the counter in each message
        // counts down from 3, and all three messages are appended in that order.
        var factory = _fx.Factory((i, forward) => TestFactory.Reply(HttpStatusCode.InternalServerError));
        using var service = Service(factory);

        var output = await service.GetTransactionAsync("any");

        Assert.Equal(3, factory.Sent.Count);
        Assert.False(output.IsSuccess);
        Assert.Contains("RetryCount : 3. Message: Status Description : InternalServerError"
            + "RetryCount : 2. Message: Status Description : InternalServerError"
            + "RetryCount : 1. Message: Status Description : InternalServerError", output.HttpResult.ErrorMessage);
    }

    [Fact]
    public async Task TimeoutEndsTheRetriesAtOnce()
    {
        // A 408 stops the retries after the first request and keeps its status code in HttpResult.
        var factory = _fx.Factory((i, forward) => TestFactory.Reply(HttpStatusCode.RequestTimeout));
        using var service = Service(factory);

        var output = await service.GetTransactionAsync("any");

        Assert.Single(factory.Sent);
        Assert.Equal(HttpStatusCode.RequestTimeout, output.HttpResult.StatusCode);
    }
}
