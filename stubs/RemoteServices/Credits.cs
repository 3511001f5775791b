// Stand-in for the credits server (api/getmember, api/addcredit, api/getcredithistory,
// api/renewcredit) that Tarantula_MAUI.Classes.Credit calls. It is a billing service with no paid
// members: a licence it does not know has no member, no credit and no history, and adding or
// renewing credit is refused. Only a test's own call to AddMember makes a licence a member.
namespace RemoteServices;

public class Credits
{
    public record Member(int Id, string Name, string Email)
    {
        public int Credit { get; set; }
        public List<Entry> History { get; } = new();
    }

    /// <summary>One history line; CreditType 1 is credit bought, 2 credit used.</summary>
    public record Entry(int Id, int MemberId, int CreditType, string CreditSource, int Credits, DateTime Date);

    private readonly Dictionary<string, Member> _members = new();

    /// <summary>Makes the licence a paying member with the credit given (for a test only).</summary>
    public Member AddMember(string licence, string name, string email, int credit)
    {
        lock (_members)
            return _members[licence] = new Member(_members.Count + 1, name, email) { Credit = credit };
    }

    private async Task<(IFormCollection Form, Member Member)> Read(HttpRequest request)
    {
        var form = await request.ReadFormAsync();
        lock (_members)
            return (form, _members.GetValueOrDefault(form["licence"].ToString()));
    }

    public void Map(WebApplication app)
    {
        // Credit.GetMemberDetails sends its form with a GET.
        app.MapGet("/api/getmember", async (HttpRequest request) =>
        {
            var (_, member) = await Read(request);
            return member == null
                ? Results.Json(new { result = false, value = "No member found for this licence" })
                : Results.Json(new { result = true, value = new { member.Id, member.Name, member.Email, member.Credit } });
        });

        // A negative amount is credit used, a positive one credit bought.
        app.MapPost("/api/addcredit", async (HttpRequest request) =>
        {
            var (form, member) = await Read(request);
            if (member == null || !int.TryParse(form["credits"], out var credits))
                return Results.Json(new { result = false });
            lock (_members)
            {
                member.Credit += credits;
                member.History.Add(new Entry(member.History.Count + 1, member.Id, credits < 0 ? 2 : 1, form["creditSource"], credits, DateTime.UtcNow));
            }
            return Results.Json(new { result = true });
        });

        app.MapPost("/api/getcredithistory", async (HttpRequest request) =>
        {
            var (_, member) = await Read(request);
            return Results.Json(new { result = member != null, value = member?.History ?? new List<Entry>() });
        });

        app.MapPost("/api/renewcredit", async (HttpRequest request) =>
        {
            var (_, member) = await Read(request);
            return Results.Json(new { result = member != null });
        });
    }
}
