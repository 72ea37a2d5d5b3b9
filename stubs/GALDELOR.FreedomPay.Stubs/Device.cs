// Stand-in for the payment gateway and the payment device, for trying and testing the library.
// This is the device: POST / takes a POSRequest in XML and answers a POSResponse in XML. Every
// answer is decided from the request and from what was sent before; all state is in memory.
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace GALDELOR.FreedomPay.Stubs;

internal sealed class Device
{
    private readonly object _lock = new();
    /// <summary>The card the device reads when a request brings none.</summary>
    private readonly Card _readCard;
    private readonly Dictionary<string, Card> _tokens = new();
    private readonly Dictionary<string, Transaction> _transactions = new();
    private bool _offline;

    private sealed class Transaction
    {
        public string Type = "";
        public decimal Amount;
        public string? Reference;
        public Card Card = null!;
        public bool Cancelled;
        public bool Voided;
        public bool Settled;
        /// <summary>Null when taken online; else false while stored and true once replayed.</summary>
        public bool? Replayed;
    }

    public Device(Card readCard)
    {
        _readCard = readCard;
    }

    public async Task<IResult> HandleAsync(HttpRequest http)
    {
        XElement? request;
        try
        {
            request = XDocument.Parse(await new StreamReader(http.Body).ReadToEndAsync()).Root;
        }
        catch (XmlException)
        {
            request = null;
        }
        if (request == null)
            return Results.BadRequest();

        XElement response;
        lock (_lock)
            response = Decide(request);
        return Results.Content(response.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
    }

    private XElement Decide(XElement request)
    {
        string? Value(string name)
        {
            var e = request.Elements().FirstOrDefault(x => x.Name.LocalName == name);
            return string.IsNullOrWhiteSpace(e?.Value) ? null : e.Value.Trim();
        }

        var type = Value("RequestType");
        var reference = Value("MerchantReferenceCode");
        var requestId = Value("RequestId");
        XElement Answer(string decision, params object?[] content) =>
            new("POSResponse", new XElement("Decision", decision), reference == null ? null : new XElement("MerchantReferenceCode", reference), content);
        XElement Refuse(string errorCode, string message) =>
            Answer("R", new XElement("ErrorCode", errorCode), new XElement("Message", message));

        switch (type)
        {
            case "Cancel":
                foreach (var t in _transactions.Values.Where(t => reference != null && t.Reference == reference))
                    t.Cancelled = true;
                return Answer("A", new XElement("Message", "Cancelled"));
            case "EodSettlement":
                var settled = _transactions.Values.Where(t => !t.Settled && !t.Cancelled && !t.Voided && t.Type is "Sale" or "Capture" or "Refund").ToList();
                settled.ForEach(t => t.Settled = true);
                var total = settled.Sum(t => t.Type == "Refund" ? -t.Amount : t.Amount);
                return Answer("A", new XElement("Message", string.Create(CultureInfo.InvariantCulture, $"Settled {settled.Count} transactions, total {total:0.00}")));
            case "GoOffline":
                _offline = true;
                return Answer("A", new XElement("Message", "Offline"));
            case "GoOnline":
                _offline = false;
                var stored = _transactions.Values.Where(t => t.Replayed == false).ToList();
                stored.ForEach(t => t.Replayed = true);
                return Answer("A", new XElement("Message", $"Online, {stored.Count} replayed"));
            case "GetReplayStatus":
                if (requestId == null || !_transactions.TryGetValue(requestId, out var asked) || asked.Replayed == null)
                    return Refuse("1001", "Unknown offline transaction");
                return Answer("A", new XElement("RequestId", requestId), new XElement("Message", asked.Replayed == true ? "replayed" : "stored"));
            case "Sale" or "Auth" or "Capture" or "Refund" or "Void":
                break;
            default:
                return Refuse("1000", $"Unsupported request type {type}");
        }

        Transaction? original = null;
        if (requestId != null && !_transactions.TryGetValue(requestId, out original))
            return Refuse("1001", $"Unknown RequestId {requestId}");
        if (original == null && type is "Capture" or "Void")
            return Refuse("1001", "RequestId required");

        Card card;
        var isToken = string.Equals(Value("CardType"), "token", StringComparison.OrdinalIgnoreCase);
        if (isToken)
        {
            if (Value("CardNumber") is not { } tokenNumber || !_tokens.TryGetValue(tokenNumber, out card!))
                return Refuse("1002", "Unknown token");
        }
        else if (Value("CardNumber") is { } number)
            card = Card.FromMMyy(number, Value("ExpiryDate"), Value("NameOnCard"));
        else
            card = original?.Card ?? _readCard;

        var amount = Gateway.ParseDecimal(Value("ChargeAmount"));
        if (type == "Void")
            original!.Voided = true;
        var token = isToken ? Value("CardNumber") : null;
        if (!isToken && Value("TokenType") == "6")
        {
            token = Ids.NewToken();
            _tokens[token] = card;
        }

        var newId = Ids.NewId();
        var code = Ids.NewApprovalCode();
        _transactions[newId] = new Transaction
        {
            Type = type!, Amount = amount, Reference = reference, Card = card,
            Replayed = _offline && type is "Sale" or "Auth" ? false : null,
        };
        var receipt = string.Create(CultureInfo.InvariantCulture, $"{type}\nAMOUNT {amount:0.00}\nCARD {card.Masked}\nAPPROVAL {code}");
        return Answer("A",
            new XElement("RequestId", newId),
            new XElement("ApprovedAmount", amount),
            new XElement("ApprovalCode", code),
            token == null ? null : new XElement("Token", token),
            new XElement("MaskedCardNumber", card.Masked),
            card.Name == null ? null : new XElement("NameOnCard", card.Name),
            new XElement("ExpiryDate", card.MMyy),
            new XElement("CardType", "Credit"),
            new XElement("Brand", card.Brand),
            new XElement("ReceiptText", receipt),
            _offline ? new XElement("Message", "Stored offline") : null);
    }
}
