/*
 * Checks that the JWT middleware always hands the request on to the next delegate, and attaches
 * the extension named by a token's "id" claim only when the token is signed with the configured
 * secret and has not expired. Each test builds a token, runs the middleware over a fresh context
 * and reads back Items["User"].
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using O365Service.Helpers;
using O365Service.Services;
using TCX.Configuration;

namespace O365SyncService.Tests;

public class JwtMiddlewareTests
{
    private const string Secret = "the signing key of the service's tokens in these tests";

    private static string Token(string key, DateTime expires)
    {
        var handler = new JwtSecurityTokenHandler();
        // NotBefore is two hours before expiry, so only the expiry can fail a token: at +1 hour it
        // became valid an hour ago, and at -1 hour it became valid three hours ago but ran out an
        // hour ago.
        return handler.WriteToken(handler.CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity([new Claim("id", "101")]),
            NotBefore = expires.AddHours(-2),
            Expires = expires,
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.ASCII.GetBytes(key)), SecurityAlgorithms.HmacSha256)
        }));
    }

    private static async Task<object> UserAttachedTo(string token)
    {
        // Loads the configuration so that extension 101 exists when the user is looked up.
        PhoneSystem.Root.Handle(Pbx.Config);
        bool passedOn = false;
        // The next delegate only records that it ran, so the assertion below holds for both
        // rejected and accepted tokens.
        var middleware = new JwtMiddleware(_ => { passedOn = true; return Task.CompletedTask; }, Options.Create(new AppSettings { Secret = Secret }));
        var context = new DefaultHttpContext();
        context.Request.Headers.Authorization = "Bearer " + token;

        await middleware.Invoke(context, new UserService());

        Assert.True(passedOn);
        // Null when nothing was stored under "User", which the failing cases expect.
        return context.Items["User"];
    }

    [Fact]
    public async Task ValidTokenAttachesTheExtension()
    {
        var user = Assert.IsType<Extension>(await UserAttachedTo(Token(Secret, DateTime.UtcNow.AddHours(1))));
        Assert.Equal("101", user.Number);
    }

    [Theory]
    [InlineData("another signing key that is long enough for the test", 1)]
    [InlineData(Secret, -1)]
    public async Task WrongSignatureOrExpiredTokenAttachesNothing(string key, int expiresInHours)
    {
        // First case: right expiry, wrong key; second case: right key, expired an hour ago.
        Assert.Null(await UserAttachedTo(Token(key, DateTime.UtcNow.AddHours(expiresInHours))));
    }
}
