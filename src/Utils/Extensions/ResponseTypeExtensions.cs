using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.Utils.Extensions
{
    public static class ResponseTypeExtensions
    {
        // Sends the result with the status code it carries.
        public static IActionResult ToActionResult(this ResponseType response)
        {
            return new ObjectResult(response) { StatusCode = response.StatusCode };
        }
    }
}
