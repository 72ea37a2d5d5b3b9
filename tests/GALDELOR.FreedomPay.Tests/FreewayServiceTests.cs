/*
 * Runs FreewayService end to end against the fixture's HTTP factory. Each test builds a service
 * over a factory and usually approves a MOTO card payment first. It then feeds that payment's
 * token, gateway transaction ID or merchant reference into the follow-up call: token sale, refund,
 * void or reversal. Assertions read both the parsed result and the raw SOAP request kept in
 * HttpResult.RawRequest, which pins down the exact XML elements each input writes. Other tests
 * intercept replies to force late answers, rewritten reason codes or canned decisions, then use
 * the factory's Sent list to check whether a reversal request followed.
 */
using System.Net;
using GALDELOR.FreedomPay.Domain;
using GALDELOR.FreedomPay.Domain.Freeway;
using GALDELOR.FreedomPay.Domain.HPC;
using GALDELOR.FreedomPay.Domain.POS;
using GALDELOR.FreedomPay.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace GALDELOR.FreedomPay.Tests;

/// <summary>
/// Joining this named xUnit collection gives the constructor its shared fixture and keeps these
/// tests from running in parallel with others in the same collection.
/// </summary>
[Collection("stand-in")]
public class FreewayServiceTests
{
    private readonly StandInFixture _fx;

    public FreewayServiceTests(StandInFixture fx)
    {
        _fx = fx;
    }

    /// <summary>
    /// Builds a fresh service for each call over the given factory and the fixture's config, with
    /// logging discarded; callers dispose it through using.
    /// </summary>
    private FreewayService Service(TestFactory factory) => new(NullLogger.Instance, _fx.Config(), factory);

    /// <summary>
    /// Merchant references are a prefix plus 12 hex digits of a new GUID, so lookups by reference
    /// in refunds and reversals cannot hit another test's transaction.
    /// </summary>
    private static string NewRef() => "FW" + Guid.NewGuid().ToString("N")[..12];

    private static HotelDataInfo Stay() => new()
    {
        CheckinOn = new DateTime(2027, 3, 5, 14, 0, 0), CheckoutOn = new DateTime(2027, 3, 7, 11, 0, 0), RoomRate = 80m, RoomTax = 8m, FolioNo = "F-100",
    };

    /// <summary>
    /// CreateToken is set so the approved result carries a token for later token sales and refunds;
    /// the expiry is given as the first of a month.
    /// </summary>
    private static FWSaleInput Moto(decimal amount) => new()
    {
        TransactionID = NewRef(), Amount = amount, CreateToken = true,
        Card = new FWCardInput { CardNo = "4111111111111111", ExipryDate = new DateTime(2028, 2, 1), CvNumber = "123" },
    };

    /// <summary>
    /// Shared approval check. The call must succeed, with the failure message joining both error
    /// texts. ACCEPT must map to IsApproved and Approved status, the approved amount must match,
    /// and a gateway ID must exist. It returns the result so callers can chain on its token or ID.
    /// Void, day-end and reversal callers pass 0 as the amount.
    /// </summary>
    private static FWTransactionResult Approved(FWTransactionOutput output, decimal amount)
    {
        Assert.True(output.IsSuccess, output.ErrorMessage + output.HttpResult?.ErrorMessage);
        Assert.Equal("ACCEPT", output.Result.TransactionStatus);
        Assert.True(output.Result.IsApproved);
        Assert.Equal(FPTransactionStatus.Approved, output.Result.Status);
        Assert.Equal(amount, output.Result.ApprovedAmount);
        Assert.False(string.IsNullOrEmpty(output.Result.GatewayTransactionID));
        return output.Result;
    }

    [Fact]
    public async Task MotoPaymentIsApprovedWithTokenAndCard()
    {
        using var service = Service(_fx.Factory());

        var output = await service.MakeMotoPaymentAsync(Moto(125.50m));

        var result = Approved(output, 125.50m);
        Assert.False(string.IsNullOrEmpty(result.Token));
        Assert.Equal("411111******1111", result.Card.MaskedCardNo);
        // The first-of-month expiry input comes back as the last day of that month, the 29th here
        // because the year is a leap year.
        Assert.Equal(new DateTime(2028, 2, 29), result.Card.ExpiryDate);
        Assert.Contains("<Submit xmlns=\"http://freeway.freedompay.com/\">", output.HttpResult.RawRequest);
        Assert.Contains("<commerceIndicator>moto</commerceIndicator>", output.HttpResult.RawRequest);
        // The request carries the expiry as a two-digit month and a two-digit year.
        Assert.Contains("<expirationMonth>02</expirationMonth><expirationYear>28</expirationYear>", output.HttpResult.RawRequest);
        Assert.Contains("<taxAmount>25.10</taxAmount>", output.HttpResult.RawRequest);
    }

    /// <summary>
    /// For each sale type: XML fragments that must appear in the raw request, and fragments that
    /// must not. Capture, DelayedCharge and NoShow refer to the earlier transaction by
    /// orderRequestID and send no cardType. The other types charge the token with cardType token.
    /// Only Installment writes InstallmentCount and InstallmentNumber, taken from the Total 3, No 2
    /// input.
    /// </summary>
    public static TheoryData<TokenSaleTypes, string[], string[]> TokenSales => new()
    {
        { TokenSaleTypes.Normal, new[] { "<cardType>token</cardType>", "<ccCaptureService run=\"true\"", "<noShow>N</noShow>" }, new[] { "<commerceIndicator>", "<Recurring>", "<orderRequestID>" } },
        { TokenSaleTypes.Installment, new[] { "<commerceIndicator>recurring</commerceIndicator>", "<Recurring>Y</Recurring>", "<InstallmentCount>3</InstallmentCount>", "<InstallmentNumber>2</InstallmentNumber>", "<cardType>token</cardType>" }, new[] { "<ccCaptureService" } },
        { TokenSaleTypes.InitialRecurring, new[] { "<commerceIndicator>recurring</commerceIndicator>", "<Recurring>Y</Recurring>", "<cardType>token</cardType>", "<ccCaptureService run=\"true\"" }, new[] { "<orderRequestID>", "<InstallmentCount>" } },
        { TokenSaleTypes.Recurring, new[] { "<commerceIndicator>recurring</commerceIndicator>", "<Recurring>Y</Recurring>", "<cardType>token</cardType>", "<ccCaptureService run=\"true\"" }, new[] { "<orderRequestID>", "<InstallmentCount>" } },
        { TokenSaleTypes.Unscheduled, new[] { "<commerceIndicator>unscheduled</commerceIndicator>", "<cardType>token</cardType>", "<ccCaptureService run=\"true\"" }, new[] { "<Recurring>", "<orderRequestID>" } },
        { TokenSaleTypes.Capture, new[] { "<orderRequestID>", "<ccCaptureService run=\"true\"><industryDatatype>hotel</industryDatatype>" }, new[] { "<ccAuthService", "<cardType>" } },
        { TokenSaleTypes.DelayedCharge, new[] { "<authType>link</authType>", "<commerceIndicator>DelayedCharges</commerceIndicator>", "<orderRequestID>" }, new[] { "<cardType>", "<Recurring>" } },
        { TokenSaleTypes.NoShow, new[] { "<authType>link</authType>", "<orderRequestID>", "<noShow>Y</noShow>" }, new[] { "<commerceIndicator>", "<cardType>" } },
    };

    [Theory]
    [MemberData(nameof(TokenSales))]
    public async Task TokenSaleWritesEachSaleTypeAndIsApproved(TokenSaleTypes saleType, string[] sent, string[] notSent)
    {
        using var service = Service(_fx.Factory());
        // Every sale type starts from a fresh approved MOTO payment whose token and gateway ID
        // feed the token sale.
        var first = Approved(await service.MakeMotoPaymentAsync(Moto(100m)), 100m);

        // All fields are filled for every sale type, so the sent and notSent lists show which of
        // them each type actually writes.
        var output = await service.MakeTokenSaleAsync(new FWTokenSaleInput
        {
            TransactionID = NewRef(), Amount = 40m, SaleType = saleType, Token = first.Token, GatewayTransactionID = first.GatewayTransactionID,
            Installment = new InstallmentInfo { Total = 3, No = 2 }, HotelData = Stay(),
        });

        Approved(output, 40m);
        Assert.All(sent, s => Assert.Contains(s, output.HttpResult.RawRequest));
        Assert.All(notSent, s => Assert.DoesNotContain(s, output.HttpResult.RawRequest));
        // Hotel data replaces the line-item block, so Items must be absent for every sale type.
        Assert.DoesNotContain("<Items>", output.HttpResult.RawRequest);
    }

    [Fact]
    public async Task TokenRefundCreditsTheStoredToken()
    {
        using var service = Service(_fx.Factory());
        var sale = Approved(await service.MakeMotoPaymentAsync(Moto(80m)), 80m);

        var output = await service.MakeTokenRefundAsync(new FWTokenRefundInput
        {
            TransactionID = NewRef(), Amount = 30m, Token = sale.Token, GatewayTransactionID = sale.GatewayTransactionID,
        });
        // A token the service never issued is refused with REJECT in the parsed result rather than
        // failing the call.
        var unknown = await service.MakeTokenRefundAsync(new FWTokenRefundInput { TransactionID = NewRef(), Amount = 30m, Token = "9000000000000000" });

        Assert.NotNull(Approved(output, 30m).Result.CreditReply);
        Assert.Equal(sale.Token, output.Result.Token);
        Assert.Equal("REJECT", unknown.Result.TransactionStatus);
    }

    [Fact]
    public async Task RefundCreditsAnEarlierTransactionAndRejectsAnUnknownOne()
    {
        using var service = Service(_fx.Factory());
        var sale = Approved(await service.MakeMotoPaymentAsync(Moto(60m)), 60m);

        var output = await service.MakeRefundAsync(new FWRefundInput { TransactionID = NewRef(), Amount = 25m, GatewayTransactionID = sale.GatewayTransactionID });
        // An unknown gateway ID is declined rather than failed, and the reply names orderRequestID
        // as the only invalid field.
        var unknown = await service.MakeRefundAsync(new FWRefundInput { TransactionID = NewRef(), Amount = 25m, GatewayTransactionID = "no-such-id" });

        Assert.NotNull(Approved(output, 25m).Result.CreditReply);
        Assert.Contains($"<orderRequestID>{sale.GatewayTransactionID}</orderRequestID>", output.HttpResult.RawRequest);
        Assert.False(unknown.Result.IsApproved);
        Assert.Equal(FPTransactionStatus.Declined, unknown.Result.Status);
        Assert.Equal(new[] { "orderRequestID" }, unknown.Result.Result.InvalidFields);
    }

    [Fact]
    public async Task VoidCancelsAnEarlierTransaction()
    {
        using var service = Service(_fx.Factory());
        var sale = Approved(await service.MakeMotoPaymentAsync(Moto(45m)), 45m);

        var output = await service.MakeVoidAsync(new FWVoidInput { TransactionID = NewRef(), GatewayTransactionID = sale.GatewayTransactionID, FolioNo = "F-7" });

        // The void reply's PrevRequestID echoes the voided sale's gateway ID, and the folio number
        // goes out inside a hotelData block.
        Assert.Equal(sale.GatewayTransactionID, Approved(output, 0m).Result.VoidReply.PrevRequestID);
        Assert.Contains("<voidService run=\"true\"", output.HttpResult.RawRequest);
        Assert.Contains("<hotelData><folioNumber>F-7</folioNumber></hotelData>", output.HttpResult.RawRequest);
    }

    [Fact]
    public async Task DayEndIsAccepted()
    {
        using var service = Service(_fx.Factory());

        var output = await service.DoDayEndAsync(new FWEODInput());

        Assert.NotNull(Approved(output, 0m).Result.FWEodReply);
        Assert.Contains("<eodService run=\"true\"", output.HttpResult.RawRequest);
    }

    [Fact]
    public async Task TimeoutReversalReversesTheTransactionsOfTheReference()
    {
        using var service = Service(_fx.Factory());
        var input = Moto(33m);
        Approved(await service.MakeMotoPaymentAsync(input), 33m);

        // A timeout reversal is keyed by the original payment's merchant reference, not by its
        // gateway ID; an unused reference is rejected.
        var output = await service.DoTimeoutReversalAsync(new FWRequest { MerchantReferenceCode = input.TransactionID });
        var unknown = await service.DoTimeoutReversalAsync(new FWRequest { MerchantReferenceCode = NewRef() });

        Approved(output, 0m);
        Assert.Contains("<torService run=\"true\"", output.HttpResult.RawRequest);
        Assert.Equal("REJECT", unknown.Result.TransactionStatus);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task TimeoutSendsAReversalOnlyWithAutoTimeoutCancel(bool autoTimeoutCancel)
    {
        // FirstAnswersLate delays the first reply, and a Timeout of 1 makes the payment call give
        // up with RequestTimeout.
        var factory = _fx.Factory(TestFactory.FirstAnswersLate);
        using var service = Service(factory);
        var input = Moto(12m);
        input.Timeout = 1;
        input.AutoTimeoutCancel = autoTimeoutCancel;

        var output = await service.MakeMotoPaymentAsync(input);

        Assert.False(output.IsSuccess);
        Assert.Equal(HttpStatusCode.RequestTimeout, output.HttpResult.StatusCode);
        // With AutoTimeoutCancel the service sends a second request, a torService reversal, and
        // exposes its approved result as Cancel; without it only the payment goes out and Cancel
        // stays null.
        if (autoTimeoutCancel)
        {
            Assert.Equal(2, factory.Sent.Count);
            Assert.Contains("<torService run=\"true\"", factory.Sent[1].Body);
            Assert.True(output.Cancel.Result.IsApproved);
        }
        else
        {
            Assert.Single(factory.Sent);
            Assert.Null(output.Cancel);
        }
    }

    [Theory]
    [InlineData("3029")]
    [InlineData("3033")]
    [InlineData("3034")]
    [InlineData("3137")]
    public async Task ReversalCodesInTheReplySendAReversal(string code)
    {
        // Only the first reply, index 0, has its reason code 100 replaced with the code under
        // test. Later requests are forwarded untouched, so the reversal itself is approved.
        var factory = _fx.Factory((i, forward) => i == 0 ? TestFactory.Rewrite(forward, "<reasonCode>100</reasonCode>", $"<reasonCode>{code}</reasonCode>") : forward());
        using var service = Service(factory);

        var output = await service.MakeMotoPaymentAsync(Moto(14m));

        // The payment result keeps the rewritten code, and the service follows it with a
        // torService reversal as the second sent request.
        Assert.Equal(code, output.Result.ReasonCode);
        Assert.Contains("<torService run=\"true\"", factory.Sent[1].Body);
        Assert.True(output.Cancel.Result.IsApproved);
    }

    [Theory]
    [InlineData("ACCEPT", true, FPTransactionStatus.Approved)]
    [InlineData("reject", false, FPTransactionStatus.Declined)]
    [InlineData("ERROR", false, FPTransactionStatus.Error)]
    public async Task DecisionMapsToApprovalAndStatus(string decision, bool approved, FPTransactionStatus status)
    {
        // Every request gets the same canned SOAP reply. The lowercase reject row shows the
        // decision is matched regardless of case, and ERROR maps to its own Error status.
        // IsSuccess is true in every row because the HTTP exchange itself succeeded.
        using var service = Service(_fx.Factory((i, forward) => TestFactory.Soap($"<decision>{decision}</decision><reasonCode>100</reasonCode><requestID>R1</requestID>")));

        var output = await service.MakeVoidAsync(new FWVoidInput { TransactionID = NewRef(), GatewayTransactionID = "R0" });

        Assert.True(output.IsSuccess);
        Assert.Equal(approved, output.Result.IsApproved);
        Assert.Equal(status, output.Result.Status);
        Assert.Equal("R1", output.Result.GatewayTransactionID);
    }

    [Fact]
    public async Task HotelDataIsSentWithItsDatesInsteadOfItems()
    {
        using var service = Service(_fx.Factory());
        var input = Moto(160m);
        input.HotelData = Stay();

        var output = await service.MakeMotoPaymentAsync(input);

        Approved(output, 160m);
        // The hotel block opens with expectedDuration and noShow N, then the stay's times in UTC
        // form, then the room rate written without decimals.
        Assert.Contains("<hotelData><expectedDuration>1</expectedDuration><noShow>N</noShow><checkinDate>2027-03-05T14:00:00Z</checkinDate>"
            + "<checkoutDate>2027-03-07T11:00:00Z</checkoutDate><roomRate>80</roomRate>", output.HttpResult.RawRequest);
        Assert.DoesNotContain("<Items>", output.HttpResult.RawRequest);
    }

    [Fact]
    public async Task TimeoutReversalCopiesTheHotelBlockUnchanged()
    {
        using var service = Service(_fx.Factory());
        var dated = new FWRequest
        {
            MerchantReferenceCode = NewRef(),
            HotelData = new FWHotelData { CheckinDate = new DateTime(2027, 3, 5, 14, 0, 0), CheckoutDate = new DateTime(2027, 3, 7, 11, 0, 0), FolioNumber = "F-1" },
        };
        // Setting RoomRateUnit to null drops that element, while the dated request keeps its
        // default, which the assertion below shows is written as daily.
        var undated = new FWRequest { MerchantReferenceCode = NewRef(), HotelData = new FWHotelData { RoomRateUnit = null, FolioNumber = "F-2" } };

        var first = await service.DoTimeoutReversalAsync(dated);
        var second = await service.DoTimeoutReversalAsync(undated);

        Assert.Null(first.ErrorMessage);
        Assert.Contains("<hotelData><checkinDate>2027-03-05T14:00:00Z</checkinDate><checkoutDate>2027-03-07T11:00:00Z</checkoutDate>"
            + "<roomRateUnit>daily</roomRateUnit><folioNumber>F-1</folioNumber></hotelData>", first.HttpResult.RawRequest);
        Assert.Null(second.ErrorMessage);
        Assert.Contains("<hotelData><folioNumber>F-2</folioNumber></hotelData>", second.HttpResult.RawRequest);
        // The torService block is not written onto the caller's request object, so the same
        // instance can be inspected or reused afterwards.
        Assert.Null(dated.TORService);
    }
}
