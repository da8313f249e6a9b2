using Microsoft.AspNetCore.Mvc.Testing;

namespace e_signature_dotnet.Tests;

// The real program over HTTP, on the database and stand-ins that stubs/start.sh starts.
public class AppFactory : WebApplicationFactory<Program>
{
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFactory>
{
}
