/*
 * Builds payment-gateway requests from typed inputs, posts them as SOAP XML over HTTP, and turns
 * the XML reply into a transaction result. Each public operation creates a fresh FWRequest, fills
 * credentials from the config and client metadata from the input (SetCredentials, then
 * SetEnvironmentValues), sets the service blocks for that operation and hands the request to
 * ProcessDataAsync. ProcessDataAsync wraps the serialized request in a SOAP envelope, posts it to
 * the URL built from config, and parses the reply through GetTransactionData and
 * GetResponseObject. When auto cancel is requested, an HTTP timeout or one of a few reason codes
 * makes it send a timeout reversal of the same request through DoTimeoutReversalAsync, and that
 * result is attached as Cancel. Each public method catches exceptions and returns an output with
 * ErrorMessage set instead of throwing.
 */
using Microsoft.Extensions.Logging;
using GALDELOR.FreedomPay.Domain;
using GALDELOR.FreedomPay.Domain.Freeway;
using GALDELOR.FreedomPay.Interfaces;
using System.Net;
using System.Net.Http;
using Microsoft.Extensions.Http;
using System.Xml.Linq;

namespace GALDELOR.FreedomPay.Services {
    /// <summary>
    /// The only field is the config captured in the constructor, and every call builds its own
    /// request and output objects, so calls share no request state.
    /// </summary>
    public class FreewayService: GALDELORService, IFreewayService {
        /// <summary>
        /// GetTransactionData compares the reply's Decision to the approve and reject texts without
        /// regard to case; any other decision, including the failure and error texts, maps to the
        /// Error status.
        /// </summary>
        const string DECISION_APPROVE = "ACCEPT";
        const string DECISION_REJECT = "REJECT";
        const string DECISION_FAILURE = "FAILURE";
        const string DECISION_ERROR = "ERROR";

        /// <summary>
        /// Read on every call by SetCredentials and GetUrl; a null config makes those throw inside
        /// the callers' try blocks, so the failure surfaces as ErrorMessage rather than an
        /// exception.
        /// </summary>
        ConfigInfo _config = null;

        /// <summary>
        /// The HTTP client factory is optional and is passed straight to the base class with the
        /// logger.
        /// </summary>
        public FreewayService(ILogger logger, ConfigInfo config, IHttpClientFactory httpClientFactory = null) : base(logger, httpClientFactory) {
            _config = config;
        }

        #region Interface implementation
        /// <summary>
        /// Sends full card details for a mail or telephone order and asks the gateway to authorize
        /// and capture in the same request, optionally also creating a token.
        /// </summary>
        public async Task<FWTransactionOutput> MakeMotoPaymentAsync(FWSaleInput input) {
            FWTransactionOutput output = new FWTransactionOutput();

            try {
                FWRequest posRequest = new FWRequest();
                SetCredentials(posRequest);
                SetEnvironmentValues(posRequest, input);

                posRequest.MerchantReferenceCode = input.TransactionID;
                posRequest.Card = new FWCardInfo();
                posRequest.Card.CardNo = input.Card.CardNo;
                // Only the month and the two-digit year of the input expiry date are sent, as
                // strings such as "03" and "27"; the day part is dropped.
                posRequest.Card.ExpirationMonth = input.Card.ExipryDate.ToString("MM");
                posRequest.Card.ExpirationYear = input.Card.ExipryDate.ToString("yy");
                posRequest.Card.CvNumber = input.Card.CvNumber;
                // Auth and capture are both switched on, so a single call both authorizes and
                // settles the amount.
                posRequest.AuthService = new FWAuthInfo(true);
                posRequest.AuthService.CommerceIndicator = CommerceIndicators.MailOrderOrTelephoneOrder;
                posRequest.CaptureService = new FWCaptureInfo(true);
                // A token is requested only when the caller asks for one; otherwise no token
                // service block is set.
                if (input.CreateToken)
                    posRequest.TokenCreateService = new FWTokenCreateServiceInfo(true);
                posRequest.Comments = input.Remarks;

                posRequest.InvoiceHeader = new FWInvoiceInfo();
                posRequest.InvoiceHeader.InvoiceNumber = input.InvoiceNo;

                // An empty POS block is always attached.
                posRequest.POS = new FWPOSInfo();

                posRequest.PurchaseTotals = new FWPurchaseInfo();
                posRequest.PurchaseTotals.TaxAmount = input.TaxAmount;
                posRequest.PurchaseTotals.GrandTotalAmount = input.Amount;
                posRequest.PurchaseTotals.PurchaserCode = input.PurchaserID;

                // With hotel data the request carries the hotel block and no Items list; without
                // it an item list is always built.
                if (input.HotelData != null) {
                    posRequest.HotelData = new FWHotelData();
                    // ExpectedDuration is the whole number of days between check-in and check-out,
                    // and TimeSpan.Days truncates: check-in at 14:00 and check-out two days later
                    // at 11:00 is 45 hours, which gives 1. A check-out before check-in gives a
                    // negative value.
                    posRequest.HotelData.ExpectedDuration = input.HotelData.CheckoutOn.Subtract(input.HotelData.CheckinOn).Days;
                    posRequest.HotelData.CheckinDate = input.HotelData.CheckinOn;
                    posRequest.HotelData.CheckoutDate = input.HotelData.CheckoutOn;
                    posRequest.HotelData.RoomRate = input.HotelData.RoomRate;
                    posRequest.HotelData.NoShow = YesOrNo.No;
                    posRequest.HotelData.FolioNumber = input.HotelData.FolioNo;
                }
                else {
                    posRequest.Items = new List<FWItemInfo>();
                    // The null-conditional comparison is false for both a null and an empty list,
                    // so both fall through to the single default line. Each given item is copied
                    // with Name taken from Description and UnitPrice taken from Amount.
                    if (input.Items?.Count > 0) {
                        foreach (var item in input.Items) {
                            posRequest.Items.Add(new FWItemInfo() {
                                ID = item.ID,
                                Description = item.Description,
                                Qty = item.Qty,
                                TaxAmount = item.TaxAmount,
                                Amount = item.Amount,
                                Name = item.Description,
                                UnitPrice = item.Amount,
                                SaleCode = SaleCodes.Sale
                            });
                        }
                    }
                    else {
                        // One default line covers the whole amount, with tax set to 20% of it
                        // rounded to two places away from zero, e.g. 10.025 gives 2.005, which
                        // rounds to 2.01. The token sale and token refund defaults use zero tax
                        // instead.
                        posRequest.Items.Add(new FWItemInfo() {
                            Amount = input.Amount,
                            Description = "Accommodation",
                            ID = "101",
                            Qty = 1,
                            TaxAmount = Math.Round(input.Amount * 0.2M, 2, MidpointRounding.AwayFromZero),
                            Name = "Accommodation",
                            UnitPrice = input.Amount,
                            SaleCode = SaleCodes.Sale
                        });
                    }
                }
                // The caller's auto-cancel flag and timeout pass through, so a timed-out MOTO sale
                // can be reversed automatically.
                output = await ProcessDataAsync(posRequest, input.AutoTimeoutCancel, input.Timeout);
            }
            catch (Exception e) {
                // Only the transaction id is logged here, whereas most other methods log the whole
                // input as JSON.
                output.ErrorMessage = e.ToString();
                Logger.LogError(e, "Input: " + input?.TransactionID);
            }

            return output;
        }

        /// <summary>
        /// Builds a token-based charge whose shape depends on SaleType. An auth service is created
        /// first and adjusted by each branch; the Capture branch removes it. For a sale type that
        /// matches no branch, or an Installment with no installment data, the request keeps only
        /// that bare auth service, with no capture or card block.
        /// </summary>
        public async Task<FWTransactionOutput> MakeTokenSaleAsync(FWTokenSaleInput input) {
            FWTransactionOutput output = new FWTransactionOutput();

            try {
                FWRequest posRequest = new FWRequest();
                SetCredentials(posRequest);
                SetEnvironmentValues(posRequest, input);

                posRequest.MerchantReferenceCode = input.TransactionID;
                posRequest.POS = new FWPOSInfo();

                posRequest.AuthService = new FWAuthInfo(true);

                // Hotel industry data is selected only when hotel data is supplied. It is applied
                // to the auth service in the recurring, unscheduled, delayed-charge and no-show
                // branches, and to the capture service in the Capture branch.
                var industryDataType = FWIndustryDataTypes.None;
                if (input.HotelData != null)
                    industryDataType = FWIndustryDataTypes.Hotel;

                // A normal sale charges the stored token as the card number, with card type
                // "token", and captures immediately.
                if (input.SaleType == TokenSaleTypes.Normal) {
                    posRequest.Card = new FWCardInfo();
                    if (!string.IsNullOrWhiteSpace(input.NameOnCard))
                        posRequest.Card.NameOnCard = input.NameOnCard;
                    posRequest.Card.CardType = "token";
                    posRequest.Card.CardNo = input.Token;
                    posRequest.CaptureService = new FWCaptureInfo(true);
                }
                else if (input.SaleType == TokenSaleTypes.InitialRecurring || input.SaleType == TokenSaleTypes.Recurring) {
                    posRequest.AuthService.IndustryDataType = industryDataType;
                    posRequest.AuthService.Recurring = YesOrNo.Yes;
                    posRequest.AuthService.CommerceIndicator = CommerceIndicators.Recurring;

                    if (!string.IsNullOrWhiteSpace(input.CofComplianceData)) {
                        posRequest.AuthService.CofComplianceData = input.CofComplianceData;
                        posRequest.AuthService.CofIndicator = FWCofIndicators.Use;
                    }

                    posRequest.CaptureService = new FWCaptureInfo(true);
                    // The card block is added only when a name or a token is present, and each of
                    // the two is set only when non-blank.
                    if ((!string.IsNullOrWhiteSpace(input.NameOnCard)) || (!string.IsNullOrWhiteSpace(input.Token))) {
                        posRequest.Card = new FWCardInfo();
                        if (!string.IsNullOrWhiteSpace(input.NameOnCard))
                            posRequest.Card.NameOnCard = input.NameOnCard;
                        if (!string.IsNullOrWhiteSpace(input.Token)) {
                            posRequest.Card.CardType = "token";
                            posRequest.Card.CardNo = input.Token;
                        }
                    }
                }
                else if (input.SaleType == TokenSaleTypes.Installment && input.Installment != null) {
                    posRequest.AuthService.Recurring = YesOrNo.Yes;
                    posRequest.AuthService.InstallmentCount = input.Installment.Total.ToString();
                    posRequest.AuthService.InstallmentNumber = input.Installment.No.ToString();
                    if (input.Installment.No == 1)
                        posRequest.AuthService.CommerceIndicator = CommerceIndicators.MailOrderOrTelephoneOrder;
                    else {
                        posRequest.AuthService.CommerceIndicator = CommerceIndicators.Recurring;
                        posRequest.Card = new FWCardInfo();
                        posRequest.Card.CardType = "token";
                        posRequest.Card.CardNo = input.Token;
                    }
                }
                else if (input.SaleType == TokenSaleTypes.Unscheduled) {
                    posRequest.AuthService.IndustryDataType = industryDataType;
                    posRequest.AuthService.CommerceIndicator = CommerceIndicators.Unscheduled;

                    if (!string.IsNullOrWhiteSpace(input.CofComplianceData)) {
                        posRequest.AuthService.CofComplianceData = input.CofComplianceData;
                        posRequest.AuthService.CofIndicator = FWCofIndicators.Use;
                    }

                    if ((!string.IsNullOrWhiteSpace(input.NameOnCard)) || (!string.IsNullOrWhiteSpace(input.Token))) {
                        posRequest.Card = new FWCardInfo();
                        if (!string.IsNullOrWhiteSpace(input.NameOnCard))
                            posRequest.Card.NameOnCard = input.NameOnCard;
                        if (!string.IsNullOrWhiteSpace(input.Token)) {
                            posRequest.Card.CardType = "token";
                            posRequest.Card.CardNo = input.Token;
                        }
                    }

                    posRequest.CaptureService = new FWCaptureInfo(true);
                }
                else if (input.SaleType == TokenSaleTypes.Capture) {
                    posRequest.AuthService = null;
                    if (!string.IsNullOrWhiteSpace(input.NameOnCard)) {
                        posRequest.Card = new FWCardInfo();
                        posRequest.Card.NameOnCard = input.NameOnCard;
                    }
                    posRequest.OrderRequestID = input.GatewayTransactionID;
                    posRequest.CaptureService = new FWCaptureInfo(true);
                    posRequest.CaptureService.IndustryDataType = industryDataType;
                }
                else if (input.SaleType == TokenSaleTypes.DelayedCharge) {
                    if (!string.IsNullOrWhiteSpace(input.NameOnCard)) {
                        posRequest.Card = new FWCardInfo();
                        if (!string.IsNullOrWhiteSpace(input.NameOnCard))
                            posRequest.Card.NameOnCard = input.NameOnCard;
                    }
                    posRequest.AuthService.IndustryDataType = industryDataType;
                    posRequest.AuthService.AuthType = FWAuthTypes.Link;
                    posRequest.AuthService.CommerceIndicator = CommerceIndicators.DelayedCharges;
                    posRequest.OrderRequestID = input.GatewayTransactionID;
                    posRequest.CaptureService = new FWCaptureInfo(true);
                }
                else if (input.SaleType == TokenSaleTypes.NoShow) {
                    if (!string.IsNullOrWhiteSpace(input.NameOnCard)) {
                        posRequest.Card = new FWCardInfo();
                        if (!string.IsNullOrWhiteSpace(input.NameOnCard))
                            posRequest.Card.NameOnCard = input.NameOnCard;
                    }
                    posRequest.AuthService.AuthType = FWAuthTypes.Link;
                    posRequest.AuthService.IndustryDataType = industryDataType;
                    posRequest.OrderRequestID = input.GatewayTransactionID;
                    posRequest.CaptureService = new FWCaptureInfo(true);
                }

                // A token is created only when the request does not already charge a token.
                // string.Compare returns nonzero for a null CardType, so a card block holding only
                // a name, as in the Capture branch, still allows token creation.
                if ((posRequest.Card == null) || (string.Compare(posRequest.Card.CardType, "token", true) != 0)) {
                    if (input.CreateToken)
                        posRequest.TokenCreateService = new FWTokenCreateServiceInfo(true);
                }
                posRequest.Comments = input.Remarks;

                // The invoice header is added only when an invoice number is given, unlike the
                // MOTO sale, which always adds it.
                if (!string.IsNullOrWhiteSpace(input.InvoiceNo)) {
                    posRequest.InvoiceHeader = new FWInvoiceInfo();
                    posRequest.InvoiceHeader.InvoiceNumber = input.InvoiceNo;
                }

                posRequest.PurchaseTotals = new FWPurchaseInfo();
                posRequest.PurchaseTotals.TaxAmount = input.TaxAmount;
                posRequest.PurchaseTotals.GrandTotalAmount = input.Amount;
                posRequest.PurchaseTotals.PurchaserCode = input.PurchaserID;

                if (input.HotelData != null) {
                    posRequest.HotelData = new FWHotelData();
                    // Same day-count rule as the MOTO sale; here room tax is also sent and the
                    // NoShow flag follows the sale type.
                    posRequest.HotelData.ExpectedDuration = input.HotelData.CheckoutOn.Subtract(input.HotelData.CheckinOn).Days;
                    posRequest.HotelData.CheckinDate = input.HotelData.CheckinOn;
                    posRequest.HotelData.CheckoutDate = input.HotelData.CheckoutOn;
                    posRequest.HotelData.RoomRate = input.HotelData.RoomRate;
                    posRequest.HotelData.RoomTax = input.HotelData.RoomTax;
                    posRequest.HotelData.FolioNumber = input.HotelData.FolioNo;
                    posRequest.HotelData.NoShow = (input.SaleType == TokenSaleTypes.NoShow ? YesOrNo.Yes : YesOrNo.No);
                }
                else {
                    posRequest.Items = new List<FWItemInfo>();
                    if (input.Items?.Count > 0) {
                        foreach (var item in input.Items) {
                            posRequest.Items.Add(new FWItemInfo() {
                                ID = item.ID,
                                Description = item.Description,
                                Qty = item.Qty,
                                TaxAmount = item.TaxAmount,
                                Amount = item.Amount,
                                Name = item.Description,
                                UnitPrice = item.Amount,
                                SaleCode = SaleCodes.Sale
                            });
                        }
                    }
                    else {
                        // The default line here sends zero tax, unlike the 20% default in the MOTO
                        // sale.
                        posRequest.Items.Add(new FWItemInfo() {
                            Amount = input.Amount,
                            Description = "Accommodation",
                            ID = "101",
                            Qty = 1,
                            TaxAmount = 0,
                            Name = "Accommodation",
                            UnitPrice = input.Amount,
                            SaleCode = SaleCodes.Sale
                        });
                    }
                }
                // Like the MOTO sale, passes the caller's auto-cancel flag and timeout.
                output = await ProcessDataAsync(posRequest, input.AutoTimeoutCancel, input.Timeout);
            }
            catch (Exception e) {
                output.ErrorMessage = e.ToString();
                // The whole input is logged as JSON text, so every field the serializer includes
                // ends up in the log.
                Logger.LogError(e, "Input: " + input?.ToJsonText());
            }

            return output;
        }

        /// <summary>
        /// Refunds against a stored token through the credit service, referencing the earlier
        /// gateway transaction and sending item detail and, optionally, hotel data.
        /// </summary>
        public async Task<FWTransactionOutput> MakeTokenRefundAsync(FWTokenRefundInput input) {
            FWTransactionOutput output = new FWTransactionOutput();

            try {
                FWRequest posRequest = new FWRequest();
                SetCredentials(posRequest);
                SetEnvironmentValues(posRequest, input);

                posRequest.MerchantReferenceCode = input.TransactionID;
                posRequest.OrderRequestID = input.GatewayTransactionID;

                posRequest.Card = new FWCardInfo();
                posRequest.Card.CardType = "token";
                posRequest.Card.CardNo = input.Token;
                posRequest.CreditService = new FWCreditServiceInfo(true);
                posRequest.Comments = input.Remarks;

                posRequest.PurchaseTotals = new FWPurchaseInfo();
                posRequest.PurchaseTotals.TaxAmount = input.TaxAmount;
                posRequest.PurchaseTotals.GrandTotalAmount = input.Amount;
                posRequest.PurchaseTotals.PurchaserCode = input.PurchaserID;

                // Unlike the sale methods, hotel data here does not replace the item list; items
                // are always added below, so a request with hotel data carries both.
                if (input.HotelData != null) {
                    posRequest.HotelData = new FWHotelData();
                    posRequest.HotelData.ExpectedDuration = input.HotelData.CheckoutOn.Subtract(input.HotelData.CheckinOn).Days;
                    posRequest.HotelData.CheckinDate = input.HotelData.CheckinOn;
                    posRequest.HotelData.CheckoutDate = input.HotelData.CheckoutOn;
                    posRequest.HotelData.RoomRate = input.HotelData.RoomRate;
                    posRequest.HotelData.NoShow = YesOrNo.No;
                    posRequest.HotelData.FolioNumber = input.HotelData.FolioNo;
                }
                posRequest.Items = new List<FWItemInfo>();
                if (input.Items?.Count > 0) {
                    foreach (var item in input.Items) {
                        posRequest.Items.Add(new FWItemInfo() {
                            ID = item.ID,
                            Description = item.Description,
                            Qty = item.Qty,
                            TaxAmount = item.TaxAmount,
                            Amount = item.Amount,
                            Name = item.Description,
                            UnitPrice = item.Amount,
                            SaleCode = SaleCodes.Sale
                        });
                    }
                }
                else {
                    // The default refund line covers the whole amount with zero tax.
                    posRequest.Items.Add(new FWItemInfo() {
                        Amount = input.Amount,
                        Description = "Accommodation",
                        ID = "101",
                        Qty = 1,
                        TaxAmount = 0,
                        Name = "Accommodation",
                        UnitPrice = input.Amount,
                        SaleCode = SaleCodes.Sale
                    });
                }

                output = await ProcessDataAsync(posRequest, input.AutoTimeoutCancel, input.Timeout);
            }
            catch (Exception e) {
                output.ErrorMessage = e.ToString();
                Logger.LogError(e, "Input: " + input?.ToJsonText());
            }

            return output;
        }

        /// <summary>
        /// Refunds an earlier gateway transaction by id alone, without card details; a folio number
        /// switches the credit service to hotel industry data.
        /// </summary>
        public async Task<FWTransactionOutput> MakeRefundAsync(FWRefundInput input) {
            FWTransactionOutput output = new FWTransactionOutput();

            try {
                FWRequest posRequest = new FWRequest();
                SetCredentials(posRequest);
                SetEnvironmentValues(posRequest, input);

                posRequest.MerchantReferenceCode = input.TransactionID;
                posRequest.OrderRequestID = input.GatewayTransactionID;

                FWIndustryDataTypes industryDataType = FWIndustryDataTypes.None;
                if (!string.IsNullOrWhiteSpace(input.FolioNo))
                    industryDataType = FWIndustryDataTypes.Hotel;

                posRequest.CreditService = new FWCreditServiceInfo(true);
                posRequest.CreditService.IndustryDataType = industryDataType;
                posRequest.Comments = input.Remarks;

                // An invoice number takes precedence: when both it and a folio number are given,
                // no hotel block is sent, though the industry type is still Hotel.
                if (!string.IsNullOrWhiteSpace(input.InvoiceNo)) {
                    posRequest.InvoiceHeader = new FWInvoiceInfo();
                    posRequest.InvoiceHeader.InvoiceNumber = input.InvoiceNo;
                }
                else if (!string.IsNullOrWhiteSpace(input.FolioNo)) {
                    posRequest.HotelData = new FWHotelData();
                    // RoomRateUnit is explicitly cleared, and only the folio number is filled in
                    // the hotel block.
                    posRequest.HotelData.RoomRateUnit = null;
                    posRequest.HotelData.FolioNumber = input.FolioNo;
                }

                // This refund sends no tax amount and no items, only the grand total and purchaser
                // code.
                posRequest.PurchaseTotals = new FWPurchaseInfo();
                posRequest.PurchaseTotals.GrandTotalAmount = input.Amount;
                posRequest.PurchaseTotals.PurchaserCode = input.PurchaserID;

                output = await ProcessDataAsync(posRequest, input.AutoTimeoutCancel, input.Timeout);
            }
            catch (Exception e) {
                output.ErrorMessage = e.ToString();
                Logger.LogError(e, "Input: " + input?.ToJsonText());
            }

            return output;
        }

        /// <summary>
        /// Voids an earlier gateway transaction by id, adding a hotel block with only the folio
        /// number when one is given.
        /// </summary>
        public async Task<FWTransactionOutput> MakeVoidAsync(FWVoidInput input) {
            FWTransactionOutput output = new FWTransactionOutput();

            try {
                FWRequest posRequest = new FWRequest();
                SetCredentials(posRequest);
                SetEnvironmentValues(posRequest, input);

                posRequest.MerchantReferenceCode = input.TransactionID;
                posRequest.OrderRequestID = input.GatewayTransactionID;
                posRequest.VoidService = new FWVoidServiceInfo(true);

                if (!string.IsNullOrWhiteSpace(input.FolioNo)) {
                    posRequest.HotelData = new FWHotelData();
                    posRequest.HotelData.RoomRateUnit = null;
                    posRequest.HotelData.FolioNumber = input.FolioNo;
                }

                // A void never triggers an automatic reversal, and it passes 0 for the timeout
                // rather than a caller value.
                output = await ProcessDataAsync(posRequest, false, 0);
            }
            catch (Exception e) {
                output.ErrorMessage = e.ToString();
                Logger.LogError(e, "Input: " + input?.ToJsonText());
            }

            return output;
        }

        /// <summary>
        /// Sends an end-of-day request carrying only credentials, client metadata and the
        /// end-of-day service.
        /// </summary>
        public async Task<FWTransactionOutput> DoDayEndAsync(FWEODInput input) {
            FWTransactionOutput output = new FWTransactionOutput();

            try {
                FWRequest posRequest = new FWRequest();
                SetCredentials(posRequest);
                SetEnvironmentValues(posRequest, input);

                posRequest.EodService = new FWEodServiceInfo(true);

                output = await ProcessDataAsync(posRequest, false, 0);
            }
            catch (Exception e) {
                output.ErrorMessage = e.ToString();
                Logger.LogError(e, "Input: " + input?.ToJsonText());
            }

            return output;
        }

        /// <summary>
        /// Sends a timeout reversal for a request that was already posted. The JSON round trip
        /// yields a separate copy, so the caller's request object is not changed, and the copy
        /// keeps every service block of the original with the reversal service added.
        /// </summary>
        public async Task<FWTransactionOutput> DoTimeoutReversalAsync(FWRequest input) {
            FWTransactionOutput output = new FWTransactionOutput();
            try {
                var cancelRequest = input.ToJsonText().ToJsonObject<FWRequest>();
                // An empty item list is replaced by null; a null list stays null, because the
                // lifted comparison is false.
                if (cancelRequest.Items?.Count == 0)
                    cancelRequest.Items = null;
                cancelRequest.TORService = new FWTimeoutReversalServiceInfo(true);
                // Auto cancel is passed as false, so a reversal that itself times out or returns
                // one of the listed codes does not start another reversal; this stops
                // ProcessDataAsync and this method from calling each other in a loop.
                output = await ProcessDataAsync(cancelRequest, false, 0);
            }
            catch (Exception ex) {
                output.ErrorMessage = ex.ToString();
                // Only the merchant reference code is logged, not the full request.
                Logger.LogError(ex, "Input: " + input?.MerchantReferenceCode);
            }

            return output;
        }
        #endregion

        /// <summary>
        /// Posts one request and builds the output. IsSuccess means the HTTP call succeeded and a
        /// reply was parsed; whether the payment went through is in Result.IsApproved and Status.
        /// Exceptions are caught here too, so a reversal failure shows up in Cancel.ErrorMessage
        /// instead of propagating.
        /// </summary>
        private async Task<FWTransactionOutput> ProcessDataAsync(FWRequest request, bool autoTimeoutCancel, int timeout = 0) {
            FWTransactionOutput output = new FWTransactionOutput();
            try {
                // The serialized request is wrapped in the SOAP envelope and posted as XML with
                // the caller's timeout.
                output.HttpResult = await PostAsync(new HttpInput() {
                    Url = GetUrl(),
                    RequestData = GetRequestXML(request.ToXmlString()),
                    ContentType = HttpInput.XML_CONTENT_TYPE,
                    Timeout = timeout
                });

                // On a request-timeout status no response parsing happens, so IsSuccess stays
                // false and Result stays null; Cancel is set only when auto cancel is on.
                if (output.HttpResult.StatusCode == HttpStatusCode.RequestTimeout) {
                    if (autoTimeoutCancel)
                        output.Cancel = await DoTimeoutReversalAsync(request);
                }
                else {
                    // Any other non-success status leaves only HttpResult set. On success, Result
                    // can still be null when the reply can't be parsed, which is why the
                    // reason-code check below tests it for null first.
                    if (output.HttpResult.IsSuccess) {
                        output.IsSuccess = true;
                        output.Result = GetTransactionData(output.HttpResult.RawResponse);
                        // These four gateway reason codes also trigger a reversal when auto cancel
                        // is on, even though the HTTP call itself succeeded.
                        if ((output.Result != null) && ((output.Result.ReasonCode == "3029") ||
                            (output.Result.ReasonCode == "3033") || (output.Result.ReasonCode == "3034") || (output.Result.ReasonCode == "3137"))) 
                            if (autoTimeoutCancel)
                                output.Cancel = await DoTimeoutReversalAsync(request);
                    }
                }
            }
            catch (Exception e) {
                output.ErrorMessage = e.ToString();
                Logger.LogError(e, "Input: " + request?.MerchantReferenceCode);
            }

            return output;
        }

        /// <summary>
        /// Copies the store id, terminal id and key from the config onto the request; every public
        /// method except the timeout reversal calls it, and the reversal inherits them from the
        /// copied request.
        /// </summary>
        void SetCredentials(FWRequest posRequest) {
            posRequest.StoreId = _config.StoreId;
            posRequest.TerminalId = _config.TerminalId;
            posRequest.ESKey = _config.ESKey;
        }

        /// <summary>
        /// Each of the four metadata fields falls back to a default when the input leaves it blank.
        /// The application name default fills both the selling-system and middleware names, and the
        /// version default fills both versions, so each field falls back separately.
        /// </summary>
        void SetEnvironmentValues(FWRequest posRequest, FWTransactionInput input) {
            var defName = GetClientApplication();
            var defVersion = GetClientApplicationVersion(ServiceTypes.Freeway);
            posRequest.ClientMetadata = new FWClientMetadataInfo();
            posRequest.ClientMetadata.SellingSystemName = input.SellingSystemName;
            posRequest.ClientMetadata.SellingSystemVersion = input.SellingSystemVersion;
            posRequest.ClientMetadata.SellingMiddlewareName = input.MiddlewareName;
            posRequest.ClientMetadata.SellingMiddlewareVersion = input.MiddlewareVersion;
            if (string.IsNullOrWhiteSpace(posRequest.ClientMetadata.SellingSystemName))
                posRequest.ClientMetadata.SellingSystemName = defName;
            if (string.IsNullOrWhiteSpace(posRequest.ClientMetadata.SellingSystemVersion))
                posRequest.ClientMetadata.SellingSystemVersion = defVersion;
            if (string.IsNullOrWhiteSpace(posRequest.ClientMetadata.SellingMiddlewareName))
                posRequest.ClientMetadata.SellingMiddlewareName = defName;
            if (string.IsNullOrWhiteSpace(posRequest.ClientMetadata.SellingMiddlewareVersion))
                posRequest.ClientMetadata.SellingMiddlewareVersion = defVersion;
        }

        /// <summary>
        /// Only the domain comes from config; the scheme and service path are fixed.
        /// </summary>
        string GetUrl() {
            return "https://" + _config.FreewayUrlDomain + "/Freeway/Service.asmx";
        }

        /// <summary>
        /// Returns null when the reply can't be turned into a submit result; otherwise maps the
        /// decision, amounts, token, gateway id and card details.
        /// </summary>
        FWTransactionResult? GetTransactionData(string responseXml) {
            FWTransactionResult output = null;

            var item = GetResponseObject(responseXml);
            if (item != null) {
                output = new FWTransactionResult();
                output.Result = item;
                output.TransactionStatus = item.Decision;
                output.ReasonCode = item.ReasonCode;
                // The match ignores case, so "accept" also approves. Only an approve decision sets
                // IsApproved; a reject maps to Declined and anything else to Error.
                if (string.Compare(output.TransactionStatus, DECISION_APPROVE, true) == 0) {
                    output.IsApproved = true;
                    output.Status = FreedomPay.Domain.HPC.FPTransactionStatus.Approved;
                }
                else if (string.Compare(output.TransactionStatus, DECISION_REJECT, true) == 0)
                    output.Status = FreedomPay.Domain.HPC.FPTransactionStatus.Declined;
                else
                    output.Status = FreedomPay.Domain.HPC.FPTransactionStatus.Error;

                // Amount and approval code come from the first reply block present, checked in the
                // order auth, capture, credit; a sale that returns both auth and capture replies
                // reports the auth values.
                if (item.AuthReply != null) {
                    output.ApprovedAmount = item.AuthReply.Amount;
                    output.ApprovalCode = item.AuthReply.AuthorizationCode;
                }
                else if (item.CaptureReply != null) {
                    output.ApprovedAmount = item.CaptureReply.Amount;
                    output.ApprovalCode = item.CaptureReply.AuthorizationCode;
                }
                else if (item.CreditReply != null) {
                    output.ApprovedAmount = item.CreditReply.Amount;
                    output.ApprovalCode = item.CreditReply.AuthorizationCode;
                }

                if (item.TokenInformation != null) {
                    output.Token = item.TokenInformation.Token;
                }

                // The gateway's request id becomes GatewayTransactionID, which callers pass back
                // as the reference for capture, delayed charge, no-show, refund and void.
                output.GatewayTransactionID = item.RequestID;

                // Card details are filled only when token information carries a non-blank masked
                // account number.
                if ((item.TokenInformation != null) && (!string.IsNullOrWhiteSpace(item.TokenInformation.AccountNumberMasked))) {
                    output.Card = new FreedomPay.Domain.HPC.FPCardOutput();
                    output.Card.MaskedCardNo = item.TokenInformation.AccountNumberMasked;
                    output.Card.CardType = item.TokenInformation.CardType;
                    output.Card.IssuerName = item.TokenInformation.IssuerName;
                    // The expiry year is taken as two digits and offset by 2000, and the date is
                    // set to the last day of the month by taking day 1, adding a month and
                    // subtracting a day, so month 4 gives the 30th. A zero year skips this step;
                    // an out-of-range month makes DateTime throw, which is logged and leaves
                    // ExpiryDate unset.
                    if (item.TokenInformation.CardExpirationYear > 0) {
                        try {
                            var month = item.TokenInformation.CardExpirationMonth;
                            var year = 2000 + item.TokenInformation.CardExpirationYear;
                            output.Card.ExpiryDate = new DateTime(year, month, 1).AddMonths(1).AddDays(-1);
                        }
                        catch (Exception e) {
                            Logger.LogError(e, $"Input: {responseXml}");
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Finds the first element named SubmitResponse anywhere in the reply, matching by local
        /// name regardless of namespace, and deserializes its first child. Without that element the
        /// whole reply text is deserialized as-is. Parse failures, and an empty SubmitResponse
        /// whose FirstNode is null, are caught and logged, and null is returned.
        /// </summary>
        FWSubmitResult? GetResponseObject(string responseXml) {
            FWSubmitResult?output = null;

            try {
                var result = XDocument.Parse(responseXml);
                var item = result.Descendants().FirstOrDefault(d => d.Name.LocalName == "SubmitResponse");

                if (item != null)
                    responseXml = item.FirstNode.ToString();

                if (!string.IsNullOrWhiteSpace(responseXml)) {
                    // Only this exact default-namespace attribute text is removed before
                    // deserializing; the declaration written any other way is left in place.
                    responseXml = responseXml.Replace("xmlns=\"http://freeway.freedompay.com/\"", "");
                    output = responseXml.ToXmlObject<FWSubmitResult>();
                }

            }
            catch (Exception e) {
                Logger.LogError(e, "Input: " + responseXml);
            }

            return output;
        }

        /// <summary>
        /// Places the serialized request inside a Submit element in the gateway's namespace within
        /// a SOAP 1.1 body. The text is inserted as-is without escaping, so it must already be
        /// well-formed XML.
        /// </summary>
        string GetRequestXML(string xml) {
            return $@"<soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""
                    xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                    xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
                        <soap:Body>
                            <Submit xmlns=""http://freeway.freedompay.com/"">
                               {xml}
                            </Submit>
                        </soap:Body>
                    </soap:Envelope>";
        }
    }

}
