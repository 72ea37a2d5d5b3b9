/*
 * Tests POSService end to end against the StandIn that StandInFixture starts once for the
 * collection. Each test builds its own service over a fresh TestFactory, so `factory.Sent` and
 * `HttpResult.RawRequest` hold only that test's traffic. Many tests first run an approved keyed
 * sale, then feed its token and gateway transaction ID into the call under test: capture, refund,
 * void, top-up or token sale. Assertions cover the parsed result and XML fragments of the raw
 * request. Some tests swap in an intercept that answers calls itself or delays them.
 */
using System.ComponentModel.DataAnnotations;
using System.Net;
using GALDELOR.FreedomPay.Domain;
using GALDELOR.FreedomPay.Domain.HPC;
using GALDELOR.FreedomPay.Domain.POS;
using GALDELOR.FreedomPay.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace GALDELOR.FreedomPay.Tests;

/// <summary>
/// Joins the collection defined by StandInCollection, so every test here shares one StandInFixture,
/// and xUnit runs the tests of one collection one after another.
/// </summary>
[Collection("stand-in")]
public class POSServiceTests
{
    private const string KeyedCard = "5454545454545454";
    /// <summary>
    /// The sale sends this expiry as "0228", and results report it as the last day of its month,
    /// 2028-02-29.
    /// </summary>
    private static readonly DateTime KeyedExpiry = new(2028, 2, 1);

    private readonly StandInFixture _fx;

    public POSServiceTests(StandInFixture fx)
    {
        _fx = fx;
    }

    /// <summary>
    /// Passes the fixture's config and device address. Because the factory is supplied per call,
    /// each test can swap in its own intercept.
    /// </summary>
    private POSService Service(TestFactory factory) => new(NullLogger.Instance, _fx.Config(), 1, _fx.DeviceAddress, factory);

    /// <summary>
    /// "POS" plus the first 12 hex digits of a hyphen-free GUID, so 15 characters, and a new
    /// reference for every transaction.
    /// </summary>
    private static string NewRef() => "POS" + Guid.NewGuid().ToString("N")[..12];

    /// <summary>
    /// CreateToken is set so the approved result carries a token that later calls can reuse.
    /// </summary>
    private static POSSaleInput KeyedSale(decimal amount) => new()
    {
        TransactionID = NewRef(), Amount = amount, TransactionType = POSTransactionTypes.CardNotPresent,
        CardNo = KeyedCard, ExipryDate = KeyedExpiry, CvvNo = "321", CreateToken = true,
    };

    /// <summary>
    /// Shared approval check that returns the Result for chaining. The first message joins the
    /// service error and the HTTP error, so a failed sale shows why. The approved amount must equal
    /// the amount requested.
    /// </summary>
    private static POSTransactionResult Approved(POSTransactionOutput output, decimal amount)
    {
        Assert.True(output.IsSuccess, output.ErrorMessage + output.HttpResult?.ErrorMessage);
        Assert.Equal("A", output.Result.TransactionStatus);
        Assert.True(output.Result.IsApproved);
        Assert.Equal(FPTransactionStatus.Approved, output.Result.Status);
        Assert.Equal(amount, output.Result.ApprovedAmount);
        Assert.False(string.IsNullOrEmpty(output.Result.GatewayTransactionID));
        return output.Result;
    }

    /// <summary>
    /// A first keyed sale supplies the token. The second sale passes the token and the card data
    /// whatever the type, so only the type-specific fragment tells the cases apart.
    /// </summary>
    [Theory]
    [InlineData(POSTransactionTypes.CardPresent, "<LaneId>1</LaneId>")]
    [InlineData(POSTransactionTypes.Keyed, "<EntryMode>keyed</EntryMode>")]
    [InlineData(POSTransactionTypes.ForcedKey, "<ForcedEntryMode>keyed</ForcedEntryMode>")]
    [InlineData(POSTransactionTypes.Moto, "<CommerceIndicator>moto</CommerceIndicator>")]
    [InlineData(POSTransactionTypes.CardNotPresent, "<CardNumber>5454545454545454</CardNumber><ExpiryDate>0228</ExpiryDate><CvNumber>321</CvNumber>")]
    [InlineData(POSTransactionTypes.Token, "<CardType>token</CardType>")]
    public async Task SaleIsApprovedForEachWayOfTakingTheCard(POSTransactionTypes transactionType, string sent)
    {
        using var service = Service(_fx.Factory());
        var token = Approved(await service.SaleAsync(KeyedSale(10m)), 10m).Token;

        var output = await service.SaleAsync(new POSSaleInput
        {
            TransactionID = NewRef(), Amount = 64.20m, TransactionType = transactionType, Token = token,
            CardNo = KeyedCard, ExipryDate = KeyedExpiry, CvvNo = "321",
        });

        var result = Approved(output, 64.20m);
        Assert.Contains(sent, output.HttpResult.RawRequest);
        Assert.Contains("AMOUNT 64.20", result.ReceiptText);
        // Only card-not-present and token sales report the keyed card; the other types get their
        // card from the device side of the StandIn.
        if (transactionType is POSTransactionTypes.CardNotPresent or POSTransactionTypes.Token)
        {
            Assert.Equal("545454******5454", result.Card.MaskedCardNo);
            Assert.Equal(new DateTime(2028, 2, 29), result.Card.ExpiryDate);
        }
        else
        {
            Assert.Equal("411111******1111", result.Card.MaskedCardNo);
            // The expected expiry is worked out from the current UTC year, for example 2025 gives
            // 2028-12-31, so it moves each year.
            Assert.Equal(new DateTime(DateTime.UtcNow.Year + 3, 12, 31), result.Card.ExpiryDate);
        }
    }

    [Fact]
    public async Task SaleReachesADeviceAtAnIPv6Address()
    {
        // Every call is answered here with a minimal approved reply, so nothing has to listen at
        // [::1]:1011.
        var factory = _fx.Factory((i, forward) => TestFactory.Reply(HttpStatusCode.OK, "<POSResponse><Decision>A</Decision></POSResponse>"));
        using var service = new POSService(NullLogger.Instance, _fx.Config(), 1, "[::1]:1011", factory);

        var output = await service.SaleAsync(KeyedSale(8m));

        Assert.True(output.Result.IsApproved, output.ErrorMessage);
        // The URL keeps the brackets around the IPv6 host and ends with a slash.
        Assert.Equal("http://[::1]:1011/", factory.Sent.Single().Url);
    }

    [Fact]
    public void LineItemWithATaxStatusPassesValidation()
    {
        var item = new POSItem { TaxStatus = TaxStatusList.Included, ProductCode = "101", UnitOfMeasure = "EA" };

        // Passing true validates every property, not only the required ones.
        Assert.True(Validator.TryValidateObject(item, new ValidationContext(item), new List<ValidationResult>(), true));
    }

    [Fact]
    public async Task InitialRecurringSaleAsksForAToken()
    {
        using var service = Service(_fx.Factory());

        // No card data and no transaction type are given; the initial recurring sale type alone
        // makes the request ask for a token.
        var output = await service.SaleAsync(new POSSaleInput { TransactionID = NewRef(), Amount = 19.99m, SaleType = POSSaleTypes.InitialRecurring });

        Assert.False(string.IsNullOrEmpty(Approved(output, 19.99m).Token));
        Assert.Contains("<TokenType>6</TokenType>", output.HttpResult.RawRequest);
        Assert.Contains("<Recurring>true</Recurring>", output.HttpResult.RawRequest);
    }

    /// <summary>
    /// Each row gives a sale type, the fragments its request must contain and those it must not.
    /// For example, Normal sends TokenType 6 and a RequestId but drops CardType, Recurring and
    /// CommerceIndicator. Installment turns Total 3 and No 2 into InstallmentCount 3 and
    /// InstallmentNumber 2.
    /// </summary>
    public static TheoryData<TokenSaleTypes, string[], string[]> TokenSales => new()
    {
        { TokenSaleTypes.Normal, new[] { "<TokenType>6</TokenType>", "<RequestId>" }, new[] { "<CardType>", "<Recurring>", "<CommerceIndicator>" } },
        { TokenSaleTypes.Installment, new[] { "<Recurring>true</Recurring>", "<CommerceIndicator>recurring</CommerceIndicator>", "<InstallmentCount>3</InstallmentCount>", "<InstallmentNumber>2</InstallmentNumber>", "<CardType>token</CardType>" }, Array.Empty<string>() },
        { TokenSaleTypes.InitialRecurring, new[] { "<Recurring>true</Recurring>" }, new[] { "<CardType>", "<CommerceIndicator>" } },
        { TokenSaleTypes.Recurring, new[] { "<Recurring>true</Recurring>", "<CardType>token</CardType>", "<ExpiryDate>0228</ExpiryDate>" }, new[] { "<CommerceIndicator>" } },
        { TokenSaleTypes.Unscheduled, new[] { "<CommerceIndicator>unscheduled</CommerceIndicator>", "<CardType>token</CardType>" }, new[] { "<Recurring>" } },
        { TokenSaleTypes.DelayedCharge, new[] { "<CommerceIndicator>DelayedCharges</CommerceIndicator>" }, new[] { "<CardType>", "<Recurring>" } },
        { TokenSaleTypes.NoShow, new[] { "<CommerceIndicator>NoShow</CommerceIndicator>" }, new[] { "<CardType>", "<Recurring>" } },
        { TokenSaleTypes.Capture, new[] { "<RequestId>" }, new[] { "<CardType>", "<Recurring>", "<CommerceIndicator>" } },
    };

    [Theory]
    [MemberData(nameof(TokenSales))]
    public async Task TokenSaleWritesEachSaleTypeAndIsApproved(TokenSaleTypes saleType, string[] sent, string[] notSent)
    {
        using var service = Service(_fx.Factory());
        var first = Approved(await service.SaleAsync(KeyedSale(100m)), 100m);

        // Every row gets the same input, including installment info and the gateway ID, so the
        // notSent lists show which fields the service leaves out for that sale type.
        var output = await service.TokenSaleAsync(new TokenSaleInput
        {
            TransactionID = NewRef(), Amount = 40m, SaleType = saleType, Token = first.Token, ExipryDate = KeyedExpiry,
            GatewayTransactionID = first.GatewayTransactionID, Installment = new InstallmentInfo { Total = 3, No = 2 },
        });

        Assert.Equal("545454******5454", Approved(output, 40m).Card.MaskedCardNo);
        Assert.All(sent, s => Assert.Contains(s, output.HttpResult.RawRequest));
        Assert.All(notSent, s => Assert.DoesNotContain(s, output.HttpResult.RawRequest));
    }

    [Fact]
    public async Task AuthorizationPreauthorizationAndTopupAreApproved()
    {
        using var service = Service(_fx.Factory());

        // The authorization carries no card data; its approval is checked only after the other two
        // calls.
        var auth = await service.AuthorizationAsync(new POSAuthInput { TransactionID = NewRef(), Amount = 50m });
        var preauth = Approved(await service.PreauthorizationAsync(new POSPreauthInput
        {
            TransactionID = NewRef(), Amount = 60m, TransactionType = POSTransactionTypes.CardNotPresent, CardNo = KeyedCard, ExipryDate = KeyedExpiry,
        }), 60m);
        // The top-up refers back to the preauthorization through its gateway ID, which is sent as
        // RequestId. It reports the keyed card without being given one.
        var topup = await service.PreauthorizationTopupAsync(new POSPreauthTopupInput
        {
            TransactionID = NewRef(), Amount = 15m, GatewayTransactionID = preauth.GatewayTransactionID,
        });

        Approved(auth, 50m);
        Assert.Contains("<RequestType>Auth</RequestType>", auth.HttpResult.RawRequest);
        Assert.Equal("545454******5454", Approved(topup, 15m).Card.MaskedCardNo);
        Assert.Contains($"<RequestId>{preauth.GatewayTransactionID}</RequestId>", topup.HttpResult.RawRequest);
    }

    [Fact]
    public async Task CaptureAndPreauthorizationSaleSettleAnAuthorization()
    {
        using var service = Service(_fx.Factory());
        var auth = Approved(await service.AuthorizationAsync(new POSAuthInput { TransactionID = NewRef(), Amount = 70m }), 70m);

        var capture = await service.CaptureAsync(new POSCaptureInput { TransactionID = NewRef(), Amount = 70m, GatewayTransactionID = auth.GatewayTransactionID });
        // Settles the same authorization for 65 of the 70 authorized, and the approved amount is
        // the 65 asked for.
        var sale = await service.PreauthorizationSaleAsync(new POSPreauthSaleInput { TransactionID = NewRef(), Amount = 65m, GatewayTransactionID = auth.GatewayTransactionID });
        // An unknown gateway ID is not an exception. It comes back unapproved, with an error code
        // and a message that names the ID.
        var unknown = await service.CaptureAsync(new POSCaptureInput { TransactionID = NewRef(), Amount = 70m, GatewayTransactionID = "no-such-id" });

        Approved(capture, 70m);
        Assert.Contains("<RequestType>Capture</RequestType>", capture.HttpResult.RawRequest);
        Approved(sale, 65m);
        Assert.Contains($"<RequestId>{auth.GatewayTransactionID}</RequestId>", sale.HttpResult.RawRequest);
        Assert.False(unknown.Result.IsApproved);
        Assert.False(string.IsNullOrEmpty(unknown.Result.ErrorCode));
        Assert.Contains("no-such-id", unknown.Result.Message);
    }

    [Fact]
    public async Task RefundAndTokenRefundCreditTheCard()
    {
        using var service = Service(_fx.Factory());
        var sale = Approved(await service.SaleAsync(KeyedSale(90m)), 90m);

        // Partial refund, 20 of the 90 sold, found by gateway transaction ID rather than by card.
        var refund = await service.RefundAsync(new POSRefundInput
        {
            TransactionID = NewRef(), Amount = 20m, TransactionType = POSTransactionTypes.GatewayTransactionID, GatewayTransactionID = sale.GatewayTransactionID,
        });
        var tokenRefund = await service.TokenRefundAsync(new POSTokenRefundInput
        {
            TransactionID = NewRef(), Amount = 10m, Token = sale.Token, GatewayTransactionID = sale.GatewayTransactionID,
        });

        Assert.Equal("545454******5454", Approved(refund, 20m).Card.MaskedCardNo);
        Assert.Contains("<RequestType>Refund</RequestType>", refund.HttpResult.RawRequest);
        // The token refund hands back the token it was given.
        Assert.Equal(sale.Token, Approved(tokenRefund, 10m).Token);
    }

    [Fact]
    public async Task VoidCancelsASale()
    {
        using var service = Service(_fx.Factory());
        var sale = Approved(await service.SaleAsync(KeyedSale(30m)), 30m);

        var output = await service.VoidTransactionAsync(new POSVoidInput { TransactionID = NewRef(), Amount = 30m, GatewayTransactionID = sale.GatewayTransactionID });
        // Unlike a capture, a void of an unknown ID is expected to map to Declined.
        var unknown = await service.VoidTransactionAsync(new POSVoidInput { TransactionID = NewRef(), Amount = 30m, GatewayTransactionID = "no-such-id" });

        Approved(output, 30m);
        Assert.Contains("<RequestType>Void</RequestType>", output.HttpResult.RawRequest);
        Assert.Equal(FPTransactionStatus.Declined, unknown.Result.Status);
    }

    [Fact]
    public async Task EndOfDaySettles()
    {
        using var service = Service(_fx.Factory());
        // A sale is made first so that the settlement has a transaction to cover.
        Approved(await service.SaleAsync(KeyedSale(11m)), 11m);

        var output = await service.EndOfDayAsync(new POSEndOfDayInput { TransactionID = NewRef() });

        Assert.True(output.Result.IsApproved);
        Assert.StartsWith("Settled ", output.Result.Message);
        Assert.Contains("<RequestType>EodSettlement</RequestType>", output.HttpResult.RawRequest);
    }

    [Fact]
    public async Task OfflineSalesAreStoredAndReplayedWhenOnline()
    {
        using var service = Service(_fx.Factory());

        // The order matters. While offline, the sale is stored and its status reads "stored".
        // Going back online replays it, and its status then reads "replayed".
        var offline = await service.ChangeOfflineStatusAsync(new POSChangeOfflineStatusInput { Offline = true });
        var sale = Approved(await service.SaleAsync(KeyedSale(22m)), 22m);
        var stored = await service.GetOfflineTransactionStatusAsync(new POSOfflineStatusInput { GatewayTransactionID = sale.GatewayTransactionID });
        var online = await service.ChangeOfflineStatusAsync(new POSChangeOfflineStatusInput { Offline = false });
        var replayed = await service.GetOfflineTransactionStatusAsync(new POSOfflineStatusInput { GatewayTransactionID = sale.GatewayTransactionID });

        Assert.Contains("<RequestType>GoOffline</RequestType>", offline.HttpResult.RawRequest);
        Assert.True(offline.Result.IsApproved);
        Assert.Equal("stored", stored.Result.Message);
        Assert.Contains("<RequestType>GoOnline</RequestType>", online.HttpResult.RawRequest);
        Assert.Equal("replayed", replayed.Result.Message);
    }

    [Fact]
    public async Task CancelSendsTheRequestAsACancel()
    {
        using var service = Service(_fx.Factory());
        var input = KeyedSale(15m);
        Approved(await service.SaleAsync(input), 15m);

        // Builds a Sale request with the reference of the approved sale and hands it to the cancel
        // call.
        var request = new POSRequest { RequestType = POSRequestTypes.Sale, MerchantReferenceCode = input.TransactionID, ChargeAmount = 15m };
        var output = await service.CancelPOSRequestAsync(request);

        Assert.True(output.Result.IsApproved);
        Assert.Contains("<RequestType>Cancel</RequestType>", output.HttpResult.RawRequest);
        Assert.Contains($"<MerchantReferenceCode>{input.TransactionID}</MerchantReferenceCode>", output.HttpResult.RawRequest);
        // The cancel is sent as a Cancel, yet the caller's request object still says Sale
        // afterwards.
        Assert.Equal(POSRequestTypes.Sale, request.RequestType);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task TimeoutSendsACancelOnlyWithAutoTimeoutCancel(bool autoTimeoutCancel)
    {
        // The StandIn gets the first request at once, but its reply reaches the service only after
        // 2.5 s, past the one-second timeout set below.
        var factory = _fx.Factory(TestFactory.FirstAnswersLate);
        using var service = Service(factory);
        var input = KeyedSale(13m);
        input.Timeout = 1;
        input.AutoTimeoutCancel = autoTimeoutCancel;

        var output = await service.SaleAsync(input);

        // With AutoTimeoutCancel, a second request (index 1) goes out as a Cancel and is forwarded
        // to the StandIn. Without it, only the timed-out sale is sent and Cancel stays null.
        Assert.Equal(HttpStatusCode.RequestTimeout, output.HttpResult.StatusCode);
        if (autoTimeoutCancel)
        {
            Assert.Contains("<RequestType>Cancel</RequestType>", factory.Sent[1].Body);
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
    public async Task DeviceErrorCodesSendACancel(string code)
    {
        // Only the first call gets the error reply; later calls are forwarded, so the Cancel that
        // follows reaches the StandIn.
        var factory = _fx.Factory((i, forward) => i == 0
            ? TestFactory.Reply(HttpStatusCode.OK, $"<POSResponse><Decision>E</Decision><ErrorCode>{code}</ErrorCode></POSResponse>")
            : forward());
        using var service = Service(factory);

        var output = await service.SaleAsync(KeyedSale(16m));

        Assert.Equal(code, output.Result.ErrorCode);
        // The reply has no Message element, and the message comes out equal to the error code.
        Assert.Equal(code, output.Result.Message);
        Assert.Contains("<RequestType>Cancel</RequestType>", factory.Sent[1].Body);
        Assert.True(output.Cancel.Result.IsApproved);
    }

    [Theory]
    [InlineData("a", true, FPTransactionStatus.Approved)]
    [InlineData("R", false, FPTransactionStatus.Declined)]
    [InlineData("F", false, FPTransactionStatus.Error)]
    public async Task DecisionMapsToApprovalAndStatus(string decision, bool approved, FPTransactionStatus status)
    {
        // A fixed reply to every call. Lowercase "a" still maps to approved, "R" to declined and
        // "F" to error, and RequestId and Message fill GatewayTransactionID and Message.
        using var service = Service(_fx.Factory((i, forward) => TestFactory.Reply(HttpStatusCode.OK,
            $"<POSResponse><RequestId>D1</RequestId><Decision>{decision}</Decision><Message>done</Message></POSResponse>")));

        var output = await service.EndOfDayAsync(new POSEndOfDayInput());

        // IsSuccess stays true for declined and error decisions, because it is kept apart from
        // approval.
        Assert.True(output.IsSuccess);
        Assert.Equal(approved, output.Result.IsApproved);
        Assert.Equal(status, output.Result.Status);
        Assert.Equal("D1", output.Result.GatewayTransactionID);
        Assert.Equal("done", output.Result.Message);
    }

    [Fact]
    public async Task HotelDataIsSentInsteadOfTaxInvoiceAndItems()
    {
        using var service = Service(_fx.Factory());
        var input = KeyedSale(180m);
        input.TaxAmount = 18m;
        input.InvoiceNo = "INV-1";
        // Check-in has a time of day, but only the date is written.
        input.HotelData = new HotelDataInfo { CheckinOn = new DateTime(2027, 3, 5, 14, 0, 0), CheckoutOn = new DateTime(2027, 3, 7), RoomRate = 90m, RoomTax = 9m, FolioNo = "F-9" };

        var output = await service.SaleAsync(input);

        Approved(output, 180m);
        Assert.Contains("<IndustryType>hotel</IndustryType><Hotel_FolioNumber>F-9</Hotel_FolioNumber><Hotel_CheckInDate>2027-03-05</Hotel_CheckInDate>"
            + "<Hotel_CheckOutDate>2027-03-07</Hotel_CheckOutDate>", output.HttpResult.RawRequest);
        // Once HotelData is set, tax amount, invoice number and items are all left out of the
        // request.
        Assert.DoesNotContain("<TaxAmount>", output.HttpResult.RawRequest);
        Assert.DoesNotContain("<InvoiceNumber>", output.HttpResult.RawRequest);
        Assert.DoesNotContain("<Items>", output.HttpResult.RawRequest);
    }

    [Fact]
    public async Task CardNotPresentSaleWithoutExpiryIsNotSent()
    {
        var factory = _fx.Factory();
        using var service = Service(factory);
        var input = KeyedSale(5m);
        input.ExipryDate = null;

        var output = await service.SaleAsync(input);

        Assert.False(output.IsSuccess);
        Assert.False(string.IsNullOrEmpty(output.ErrorMessage));
        // A card-not-present sale with no expiry fails before any HTTP request is made.
        Assert.Empty(factory.Sent);
    }
}
