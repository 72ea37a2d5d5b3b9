/*
 * Drives HPCService through the hosted-control flow. InitAsync opens a session for a payment type,
 * and SubmitAsync then submits a payment against that session's key and PosSyncId. The submit uses
 * a separate factory, so each test's Sent list holds only submit-phase requests. Results are
 * checked on the parsed outcome, on the follow-up acknowledge or reverse call, and on the JSON
 * body posted to /payments. Intercepts replace replies to force declines and timeouts, and
 * key/value payment attributes drive card details, currency conversion and 3-D Secure checks.
 */
using System.Net;
using GALDELOR.FreedomPay.Domain.HPC;
using GALDELOR.FreedomPay.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace GALDELOR.FreedomPay.Tests;

[Collection("stand-in")]
public class HPCServiceTests
{
    private readonly StandInFixture _fx;

    public HPCServiceTests(StandInFixture fx)
    {
        _fx = fx;
    }

    private HPCService Service(TestFactory factory) => new(NullLogger.Instance, _fx.Config(), factory);

    private static string NewRef() => "HPC" + Guid.NewGuid().ToString("N")[..12];

    /// <summary>
    /// Each session uses its own short-lived service and factory; when no token is given, a default
    /// token string is sent, so init always carries token information.
    /// </summary>
    private async Task<HPCInitOutput> InitAsync(HPCPaymentTypes paymentType, HPCRequestTypes requestType, decimal amount, string? token = null)
    {
        using var service = Service(_fx.Factory());
        return await service.InitAsync(new HPCInitInput
        {
            PaymentType = paymentType, RequestType = requestType, Amount = amount, TransactionID = NewRef(), InvoiceNo = "INV-9",
            Currency = new CurrencyInfo { AlphabeticCode = "USD", NumericCode = "840" },
            TokenInformation = new TokenInformation { Token = token ?? "9000000000000000", ExpiryOn = new DateTime(2028, 2, 29) },
            FirstName = "Ada", LastName = "Lovelace", Email = "ada@example.com",
        });
    }

    /// <summary>Opens a session, then submits its payment through a factory of its own.</summary>
    private async Task<(HPCCompleteOutput Output, TestFactory Factory)> SubmitAsync(HPCRequestTypes requestType, HPCPaymentTypes paymentType, decimal amount,
        Action<HPCSubmitInput>? change = null, Func<int, Func<Task<HttpResponseMessage>>, Task<HttpResponseMessage>>? intercept = null, string? token = null)
    {
        // The session must open first, because its SessionKey and PosSyncId are what the submit
        // refers to.
        var session = await InitAsync(paymentType, requestType, amount, token);
        Assert.True(session.IsSuccess, session.ErrorMessage);
        // This second factory is created after init, so init's request stays out of the returned
        // Sent list, and the optional intercept affects only submit-phase calls.
        var factory = _fx.Factory(intercept);
        using var service = Service(factory);
        // Card details arrive as payment attributes: a masked number, an MM/YY expiry and the
        // issuer, which the result is expected to reflect. Unlike init, the submit carries token
        // information only when a stored token is passed.
        var input = new HPCSubmitInput
        {
            SessionKey = session.SessionKey, PaymentKey = "pk-" + NewRef(), PosSyncId = session.PosSyncId, AttemptNo = 1,
            RequestType = requestType, PaymentType = paymentType, Amount = amount, TransactionID = NewRef(),
            Currency = new CurrencyInfo { AlphabeticCode = "USD", NumericCode = "840" },
            TokenInformation = token == null ? null : new TokenInformation { Token = token, ExpiryOn = new DateTime(2028, 2, 29) },
            PaymentAttributes = new List<FreedomPaymentAttibute>
            {
                new() { Key = "MaskedCardNumber", Value = "411111******1111" },
                new() { Key = "ExpirationDate", Value = "02/28" },
                new() { Key = "CardIssuer", Value = "VISA" },
            },
        };
        // Tests adjust the input after the defaults are set, for example by enabling 3-D Secure or
        // adding attributes.
        change?.Invoke(input);
        return (await service.SubmitAsync(input), factory);
    }

    /// <summary>
    /// Picks the first request whose URL ends in /payments, which is the payment itself rather than
    /// its acknowledge or reverse call.
    /// </summary>
    private static string PaymentBody(TestFactory factory) => factory.Sent.First(s => s.Url.EndsWith("/payments")).Body;

    [Theory]
    [InlineData(HPCPaymentTypes.Card, HPCRequestTypes.CardPayment, "/controls/init")]
    [InlineData(HPCPaymentTypes.CardOnFile, HPCRequestTypes.TokenPayment, "/controls/init")]
    [InlineData(HPCPaymentTypes.ApplePay, HPCRequestTypes.ApplePayPayment, "/controls/init/apple")]
    [InlineData(HPCPaymentTypes.GooglePay, HPCRequestTypes.GooglePayPayment, "/controls/init/google")]
    [InlineData(HPCPaymentTypes.GiftCard, HPCRequestTypes.GiftCardPayment, "/controls/init")]
    [InlineData(HPCPaymentTypes.PayPal, HPCRequestTypes.PayPalPayment, "/controls/init/paypal")]
    [InlineData(HPCPaymentTypes.PayByBank, HPCRequestTypes.PayByBankPayment, "/controls/init/paybybank")]
    [InlineData(HPCPaymentTypes.PrivateLabelCard, HPCRequestTypes.PrivateLabelCardPayment, "/controls/init")]
    public async Task InitOpensASessionForEachPaymentType(HPCPaymentTypes paymentType, HPCRequestTypes requestType, string path)
    {
        var output = await InitAsync(paymentType, requestType, 42.50m);

        Assert.True(output.IsSuccess, output.ErrorMessage);
        // Apple Pay, Google Pay, PayPal and PayByBank have their own init paths; the card-like
        // types share /controls/init.
        Assert.EndsWith($"/api/v1.5{path}", output.HttpResult.Url);
        Assert.Contains($"data-payment-type=\"{paymentType}\"", output.HtmlFrameControl);
        Assert.False(string.IsNullOrEmpty(output.SessionKey));
        Assert.False(string.IsNullOrEmpty(output.ContextID));
        // PosSyncId has four semicolon-separated parts: a UTC timestamp, two fixed ten-digit
        // numbers and a lowercase GUID.
        Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\dZ;1464000001;2464000001;[0-9a-f-]{36}$", output.PosSyncId);
    }

    [Theory]
    [InlineData(HPCRequestTypes.CardPayment, HPCPaymentTypes.Card, 25.50, false, true)]
    [InlineData(HPCRequestTypes.Tokenization, HPCPaymentTypes.Card, 0, true, false)]
    [InlineData(HPCRequestTypes.CardPaymentTokenization, HPCPaymentTypes.Card, 25.50, true, true)]
    [InlineData(HPCRequestTypes.TokenPayment, HPCPaymentTypes.CardOnFile, 25.50, true, true)]
    [InlineData(HPCRequestTypes.PayPalPayment, HPCPaymentTypes.PayPal, 25.50, false, true)]
    public async Task SubmitIsApprovedAndAcknowledged(HPCRequestTypes requestType, HPCPaymentTypes paymentType, double amount, bool token, bool capture)
    {
        string? stored = null;
        // A token payment needs a stored token, so a zero-amount tokenization runs first and its
        // token is passed to both init and submit.
        if (requestType == HPCRequestTypes.TokenPayment)
            stored = (await SubmitAsync(HPCRequestTypes.Tokenization, HPCPaymentTypes.Card, 0m)).Output.Result.Token;

        var (output, _) = await SubmitAsync(requestType, paymentType, (decimal)amount, token: stored);

        Assert.True(output.IsSuccess, output.ErrorMessage);
        var result = output.Result;
        Assert.True(result.IsApproved);
        Assert.Equal(FPTransactionStatus.Approved, result.Status);
        Assert.Equal((decimal)amount, result.ApprovedAmount);
        Assert.False(string.IsNullOrEmpty(result.GatewayTransactionID));
        // Only rows that tokenize or reuse a token get one back, and a token payment must return
        // the same token it was given.
        Assert.Equal(token, !string.IsNullOrEmpty(result.Token));
        if (stored != null)
            Assert.Equal(stored, result.Token);
        // Tokenization alone produces no capture reply; every other row does.
        Assert.Equal(capture, result.Result.FreewayResponse.CaptureReply != null);
        Assert.Equal("411111******1111", result.Card.MaskedCardNo);
        Assert.Equal(new DateTime(2028, 2, 29), result.Card.ExpiryDate);
        // Unless AutoSumbitOrReversal is turned off, an approved payment is followed by an
        // acknowledge call answered with 204 No Content.
        Assert.EndsWith("/payments/acknowledge", output.SubmitOrReversalHttpResult.Url);
        Assert.Equal(HttpStatusCode.NoContent, output.SubmitOrReversalHttpResult.StatusCode);
    }

    [Fact]
    public async Task AcknowledgeAndReversalByHandNeedAKnownSession()
    {
        var session = await InitAsync(HPCPaymentTypes.Card, HPCRequestTypes.CardPayment, 10m);
        using var service = Service(_fx.Factory());

        // Acknowledge and reverse can also be called by hand with a session's PosSyncId, key and
        // attempt number; an unknown session key makes both fail.
        Assert.True((await service.SubmitAcknowledgeRequest(session.PosSyncId, session.SessionKey, 1)).IsSuccess);
        Assert.True((await service.SubmitReversalRequest(session.PosSyncId, session.SessionKey, 1)).IsSuccess);
        Assert.False((await service.SubmitAcknowledgeRequest(session.PosSyncId, "unknown", 1)).IsSuccess);
        Assert.False((await service.SubmitReversalRequest(session.PosSyncId, "unknown", 1)).IsSuccess);
    }

    [Theory]
    [InlineData("05", "Y", true)]
    [InlineData("07", "U", true)]
    [InlineData("07", "Y", false)]
    public async Task ThreeDSecureCheckStopsARefusedSubmission(string eciFlag, string enrolled, bool accepted)
    {
        // With 3-D Secure on, the authentication response attribute is checked before sending. In
        // these rows, ECI 05 with enrollment Y passes, ECI 07 passes with enrollment U, and 07
        // with Y is refused.
        var (output, factory) = await SubmitAsync(HPCRequestTypes.CardPayment, HPCPaymentTypes.Card, 10m, input =>
        {
            input.ThreeDSecureEnabled = true;
            input.PaymentAttributes.Add(new FreedomPaymentAttibute { Key = "AuthenticateResponse", Value = $"{{\"EciFlag\":\"{eciFlag}\",\"Enrolled\":\"{enrolled}\"}}" });
        });

        Assert.True(output.IsSuccess);
        if (accepted)
        {
            Assert.True(output.Result.IsApproved);
        }
        else
        {
            // A refused check sends no request and returns no result, yet IsSuccess stays true and
            // the error message quotes the authentication response.
            Assert.Null(output.Result);
            Assert.Empty(factory.Sent);
            Assert.Contains($"\"EciFlag\":\"{eciFlag}\"", output.ErrorMessage);
        }
    }

    [Theory]
    [InlineData("216", false, true)]
    [InlineData("217", false, true)]
    [InlineData("216", true, false)]
    [InlineData("102", false, false)]
    public async Task DeclineWithReasonCode216Or217AsksFor3ds(string reasonCode, bool threeDSecure, bool invoke3ds)
    {
        // Every request gets this declined JSON reply, so the reason code and the 3-D Secure flag
        // alone decide Invoke3ds.
        var reply = $"{{\"FreewayResponse\":{{\"decision\":\"REJECT\",\"reasonCode\":\"{reasonCode}\",\"requestID\":\"R1\"}}}}";
        var (output, factory) = await SubmitAsync(HPCRequestTypes.CardPayment, HPCPaymentTypes.Card, 10m,
            input => input.ThreeDSecureEnabled = threeDSecure, (i, forward) => TestFactory.Reply(HttpStatusCode.OK, reply));

        Assert.Equal(FPTransactionStatus.Declined, output.Result.Status);
        // Invoke3ds is set for 216 or 217 only when 3-D Secure was not already enabled. A decline
        // triggers no acknowledge or reversal, so only one request is sent.
        Assert.Equal(invoke3ds, output.Invoke3ds);
        Assert.Single(factory.Sent);
    }

    [Fact]
    public async Task NoAcknowledgementWithoutAutoSubmit()
    {
        // Turning AutoSumbitOrReversal off leaves the approved payment unacknowledged and
        // SubmitOrReversalHttpResult null.
        var (output, factory) = await SubmitAsync(HPCRequestTypes.CardPayment, HPCPaymentTypes.Card, 10m, input => input.AutoSumbitOrReversal = false);

        Assert.True(output.Result.IsApproved);
        Assert.Null(output.SubmitOrReversalHttpResult);
        Assert.Single(factory.Sent);
    }

    [Fact]
    public async Task TimeoutSendsAReversal()
    {
        // The first request times out, the service then reverses the payment, and the reverse call
        // is forwarded to the normal reply.
        var (output, factory) = await SubmitAsync(HPCRequestTypes.CardPayment, HPCPaymentTypes.Card, 10m,
            intercept: (i, forward) => i == 0 ? TestFactory.Reply(HttpStatusCode.RequestTimeout) : forward());

        Assert.False(output.IsSuccess);
        Assert.Equal(2, factory.Sent.Count);
        Assert.EndsWith("/payments/reverse", output.SubmitOrReversalHttpResult.Url);
        Assert.Equal(HttpStatusCode.NoContent, output.SubmitOrReversalHttpResult.StatusCode);
    }

    [Theory]
    [InlineData("Y", true)]
    [InlineData("N", false)]
    public async Task CurrencyConversionIsSentWhenTheCardholderTookIt(string decision, bool sent)
    {
        // Both DCC attributes are supplied, but only a Y decision adds the dccService and dcc
        // blocks. These use the masked number's six-digit BIN, the 10.50 amount and the rate
        // response values.
        var (output, factory) = await SubmitAsync(HPCRequestTypes.CardPayment, HPCPaymentTypes.Card, 10.50m, input =>
        {
            input.PaymentAttributes.Add(new FreedomPaymentAttibute { Key = "DccDecision", Value = $"{{\"Decision\":\"{decision}\"}}" });
            input.PaymentAttributes.Add(new FreedomPaymentAttibute { Key = "DccRateResponse", Value = "{\"rate\":\"1.1\",\"convertedAmount\":\"11.55\",\"convertedCurrencyCode\":\"978\"}" });
        });

        Assert.True(output.Result.IsApproved);
        var body = PaymentBody(factory);
        Assert.Equal(sent, body.Contains("\"dccService\":{\"run\":true,\"cardBIN\":\"411111\",\"purchaseTotals\":\"10.50\"}"));
        Assert.Equal(sent, body.Contains("\"dcc\":{\"acceptDCC\":\"Y\",\"exchangeRate\":\"1.1\",\"totalAmount\":\"11.55\",\"currencyCode\":\"978\"}"));
    }

    [Theory]
    [InlineData(HPCRequestTypes.CardPayment, false, "\"purchaseTotals\":{\"grandTotalAmount\":\"25.50\"}")]
    [InlineData(HPCRequestTypes.CardPayment, true, "\"purchaseTotals\":{\"grandTotalAmount\":25.50}")]
    [InlineData(HPCRequestTypes.Tokenization, false, "\"purchaseTotals\":{\"grandTotalAmount\":\"0.00\"}")]
    public async Task AmountIsWrittenByRequestType(HPCRequestTypes requestType, bool threeDSecure, string expected)
    {
        // The grand total is a quoted string normally and a bare number with 3-D Secure;
        // tokenization sends 0.00 whatever amount is passed.
        var (output, factory) = await SubmitAsync(requestType, HPCPaymentTypes.Card, 25.50m, input => input.ThreeDSecureEnabled = threeDSecure);

        Assert.True(output.IsSuccess, output.ErrorMessage);
        Assert.Contains(expected, PaymentBody(factory));
    }

    /// <summary>
    /// An MM/YY expiry becomes the last day of that month. Month 13, or text without a slash,
    /// leaves ExpirationDate at its default value.
    /// </summary>
    [Theory]
    [InlineData("02/28", 2028, 2, 29)]
    [InlineData("12/27", 2027, 12, 31)]
    [InlineData("13/28", 1, 1, 1)]
    [InlineData("0228", 1, 1, 1)]
    public void ExpirationDateIsTheLastDayOfItsMonth(string text, int year, int month, int day)
    {
        var attributes = new PaymentAttributeInfo();

        attributes.SetExpirationDate(text);

        Assert.Equal(new DateTime(year, month, day), attributes.ExpirationDate);
    }
}
