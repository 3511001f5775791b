// Stand-in for the licence server (api/checklicense, api/issaleexists) and the free-licence server
// (api/generatelicensekey) that LicenseAPI calls. It holds no sales and issues no keys: every
// request is refused, in the shape LicenseAPI reads (result false, and the reason in "value" or
// "reason").
using System.Net.Mail;

namespace RemoteServices;

public static class Licence
{
    public static void Map(WebApplication app)
    {
        // No sale exists here, so no order code is known.
        app.MapPost("/api/checklicense", () => Results.Json(new { result = false, value = "Code Invalid" }));
        app.MapPost("/api/issaleexists", () => Results.Json(new { result = false }));

        // A malformed address is named as such; any other request is refused, since no free keys
        // are issued here.
        app.MapPost("/api/generatelicensekey", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var reason = MailAddress.TryCreate(form["email"].ToString(), out _) ? "Inactive" : "Invalid Email Address";
            return Results.Json(new { result = false, reason });
        });
    }
}
