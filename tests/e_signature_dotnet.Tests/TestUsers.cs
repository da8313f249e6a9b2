using System.Net.Http.Headers;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.Extensions.DependencyInjection;

namespace e_signature_dotnet.Tests;

// A user row made straight in the database, and a client that carries a token minted by the
// app's own IJwtToken, for jobs that are tested before or apart from sign-in.
public static class TestUsers
{
    public static async Task<(User User, HttpClient Client)> CreateAsync(AppFactory factory, string role = "User")
    {
        using var scope = factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        var user = new User
        {
            FirstName = "Test",
            LastName = role,
            Email = $"{Guid.NewGuid():N}@example.com",
            Password = BCrypt.Net.BCrypt.HashPassword("Passw0rd!"),
            UserRole = db.UserRole.First(r => r.Name == role),
            IsActive = true,
            Status = UserStatus.Active,
            CreatedAt = DateTime.UtcNow
        };
        db.Users.Add(user);
        await db.SaveChangesAsync();
        var token = scope.ServiceProvider.GetRequiredService<IJwtToken>().GenerateToken(user);
        var client = factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return (user, client);
    }
}
