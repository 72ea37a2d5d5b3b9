/*
 * Builds and sends requests to a hosted payment control service. InitAsync posts a setup request
 * and returns the HTML frame, plus the session key and workflow id taken from the response
 * headers. SubmitAsync later posts the payment key captured by that frame, using the session key
 * as authentication. Both methods assemble their JSON bodies as dictionaries whose fields depend
 * on the payment type, the request type, the 3-D Secure flags and the configured API version.
 * Store, terminal, key, endpoint domain and version all come from the shared ConfigInfo, which the
 * constructor may overwrite from its HPC section. A submit can be followed by an acknowledge call
 * after an approval or a reversal call after a request timeout, both keyed by PosSyncId and
 * attempt number. Exceptions inside the public methods are caught, logged and returned as
 * ErrorMessage text rather than thrown.
 */
using Microsoft.Extensions.Logging;
using GALDELOR.FreedomPay.Domain;
using GALDELOR.FreedomPay.Domain.HPC;
using GALDELOR.FreedomPay.Interfaces;

namespace GALDELOR.FreedomPay.Services
{
    /// <summary>
    /// HPC Service is implement class to interact with HPC APIs.
    /// </summary>
    public class HPCService : GALDELORService, IHPCService
    {
        /// <summary>
        /// Hands the logger and the optional HTTP client factory to the base class. The config is
        /// kept as the source of the store, terminal, key and endpoint values for every request
        /// made below.
        /// </summary>
        public HPCService(ILogger logger, ConfigInfo config, IHttpClientFactory httpClientFactory = null) : base(logger, httpClientFactory)
        {
            _config = config;
            // When the HPC section names a store, its store and terminal replace the top-level
            // ones on the passed ConfigInfo object itself. The caller's config instance therefore
            // changes too, and every later request, including PosSyncId generation, uses the HPC
            // values. A blank HPC StoreId leaves both top-level values untouched, even if an HPC
            // TerminalId is set.
            if (!string.IsNullOrWhiteSpace(_config.HPC?.StoreId))
            {
                _config.StoreId = _config.HPC.StoreId;
                _config.TerminalId = _config.HPC.TerminalId;
            }
        }

        /// <summary>
        /// Decision Type: APPROVE
        /// </summary>
        private const string DECISION_APPROVE = "ACCEPT";

        /// <summary>
        /// Decision Type: REJECT
        /// </summary>
        private const string DECISION_REJECT = "REJECT";

        /// <summary>
        /// Decision Type: FAILURE
        /// </summary>
        private const string DECISION_FAILURE = "FAILURE";

        /// <summary>
        /// Decision Type: ERROR
        /// </summary>
        private const string DECISION_ERROR = "ERROR";

        /// <summary>
        /// PAY PAL Intent key
        /// </summary>
        private const string PAYPAL_INTENT = "Capture";

        /// <summary>
        /// Work flow type.
        /// 
        /// Optional values:
        /// 
        /// default, standard, verify
        /// 
        /// Default value: default
        /// </summary>
        private const string WORK_FLOW_TYPE = "Standard";


        private const string AUTH_WORK_FLOW_TYPE = "VerifyAuth";

        /// <summary>
        /// Time default value, ins second.
        /// </summary>
        private const int TIME_OUT = 60;


        /// <summary>
        /// Assigned in the constructor, so the null initializer is replaced before any method can
        /// run.
        /// </summary>
        private ConfigInfo _config = null;

        #region HPC Methods
        /// <summary>
        /// This API sendss payment request basic on request type:
        /// Request Type: CardIsua
        ///     + CardIssuance: Returns an HTML frame with an IFrame to browse the saved tokens in the PayworksCloud.
        /// Request Type: CardPaymentTokenization
        ///     + CardPaymentTokenization: Returns an HTML frame with an IFrame to securely capture either a payment or issue a new token on the PayworksCloud.
        /// Request Type: CardValidation
        ///     + CardValidation: Returns an HTML frame with an IFrame to validate card information entered by the cardholder.
        /// Request Type: GiftCard
        ///     + GiftCard: Returns an HTML frame with an iFrame to securely capture either a payment or issue a new gift card on the PayworksCloud.
        /// Request Type: RewardCard
        ///     + RewardCard: Returns an HTML frame with an iFrame to securely capture either a payment or issue a new reward card on the PayworksCloud.

        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<HPCInitOutput> InitAsync(HPCInitInput input)
        {
            // IsSuccess is only assigned after the response headers are read. An exception or an
            // HTTP failure therefore leaves it at the output's default.
            var result = new HPCInitOutput();
            try
            {
                // A zero-amount tokenization is turned into an authorization on the caller's input
                // object itself. SubmitAsync repeats the same check on its own input.
                if (input.RequestType == HPCRequestTypes.Tokenization && input.Amount == 0)
                    input.IsAuthorization = true;
                // These fields are common to every payment type. Branch-specific keys are added
                // afterwards with Dictionary.Add, which throws on a repeated key, so a new branch
                // must not reuse any of these names. Such an exception would be caught below and
                // returned as ErrorMessage.
                var requestInput = new Dictionary<string, object> {
                    { "CardIconDisplayType", "Dynamic" },
                    { "Legal", new { SkipRender = false, CheckboxLabelType = this.GetLegalTextType(input.PaymentType) } },
                    { "Button", new { IsHidden = input.IsIntegrated } },
                    { "CultureCode", this._config.CultureCode },
                    { "EsKey", this._config.ESKey },
                    { "StoreId", this._config.StoreId },
                    { "TerminalId", this._config.TerminalId },
                    { "ValidationMessageType", "Feedback" },
                    { "WorkflowType", WORK_FLOW_TYPE },
                    { "PaymentType", Enum.GetName(typeof(HPCPaymentTypes), input.PaymentType) }
                };

                // Dynamic currency fields are sent only for non-tokenization requests. IsReadOnly
                // carries the same flag that gates the block, so it is true whenever the field is
                // present.
                if (input.RequestType != HPCRequestTypes.Tokenization && input.EnableDynamicCurrency)
                    requestInput.Add("Dcc", new { IsReadOnly = input.EnableDynamicCurrency });

                // The wallet and bank branches each send a top-level TotalPrice from GetAmount.
                // The card-style branch sends its total inside OrderDetails instead, and only for
                // Card and CardOnFile.
                if (input.PaymentType == HPCPaymentTypes.GooglePay)
                {
                    requestInput.Add("BillingAddress", new { AddressType = "Full", IsPhoneNumberRequired = true, IsVisible = true });
                    requestInput.Add("ButtonColor", "Black");
                    // Google Pay gets the numeric currency code, while PayPal and PayByBank below
                    // get the alphabetic one. input.Currency must be set in each of these
                    // branches, or the call throws.
                    requestInput.Add("CurrencyCode", input.Currency.NumericCode);
                    requestInput.Add("IsEmailRequired", true);
                    requestInput.Add("ButtonType", "Raw");
                    requestInput.Add("TotalPrice", this.GetAmount(input.RequestType, input.Amount, input.ThreeDSecureEnabled));
                }
                else if (input.PaymentType == HPCPaymentTypes.ApplePay)
                {
                    // Apple Pay finalizes the payment automatically and carries inline CSS that
                    // fixes the button size and removes its rounded corners.
                    requestInput.Add("AutoFinalizePayment", true);
                    requestInput.Add("TotalPrice", this.GetAmount(input.RequestType, input.Amount, input.ThreeDSecureEnabled));
                    requestInput.Add("ButtonType", "Plain");
                    requestInput.Add("ButtonColor", "black");
                    requestInput.Add("Styles", ".fp-apple-pay-button{height:50px; width: 200px; border-radius:0 !important;}");
                }
                else if (input.PaymentType == HPCPaymentTypes.PayPal)
                {
                    requestInput.Add("CurrencyCode", input.Currency.AlphabeticCode);
                    requestInput.Add("Intent", PAYPAL_INTENT);
                    requestInput.Add("InvoiceNumber", input.InvoiceNo);
                    requestInput.Add("TotalPrice", this.GetAmount(input.RequestType, input.Amount, input.ThreeDSecureEnabled));
                }
                else if (input.PaymentType == HPCPaymentTypes.PayByBank)
                {
                    // The single TransactionID fills both OrderId and TransactionId for PayByBank.
                    requestInput.Add("OrderId", input.TransactionID);
                    requestInput.Add("TransactionId", input.TransactionID);
                    requestInput.Add("CurrencyCode", input.Currency.AlphabeticCode);
                    requestInput.Add("InvoiceNumber", input.InvoiceNo);
                    requestInput.Add("TotalPrice", this.GetAmount(input.RequestType, input.Amount, input.ThreeDSecureEnabled));
                }
                else
                {
                    // Every other payment type gets card entry fields. The helper methods relax
                    // the expiry and security code rules for gift and private label cards.
                    requestInput.Add("Styles", "input{color:red;}");
                    // GetButtonType returns null for request types other than GooglePayPayment and
                    // Tokenization, but the key is added regardless.
                    requestInput.Add("ButtonType", this.GetButtonType(input.RequestType));
                    requestInput.Add("CardNumber", new { CardNumberFormatType = "Default", ValidationType = "Default", FeedbackMessageType = "EnterCardNumber" });
                    // Gift cards use IfPresent input formats for expiry and security code, so
                    // those fields may be left blank on the form.
                    requestInput.Add("ExpirationDate", new { InputFormatType = input.PaymentType == HPCPaymentTypes.GiftCard ? "IfPresent" : "Default", ValueFormatType = "Default", ValidationType = this.GetExpirationDateValidationType(input.PaymentType) });
                    requestInput.Add("PostalCode", new { ValidationType = "Default", FeedbackMessageType = "EnterPostalCode" });
                    requestInput.Add("SecurityCode", new { InputFormatType = (input.PaymentType == HPCPaymentTypes.GiftCard ? "IfPresent" : "Default"), ValueFormatType = "Default", IconType = "Cvc", ValidationType = this.GetSecurityCodeValidationType(input.PaymentType) });
                    if (input.PaymentType == HPCPaymentTypes.Card || input.PaymentType == HPCPaymentTypes.CardOnFile)
                    {
                        if (input.PaymentType == HPCPaymentTypes.CardOnFile)
                        {
                            // CardOnFile requires input.TokenInformation; a null there throws, and
                            // the outer catch turns that into ErrorMessage. The token's expiry is
                            // sent as separate month and year numbers taken from ExpiryOn.
                            requestInput.Add("TokenInformation", new
                            {
                                Token = input.TokenInformation.Token,
                                ExpirationMonth = input.TokenInformation.ExpiryOn.Month,
                                ExpirationYear = input.TokenInformation.ExpiryOn.Year
                            });
                        }
                        Dictionary<string, string> scaFields = new Dictionary<string, string>();
                        // Challenge and authentication indicator codes are only requested for
                        // tokenizing request types with 3-D Secure on. The authentication
                        // indicator also needs the boolean CardOnFile flag on the input, which is
                        // separate from the CardOnFile payment type.
                        if (input.RequestType == HPCRequestTypes.CardPaymentTokenization || input.RequestType == HPCRequestTypes.Tokenization)
                        {
                            if (input.ThreeDSecureEnabled)
                            {
                                scaFields.Add("ChallengeIndicator", "04");
                                if (input.CardOnFile)
                                    scaFields.Add("AuthenticationIndicator", "04");
                            }
                        }
                        // Cardholder name, email and phone are always added, even when null.
                        // Billing address fields are added only when an address object is given.
                        scaFields.Add("BillingFirstName", input.FirstName);
                        scaFields.Add("BillingLastName", input.LastName);
                        scaFields.Add("Email", input.Email);
                        scaFields.Add("MobilePhone", input.MobilePhone);
                        if (input.BillingAddress != null)
                        {
                            scaFields.Add("BillingAddress1", input.BillingAddress.Address1);
                            scaFields.Add("BillingCity", input.BillingAddress.City);
                            scaFields.Add("BillingCountryCode", input.BillingAddress.CountryCode);
                            scaFields.Add("BillingPostalCode", input.BillingAddress.PostalCode);
                        }
                        
                        // Consumer authentication is always sent for Card and CardOnFile, with
                        // IsEnabled mirroring ThreeDSecureEnabled. The SCA fields therefore travel
                        // even when 3-D Secure is off.
                        requestInput.Add("ConsumerAuthentication", new
                        {
                            IsEnabled = input.ThreeDSecureEnabled,
                            IsReadOnly = true,
                            Fields = scaFields
                        });
                        // Order details use Remarks as the OrderId and the numeric currency code.
                        // The total comes from GetAmount, so its type follows the 3-D Secure flag.
                        requestInput.Add("OrderDetails", new
                        {
                            TotalPrice = GetAmount(input.RequestType, input.Amount, input.ThreeDSecureEnabled),
                            TransactionId = input.TransactionID,
                            OrderId = input.Remarks,
                            CurrencyCode = input.Currency.NumericCode
                        });
                    }
                    // A fraud check is requested only in the card-style branch, and its postal
                    // code field is sent as an empty string.
                    if (input.FraudCheckEnabled)
                    {
                        requestInput.Add("FraudCheck", new
                        {
                            IsEnabled = input.FraudCheckEnabled,
                            Fields = new
                            {
                                BillingPostalCode = ""
                            }
                        });
                    }
                }
                // The init path varies by request type (see GetInitUrl). RetryCount is passed
                // through, but no Timeout is set here, unlike the submit call.
                result.HttpResult = await this.PostAsync(new HttpInput
                {
                    RetryCount = input.RetryCount,
                    Url = GetInitUrl(input.RequestType),
                    RequestData = requestInput.ToJsonText(),
                    ContentType = HttpInput.JSON_CONTENT_TYPE
                });
                // A failed HTTP result leaves the output unsuccessful with no ErrorMessage; the
                // status stays available on HttpResult.
                if (result.HttpResult.IsSuccess)
                {
                    try
                    {
                        // The raw response body is used as the HTML frame itself.
                        result.HtmlFrameControl = result.HttpResult.RawResponse;
                        if (result.HttpResult.Headers != null)
                        {
                            foreach (var hdr in result.HttpResult.Headers)
                            {
                                // Header names are compared case-insensitively, and if a header
                                // appears more than once the last value wins. session-key becomes
                                // the SessionKey later passed to SubmitAsync, acknowledge and
                                // reversal, and X-Workflow-Id becomes ContextID.
                                if (string.Compare(hdr.Key, "session-key", true) == 0)
                                    result.SessionKey = hdr.Value;
                                else if (string.Compare(hdr.Key, "X-Workflow-Id", true) == 0)
                                    result.ContextID = hdr.Value;
                            }
                        }
                        // Success needs all three pieces: a non-blank frame, session key and
                        // workflow id. A missing header fails the call even though the HTTP
                        // request succeeded.
                        result.IsSuccess = !string.IsNullOrWhiteSpace(result.HtmlFrameControl) && !string.IsNullOrWhiteSpace(result.SessionKey) && !string.IsNullOrWhiteSpace(result.ContextID);
                        // A new PosSyncId is generated only on success. Callers hand it back to
                        // SubmitAsync along with the attempt number.
                        if (result.IsSuccess)
                            result.PosSyncId = this.GetPosSyncId();
                    }
                    catch (Exception ex)
                    {
                        // Appends rather than assigns, so any text already on ErrorMessage is
                        // kept.
                        result.ErrorMessage += ex.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.ToString();
                // The input is written into the log message through its ToString, next to the
                // exception.
                this.Logger.LogError(ex, $"Input: {input}");
            }
            return result;
        }

        /// <summary>
        /// Process basic on request type
        /// 
        /// Request Type: Creditcardpayment
        ///     + CreditCardPayment: Either completes or continues processing a payment that was securely captured on the payment page.
        /// Request Type: CreditCardTokenization
        ///     + CreditCardTokenization: Either completes or continues processing an issuance that was securely captured on the payment page.
        /// Request Type: GiftCardPayment
        ///     + GiftCardPayment: Either completes or continues processing a gift card payment that was securely captured on the payment page.
        /// Request Type: RewardCardPayment
        ///     + RewardCardPayment: Either completes or continues processing a gift card payment that was securely captured on the payment page.
        /// Request Type: TokenPayment
        ///     + TokenPayment: Either completes or continues processing an issuance or payment involving a saved token.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<HPCCompleteOutput> SubmitAsync(HPCSubmitInput input)
        {
            var result = new HPCCompleteOutput();

            try
            {
                // Attributes captured by the payment page are parsed first. They feed 3-D Secure
                // validation, the DCC fields and the card details merged into the result. They are
                // also returned on Attibutes even if the call fails later.
                var paymentAttribute = GetPaymentAttribute(input.PaymentAttributes);
                result.Attibutes = paymentAttribute;
                // Validation runs only when both ThreeDSecureEnabled and Validate3ds are set. On
                // failure no payment is posted: the attributes are returned as JSON in
                // ErrorMessage with IsSuccess true, and Result is never filled. IsSuccess alone
                // therefore does not show that a payment was sent.
                if (input.ThreeDSecureEnabled && input.Validate3ds)
                {
                    // validate 3ds trust
                    if (!this.IsValid3ds(paymentAttribute.ThreeDSAuthenticateResponse, paymentAttribute.ThreeDSAuthenticateResponse1, paymentAttribute.ThreeDSAuthenticateResponse2))
                    {
                        result.ErrorMessage = paymentAttribute.ToJsonText();
                        result.IsSuccess = true;// always support when verify 3ds is fasle from merchant
                        return result;
                    }
                }
                // Blank selling system and middleware names and versions are filled in before
                // clientMetadata is built. This changes the caller's input object.
                this.SetEnvironmentValues(input);
                bool isZAVA = false;
                // Applies the same zero-amount tokenization rule as InitAsync. isZAVA also trims
                // the hotel data to the folio number and stops FillCommonInfo from marking auth
                // and capture as hotel industry data.
                if (input.RequestType == HPCRequestTypes.Tokenization && input.Amount == 0)
                {
                    input.IsAuthorization = true;
                    isZAVA = true;
                }
                // This is the outer envelope: the PaymentKey from the page, an optional token, the
                // PosSync fields, and the RequestMessage built below.
                var requestInput = new Dictionary<string, object> {
                    { "PaymentKey", input.PaymentKey }
                };
                var canTokenize = true;
                // A saved token in the input means the payment uses that token. canTokenize is
                // cleared, so no tokenCreateService is added to issue a new token.
                if (!string.IsNullOrWhiteSpace(input.TokenInformation?.Token))
                {
                    canTokenize = false;
                    requestInput.Add("TokenInformation", new
                    {
                        TransactionType = "6",
                        Token = input.TokenInformation.Token,
                        ExpirationMonth = input.TokenInformation.ExpiryOn.Month,
                        ExpirationYear = input.TokenInformation.ExpiryOn.Year
                    });
                }
                // Any configured version other than exactly "v1.2" sends the PosSync fields. The
                // same comparison gates the later acknowledge call, which reuses the id and
                // attempt number sent here.
                if (this._config.HPCVersion != "v1.2")
                {
                    requestInput.Add("PosSyncAttemptNum", input.AttemptNo);
                    requestInput.Add("PosSyncId", input.PosSyncId);
                }
                var rqstInput = new Dictionary<string, object>();
                // Merchant reference, card name, hotel data, items and invoice header are gathered
                // before the branches below. They therefore appear in the request message even
                // when no branch matches.
                if (!string.IsNullOrWhiteSpace(input.TransactionID))
                    rqstInput.Add("merchantReferenceCode", input.TransactionID);
                if (!string.IsNullOrWhiteSpace(input.NameOnCard)) // for gift + reward card payment
                {
                    rqstInput.Add("card", new
                    {
                        fullName = input.NameOnCard
                    });
                }
                if (input.HotelData != null)
                {
                    if (isZAVA)
                    {
                        rqstInput.Add("hotelData", new
                        {
                            folioNumber = input.HotelData.FolioNo
                        });
                    }
                    else
                    {
                        // Outside the zero-amount tokenization case, checkOutDate carries the
                        // whole number of days of the stay. For example, check-in on the 10th and
                        // check-out on the 13th gives 3. checkOutDateActual carries the checkout
                        // date as text from toISOString.
                        rqstInput.Add("hotelData", new
                        {
                            checkOutDate = input.HotelData.CheckoutOn.Subtract(input.HotelData.CheckinOn).Days,
                            checkInDate = input.HotelData.CheckinOn.toISOString(),
                            checkOutDateActual = input.HotelData.CheckoutOn.toISOString(),
                            roomRate = input.HotelData.RoomRate,
                            roomTax = input.HotelData.RoomTax,
                            folioNumber = input.HotelData.FolioNo
                        });
                    }
                }
                // Each item maps Amount to both unitPrice and totalAmount, and Description to both
                // name and description, with a fixed productCode of "S". Quantity is sent
                // separately and does not scale either amount.
                if (input.Items?.Count > 0)
                {
                    var itemList = new List<object>();
                    foreach (ItemInfo item in input.Items)
                    {
                        itemList.Add(new
                        {
                            id = item.ID,
                            name = item.Description,
                            quantity = item.Qty,
                            totalTaxAmount = item.TaxAmount,
                            unitPrice = item.Amount,
                            description = item.Description,
                            totalAmount = item.Amount,
                            productCode = "S"
                        });
                    }
                    rqstInput.Add("items", itemList);
                }
                if (!string.IsNullOrWhiteSpace(input.InvoiceNo))
                    rqstInput.Add("invoiceHeader", new
                    {
                        merchantInvoiceNumber = input.InvoiceNo
                    });
                // WORK_FLOW_TYPE is Standard, so IsVerifyAuth returns false and authTransType is
                // empty. authTransType is read only in the PayPal branch.
                var isVerifyAuth = IsVerifyAuth(input.IsAuthorization);
                var authTransType = isVerifyAuth && input.PaymentType != HPCPaymentTypes.PayPal ? "verify" : "";
                // Branch order matters. PayPal is checked by payment type before the request-type
                // branches, so a PayPal payment never reaches the tokenization branches. Other
                // payment request types get auth, and capture unless authorization-only, via
                // FillCommonInfo. A request type that matches no branch sends only the fields
                // gathered above.
                if (input.PaymentType != HPCPaymentTypes.PayPal && (input.RequestType == HPCRequestTypes.CardPayment || input.RequestType == HPCRequestTypes.GiftCardPayment || input.RequestType == HPCRequestTypes.RewardCardPayment || input.RequestType == HPCRequestTypes.TokenPayment || input.RequestType == HPCRequestTypes.GooglePayPayment || input.RequestType == HPCRequestTypes.ApplePayPayment || input.RequestType == HPCRequestTypes.PrivateLabelCardPayment || input.RequestType == HPCRequestTypes.PayByBankPayment))
                {
                    FillCommonInfo(input, paymentAttribute, rqstInput, canTokenize,isZAVA);
                    rqstInput.Add("clientMetadata", new
                    {
                        provider = input.SellingSystemName,
                        version = input.SellingSystemVersion,
                        middleware = input.SellingMiddlewareName,
                        middlewareVersion = input.SellingMiddlewareVersion
                    });
                    rqstInput.Add("esKey", this._config.ESKey);
                    this.FillPurchaseTotal(input, rqstInput);
                    rqstInput.Add("storeId", this._config.StoreId);
                    rqstInput.Add("terminalId", this._config.TerminalId);
                    // The fraud check service is sent only when the configured version is exactly
                    // "v1.5" and the input asks for it. Its purchaseTotals come from GetAmount,
                    // not from FillPurchaseTotal.
                    if (this._config.HPCVersion == "v1.5" && input.FraudCheckEnabled)
                    {
                        rqstInput.Add("fraudCheckService", new
                        {
                            run = "true",
                            AccountType = "",
                            billingAddressStatusCode = "A",
                            billingPhoneCountryCode = "A",
                            channelType = "internet",
                            purchaseTotals = this.GetAmount(input.RequestType, input.Amount, input.ThreeDSecureEnabled),
                            websiteType = "Website"
                        });
                    }
                }
                else if (input.PaymentType == HPCPaymentTypes.PayPal)
                {
                    // PayPal skips FillCommonInfo, so it gets no SCA exemptions, cofIndicator,
                    // DCC, token creation or hotel markers. Its auth service has only run and
                    // transType.
                    rqstInput.Add("ccAuthService", new
                    {
                        run = "true",
                        transType = authTransType
                    });
                    int paypalIntent;
                    // PAYPAL_INTENT is Capture, which matches "capture" case-insensitively, so
                    // PayPal requests always include ccCaptureService. The integer form would
                    // match only if the constant were 2.
                    if (string.Compare(PAYPAL_INTENT, "capture", true) == 0 || (int.TryParse(PAYPAL_INTENT, out paypalIntent) && paypalIntent == 2))
                        rqstInput.Add("ccCaptureService", new
                        {
                            run = "true"
                        });
                    rqstInput.Add("clientMetadata", new
                    {
                        provider = input.SellingSystemName,
                        version = input.SellingSystemVersion,
                        middleware = input.SellingMiddlewareName,
                        middlewareVersion = input.SellingMiddlewareVersion
                    });
                    rqstInput.Add("esKey", this._config.ESKey);
                    this.FillPurchaseTotal(input, rqstInput);
                    rqstInput.Add("storeId", this._config.StoreId);
                    rqstInput.Add("terminalId", this._config.TerminalId);
                }
                else if (input.RequestType == HPCRequestTypes.CardPaymentTokenization)
                {
                    FillCommonInfo(input, paymentAttribute, rqstInput, canTokenize,isZAVA);
                    rqstInput.Add("clientMetadata", new
                    {
                        provider = input.SellingSystemName,
                        version = input.SellingSystemVersion,
                        middleware = input.SellingMiddlewareName,
                        middlewareVersion = input.SellingMiddlewareVersion
                    });
                    this.FillPurchaseTotal(input, rqstInput);
                    rqstInput.Add("esKey", this._config.ESKey);
                    rqstInput.Add("storeId", this._config.StoreId);
                    rqstInput.Add("terminalId", this._config.TerminalId);
                    // FillCommonInfo already adds tokenCreateService when canTokenize and
                    // InitialRecurring are both true. The ContainsKey check avoids a duplicate-key
                    // exception from Dictionary.Add, so a token is requested whenever no saved
                    // token was supplied.
                    if (canTokenize && !rqstInput.ContainsKey("tokenCreateService"))
                        rqstInput.Add("tokenCreateService", new
                        {
                            run = "true",
                            transactionType = "6"
                        });
                }
                else if (input.RequestType == HPCRequestTypes.Tokenization)
                {
                    // Sends the same fields as CardPaymentTokenization. FillCommonInfo gives this
                    // type transType verify, and a zero amount makes it authorization-only with no
                    // capture service.
                    FillCommonInfo(input, paymentAttribute, rqstInput, canTokenize, isZAVA);
                    rqstInput.Add("clientMetadata", new
                    {
                        provider = input.SellingSystemName,
                        version = input.SellingSystemVersion,
                        middleware = input.SellingMiddlewareName,
                        middlewareVersion = input.SellingMiddlewareVersion
                    });
                    this.FillPurchaseTotal(input, rqstInput);
                    rqstInput.Add("esKey", this._config.ESKey);
                    rqstInput.Add("storeId", this._config.StoreId);
                    rqstInput.Add("terminalId", this._config.TerminalId);
                    // field: tokenCreateService
                    if (canTokenize && !rqstInput.ContainsKey("tokenCreateService"))
                        rqstInput.Add("tokenCreateService", new
                        {
                            run = "true",
                            transactionType = "6"
                        });
                }

                requestInput.Add("RequestMessage", rqstInput);
                // The session key from InitAsync authenticates the submit. When the input timeout
                // is 0, GetTimeout supplies a fallback value.
                var paymentResult = await this.PostAsync(new HttpInput
                {
                    Url = GetPaymentUrl(),
                    RequestData = requestInput.ToJsonText(),
                    ContentType = HttpInput.JSON_CONTENT_TYPE,
                    Authentication = new AuthenticationHeader(input.SessionKey, true),
                    Timeout = GetTimeout(input.Timeout),
                    RetryCount = input.RetryCount
                });
                // HTTP success sets IsSuccess even for declines; approval is read from
                // Result.IsApproved. Result stays null when the body does not parse into a
                // response with a FreewayResponse.
                if (paymentResult.IsSuccess)
                {
                    result.IsSuccess = true;
                    result.Result = this.GetTransactionData(paymentResult.RawResponse);
                    if (result.Result != null)
                    {
                        // Card details from the page fill gaps in the gateway's card. Masked
                        // number and issuer are used only when the response lacks them, but any
                        // attribute expiry other than DateTime.MinValue replaces the response's
                        // expiry.
                        var card = new FPCardOutput();
                        card.MaskedCardNo = paymentAttribute.MaskedCardNumber;
                        card.IssuerName = paymentAttribute.CardIssuer;
                        card.ExpiryDate = paymentAttribute.ExpirationDate;
                        if (result.Result.Card == null)
                            result.Result.Card = card;
                        else
                        {
                            if (string.IsNullOrWhiteSpace(result.Result.Card.MaskedCardNo))
                                result.Result.Card.MaskedCardNo = paymentAttribute.MaskedCardNumber;
                            if (string.IsNullOrWhiteSpace(result.Result.Card.IssuerName))
                                result.Result.Card.IssuerName = paymentAttribute.CardIssuer;
                            if (paymentAttribute.ExpirationDate != DateTime.MinValue)
                                result.Result.Card.ExpiryDate = paymentAttribute.ExpirationDate;
                        }
                        // Submit acknowledge AutoSumbitOrReversal 
                        if (result.Result.IsApproved)
                        {
                            // An acknowledgement is sent only after an approval, only when the
                            // version is not "v1.2", and only when the caller set
                            // AutoSumbitOrReversal. Its HTTP result is kept on
                            // SubmitOrReversalHttpResult.
                            if (this._config.HPCVersion != "v1.2" && input.AutoSumbitOrReversal)
                            {
                                var submitResult = await this.SubmitAcknowledgeRequest(input.PosSyncId, input.SessionKey, input.AttemptNo);
                                result.SubmitOrReversalHttpResult = submitResult?.HttpResult;
                            }
                        }
                        else
                        {
                            // Reason codes 216 and 217 on a decline without 3-D Secure set
                            // Invoke3ds for the caller. No retry happens here.
                            if (!input.ThreeDSecureEnabled && (result.Result.ReasonCode == "216" || result.Result.ReasonCode == "217"))
                            {
                                result.Invoke3ds = true;
                            }
                        }
                    }
                }
                else// try submit reversal for request transaction to cancle the transaction
                {
                    // Only an HTTP request timeout triggers a reversal, and it is sent whatever
                    // AutoSumbitOrReversal says. Other HTTP failures return with IsSuccess unset
                    // and no ErrorMessage.
                    if (paymentResult.StatusCode == System.Net.HttpStatusCode.RequestTimeout)
                    {
                        var submitResult = await SubmitReversalRequest(input.PosSyncId, input.SessionKey, input.AttemptNo);
                        result.SubmitOrReversalHttpResult = submitResult?.HttpResult;
                    }
                }
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.ToString();
                this.Logger.LogError(ex, $"Input: {input}");
            }
            return result;
        }

        /// <summary>
        /// Reverses a specified API call
        /// </summary>
        /// <param name="posSyncId"></param>
        /// <param name="sessionKey"></param>
        /// <param name="attemptNo"></param>
        /// <returns></returns>
        public async Task<SubmitReversalOutput> SubmitReversalRequest(string posSyncId, string sessionKey, int attemptNo)
        {
            var output = new SubmitReversalOutput();
            try
            {
                // The reversal body is only the PosSync id and attempt number, authenticated by
                // the session key. These are the same pair that SubmitAsync sent as PosSyncId and
                // PosSyncAttemptNum.
                var rawRequest = new
                {
                    PosSyncAttemptNum = attemptNo,
                    PosSyncId = posSyncId
                };
                var url = GetPaymentReversalUrl();
                var result = await this.PostAsync(new HttpInput { Url = url, RequestData = rawRequest.ToJsonText(), ContentType = HttpInput.JSON_CONTENT_TYPE, Authentication = new AuthenticationHeader(sessionKey, true) });
                output.HttpResult = result;
                // Only 204 No Content counts as success. Any other status, including another 2xx,
                // leaves IsSuccess unset, with HttpResult kept for inspection.
                if (result != null && result.StatusCode == System.Net.HttpStatusCode.NoContent)
                    output.IsSuccess = true;
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
                this.Logger.LogError(ex, $"POSSyncId: {posSyncId}, AttemptNo: {attemptNo}");
            }

            return output;
        }

        /// <summary>
        /// Acknowledges receiving submission results
        /// </summary>
        /// <param name="posSyncId"></param>
        /// <param name="sessionKey"></param>
        /// <param name="attemptNo"></param>
        /// <returns></returns>
        public async Task<SubmitAcknowledgeOutput> SubmitAcknowledgeRequest(string posSyncId, string sessionKey, int attemptNo)
        {
            var output = new SubmitAcknowledgeOutput();
            try
            {
                // Uses the same body shape and session-key authentication as the reversal call,
                // but posts to the acknowledge path.
                var rawRequest = new
                {
                    PosSyncAttemptNum = attemptNo,
                    PosSyncId = posSyncId
                };
  
                var url = GetAcknowledgeUrl();
                var result = await this.PostAsync(new HttpInput { Url = url, RequestData = rawRequest.ToJsonText(), ContentType = HttpInput.JSON_CONTENT_TYPE, Authentication = new AuthenticationHeader(sessionKey, true) });
                output.HttpResult = result;
                // As with reversal, only a 204 No Content response marks the acknowledgement
                // successful.
                if (result != null && result.StatusCode == System.Net.HttpStatusCode.NoContent)
                    output.IsSuccess = true;
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
                this.Logger.LogError(ex, $"POSSyncId: {posSyncId}, AttemptNo: {attemptNo}");
            }

            return output;
        }

        #endregion

        #region Private methods
        private void SetEnvironmentValues(HPCSubmitInput input)
        {
            // The selling system and the middleware defaults both come from the same client
            // application name and version, so the two match unless the caller supplies its own
            // values.
            var clientApplicationName = this.GetClientApplication();
            var clientApplicationVersion = this.GetClientApplicationVersion(ServiceTypes.HPC);
            if (string.IsNullOrWhiteSpace(input.SellingSystemName))
                input.SellingSystemName = clientApplicationName;
            if (string.IsNullOrWhiteSpace(input.SellingSystemVersion))
                input.SellingSystemVersion = clientApplicationVersion;
            if (string.IsNullOrWhiteSpace(input.SellingMiddlewareName))
                input.SellingMiddlewareName = clientApplicationName;
            if (string.IsNullOrWhiteSpace(input.SellingMiddlewareVersion))
                input.SellingMiddlewareVersion = clientApplicationVersion;
        }

        /// <summary>
        /// Get transaction data from response result
        /// </summary>
        /// <param name="responseXml"></param>
        /// <returns></returns>
        private HPCTransactionOutput GetTransactionData(string responseXml)
        {
            // Returns null when the body does not parse or has no FreewayResponse. SubmitAsync
            // then leaves Result null but still reports IsSuccess.
            HPCTransactionOutput result = null;
            var response = this.GetResponseObject(responseXml);
            if (response != null && response.FreewayResponse != null)
            {
                result = new HPCTransactionOutput();
                result.Result = response;
                var freewayResponse = response.FreewayResponse;
                result.ReasonCode = freewayResponse.ReasonCode;
                // The decision is compared case-insensitively below: ACCEPT approves, REJECT
                // declines, and anything else, including blank or null, maps to Error.
                result.TransactionStatus = freewayResponse.Decision;

                //map transaction status
                if (string.Compare(result.TransactionStatus, DECISION_APPROVE, true) == 0)
                {
                    result.IsApproved = true;
                    result.Status = FPTransactionStatus.Approved;
                }
                else if (string.Compare(result.TransactionStatus, DECISION_REJECT, true) == 0)
                    result.Status = FPTransactionStatus.Declined;
                else
                    result.Status = FPTransactionStatus.Error;

                // Amount and approval code come from the first reply present, in the order auth,
                // capture, credit. When an auth reply exists, a capture reply is ignored.
                if (freewayResponse.AuthReply != null)
                {
                    result.ApprovedAmount = freewayResponse.AuthReply.Amount;
                    result.ApprovalCode = freewayResponse.AuthReply.AuthorizationCode;
                }
                else if (freewayResponse.CaptureReply != null)
                {
                    result.ApprovedAmount = freewayResponse.CaptureReply.Amount;
                    result.ApprovalCode = freewayResponse.CaptureReply.AuthorizationCode;
                }
                else if (freewayResponse.CreditReply != null)
                {
                    result.ApprovedAmount = freewayResponse.CreditReply.Amount;
                    result.ApprovalCode = freewayResponse.CreditReply.AuthorizationCode;
                }
                if (freewayResponse.TokenInformation != null)
                {
                    result.Token = freewayResponse.TokenInformation.Token;
                }
                // The gateway's RequestID is returned as GatewayTransactionID, whatever the
                // decision.
                result.GatewayTransactionID = freewayResponse.RequestID;

                // A card object is built only when the token information carries a masked account
                // number. Otherwise Card stays null and SubmitAsync fills it from the page
                // attributes.
                if (freewayResponse.TokenInformation != null && !string.IsNullOrWhiteSpace(freewayResponse.TokenInformation.AccountNumberMasked))
                {
                    result.Card = new FPCardOutput();
                    result.Card.MaskedCardNo = freewayResponse.TokenInformation.AccountNumberMasked;
                    result.Card.CardType = freewayResponse.TokenInformation.CardType;
                    result.Card.IssuerName = freewayResponse.TokenInformation.IssuerName;
                    if (freewayResponse.TokenInformation.CardExpirationYear > 0)
                    {
                        try
                        {
                            var expiryMonth = freewayResponse.TokenInformation.CardExpirationMonth;
                            // A two-digit year is expanded and the date is set to the month's last
                            // day. Month 2 and year 24 give year 2024; the first of the next month
                            // minus one day gives the last day of February, the 29th in that leap
                            // year. An out-of-range month throws inside DateTime; the error is
                            // logged and ExpiryDate is left unset.
                            var expiryYear = 2000 + freewayResponse.TokenInformation.CardExpirationYear;
                            result.Card.ExpiryDate = new DateTime(expiryYear, expiryMonth, 1).AddMonths(1).AddDays(-1);
                        }
                        catch (Exception ex) { this.Logger.LogError(ex, "GetTransactionData"); }
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Convert json string to object
        /// </summary>
        /// <param name="rawResponse"></param>
        /// <returns></returns>
        private HPCCompleteResult GetResponseObject(string rawResponse)
        {
            HPCCompleteResult result = null;
            try
            {
                // Any parse failure is logged and yields null instead of throwing.
                result = rawResponse.ToJsonObject<HPCCompleteResult>();
            }
            catch (Exception ex)
            {
                this.Logger.LogError(ex, "GetResponseObject");
            }
            return result;
        }

        private int GetTimeout(int timeout)
        {
            // Timeout precedence is the input value, then the configured HPCTimeout, then
            // TIME_OUT. For example, input 0 with config 30 gives 30, and input 0 with config 0
            // gives 60.
            if (timeout == 0)
                timeout = this._config.HPCTimeout;
            if (timeout == 0)
                timeout = TIME_OUT;
            return timeout;
        }

        private bool IsVerifyAuth(bool isAuthorization)
        {
            // With WORK_FLOW_TYPE set to Standard, the lowercase text "standard" is neither
            // "verifyauth" nor an integer, so the result is false.
            var workflowType = WORK_FLOW_TYPE.ToLower();
            int intVerifyAuth;
            return workflowType == "verifyauth" || (int.TryParse(workflowType, out intVerifyAuth) && intVerifyAuth == 2); // "2" = VerifyAuth
        }

        private void FillPurchaseTotal(HPCSubmitInput input, Dictionary<string, object> rqstInput)
        {
            // Without a purchase breakdown, the grand total comes from GetAmount. With one, a
            // positive tax splits the total: Gross 100 and TaxTotal 8 send subtotalAmount 100 and
            // taxAmount 8. Zero tax sends Gross as grandTotalAmount. The purchase path passes its
            // decimals directly, never GetAmount's text.
            if (input.Purchase == null)
                rqstInput.Add("purchaseTotals", new { grandTotalAmount = this.GetAmount(input.RequestType, input.Amount, input.ThreeDSecureEnabled) });
            else
            {
                if (input.Purchase.TaxTotal > 0)
                    rqstInput.Add("purchaseTotals", new { subtotalAmount = input.Purchase.Gross, taxAmount = input.Purchase.TaxTotal });
                else
                    rqstInput.Add("purchaseTotals", new { grandTotalAmount = input.Purchase.Gross });
            }
        }

        private void FillCommonInfo(HPCSubmitInput input, PaymentAttributeInfo paymentAttribute, Dictionary<string, object> rqstInput, bool canTokenize = false,bool isZAVA=false)
        {
            // Authorization-only requests set capture to "false". That skips ccCaptureService
            // entirely rather than sending it with run false.
            var capture = input.IsAuthorization ? "false" : "true";
            string transType = "";
            // Tokenization requests get transType verify whatever the amount. Other request types
            // send no transType.
            if (input.RequestType == HPCRequestTypes.Tokenization)
                transType = "verify";
            // The SCA exemptions become a single letter or an empty string, and an empty string
            // leaves the key out.
            var scaExemptions = this.GetSCAExemptionValue(input.SCAExemption);
            
            var authService = new Dictionary<string, string>();
            authService.Add("run", "true");
            if (!string.IsNullOrWhiteSpace(transType))
                authService.Add("transType", transType);
            if (!string.IsNullOrWhiteSpace(scaExemptions))
                authService.Add("scaExemptions", scaExemptions);
            if (input.InitialRecurring)
                authService.Add("recurring", "Y");
            if (input.EnableAVS)
                authService.Add("enableAVS", "Y");
            authService.Add("commerceIndicator", "internet");
            //cofIndicator
            if ( input.TokenInformation != null && !string.IsNullOrWhiteSpace(input.TokenInformation.Token))
                authService.Add("cofIndicator", "U");
            else if (input.RequestType == HPCRequestTypes.Tokenization || input.RequestType == HPCRequestTypes.CardPaymentTokenization)
                authService.Add("cofIndicator", "S");

            // Hotel data marks both the auth and capture services with the hotel industry type,
            // except in the zero-amount tokenization case.
            if(input.HotelData!=null && !isZAVA)
                authService.Add("industryDatatype", "hotel");

            rqstInput.Add("ccAuthService", authService);
            if (capture == "true")
            {
                if (input.HotelData!=null && !isZAVA)
                    rqstInput.Add("ccCaptureService", new
                    {
                        run = capture,
                        industryDatatype = "hotel"
                    });
                else
                    rqstInput.Add("ccCaptureService", new
                    {
                        run = capture
                    });
            }
            // Recurring first payments request a new token here. The tokenization branches in
            // SubmitAsync check for this key before adding their own.
            if (canTokenize && input.InitialRecurring)
            {
                rqstInput.Add("tokenCreateService", new
                {
                    run = "true",
                    transactionType = "6"
                });
            }
            object amount = this.GetAmount(input.RequestType, input.Amount, input.ThreeDSecureEnabled);
            //DCC return
            if (paymentAttribute != null && string.Compare(paymentAttribute.DccDecision?.Decision, "Y", true) == 0)
            {
                rqstInput.Add("dccService", new
                {
                    run = true,
                    cardBIN = paymentAttribute.Bin,
                    purchaseTotals = amount
                });
                rqstInput.Add("dcc", new
                {
                    acceptDCC = "Y",
                    exchangeRate = paymentAttribute.DccRateResponse.rate,
                    totalAmount = paymentAttribute.DccRateResponse.convertedAmount,
                    currencyCode = paymentAttribute.DccRateResponse.convertedCurrencyCode
                });
            }
        }

        private object GetAmount(HPCRequestTypes requestType, decimal amount, bool isThreeDSecureEnabled)
        {
            // With 3-D Secure on, the raw decimal is returned, even for Tokenization. Otherwise
            // the method returns text with two decimals, so 12.5 becomes "12.50", and Tokenization
            // always gives "0.00". Callers therefore receive either a decimal or a string,
            // depending on the flag.
            if (isThreeDSecureEnabled)
                return amount;
            return requestType == HPCRequestTypes.Tokenization ? "0.00" : amount.ToString("F2");
        }

        private string GetSCAExemptionValue(SCAExemptions sCAExemption)
        {
            // Only the first matching flag is sent, in the order LowValue,
            // TransactionRiskAnalysis, TrustedMerchant, SecureCorporatePayment,
            // DelegatedAuthentication. For example, LowValue combined with TrustedMerchant yields
            // "L".
            string scaExemptions = "";
            if (sCAExemption.HasFlag(SCAExemptions.LowValue))
                scaExemptions += "L";
            else if (sCAExemption.HasFlag(SCAExemptions.TransactionRiskAnalysis))
                scaExemptions += "R";
            else if (sCAExemption.HasFlag(SCAExemptions.TrustedMerchant))
                scaExemptions += "T";
            else if (sCAExemption.HasFlag(SCAExemptions.SecureCorporatePayment))
                scaExemptions += "S";
            else if (sCAExemption.HasFlag(SCAExemptions.DelegatedAuthentication))
                scaExemptions += "D";

            return scaExemptions;
        }

        private bool IsValid3ds(ThreeDSAuthenticateResponse response, ThreeDSAuthenticateResponse1 response1, ThreeDSAuthenticateResponse2 response2)
        {
            var isValid = false;
            try
            {
                // Having no 3-D Secure data of any shape counts as valid.
                if (response == null && response1 == null && response2 == null)
                    return true;
                // response1 is checked first, then the lookup in response2, then the base
                // response. Only the first with an ECI flag, or for the base response a success
                // marker, is examined. A branch that matches nothing falls through to false.
                if (response1 != null && !string.IsNullOrWhiteSpace(response1.EciFlag))
                {
                    int eciFlag;
                    // A non-numeric flag becomes 0. Integer values 1, 2, 5 and 6 are accepted, so
                    // "05" passes as 5. Values 0 and 7, and therefore unparsable flags, pass only
                    // when Enrolled is "U".
                    if (!int.TryParse(response1.EciFlag, out eciFlag))
                        eciFlag = 0;
                    if (eciFlag == 2 || eciFlag == 5 || eciFlag == 1 || eciFlag == 6)
                        return true;
                    if ((response1.EciFlag == "05" || response1.EciFlag == "02" || response1.EciFlag == "01" || response1.EciFlag == "06") // 02=	Mastercard Successful
                    || (eciFlag == 0 || eciFlag == 7 || response1.EciFlag == "00" || response1.EciFlag == "07") && response1.Enrolled == "U") 
                        return true;
                }
                else if (response2 != null && !string.IsNullOrWhiteSpace(response2.CmpiLookup?.EciFlag))
                {
                    // Applies the same acceptance rules as the response1 branch to the ECI flag
                    // and Enrolled value of the response2 lookup.
                    int eciFlag;
                    if (!int.TryParse(response2.CmpiLookup.EciFlag, out eciFlag))
                        eciFlag = 0;
                    if (eciFlag == 2 || eciFlag == 5 || eciFlag == 1 || eciFlag == 6)
                        return true;
                    if ((response2.CmpiLookup.EciFlag == "05" || response2.CmpiLookup.EciFlag == "02" || response2.CmpiLookup.EciFlag == "01" || response2.CmpiLookup.EciFlag == "06") // 02=	Mastercard Successful
                    || (eciFlag == 0 || eciFlag == 7 || response2.CmpiLookup.EciFlag == "00" || response2.CmpiLookup.EciFlag == "07") && response2.CmpiLookup.Enrolled == "U")
                        return true;
                }
                else if (response != null && (string.Compare(response.ActionCode, "success", true) == 0 || response.Validated))
                {
                    // The base response is accepted only when ActionCode is success
                    // (case-insensitive) or Validated is true, and its payment extended data holds
                    // an ECI flag of 1, 2, 5 or 6. Unlike the other shapes, it has no Enrolled "U"
                    // fallback.
                    if (response != null && response.Payment?.ExtendedData != null && !string.IsNullOrWhiteSpace(response.Payment.ExtendedData.ECIFlag))
                    {
                        isValid = false;
                        int eciFlag;
                        if (!int.TryParse(response.Payment.ExtendedData.ECIFlag, out eciFlag))
                            eciFlag = 0;
                        if (eciFlag == 2 || eciFlag == 5 || eciFlag == 1 || eciFlag == 6)
                            isValid = true;
                        else if ((response.Payment.ExtendedData.ECIFlag == "05" || response.Payment.ExtendedData.ECIFlag == "02" || response.Payment.ExtendedData.ECIFlag == "01" || response.Payment.ExtendedData.ECIFlag == "06")) // 02=	Mastercard Successful
                            isValid = true;
                    }
                }
            }
            catch (Exception) { }

            // Any exception, or a branch that matched no accepted flag, leaves the result false.
            return isValid;
        }

        /// <summary>
        /// Get payment attibute when process payment success
        /// </summary>
        /// <param name="paymentAttibutes"></param>
        /// <returns></returns>
        private PaymentAttributeInfo GetPaymentAttribute(List<FreedomPaymentAttibute> paymentAttibutes)
        {
            // A null attribute list yields an empty PaymentAttributeInfo, so later reads see unset
            // fields instead of throwing.
            var output = new PaymentAttributeInfo();
            if (paymentAttibutes != null)
            {
                output.CardIssuer = GetAttributeText(paymentAttibutes, "CardIssuer");
                output.MaskedCardNumber = GetAttributeText(paymentAttibutes, "MaskedCardNumber");
                output.SetExpirationDate(GetAttributeText(paymentAttibutes, "ExpirationDate"));
                output.PostalCode = GetAttributeText(paymentAttibutes, "PostalCode");
                output.DccDecision = this.GetAttribute<DccDecisionInfo>(paymentAttibutes, "DccDecision");
                output.DccRateResponse = this.GetAttribute<DccRateResponseInfo>(paymentAttibutes, "DccRateResponse");
                // The AuthenticateResponse key is parsed into both the base shape and the first
                // alternate shape, with ThreeDSData as the fallback for each. The base shape is
                // also re-read when its Payment part is missing. ThreeDSData is the only source
                // for ThreeDSAuthenticateResponse2.
                output.ThreeDSAuthenticateResponse = this.GetAttribute<ThreeDSAuthenticateResponse>(paymentAttibutes, "AuthenticateResponse");
                output.ThreeDSAuthenticateResponse1 = this.GetAttribute<ThreeDSAuthenticateResponse1>(paymentAttibutes, "AuthenticateResponse");
                if(output.ThreeDSAuthenticateResponse==null || output.ThreeDSAuthenticateResponse.Payment==null)
                    output.ThreeDSAuthenticateResponse = this.GetAttribute<ThreeDSAuthenticateResponse>(paymentAttibutes, "ThreeDSData");
                if (output.ThreeDSAuthenticateResponse1 == null)
                    output.ThreeDSAuthenticateResponse1 = this.GetAttribute<ThreeDSAuthenticateResponse1>(paymentAttibutes, "ThreeDSData");
                if (output.ThreeDSAuthenticateResponse2 == null)
                    output.ThreeDSAuthenticateResponse2 = this.GetAttribute<ThreeDSAuthenticateResponse2>(paymentAttibutes, "ThreeDSData");
            }

            return output;
        }

        private T GetAttribute<T>(List<FreedomPaymentAttibute> paymentAttibutes, string key)
        {
            T result = default(T);
            try
            {
                // Keys match case-sensitively, and the first match wins. String targets are cast
                // directly; other types are built by turning the value into text and parsing that
                // as JSON. Failures, including a null list, are logged and return default(T).
                var item = paymentAttibutes.FirstOrDefault(x => x.Key == key);
                if (item != null && item.Value != null)
                {
                    if (typeof(T) == typeof(string))
                        result = (T)item.Value;
                    else
                        result = item.Value.ToString().ToJsonObject<T>();
                }
            }
            catch (Exception ex) { this.Logger.LogError(ex, "GetAttribute key: " + key); }

            return result;
        }

        private string GetAttributeText(List<FreedomPaymentAttibute> paymentAttibutes, string key)
        {
            string result = null;
            try
            {
                // Uses the same lookup, but returns the value's ToString text, or null when the
                // key is missing or its value is null.
                var item = paymentAttibutes.FirstOrDefault(x => x.Key == key);
                if (item != null && item.Value != null)
                {
                    result = item.Value.ToString();
                }
            }
            catch (Exception ex) { this.Logger.LogError(ex, "GetAttributeText key: " + key); }

            return result;
        }

        private string GetLegalTextType(HPCPaymentTypes paymentType)
        {
            // Apple Pay, Google Pay, PayPal and PayByBank get the third-party checkbox label; all
            // other types get the standard one.
            if (paymentType == HPCPaymentTypes.ApplePay || paymentType == HPCPaymentTypes.GooglePay || paymentType == HPCPaymentTypes.PayPal || paymentType == HPCPaymentTypes.PayByBank)
                return "DynamicThirdPartyWithCheckbox";
            return "DynamicWithCheckbox";
        }

        private string GetPosSyncId()
        {
            // Joins a UTC timestamp, the store, the terminal and a fresh GUID with semicolons, so
            // two calls within the same timestamp still yield distinct ids.
            return $"{DateTime.UtcNow.toISOString()};{this._config.StoreId};{this._config.TerminalId};{Guid.NewGuid().ToString()}";
        }

        private string GetButtonType(HPCRequestTypes requestType)
        {
            if (requestType == HPCRequestTypes.GooglePayPayment)
                return "Buy";
            else if (requestType == HPCRequestTypes.Tokenization)
                return "Save";

            return null;
        }

        private string GetSecurityCodeValidationType(HPCPaymentTypes paymentType)
        {
            if (paymentType == HPCPaymentTypes.GiftCard)
                return "Optional";
            else if (paymentType == HPCPaymentTypes.PrivateLabelCard)
                return "OptionalExplicit";

            return "Required";
        }

        private string GetExpirationDateValidationType(HPCPaymentTypes paymentType)
        {
            // Gift cards make both expiry and security code optional. Private label cards skip
            // expiry validation and keep an explicitly optional security code. Every other type
            // requires both.
            if (paymentType == HPCPaymentTypes.GiftCard)
                return "Optional";
            else if (paymentType == HPCPaymentTypes.PrivateLabelCard)
                return "NotApplicable";

            return "Required";
        }

        private string GetPaymentReversalUrl()
        {
            // All endpoints share the HPCUrlDomain and HPCVersion from config, so changing the
            // version switches every path as well as the version-gated fields in SubmitAsync.
            return $"https://{this._config.HPCUrlDomain}/api/{this._config.HPCVersion}/payments/reverse";
        }

        private string GetAcknowledgeUrl()
        {
            return $"https://{this._config.HPCUrlDomain}/api/{this._config.HPCVersion}/payments/acknowledge";
        }

        private string GetPaymentUrl()
        {
            return $"https://{this._config.HPCUrlDomain}/api/{this._config.HPCVersion}/payments";
        }

        private string GetInitUrl(HPCRequestTypes requestType)
        {
            string url = $"https://{this._config.HPCUrlDomain}/api/{this._config.HPCVersion}/controls/init";
            // Only the Google Pay, Apple Pay, PayPal and PayByBank request types get a suffix on
            // the init path. InitAsync picks its body fields by payment type, so a PayPal payment
            // type sent with a non-PayPal request type gets PayPal fields posted to the base init
            // path.
            if (requestType == HPCRequestTypes.GooglePayPayment)
                url += "/google";
            else if (requestType == HPCRequestTypes.ApplePayPayment)
                url += "/apple";
            else if (requestType == HPCRequestTypes.PayPalPayment)
                url += "/paypal";
            else if (requestType == HPCRequestTypes.PayByBankPayment)
                url += "/paybybank";

            return url;
        }

        #endregion

    }
}
