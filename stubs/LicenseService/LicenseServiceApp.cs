// Stand-in for the licence web service (DCRMPluginLicenseAddOnIService), not the real server.
// It answers the SOAP 1.2 / WS-Addressing 1.0 requests of AddPluginLicenseKey and GetLicenseKey
// at <base URL>/DCRMPluginLicenseAddOn.svc, always with a refusal that echoes what was sent.
// No argument, setting or input makes it grant a licence.
using System.Text.Json;
using System.Xml.Linq;

namespace LicenseService;

public static class LicenseServiceApp
{
    public const string ServicePath = "/DCRMPluginLicenseAddOn.svc";

    static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
    static readonly XNamespace Addressing = "http://www.w3.org/2005/08/addressing";
    static readonly XNamespace Tempuri = "http://tempuri.org/";
    static readonly string[] Operations = { "AddPluginLicenseKey", "GetLicenseKey" };

    public static WebApplication Build(string baseUrl)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(baseUrl);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        app.MapPost(ServicePath, Answer);
        return app;
    }

    static async Task<IResult> Answer(HttpRequest request)
    {
        var envelope = await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted);
        var call = envelope.Root?.Element(Soap + "Body")?.Elements().FirstOrDefault();
        var operation = call?.Name.LocalName;
        if (call == null || call.Name.Namespace != Tempuri || !Operations.Contains(operation))
        {
            return Results.BadRequest();
        }
        var arguments = call.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
        Console.WriteLine($"{operation}({string.Join(", ", arguments.Select(a => $"{a.Key}={a.Value}"))})");

        // Named as the properties of CheckSharepointLicense.GetTrialPluginResponse.
        var refusal = new
        {
            LicenseKey = arguments.GetValueOrDefault("templicensekey"),
            SKU = arguments.GetValueOrDefault("sku"),
            Domain = arguments.GetValueOrDefault("domain"),
            IsSuccess = false,
            IsActive = false,
            IsTrial = false,
            Message = "License refused",
        };
        var messageId = envelope.Root!.Element(Soap + "Header")?.Element(Addressing + "MessageID")?.Value;
        var reply = new XElement(Soap + "Envelope",
            new XAttribute(XNamespace.Xmlns + "s", Soap),
            new XAttribute(XNamespace.Xmlns + "a", Addressing),
            new XElement(Soap + "Header",
                new XElement(Addressing + "Action", new XAttribute(Soap + "mustUnderstand", "1"),
                    $"http://tempuri.org/DCRMPluginLicenseAddOnIService/{operation}Response"),
                messageId == null ? null : new XElement(Addressing + "RelatesTo", messageId)),
            new XElement(Soap + "Body",
                new XElement(Tempuri + (operation + "Response"),
                    new XElement(Tempuri + (operation + "Result"), JsonSerializer.Serialize(refusal)))));
        return Results.Text(reply.ToString(SaveOptions.DisableFormatting), "application/soap+xml; charset=utf-8");
    }
}
