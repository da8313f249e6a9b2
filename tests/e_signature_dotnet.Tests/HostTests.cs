using System.Net;

namespace e_signature_dotnet.Tests;

[Collection("app")]
public class HostTests(AppFactory factory)
{
    [Fact]
    public async Task UnknownRouteIsNotFoundAndProtectedRouteNeedsToken()
    {
        var client = factory.CreateClient();
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/no-such-route")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/admin-dashboard?type=week")).StatusCode);
    }
}
