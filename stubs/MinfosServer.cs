// Stands in for the minfos SOAP 1.1 services that src/minfosAPI.cs calls at http://<server>:8801/
// (CustomerService.svc, ScriptService.svc, PrescriberService.svc), behind Basic authentication.
// Every reply is computed from dispense.json (the DispenseData class in ZDispenseServer.cs) and the
// request, and is written in the exact form that minfosAPI's string rewrites expect.
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace MelvaZo.Stubs;

public static class MinfosServer
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace Tem = "http://tempuri.org/";
    static readonly XNamespace A = "http://schemas.datacontract.org/2004/07/Stub";
    static readonly XNamespace I = "http://www.w3.org/2001/XMLSchema-instance";

    public static WebApplication Create(string url, string seedPath)
    {
        var data = DispenseData.Load(seedPath);

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var app = builder.Build();

        app.MapPost("/CustomerService.svc", (HttpContext context) => Handle(context, data, "Customer", "GetCustomers", "SearchForCustomersByName"));
        app.MapPost("/ScriptService.svc", (HttpContext context) => Handle(context, data, "Script", "SearchForScriptsByCustomerCodes", "GetScripts"));
        app.MapPost("/PrescriberService.svc", (HttpContext context) => Handle(context, data, "Prescriber", "GetPrescribers"));
        return app;
    }

    static async Task Handle(HttpContext context, DispenseData data, string service, params string[] operations)
    {
        // The client sends its credentials only after a Basic challenge.
        if (!Authorised(context.Request, data))
        {
            context.Response.StatusCode = 401;
            context.Response.Headers.WWWAuthenticate = "Basic realm=\"minfos\"";
            return;
        }

        XElement operation = null;
        try
        {
            var document = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
            if (document.Root?.Name == Soap + "Envelope")
                operation = document.Root.Element(Soap + "Body")?.Elements().FirstOrDefault();
        }
        catch (XmlException) { }
        if (operation == null)
        {
            await Fault(context, "The request is not a SOAP 1.1 envelope with a body.");
            return;
        }

        string name = operation.Name.LocalName;
        string action = context.Request.Headers["SOAPAction"].ToString().Trim().Trim('"');
        if (operation.Name.Namespace != Tem || !operations.Contains(name) || action != "http://tempuri.org/I" + service + "Service/" + name)
        {
            await Fault(context, "The SOAPAction '" + action + "' and operation '" + name + "' do not fit " + service + "Service.");
            return;
        }
        var request = operation.Element(Tem + "request");
        if (request == null)
        {
            await Fault(context, "The " + name + " element has no request.");
            return;
        }

        List<XElement> items;
        try
        {
            items = name switch
            {
                "GetCustomers" => GetCustomers(data, request),
                "SearchForCustomersByName" => SearchForCustomersByName(data, request),
                "SearchForScriptsByCustomerCodes" => SearchForScriptsByCustomerCodes(data, request),
                "GetScripts" => GetScripts(data, request),
                _ => GetPrescribers(data, request),
            };
        }
        catch (Exception e) when (e is FormatException || e is OverflowException)
        {
            await Fault(context, e.Message);
            return;
        }

        // The Result always declares a: and i:, so an empty Result is still an object to the client.
        var result = new XElement(Tem + (name + "Result"),
            new XAttribute(XNamespace.Xmlns + "a", A.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "i", I.NamespaceName),
            items);
        var response = new XElement(Tem + (name + "Response"), new XAttribute("xmlns", Tem.NamespaceName), result);
        await Write(context, 200, new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap.NamespaceName),
            new XElement(Soap + "Body", response)));
    }

    static List<XElement> GetCustomers(DispenseData data, XElement request)
    {
        var codes = Codes(request, "CustomerCodes");
        return data.Customers.Where(c => codes.Contains(c.Code)).Select(c => new XElement(A + "Customer",
            new XElement(A + "Code", c.Code),
            new XElement(A + "FirstName", c.FirstName),
            new XElement(A + "LastName", c.LastName),
            new XElement(A + "Address",
                new XElement(A + "Street", c.Street),
                new XElement(A + "Town", c.Town),
                new XElement(A + "PostCode", c.Postcode)),
            new XElement(A + "DateOfBirth", c.DateOfBirth),
            new XElement(A + "Phone", c.Phone))).ToList();
    }

    // First and last name are case-insensitive prefixes ('' stands for '); a second LastName
    // element holds a street that must match exactly, ignoring case.
    static List<XElement> SearchForCustomersByName(DispenseData data, XElement request)
    {
        var firstNames = Named(request, "FirstName").ToList();
        var lastNames = Named(request, "LastName").ToList();
        if (firstNames.Count == 0 || lastNames.Count == 0) throw new FormatException("FirstName and LastName are required.");
        string firstName = firstNames[0].Value.Trim().Replace("''", "'");
        string lastName = lastNames[0].Value.Trim().Replace("''", "'");
        string street = lastNames.Count > 1 ? lastNames[1].Value.Trim() : null;
        return data.Customers
            .Where(c => c.FirstName.StartsWith(firstName, StringComparison.OrdinalIgnoreCase)
                && c.LastName.StartsWith(lastName, StringComparison.OrdinalIgnoreCase)
                && (street == null || string.Equals(c.Street, street, StringComparison.OrdinalIgnoreCase)))
            .Select(c => new XElement(A + "CustomerIdentifier", new XElement(A + "Code", c.Code))).ToList();
    }

    // Scripts of the given customers dispensed strictly after FromDateTime, deleted and deferred included.
    static List<XElement> SearchForScriptsByCustomerCodes(DispenseData data, XElement request)
    {
        var codes = Codes(request, "CustomerCodes");
        string fromText = Named(request, "FromDateTime").FirstOrDefault()?.Value.Trim();
        if (!DispenseData.TryParseUtc(fromText, out DateTime from)) throw new FormatException("FromDateTime is missing or not a date-time.");
        return data.Scripts.Where(s => codes.Contains(s.CustomerCode) && s.DispensedDate > from)
            .Select(s => new XElement(A + "ScriptIdentifier", new XElement(A + "Code", s.Code))).ToList();
    }

    static List<XElement> GetScripts(DispenseData data, XElement request)
    {
        var codes = Codes(request, "ScriptCodes");
        return data.Scripts.Where(s => codes.Contains(s.Code)).Select(s => new XElement(A + "Script",
            new XElement(A + "Code", s.Code),
            new XElement(A + "ScriptNumber", s.ScriptNumber),
            new XElement(A + "DispensedDate", s.DispensedDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture)),
            new XElement(A + "IsDeferred", s.IsDeferred),
            new XElement(A + "IsDeleted", s.IsDeleted),
            s.PrescriberCode == null ? null : new XElement(A + "PrescriberCode", s.PrescriberCode.Value),
            new XElement(A + "DrugCode", s.DrugCode),
            new XElement(A + "APN", s.Apn),
            new XElement(A + "DrugName", s.DrugName),
            new XElement(A + "Quantity", s.Quantity),
            new XElement(A + "Price", s.Price))).ToList();
    }

    // Only the first code is looked up; an unknown code gives an empty Result.
    static List<XElement> GetPrescribers(DispenseData data, XElement request)
    {
        var codes = Codes(request, "PrescriberCodes");
        return data.Prescribers.Where(p => codes.Count > 0 && p.Code == codes[0]).Take(1).Select(p => new XElement(A + "Prescriber",
            new XElement(A + "Code", p.Code),
            new XElement(A + "FullName", p.FullName),
            new XElement(A + "PrescriberNumber", p.PrescriberNumber))).ToList();
    }

    static IEnumerable<XElement> Named(XElement parent, string localName) => parent.Elements().Where(e => e.Name.LocalName == localName);

    static List<int> Codes(XElement request, string listName)
    {
        var list = Named(request, listName).FirstOrDefault() ?? throw new FormatException(listName + " is required.");
        return Named(list, "int").Select(e => int.Parse(e.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture)).ToList();
    }

    static bool Authorised(HttpRequest request, DispenseData data)
    {
        string header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
        try
        {
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            int colon = pair.IndexOf(':');
            return colon > 0 && pair.Substring(0, colon) == data.Login.UserName && pair.Substring(colon + 1) == data.Login.Password;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    static Task Fault(HttpContext context, string message)
    {
        return Write(context, 500, new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap.NamespaceName),
            new XElement(Soap + "Body", new XElement(Soap + "Fault",
                new XElement("faultcode", "s:Client"),
                new XElement("faultstring", message)))));
    }

    static Task Write(HttpContext context, int status, XElement envelope)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = "text/xml; charset=utf-8";
        return context.Response.WriteAsync(envelope.ToString(SaveOptions.DisableFormatting));
    }
}
