/*
 * Builds point-of-sale payment requests from caller input, posts them as XML over HTTP to the
 * host:port endpoint given at construction, and turns the XML reply into a transaction result. The
 * requests cover sales, token sales, authorizations, captures, refunds, voids, online/offline
 * switching, replay status, end of day and cancels. Each public async method fills a new
 * POSRequest, using SetEnvironmentValues for selling-system fields and the shared configuration
 * for store and terminal ids, then hands it to ProcessDataAsync. ProcessDataAsync posts the
 * request, parses the reply through GetResponseObject and GetTransactionData, and may send a
 * cancel on timeout or on certain error codes. The preauthorization methods only reshape their
 * input and delegate to AuthorizationAsync or CaptureAsync. Exceptions in each public async method
 * are caught and returned in ErrorMessage rather than thrown.
 */
namespace GALDELOR.FreedomPay.Services
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading.Tasks;
    using GALDELOR.FreedomPay.Domain;
    using GALDELOR.FreedomPay.Domain.HPC;
    using GALDELOR.FreedomPay.Domain.POS;
    using GALDELOR.FreedomPay.Interfaces;
    using Microsoft.Extensions.Logging;
    using System.Net.Http;

    /// <summary>
    /// POS Service
    /// </summary>
    /// <seealso cref="GALDELOR.FreedomPay.Services.GALDELORService" />
    /// <seealso cref="T:GALDELOR.FreedomPay.Interfaces.IPOSService" />
    public class POSService : GALDELORService, IPOSService
    {
        /// <summary>
        /// The decision approve
        /// </summary>
        private const string DECISION_APPROVE = "A";

        /// <summary>
        /// The decision reject
        /// </summary>
        private const string DECISION_REJECT = "R";

        /// <summary>
        /// The decision failure
        /// </summary>
        private const string DECISION_FAILURE = "F";

        /// <summary>
        /// The decision error
        /// </summary>
        private const string DECISION_ERROR = "E";

        /// <summary>
        /// The configuration
        /// </summary>
        private ConfigInfo _config = null;

        /// <summary>
        /// The lane identifier
        /// </summary>
        private int _laneID = 1;

        /// <summary>
        /// The ip address
        /// </summary>
        private string _ipAddress = "127.0.0.1:1011";

        /// <summary>
        /// Initializes a new instance of the <see cref="POSService"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="config">The configuration.</param>
        /// <param name="laneID">The lane identifier.</param>
        /// <param name="ipAddress">The ip address.</param>
        public POSService(ILogger logger, ConfigInfo config, int laneID = 1, string ipAddress = "127.0.0.1:1011", IHttpClientFactory? httpClientFactory = null) : base(logger, httpClientFactory)
        {
            // The config must not be null: the FCC check below dereferences it, and every request
            // method later reads StoreId and TerminalId from this same object.
            _config = config;
            _laneID = laneID;
            _ipAddress = ipAddress;

            // When the FCC section carries a non-blank StoreId, that section's StoreId and
            // TerminalId replace the top-level ones for the life of this service. TerminalId is
            // copied even when it is blank, because only StoreId is tested.
            if (!string.IsNullOrWhiteSpace(_config.FCC?.StoreId))
            {
                // This writes into the config object itself, so any later read of StoreId or
                // TerminalId, here or by whoever holds the same config, sees the FCC values.
                _config.StoreId = _config.FCC.StoreId;
                _config.TerminalId = _config.FCC.TerminalId;
            }
        }

        /// <summary>
        /// Changes the offline status asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> ChangeOfflineStatusAsync(POSChangeOfflineStatusInput input)
        {
            // The output is created before the try so that the catch always has an object to put
            // ErrorMessage on. The caller therefore never gets null back.
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                POSRequest posRequest = new POSRequest();

                // A true Offline flag asks the endpoint to go offline, and false asks it to come
                // back online. There is no separate query form.
                if (input.Offline)
                    posRequest.RequestType = POSRequestTypes.GoOffline;
                else
                    posRequest.RequestType = POSRequestTypes.GoOnline;

                // The input must not be null. SetEnvironmentValues reads it first, so a null input
                // throws there, and the catch returns an output holding only ErrorMessage without
                // anything being sent.
                this.SetEnvironmentValues(posRequest, input);

                posRequest.StoreId = _config.StoreId;
                posRequest.TerminalId = _config.TerminalId;

                // Auto-cancel is off for status changes, and the timeout argument is left at its
                // default of 0, which is passed through unchanged to the HTTP input.
                output = await this.ProcessDataAsync(posRequest, false);
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
            }
            return output;
        }

        /// <summary>
        /// Gets the offline transaction status asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> GetOfflineTransactionStatusAsync(POSOfflineStatusInput input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                POSRequest posRequest = new POSRequest();
                // A replay-status query names the transaction it asks about through RequestId,
                // which is filled from the caller's gateway transaction id below.
                posRequest.RequestType = POSRequestTypes.GetReplayStatus;
                this.SetEnvironmentValues(posRequest, input);

                posRequest.StoreId = _config.StoreId;
                posRequest.TerminalId = _config.TerminalId;
                // The gateway transaction id is the RequestID from an earlier reply, which
                // GetTransactionData copies into GatewayTransactionID.
                posRequest.RequestId = input.GatewayTransactionID;

                output = await this.ProcessDataAsync(posRequest, false);
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
            }
            return output;
        }

        /// <summary>
        /// Ends the of day asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> EndOfDayAsync(POSEndOfDayInput input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                POSRequest posRequest = new POSRequest();
                posRequest.RequestType = POSRequestTypes.EodSettlement;
                this.SetEnvironmentValues(posRequest, input);
                posRequest.StoreId = _config.StoreId;
                posRequest.TerminalId = _config.TerminalId;
                // The merchant reference is sent only when the caller gave a non-blank transaction
                // id. Otherwise the request carries none and settles without it.
                if (!string.IsNullOrWhiteSpace(input.TransactionID))
                    posRequest.MerchantReferenceCode = input.TransactionID;

                output = await this.ProcessDataAsync(posRequest, false);
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
            }
            return output;
        }

        /// <summary>
        /// Voids the transaction asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> VoidTransactionAsync(POSVoidInput input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                POSRequest posRequest = new POSRequest();
                posRequest.RequestType = POSRequestTypes.Void;
                this.SetEnvironmentValues(posRequest, input);

                posRequest.StoreId = _config.StoreId;
                posRequest.TerminalId = _config.TerminalId;
                // A blank invoice number is simply omitted, whereas the merchant reference and
                // gateway id below are always copied, even when null.
                if (!string.IsNullOrWhiteSpace(input.InvoiceNo))
                    posRequest.InvoiceNumber = input.InvoiceNo;
                posRequest.MerchantReferenceCode = input.TransactionID;
                // A void names the transaction it reverses by its gateway id in RequestId, and
                // repeats the amount in ChargeAmount.
                posRequest.RequestId = input.GatewayTransactionID;
                posRequest.ChargeAmount = input.Amount;

                output = await this.ProcessDataAsync(posRequest, false);
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
            }
            return output;
        }

        /// <summary>
        /// Preauthorizations the asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> PreauthorizationAsync(POSPreauthInput input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                // Fields not listed in this initializer, such as TaxAmount, AutoTimeoutCancel and
                // Timeout, keep whatever defaults POSAuthInput gives them. A preauthorization
                // therefore runs with those defaults, not with caller-supplied values.
                POSAuthInput pInput = new POSAuthInput
                {
                    Amount = input.Amount,
                    SellingSystemName = input.SellingSystemName,
                    MiddlewareName = input.MiddlewareName,
                    MiddlewareVersion = input.MiddlewareVersion,
                    TransactionID = input.TransactionID,
                    InvoiceNo = input.InvoiceNo,
                    AllowPartialAmount = input.AllowPartialAmount,
                    UseDCC = input.UseDCC,
                    Token = input.Token,
                    CardNo = input.CardNo,
                    CvvNo = input.CvvNo,
                    NameOnCard = input.NameOnCard,
                    CreateToken = input.CreateToken,
                    EnableAVS = input.EnableAVS,
                    BillToPostalCode = input.BillToPostalCode,
                    DynamicExpirationToken = input.DynamicExpirationToken,
                    ExipryDate = input.ExipryDate,
                    GatewayTransactionID = input.GatewayTransactionID,
                    SellingSystemVersion = input.SellingSystemVersion,
                    Items = input.Items,
                    FloorLimit = input.FloorLimit,
                    HotelData = input.HotelData,
                    TransactionType = input.TransactionType
                };

                // AuthorizationAsync catches its own exceptions and returns them in ErrorMessage,
                // so this catch only sees failures while building pInput, for example a null
                // input.
                output = await this.AuthorizationAsync(pInput);
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
            }
            return output;
        }

        /// <summary>
        /// Preauthorizations the topup asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> PreauthorizationTopupAsync(POSPreauthTopupInput input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                // Only the amount, references and item data are carried over. Token and card are
                // left at their defaults, and the top-up names the original by its gateway id.
                POSAuthInput pInput = new POSAuthInput
                {
                    TransactionType = POSTransactionTypes.GatewayTransactionID,
                    Amount = input.Amount,
                    SellingSystemName = input.SellingSystemName,
                    MiddlewareName = input.MiddlewareName,
                    MiddlewareVersion = input.MiddlewareVersion,
                    TransactionID = input.TransactionID,
                    InvoiceNo = input.InvoiceNo,
                    GatewayTransactionID = input.GatewayTransactionID,
                    SellingSystemVersion = input.SellingSystemVersion,
                    Items = input.Items,
                    FloorLimit = input.FloorLimit,
                    HotelData = input.HotelData
                };

                // Because TransactionType is GatewayTransactionID, AuthorizationAsync takes its
                // RequestId branch and sends the original's gateway id. CreateToken stays false,
                // so no token is requested.
                output = await this.AuthorizationAsync(pInput);
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
            }
            return output;
        }

        /// <summary>
        /// Preauthorizations the sale asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> PreauthorizationSaleAsync(POSPreauthSaleInput input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                // A preauthorized amount is settled as a capture that references the original
                // through GatewayTransactionID. AutoTimeoutCancel and Timeout are not copied and
                // stay at POSCaptureInput's defaults.
                POSCaptureInput pInput = new POSCaptureInput
                {
                    Amount = input.Amount,
                    TaxAmount = input.TaxAmount,
                    SellingSystemName = input.SellingSystemName,
                    SellingSystemVersion = input.SellingSystemVersion,
                    MiddlewareName = input.MiddlewareName,
                    MiddlewareVersion = input.MiddlewareVersion,
                    TransactionID = input.TransactionID,
                    InvoiceNo = input.InvoiceNo,
                    GatewayTransactionID = input.GatewayTransactionID,
                    HotelData = input.HotelData,
                    Items = input.Items,
                    FloorLimit = input.FloorLimit
                };
                // Errors inside CaptureAsync come back in its own output. The local catch covers
                // only the copy step above.
                output = await this.CaptureAsync(pInput);
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
            }
            return output;
        }

        /// <summary>
        /// Sales the asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> SaleAsync(POSSaleInput input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                POSRequest posRequest = new POSRequest();
                // The selling-system fields are filled first, and the remaining request fields are
                // set below. The two sets do not overlap, so this order does not change the
                // result.
                this.SetEnvironmentValues(posRequest, input);

                posRequest.RequestType = POSRequestTypes.Sale;
                posRequest.ChargeAmount = input.Amount;
                posRequest.TaxAmount = input.TaxAmount;
                posRequest.StoreId = _config.StoreId;
                posRequest.TerminalId = _config.TerminalId;
                // A lane id of 0 or less leaves LaneId at POSRequest's default. The Token branch
                // further down clears it again in any case.
                if (this._laneID > 0)
                    posRequest.LaneId = this._laneID;
                // A floor limit of 0 or less is not sent at all, rather than being sent as zero.
                if (input.FloorLimit > 0)
                    posRequest.FloorLimit = input.FloorLimit;

                posRequest.MerchantReferenceCode = input.TransactionID;
                posRequest.InvoiceNumber = input.InvoiceNo;

                // Asking for a token sets the same TokenType value used by every token path in
                // this file. Dynamic expiry is only flagged when a token is being created.
                if (input.CreateToken)
                {
                    posRequest.TokenType = "6";
                    if (input.DynamicExpirationToken)
                        posRequest.TokenDynExp = "true";
                }
                if (input.EnableAVS)
                    posRequest.EnableAVS = YesOrNo.Yes;

                if (!string.IsNullOrWhiteSpace(input.BillToPostalCode))
                    posRequest.BillTo_PostalCode = input.BillToPostalCode;

                if (input.AllowPartialAmount)
                    posRequest.AllowPartial = YesOrNo.Yes;
                if (input.UseDCC)
                    posRequest.UseDCC = YesOrNo.Yes;
                // Of the non-normal sale types, only InitialRecurring changes the request here. It
                // forces the token type and marks the sale as recurring, and other types add
                // nothing in this method.
                if (input.SaleType != POSSaleTypes.Normal)
                {
                    if (input.SaleType == POSSaleTypes.InitialRecurring)
                    {
                        posRequest.TokenType = "6";
                        posRequest.Recurring = "true";
                    }
                }

                // Only one of these entry-mode branches applies. A TransactionType not listed here
                // adds no card, entry-mode or indicator fields.
                if (input.TransactionType == POSTransactionTypes.CardNotPresent)
                {
                    posRequest.CardNumber = input.CardNo;
                    // A card-not-present sale requires an expiry date. If ExipryDate is null,
                    // .Value throws, the catch returns only ErrorMessage and nothing is sent. The
                    // "MMyy" format gives a two-digit month followed by a two-digit year.
                    posRequest.ExpiryDate = input.ExipryDate.Value.ToString("MMyy");
                    if (!string.IsNullOrWhiteSpace(input.CvvNo))
                        posRequest.CvNumber = input.CvvNo;
                    if (!string.IsNullOrWhiteSpace(input.NameOnCard))
                        posRequest.NameOnCard = input.NameOnCard;
                }
                else if (input.TransactionType == POSTransactionTypes.Keyed)
                {
                    // Keyed and ForcedKey set different request fields to the same "keyed" value.
                    // ForcedKey uses ForcedEntryMode, while Keyed uses EntryMode.
                    posRequest.EntryMode = "keyed";
                }
                else if (input.TransactionType == POSTransactionTypes.ForcedKey)
                {
                    posRequest.ForcedEntryMode = "keyed";
                }
                else if (input.TransactionType == POSTransactionTypes.Moto)
                {
                    posRequest.CommerceIndicator = CommerceIndicators.MailOrderOrTelephoneOrder;
                }
                else if (input.TransactionType == POSTransactionTypes.Token)
                {
                    // Token sales drop the lane id that was set above, so the request carries no
                    // lane. The token itself travels as the card number, with CardType marking it
                    // as a token.
                    posRequest.LaneId = null;
                    posRequest.CardType = "token";
                    posRequest.CardNumber = input.Token;
                    // Unlike the card-not-present branch, a token sale tolerates a missing expiry
                    // date and simply omits it.
                    if (input.ExipryDate.HasValue)
                        posRequest.ExpiryDate = input.ExipryDate.Value.ToString("MMyy");
                }

                // With hotel data, tax and invoice number are cleared and the hotel fields replace
                // the item list, so Items stays at POSRequest's default. Without hotel data an
                // item list is always sent.
                if (input.HotelData != null)
                {
                    posRequest.TaxAmount = null;
                    posRequest.InvoiceNumber = null;
                    this.SetHotelInfo(posRequest, input.HotelData);
                }
                else
                {
                    posRequest.InvoiceNumber = input.InvoiceNo;
                    posRequest.Items = new List<POSItem>();
                    // Each item line carries the whole transaction amount as both total and unit
                    // price, not its own share. For example, an amount of 50 with two items sends
                    // two lines of 50 each, while each line's TaxAmount comes from the item
                    // itself.
                    if (input.Items?.Count > 0)
                    {
                        foreach (FPItem item in input.Items)
                        {
                            posRequest.Items.Add(new POSItem
                            {
                                TaxStatus = TaxStatusList.Included,
                                ProductSKU = item.ID,
                                ProductDescription = item.Description,
                                ProductName = item.Description,
                                Quantity = item.Qty,
                                TaxAmount = item.TaxAmount,
                                TotalAmount = input.Amount,
                                UnitPrice = input.Amount,
                                SaleCode = SaleCodes.Sale
                            });
                        }
                    }
                    else
                    {
                        // With no items, or a null list, a single placeholder line with quantity 1
                        // and zero tax carries the whole amount, so the request never has an empty
                        // item list.
                        posRequest.Items.Add(new POSItem
                        {
                            TaxStatus = TaxStatusList.Included,
                            ProductSKU = "101",
                            ProductDescription = "Accommodation",
                            ProductName = "Accommodation",
                            Quantity = 1,
                            TaxAmount = 0,
                            TotalAmount = input.Amount,
                            UnitPrice = input.Amount,
                            SaleCode = SaleCodes.Sale
                        });
                    }
                }

                // Sales pass the caller's AutoTimeoutCancel and Timeout, so a timed-out sale can
                // be cancelled automatically inside ProcessDataAsync.
                output = await this.ProcessDataAsync(posRequest, input.AutoTimeoutCancel, input.Timeout);

                // The card details from the reply are only patched when the reply produced a Card
                // and the caller sent a raw card number. The input supplies values only where the
                // reply left them empty.
                if (output.Result != null && !string.IsNullOrWhiteSpace(input.CardNo))
                {
                    if (output.Result.Card != null)
                    {
                        if (string.IsNullOrWhiteSpace(output.Result.Card.MaskedCardNo))
                            output.Result.Card.MaskedCardNo = GetMaskedCardNo(input.CardNo, 4, 4, '*');

                        // DateTime.MinValue here means GetTransactionData set no expiry, either
                        // because the reply had none or because parsing it failed.
                        if (output.Result.Card.ExpiryDate == DateTime.MinValue)
                        {
                            if (input.ExipryDate.HasValue)
                                output.Result.Card.ExpiryDate = input.ExipryDate.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
            }

            return output;
        }

        /// <summary>
        /// Pays using card token asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> TokenSaleAsync(TokenSaleInput input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                POSRequest posRequest = new POSRequest();
                this.SetEnvironmentValues(posRequest, input);

                posRequest.RequestType = POSRequestTypes.Sale;
                // Every token sale requests the token type, whatever its SaleType, and no lane id
                // is ever sent from this method.
                posRequest.TokenType = "6";
                posRequest.ChargeAmount = input.Amount;
                posRequest.TaxAmount = input.TaxAmount;
                if (input.FloorLimit > 0)
                    posRequest.FloorLimit = input.FloorLimit;

                posRequest.StoreId = _config.StoreId;
                posRequest.TerminalId = _config.TerminalId;
                posRequest.MerchantReferenceCode = input.TransactionID;
                posRequest.InvoiceNumber = input.InvoiceNo;
                posRequest.RequestId = input.GatewayTransactionID;
                // A Normal sale adds nothing beyond the common fields set above.
                if (input.SaleType == TokenSaleTypes.Normal)
                {
                }
                else
                {
                    // Both recurring kinds set the Recurring flag. Only a follow-up Recurring sale
                    // charges the stored token, while InitialRecurring sends no card or token
                    // fields from here.
                    if (input.SaleType == TokenSaleTypes.InitialRecurring || input.SaleType == TokenSaleTypes.Recurring)
                    {
                        posRequest.Recurring = "true";
                        if (input.SaleType == TokenSaleTypes.Recurring)
                        {
                            posRequest.CardType = "token";
                            posRequest.CardNumber = input.Token;
                            if (input.ExipryDate.HasValue)
                                posRequest.ExpiryDate = input.ExipryDate.Value.ToString("MMyy");
                        }
                    }
                    else if (input.SaleType == TokenSaleTypes.Installment && input.Installment != null)
                    {
                        posRequest.Recurring = "true";
                        // Total and No are sent as strings. For example, Total 3 and No 2 send
                        // InstallmentCount "3" and InstallmentNumber "2".
                        posRequest.InstallmentCount = input.Installment.Total.ToString();
                        posRequest.InstallmentNumber = input.Installment.No.ToString();
                        // The first installment is marked as mail or telephone order and sends no
                        // token. Every later installment is marked Recurring and charges the
                        // stored token, with its expiry if given.
                        if (input.Installment.No == 1)
                            posRequest.CommerceIndicator = CommerceIndicators.MailOrderOrTelephoneOrder;
                        else
                        {
                            posRequest.CommerceIndicator = CommerceIndicators.Recurring;
                            posRequest.CardType = "token";
                            posRequest.CardNumber = input.Token;
                            if (input.ExipryDate.HasValue)
                                posRequest.ExpiryDate = input.ExipryDate.Value.ToString("MMyy");
                        }
                    }
                    else if (input.SaleType == TokenSaleTypes.Unscheduled)
                    {
                        // An unscheduled sale charges the stored token under the Unscheduled
                        // indicator.
                        posRequest.CommerceIndicator = CommerceIndicators.Unscheduled;
                        posRequest.CardType = "token";
                        posRequest.CardNumber = input.Token;
                        if (input.ExipryDate.HasValue)
                            posRequest.ExpiryDate = input.ExipryDate.Value.ToString("MMyy");
                    }
                    else if (input.SaleType == TokenSaleTypes.DelayedCharge)
                    {
                        // DelayedCharge and NoShow set only their commerce indicator. No token or
                        // card number is added here, so the original is identified only by
                        // RequestId, which is set from GatewayTransactionID above.
                        posRequest.CommerceIndicator = CommerceIndicators.DelayedCharges;
                    }
                    else if (input.SaleType == TokenSaleTypes.NoShow)
                    {
                        posRequest.CommerceIndicator = CommerceIndicators.NoShow;
                    }
                }

                // The hotel and item handling is the same as in SaleAsync: hotel data replaces
                // tax, invoice and items, and otherwise each item line carries the full amount.
                if (input.HotelData != null)
                {
                    posRequest.TaxAmount = null;
                    posRequest.InvoiceNumber = null;
                    this.SetHotelInfo(posRequest, input.HotelData);
                }
                else
                {
                    posRequest.InvoiceNumber = input.InvoiceNo;
                    posRequest.Items = new List<POSItem>();
                    if (input.Items?.Count > 0)
                    {
                        foreach (FPItem item in input.Items)
                        {
                            posRequest.Items.Add(new POSItem
                            {
                                TaxStatus = TaxStatusList.Included,
                                ProductSKU = item.ID,
                                ProductDescription = item.Description,
                                ProductName = item.Description,
                                Quantity = item.Qty,
                                TaxAmount = item.TaxAmount,
                                TotalAmount = input.Amount,
                                UnitPrice = input.Amount,
                                SaleCode = SaleCodes.Sale
                            });
                        }
                    }
                    else
                    {
                        posRequest.Items.Add(new POSItem
                        {
                            TaxStatus = TaxStatusList.Included,
                            ProductSKU = "101",
                            ProductDescription = "Accommodation",
                            ProductName = "Accommodation",
                            Quantity = 1,
                            TaxAmount = 0,
                            TotalAmount = input.Amount,
                            UnitPrice = input.Amount,
                            SaleCode = SaleCodes.Sale
                        });
                    }
                }

                // Token sales forward the caller's auto-cancel and timeout settings in the same
                // way as SaleAsync.
                output = await this.ProcessDataAsync(posRequest, input.AutoTimeoutCancel, input.Timeout);
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
                this.Logger.LogError(ex, "GetTransactionData.Card");
            }
            return output;
        }

        /// <summary>
        /// Refunds the asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> RefundAsync(POSRefundInput input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                POSRequest posRequest = new POSRequest();
                this.SetEnvironmentValues(posRequest, input);

                // Refunds send the amount but never a tax amount.
                posRequest.RequestType = POSRequestTypes.Refund;
                posRequest.ChargeAmount = input.Amount;
                if (input.FloorLimit > 0)
                    posRequest.FloorLimit = input.FloorLimit;
                posRequest.StoreId = _config.StoreId;
                posRequest.TerminalId = _config.TerminalId;
                // LaneId is cleared first, so a lane id of 0 or less sends no lane instead of
                // POSRequest's default.
                posRequest.LaneId = null;
                if (this._laneID > 0)
                    posRequest.LaneId = this._laneID;

                posRequest.MerchantReferenceCode = input.TransactionID;
                posRequest.InvoiceNumber = input.InvoiceNo;

                // Token creation, partial amount, AVS, postal code and DCC are all set before the
                // entry-mode branch, so they apply to every refund type.
                if (input.CreateToken)
                {
                    posRequest.TokenType = "6";
                    if (input.DynamicExpirationToken)
                        posRequest.TokenDynExp = "true";
                }
                if (input.AllowPartialAmount)
                    posRequest.AllowPartial = YesOrNo.Yes;
                if (input.EnableAVS)
                    posRequest.EnableAVS = YesOrNo.Yes;

                if (!string.IsNullOrWhiteSpace(input.BillToPostalCode))
                    posRequest.BillTo_PostalCode = input.BillToPostalCode;

                if (input.UseDCC)
                    posRequest.UseDCC = YesOrNo.Yes;

                // Unlike SaleAsync, a card-not-present refund tolerates a missing expiry date and
                // leaves it out rather than throwing.
                if (input.TransactionType == POSTransactionTypes.CardNotPresent)
                {
                    posRequest.CardNumber = input.CardNo;
                    if (input.ExipryDate.HasValue)
                        posRequest.ExpiryDate = input.ExipryDate.Value.ToString("MMyy");
                    if (!string.IsNullOrWhiteSpace(input.CvvNo))
                        posRequest.CvNumber = input.CvvNo;
                    if (!string.IsNullOrWhiteSpace(input.NameOnCard))
                        posRequest.NameOnCard = input.NameOnCard;
                }
                else if (input.TransactionType == POSTransactionTypes.Keyed)
                {
                    posRequest.EntryMode = "keyed";
                }
                else if (input.TransactionType == POSTransactionTypes.ForcedKey)
                {
                    posRequest.ForcedEntryMode = "keyed";
                }
                else if (input.TransactionType == POSTransactionTypes.GatewayTransactionID)
                {
                    posRequest.RequestId = input.GatewayTransactionID;
                }
                else if (input.TransactionType == POSTransactionTypes.Token)
                {
                    posRequest.CardType = "token";
                    posRequest.CardNumber = input.Token; 
                }

                output = await this.ProcessDataAsync(posRequest, input.AutoTimeoutCancel, input.Timeout);

            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
                // The input is written into the log message through its string form, alongside the
                // exception.
                this.Logger.LogError(ex, $"Input: {input}");
            }
            return output;
        }

        /// <summary>
        /// Refunds using card token asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput>TokenRefundAsync(POSTokenRefundInput input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                POSRequest posRequest = new POSRequest();
                this.SetEnvironmentValues(posRequest, input);

                // Token refunds always send the token as the card number and the original's
                // gateway id as RequestId together. There is no branch on TransactionType here.
                posRequest.RequestType = POSRequestTypes.Refund;
                // There is no lane id, token creation, AVS or DCC on this path. Only
                // partial-amount approval is optional.
                posRequest.ChargeAmount = input.Amount; 
                if (input.FloorLimit > 0)
                    posRequest.FloorLimit = input.FloorLimit; 
                posRequest.StoreId = _config.StoreId;
                posRequest.TerminalId = _config.TerminalId;
                posRequest.MerchantReferenceCode = input.TransactionID;
                posRequest.RequestId = input.GatewayTransactionID; 
                posRequest.InvoiceNumber = input.InvoiceNo;
                posRequest.CardType = "token";
                posRequest.CardNumber = input.Token;
                if (input.ExipryDate.HasValue)
                    posRequest.ExpiryDate = input.ExipryDate.Value.ToString("MMyy");
                if (input.AllowPartialAmount)
                    posRequest.AllowPartial = YesOrNo.Yes;

                // Errors from ProcessDataAsync come back inside its output, so this catch mainly
                // covers building the request.
                output = await this.ProcessDataAsync(posRequest, input.AutoTimeoutCancel, input.Timeout);
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
                this.Logger.LogError(ex, $"Input: {input}");
            }
            return output;
        }

        /// <summary>
        /// Authorizations the asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> AuthorizationAsync(POSAuthInput input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                POSRequest posRequest = new POSRequest();
                this.SetEnvironmentValues(posRequest, input);

                posRequest.RequestType = POSRequestTypes.Authorization;
                posRequest.ChargeAmount = input.Amount;
                posRequest.TaxAmount = input.TaxAmount;
                if (input.FloorLimit > 0)
                    posRequest.FloorLimit = input.FloorLimit;
                posRequest.StoreId = _config.StoreId;
                posRequest.TerminalId = _config.TerminalId;
                // Authorizations send the lane id only when it is positive. The Token branch below
                // does not clear it, unlike SaleAsync.
                if (this._laneID > 0)
                    posRequest.LaneId = this._laneID;
                posRequest.MerchantReferenceCode = input.TransactionID;

                // CreateToken asks the endpoint to return a token for the card being authorized.
                // DynamicExpirationToken matters only when CreateToken is set.
                if (input.CreateToken)
                {
                    posRequest.TokenType = "6";
                    if (input.DynamicExpirationToken)
                        posRequest.TokenDynExp = "true";
                }

                // These branches are mutually exclusive. Any other TransactionType sends the
                // request with no card source fields beyond what was set above.
                if (input.TransactionType == POSTransactionTypes.CardNotPresent)
                {
                    posRequest.CardNumber = input.CardNo;
                    if (input.ExipryDate.HasValue)
                        posRequest.ExpiryDate = input.ExipryDate.Value.ToString("MMyy");
                    if (!string.IsNullOrWhiteSpace(input.CvvNo))
                        posRequest.CvNumber = input.CvvNo;
                    if (!string.IsNullOrWhiteSpace(input.NameOnCard))
                        posRequest.NameOnCard = input.NameOnCard;
                }
                else if(input.TransactionType == POSTransactionTypes.Keyed)
                {
                    posRequest.EntryMode = "keyed";
                }
                else if (input.TransactionType == POSTransactionTypes.ForcedKey)
                {
                    posRequest.ForcedEntryMode = "keyed";
                }
                else if (input.TransactionType == POSTransactionTypes.GatewayTransactionID)
                {
                    // This is the branch PreauthorizationTopupAsync relies on: the top-up names
                    // the original authorization through its gateway id.
                    posRequest.RequestId = input.GatewayTransactionID;
                }
                else if (input.TransactionType == POSTransactionTypes.Token)
                {
                    // The token branch sets the token type even when CreateToken is false. The
                    // stored token goes out as the card number with CardType "token".
                    posRequest.TokenType = "6";
                    posRequest.CardType = "token";
                    posRequest.CardNumber = input.Token;
                    if (input.ExipryDate.HasValue)
                        posRequest.ExpiryDate = input.ExipryDate.Value.ToString("MMyy");
                }

                if (input.AllowPartialAmount)
                    posRequest.AllowPartial = YesOrNo.Yes;
                if (input.UseDCC)
                    posRequest.UseDCC = YesOrNo.Yes;
                if (input.EnableAVS)
                    posRequest.EnableAVS = YesOrNo.Yes;
                if (!string.IsNullOrWhiteSpace(input.BillToPostalCode))
                    posRequest.BillTo_PostalCode = input.BillToPostalCode;

                // The hotel and item rules match SaleAsync. The invoice number is sent only when
                // there is no hotel data.
                if (input.HotelData != null)
                {
                    posRequest.TaxAmount = null;
                    posRequest.InvoiceNumber = null;
                    this.SetHotelInfo(posRequest, input.HotelData);
                }
                else
                {
                    posRequest.InvoiceNumber = input.InvoiceNo;
                    posRequest.Items = new List<POSItem>();
                    if (input.Items?.Count > 0)
                    {
                        foreach (FPItem item in input.Items)
                        {
                            posRequest.Items.Add(new POSItem
                            {
                                TaxStatus = TaxStatusList.Included,
                                ProductSKU = item.ID,
                                ProductDescription = item.Description,
                                ProductName = item.Description,
                                Quantity = item.Qty,
                                TaxAmount = item.TaxAmount,
                                TotalAmount = input.Amount,
                                UnitPrice = input.Amount,
                                SaleCode = SaleCodes.Sale
                            });
                        }
                    }
                    else
                    {
                        posRequest.Items.Add(new POSItem
                        {
                            TaxStatus = TaxStatusList.Included,
                            ProductSKU = "101",
                            ProductDescription = "Accommodation",
                            ProductName = "Accommodation",
                            Quantity = 1,
                            TaxAmount = 0,
                            TotalAmount = input.Amount,
                            UnitPrice = input.Amount,
                            SaleCode = SaleCodes.Sale
                        });
                    }
                }

                // The caller's AutoTimeoutCancel and Timeout are passed through. When the call
                // comes from the preauthorization methods, these are whatever defaults
                // POSAuthInput carries.
                output = await this.ProcessDataAsync(posRequest, input.AutoTimeoutCancel, input.Timeout);

            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
                this.Logger.LogError(ex, $"Input: {input}");
            }
            return output;
        }

        /// <summary>
        /// Captures the asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> CaptureAsync(POSCaptureInput input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                POSRequest posRequest = new POSRequest();
                this.SetEnvironmentValues(posRequest, input);

                // A capture settles a prior authorization, identified by RequestId below. It sends
                // no lane id and no card or token fields.
                posRequest.RequestType = POSRequestTypes.Capture;
                posRequest.ChargeAmount = input.Amount;
                posRequest.TaxAmount = input.TaxAmount;
                if (input.FloorLimit > 0)
                    posRequest.FloorLimit = input.FloorLimit;
                posRequest.StoreId = _config.StoreId;
                posRequest.TerminalId = _config.TerminalId;
                posRequest.MerchantReferenceCode = input.TransactionID;
                // The gateway id must be the RequestID returned for the authorization, which
                // GetTransactionData exposes as GatewayTransactionID.
                posRequest.RequestId = input.GatewayTransactionID;

                if (input.HotelData != null)
                {
                    posRequest.TaxAmount = null;
                    posRequest.InvoiceNumber = null;
                    this.SetHotelInfo(posRequest, input.HotelData);
                }
                else
                {
                    posRequest.InvoiceNumber = input.InvoiceNo;
                    posRequest.Items = new List<POSItem>();
                    if (input.Items?.Count > 0)
                    {
                        foreach (FPItem item in input.Items)
                        {
                            posRequest.Items.Add(new POSItem
                            {
                                TaxStatus = TaxStatusList.Included,
                                ProductSKU = item.ID,
                                ProductDescription = item.Description,
                                ProductName = item.Description,
                                Quantity = item.Qty,
                                TaxAmount = item.TaxAmount,
                                TotalAmount = input.Amount,
                                UnitPrice = input.Amount,
                                SaleCode = SaleCodes.Sale
                            });
                        }
                    }
                    else
                    {
                        posRequest.Items.Add(new POSItem
                        {
                            TaxStatus = TaxStatusList.Included,
                            ProductSKU = "101",
                            ProductDescription = "Accommodation",
                            ProductName = "Accommodation",
                            Quantity = 1,
                            TaxAmount = 0,
                            TotalAmount = input.Amount,
                            UnitPrice = input.Amount,
                            SaleCode = SaleCodes.Sale
                        });
                    }
                }
                // Hotel data again replaces tax, invoice and items before the request is sent.
                output = await this.ProcessDataAsync(posRequest, input.AutoTimeoutCancel, input.Timeout);
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
            }

            return output;
        }

        /// <summary>
        /// Cancels the POS request asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public async Task<POSTransactionOutput> CancelPOSRequestAsync(POSRequest input)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                // The request is serialised and deserialised so that the Cancel type is set on a
                // separate object. The request that ProcessDataAsync is still holding is left
                // unchanged.
                POSRequest cancelRequest = input.ToJsonText().ToJsonObject<POSRequest>();
                // Apart from RequestType, the cancel repeats every field of the request it
                // cancels, including its ids and amounts.
                cancelRequest.RequestType = POSRequestTypes.Cancel;
                // Auto-cancel is false here, so a cancel that itself times out or returns one of
                // the listed error codes never triggers a further cancel.
                output = await this.ProcessDataAsync(cancelRequest, false);
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
                this.Logger.LogError(ex, $"Input: {input}");
            }
            return output;
        }

        /// <summary>
        /// Processes the data asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="autoTimeoutCancel">if set to <c>true</c> [automatic timeout cancel].</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        private async Task<POSTransactionOutput> ProcessDataAsync(POSRequest request, bool autoTimeoutCancel, int timeout = 0)
        {
            POSTransactionOutput output = new POSTransactionOutput();
            try
            {
                // The endpoint address is resolved on every call, and a host name may trigger a
                // DNS lookup each time. Resolution failures land in the catch below. The timeout
                // is forwarded unchanged into the HTTP input.
                output.HttpResult = await this.PostAsync(new HttpInput
                {
                    Url = this.GetUrl(),
                    RequestData = request.ToXmlString(),
                    ContentType = HttpInput.XML_CONTENT_TYPE,
                    Timeout = timeout
                });
                // On an HTTP request timeout the reply is not parsed, IsSuccess stays false and
                // Result stays null. The only extra step is the optional cancel, whose own output
                // is kept in Cancel.
                if (output.HttpResult.StatusCode == HttpStatusCode.RequestTimeout)
                {
                    if (autoTimeoutCancel)
                        output.Cancel = await this.CancelPOSRequestAsync(request);
                }
                else
                {
                    // Any other non-success status leaves IsSuccess false and Result null. The
                    // caller then has only HttpResult to inspect.
                    if (output.HttpResult.IsSuccess)
                    {
                        // IsSuccess reports only that the HTTP exchange succeeded. Whether the
                        // payment was approved is found in Result.IsApproved and Result.Status.
                        output.IsSuccess = true;
                        // Result is null when the body is blank or cannot be read as a response,
                        // even though IsSuccess is true.
                        output.Result = this.GetTransactionData(output.HttpResult.RawResponse);
                        if (output.Result != null)
                        {
                            // These four error codes in an otherwise successful reply are handled
                            // like a timeout: the request is cancelled when auto-cancel is on. Any
                            // other error code is returned as it is.
                            if (output.Result.ErrorCode == "3029" || output.Result.ErrorCode == "3033" || output.Result.ErrorCode == "3034" || output.Result.ErrorCode == "3137")
                            {
                                if (autoTimeoutCancel)
                                    output.Cancel = await this.CancelPOSRequestAsync(request);
                            }
                            
                        }
                    }
                }

                // Both returns hand back the same output. After an exception it holds ErrorMessage
                // along with whatever fields were set before the failure.
                return output;
            }
            catch (Exception ex)
            {
                output.ErrorMessage = ex.ToString();
                this.Logger.LogError(ex, "ProcessDataAsync");
            }
            return output;
        }

        /// <summary>
        /// Gets the transaction data.
        /// </summary>
        /// <param name="responseXml">The response XML.</param>
        /// <returns></returns>
        private POSTransactionResult GetTransactionData(string responseXml)
        {
            // A null result means the reply could not be turned into a response, and callers must
            // check for it.
            POSTransactionResult tranResult = null;
            POSResponse response = this.GetResponseObject(responseXml);
            if (response != null)
            {
                tranResult = new POSTransactionResult();
                tranResult.Result = response;
                // The raw decision letter is kept in TransactionStatus, while Status holds the
                // mapped value decided below.
                tranResult.TransactionStatus = response.Decision;
                tranResult.ReasonCode = response.ReasonCode;
                tranResult.ErrorCode = response.ErrorCode;

                // The decision comparison ignores case, so "a" counts as approval too. Anything
                // other than approve or reject, including a null decision or the failure and error
                // letters, maps to Error.
                if (string.Compare(tranResult.TransactionStatus, DECISION_APPROVE, true) == 0)
                {
                    tranResult.IsApproved = true;
                    tranResult.Status = FPTransactionStatus.Approved;
                }
                else if (string.Compare(tranResult.TransactionStatus, DECISION_REJECT, true) == 0)
                {
                    tranResult.Status = FPTransactionStatus.Declined;
                }
                else
                {
                    tranResult.Status = FPTransactionStatus.Error;
                }

                tranResult.ApprovedAmount = response.ApprovedAmount;
                tranResult.ApprovalCode = response.ApprovalCode;
                // Message defaults to the error code and is replaced by the response message when
                // that is non-blank. A reply with neither leaves Message null.
                tranResult.Message = response.ErrorCode;

                if (!string.IsNullOrWhiteSpace(response.Message))
                {
                    tranResult.Message = response.Message;
                }

                // The gateway's RequestID becomes GatewayTransactionID. Later void, capture,
                // refund and status calls send it back as RequestId.
                tranResult.GatewayTransactionID = response.RequestID;
                tranResult.ReceiptText = response.ReceiptText;

                tranResult.Token = response.Token;

                // Card details are built only when the reply contains a masked card number.
                // Otherwise Card stays null, even if a token was returned, because the token is
                // also kept on the result itself.
                if (!string.IsNullOrWhiteSpace(response.MaskedCardNumber))
                {
                    tranResult.Card = new FPCardOutput();
                    tranResult.Card.Token = response.Token;
                    tranResult.Card.MaskedCardNo = response.MaskedCardNumber;
                    tranResult.Card.CardType = response.CardType;
                    // The brand is preferred as the issuer name, and the response's IssuerName is
                    // used only when the brand is blank.
                    tranResult.Card.IssuerName = response.Brand;

                    if (string.IsNullOrWhiteSpace(tranResult.Card.IssuerName))
                        tranResult.Card.IssuerName = response.IssuerName;

                    if (!string.IsNullOrWhiteSpace(response.ExpiryDate))
                    {
                        try
                        {
                            // The expiry is read as two month digits followed by a two-digit year,
                            // offset from 2000, and set to the last day of that month. For
                            // example, "0925" gives month 9 of 2025, and the first of the month
                            // plus one month minus one day gives the 30th.
                            int month = Convert.ToInt32(response.ExpiryDate.Substring(0, 2));
                            int year = 2000 + Convert.ToInt32(response.ExpiryDate.Substring(2));
                            tranResult.Card.ExpiryDate = new DateTime(year, month, 1).AddMonths(1).AddDays(-1);
                        }
                        catch (Exception ex)
                        {
                            // A malformed expiry, such as non-digits, a month of 13 or a string
                            // shorter than two characters, is logged and leaves ExpiryDate unset.
                            // The rest of the result is still returned.
                            this.Logger.LogError(ex, "GetTransactionData.Card");
                        }
                    }
                }
            }
            return tranResult;
        }

        /// <summary>
        /// Gets the response object.
        /// </summary>
        /// <param name="responseXml">The response XML.</param>
        /// <returns></returns>
        private POSResponse GetResponseObject(string responseXml)
        {
            POSResponse response = null;
            try
            {
                // A blank body returns null without logging, and a body that fails to deserialise
                // is logged and also returns null. GetTransactionData treats both cases the same
                // way.
                if (!string.IsNullOrWhiteSpace(responseXml))
                {
                    response = responseXml.ToXmlObject<POSResponse>();
                }
            }
            catch (Exception ex)
            {
                this.Logger.LogError(ex, "GetResponseObject");
            }
            return response;
        }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        /// <returns></returns>
        private string GetUrl()
        {
            IPEndPoint endpoint = this.ParseEndPoint();
            return "http://" + endpoint.ToString();
        }

        /// <summary>
        /// Parses the end point.
        /// </summary>
        /// <returns></returns>
        private IPEndPoint ParseEndPoint()
        {
            // parse host:port
            var proto = "http://";
            // The scheme and trailing slash are added so that Uri can split the configured
            // "host:port" text into host and port.
            var uri = new Uri(proto + _ipAddress + "/");
            string hostName = uri.Host; // host name
            IPAddress address;
            // A host that is not a literal IP address is resolved through DNS, and the first
            // address returned is used. A failed lookup throws and ends up in ProcessDataAsync's
            // catch.
            if (!IPAddress.TryParse(hostName, out address))
                address = System.Net.Dns.GetHostEntry(hostName).AddressList[0];
            // An address string without a port gets the http default, port 80.
            var port = uri.Port;
            return new IPEndPoint(address, port);
        }

        /// <summary>
        /// Sets the hotel information.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="hotelData">The hotel data.</param>
        private void SetHotelInfo(POSRequest request, HotelDataInfo hotelData)
        {
            // Null hotel data is ignored, although every caller here already checks for null
            // before calling.
            if (hotelData != null)
            {
                // Check-in and check-out dates go out as four-digit year, month and day joined by
                // dashes. The time of day is dropped.
                string dateFormat = "yyyy-MM-dd";
                request.IndustryType = "hotel";
                request.FolioNumber = hotelData.FolioNo;
                request.CheckInDate = hotelData.CheckinOn.ToString(dateFormat);
                request.CheckOutDate = hotelData.CheckoutOn.ToString(dateFormat);
                request.RoomRate = hotelData.RoomRate.ToString();
                request.RoomTax = hotelData.RoomTax.ToString();
            }
        }

        /// <summary>
        /// The input's selling-system and middleware names and versions are copied first. Any that
        /// are blank fall back to the client application values from the base service.
        /// </summary>
        private void SetEnvironmentValues(POSRequest posRequest, FWTransactionInput input)
        {
            string clientApplication = GetClientApplication();
            // The fallback version is looked up for the POS service type. The middleware name
            // falls back to the same application name as the selling system.
            string clientApplicationVersion = GetClientApplicationVersion(ServiceTypes.POS);
            posRequest.SellingSystemName = input.SellingSystemName;
            posRequest.SellingSystemVersion = input.SellingSystemVersion;
            posRequest.SellingSystemMiddlewareName = input.MiddlewareName;
            posRequest.SellingSystemMiddlewareVersion = input.MiddlewareVersion;

            if (string.IsNullOrWhiteSpace(posRequest.SellingSystemName))
                posRequest.SellingSystemName = clientApplication;
            if (string.IsNullOrWhiteSpace(posRequest.SellingSystemVersion)) 
                posRequest.SellingSystemVersion = clientApplicationVersion;
            if (string.IsNullOrWhiteSpace(posRequest.SellingSystemMiddlewareName))
                posRequest.SellingSystemMiddlewareName = clientApplication;
            if (string.IsNullOrWhiteSpace(posRequest.SellingSystemMiddlewareVersion))
                posRequest.SellingSystemMiddlewareVersion = clientApplicationVersion;
        }
    }
}
