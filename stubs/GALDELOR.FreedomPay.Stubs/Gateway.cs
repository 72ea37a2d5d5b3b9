// Stand-in for the payment gateway and the payment device, for trying and testing the library.
// This is the gateway: the SOAP endpoint, the hosted checkout API and the hosted payment page API.
// Every answer is decided from the request and from what was sent before; all state is in memory.
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;
using System.Xml;
using System.Xml.Linq;

namespace GALDELOR.FreedomPay.Stubs;

internal sealed class Gateway
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Fw = "http://freeway.freedompay.com/";
    private static readonly string[] InitKinds = { "google", "apple", "paypal", "paybybank" };

    private readonly object _lock = new();
    /// <summary>Issued tokens and their card; a token issued by the hosted checkout has no card here.</summary>
    private readonly Dictionary<string, Card?> _tokens = new();
    /// <summary>Accepted transactions by request id.</summary>
    private readonly Dictionary<string, Charge> _charges = new();
    private readonly HashSet<string> _sessions = new();
    private readonly Dictionary<string, JsonObject> _checkouts = new();

    private sealed class Charge
    {
        public decimal Amount;
        public string? Reference;
        public Card? Card;
        public bool Reversed;
    }

    public void Map(WebApplication app)
    {
        app.MapPost("/Freeway/Service.asmx", SubmitAsync);
        app.MapPost("/api/{version}/controls/init/{kind?}", InitAsync);
        app.MapPost("/api/{version}/payments", PaymentAsync);
        app.MapPost("/api/{version}/payments/acknowledge", (HttpRequest http) => KnownSession(http) ? Results.NoContent() : Results.NotFound());
        app.MapPost("/api/{version}/payments/reverse", (HttpRequest http) => KnownSession(http) ? Results.NoContent() : Results.NotFound());
        app.MapPost("/CheckoutService/CheckoutService.svc/{method}", CheckoutAsync);
        app.MapPost("/CheckoutService/pay", PayAsync);
    }

    #region SOAP endpoint

    private async Task<IResult> SubmitAsync(HttpRequest http)
    {
        XElement? request;
        try
        {
            request = XDocument.Parse(await new StreamReader(http.Body).ReadToEndAsync()).Descendants()
                .FirstOrDefault(e => e.Name.LocalName == "request" && e.Parent?.Name == Fw + "Submit");
        }
        catch (XmlException)
        {
            request = null;
        }
        if (request == null)
            return Results.BadRequest();

        XElement result;
        lock (_lock)
            result = Decide(request);
        var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
            new XElement(Soap + "Body", new XElement(Fw + "SubmitResponse", result)));
        return Results.Content(envelope.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
    }

    private XElement Decide(XElement request)
    {
        string? Value(params string[] path)
        {
            XElement? e = request;
            foreach (var name in path)
                e = e?.Elements().FirstOrDefault(x => x.Name.LocalName == name);
            return string.IsNullOrWhiteSpace(e?.Value) ? null : e.Value.Trim();
        }
        bool Runs(string service) =>
            string.Equals(request.Elements().FirstOrDefault(x => x.Name.LocalName == service)?.Attribute("run")?.Value, "true", StringComparison.OrdinalIgnoreCase);

        var reference = Value("merchantReferenceCode");
        var requestId = Ids.NewId();
        XElement Answer(string decision, string reasonCode, params object[] content) =>
            new(Fw + "SubmitResult", E("decision", decision), E("reasonCode", reasonCode), E("requestID", requestId),
                reference == null ? null : E("merchantReferenceCode", reference), content);
        XElement Reject(string field) => Answer("REJECT", "102", E("invalidFields", E("string", field)));

        if (Runs("torService"))
        {
            var reversed = _charges.Values.Where(c => reference != null && c.Reference == reference).ToList();
            if (reversed.Count == 0)
                return Reject("merchantReferenceCode");
            reversed.ForEach(c => c.Reversed = true);
            return Answer("ACCEPT", "100");
        }

        Charge? original = null;
        var orderRequestId = Value("orderRequestID");
        if (orderRequestId != null && !_charges.TryGetValue(orderRequestId, out original))
            return Reject("orderRequestID");

        Card? card;
        string? token = null;
        if (string.Equals(Value("card", "cardType"), "token", StringComparison.OrdinalIgnoreCase))
        {
            token = Value("card", "accountNumber");
            if (token == null || !_tokens.TryGetValue(token, out card))
                return Reject("card.accountNumber");
        }
        else if (Value("card", "accountNumber") is { } number)
        {
            card = Card.FromMMyy(number, Value("card", "expirationMonth")?.PadLeft(2, '0') + Value("card", "expirationYear"), Value("card", "nameOnCard"));
        }
        else
        {
            card = original?.Card;
        }

        var amount = Runs("voidService") && original != null ? original.Amount : ParseDecimal(Value("purchaseTotals", "chargeAmount"));
        var code = Ids.NewApprovalCode();
        var replies = new List<XElement>();
        if (Runs("ccAuthService"))
            replies.Add(E("ccAuthReply", E("authorizationCode", code), E("amount", amount)));
        if (Runs("ccCaptureService"))
            replies.Add(E("ccCaptureReply", E("authorizationCode", code), E("amount", amount)));
        if (Runs("ccCreditService"))
            replies.Add(E("ccCreditReply", E("authorizationCode", code), E("amount", amount)));
        if (Runs("voidService"))
            replies.Add(E("ccVoidReply", E("prevRequestID", orderRequestId), E("amount", amount)));
        if (Runs("eodService"))
            replies.Add(E("eodReply", E("reasonCode", "100")));
        if (token == null && card != null && Runs("tokenCreateService"))
        {
            token = Ids.NewToken();
            _tokens[token] = card;
        }
        if (token != null)
        {
            replies.Add(E("tokenInformation", E("token", token),
                card == null ? null : new object[] { E("accountNumberMasked", card.Masked), E("cardExpirationMonth", card.Month),
                    E("cardExpirationYear", card.Year), E("cardType", card.Brand), E("brand", card.Brand) }));
        }

        _charges[requestId] = new Charge { Amount = amount, Reference = reference, Card = card };
        return Answer("ACCEPT", "100", replies);
    }

    private static XElement E(string name, params object?[] content) => new(Fw + name, content);

    #endregion

    #region Hosted checkout

    private async Task<IResult> InitAsync(HttpContext context, string? kind)
    {
        if (kind != null && !InitKinds.Contains(kind))
            return Results.NotFound();
        var body = await ReadJsonAsync(context.Request);
        if (body == null || new[] { "EsKey", "StoreId", "TerminalId" }.Any(k => string.IsNullOrWhiteSpace(Text(body[k]))))
            return Results.BadRequest();

        var sessionKey = Ids.NewId();
        lock (_lock)
            _sessions.Add(sessionKey);
        context.Response.Headers["session-key"] = sessionKey;
        context.Response.Headers["X-Workflow-Id"] = Ids.NewId();
        var paymentType = WebUtility.HtmlEncode(Text(body["PaymentType"]));
        var total = WebUtility.HtmlEncode(Text(body["TotalPrice"] ?? body["OrderDetails"]?["TotalPrice"]));
        return Results.Content($"<div class=\"fp-hpc\" data-payment-type=\"{paymentType}\" data-total-price=\"{total}\"><iframe src=\"/hpc/{sessionKey}\"></iframe></div>", "text/html");
    }

    private async Task<IResult> PaymentAsync(HttpRequest http)
    {
        if (!KnownSession(http))
            return Results.Unauthorized();
        var body = await ReadJsonAsync(http);
        if (body == null || string.IsNullOrWhiteSpace(Text(body["PaymentKey"])))
            return Results.BadRequest();

        var message = body["RequestMessage"] as JsonObject ?? new JsonObject();
        var totals = message["purchaseTotals"];
        var amount = totals?["grandTotalAmount"] != null
            ? ParseDecimal(Text(totals["grandTotalAmount"]))
            : ParseDecimal(Text(totals?["subtotalAmount"])) + ParseDecimal(Text(totals?["taxAmount"]));
        var requestId = Ids.NewId();
        var token = Text(body["TokenInformation"]?["Token"]);
        var response = new JsonObject { ["requestID"] = requestId };

        lock (_lock)
        {
            if (token != null && !_tokens.ContainsKey(token))
            {
                response["decision"] = "REJECT";
                response["reasonCode"] = "102";
                return Results.Json(new JsonObject { ["FreewayResponse"] = response });
            }
            response["decision"] = "ACCEPT";
            response["reasonCode"] = "100";
            var code = Ids.NewApprovalCode();
            if (message["ccAuthService"] != null)
                response["ccAuthReply"] = new JsonObject { ["authorizationCode"] = code, ["amount"] = amount };
            if (string.Equals(Text(message["ccCaptureService"]?["run"]), "true", StringComparison.OrdinalIgnoreCase))
                response["ccCaptureReply"] = new JsonObject { ["authorizationCode"] = code, ["amount"] = amount };
            if (token == null && message["tokenCreateService"] != null)
            {
                token = Ids.NewToken();
                _tokens[token] = null;
            }
            if (token != null)
                response["tokenInformation"] = new JsonObject { ["token"] = token };
            _charges[requestId] = new Charge { Amount = amount, Reference = Text(message["merchantReferenceCode"]) };
        }
        return Results.Json(new JsonObject { ["FreewayResponse"] = response });
    }

    private bool KnownSession(HttpRequest http)
    {
        var header = http.Headers.Authorization.ToString();
        var key = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
        lock (_lock)
            return key != null && _sessions.Contains(key);
    }

    #endregion

    #region Hosted payment page

    private async Task<IResult> CheckoutAsync(HttpRequest http, string method)
    {
        var body = await ReadJsonAsync(http);
        if (body == null)
            return Results.BadRequest();

        lock (_lock)
        {
            if (method is "CreateTransaction" or "CreateVerificationTransaction")
            {
                var id = Text(body["MerchantReferenceCode"]) ?? Ids.NewId();
                var checkout = new JsonObject
                {
                    ["MerchantReferenceCode"] = id,
                    ["ResponseMessage"] = "Created",
                    ["OriginalRequest"] = new JsonObject
                    {
                        ["TransactionTotal"] = ParseDecimal(Text(body["TransactionTotal"])),
                        ["StoreId"] = Text(body["StoreId"]),
                        ["TerminalId"] = Text(body["TerminalId"]),
                        ["RequestToken"] = string.Equals(Text(body["RequestToken"]), "true", StringComparison.OrdinalIgnoreCase),
                        ["Fields"] = body["Fields"]?.DeepClone(),
                    },
                };
                _checkouts[id] = checkout;
                return Results.Json(checkout);
            }
            if (method is "GetTransaction" or "CancelTransaction")
            {
                if (Text(body["ID"]) is not { } id || !_checkouts.TryGetValue(id, out var checkout))
                    return Results.NotFound();
                if (method == "CancelTransaction")
                    checkout["ResponseMessage"] = "Cancelled";
                return Results.Json(checkout);
            }
        }
        return Results.NotFound();
    }

    /// <summary>
    /// The customer's part of the hosted page: pays a checkout with the card entered there. Body:
    /// Id, CardNumber, NameOnCard, ExpMonth, ExpYear.
    /// </summary>
    private async Task<IResult> PayAsync(HttpRequest http)
    {
        var body = await ReadJsonAsync(http);
        if (body == null || Text(body["CardNumber"]) is not { } number)
            return Results.BadRequest();

        lock (_lock)
        {
            if (Text(body["Id"]) is not { } id || !_checkouts.TryGetValue(id, out var checkout))
                return Results.NotFound();
            var month = (int)ParseDecimal(Text(body["ExpMonth"]));
            var year = (int)ParseDecimal(Text(body["ExpYear"])) % 100;
            var card = new Card(number, month, year, Text(body["NameOnCard"]));
            var total = ParseDecimal(Text(checkout["OriginalRequest"]?["TransactionTotal"]));
            var accepted = Text(checkout["ResponseMessage"]) != "Cancelled";
            var requestId = Ids.NewId();
            var freeway = new JsonObject
            {
                ["Decision"] = accepted ? "ACCEPT" : "REJECT",
                ["FreewayRequestId"] = requestId,
                ["Amount"] = total,
                ["AuthorizationCode"] = accepted ? Ids.NewApprovalCode() : null,
            };
            JsonObject Reply(bool captured) => new()
            {
                ["AuthorizationDecision"] = freeway["Decision"]!.DeepClone(),
                ["FreewayResponse"] = freeway.DeepClone(),
                ["WasAuthorized"] = accepted,
                ["WasCaptured"] = captured,
            };
            checkout["ReasonCode"] = accepted ? "100" : "102";
            checkout["AuthResponse"] = Reply(false);
            checkout["CaptureResponse"] = total > 0 ? Reply(accepted) : null;
            checkout["MaskedCardNumber"] = card.Masked;
            checkout["NameOnCard"] = card.Name;
            checkout["CardIssuer"] = card.Brand;
            checkout["DynExpMonth"] = month;
            checkout["DynExpYear"] = year;
            if (accepted)
            {
                _charges[requestId] = new Charge { Amount = total, Reference = id, Card = card };
                if (checkout["OriginalRequest"]?["RequestToken"]?.GetValue<bool>() == true)
                {
                    var token = Ids.NewToken();
                    _tokens[token] = card;
                    checkout["TokenInformation"] = new JsonObject
                    {
                        ["Token"] = token,
                        ["CardExpirationMonth"] = month.ToString("00"),
                        ["CardExpirationYear"] = year.ToString("00"),
                    };
                }
            }
            return Results.Json(checkout);
        }
    }

    #endregion

    private static async Task<JsonObject?> ReadJsonAsync(HttpRequest http)
    {
        try
        {
            return JsonNode.Parse(await new StreamReader(http.Body).ReadToEndAsync(), new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>The text of a JSON value, whether it came as a string, a number or a flag; null when blank.</summary>
    private static string? Text(JsonNode? node)
    {
        var text = node is JsonValue value && value.TryGetValue<string>(out var s) ? s : node?.ToJsonString();
        return string.IsNullOrWhiteSpace(text) || text == "null" ? null : text;
    }

    internal static decimal ParseDecimal(string? text) =>
        decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : 0m;
}
