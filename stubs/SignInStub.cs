// A plain stand-in for the host application's sign-in, which TBWebLib does not hold (the example's only):
// GET /signin?user=ID&name=NAME&role=ROLE signs that user in with the claims that the library reads.
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;

namespace TBWebLib.Example
{
    public static class SignInStub
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/signin", async (HttpContext context, string user, string name, string role) =>
            {
                await context.SignInAsync(new ClaimsPrincipal(new ClaimsIdentity(new[]
                {
                    new Claim(ClaimTypes.NameIdentifier, user),
                    new Claim(ClaimTypes.Name, name ?? user),
                    new Claim(ClaimTypes.Role, role ?? "")
                }, CookieAuthenticationDefaults.AuthenticationScheme)));
                return Results.Redirect("/Items");
            });
        }//Map
    }//SignInStub
}
