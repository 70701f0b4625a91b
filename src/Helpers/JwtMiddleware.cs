/*
 * Checks each request's optional bearer token as an HS256 JWT signed with AppSettings.Secret and
 * stores the extension that IUserService finds for its "id" claim in HttpContext.Items["User"].
 * The request is passed on to the next middleware whether or not this succeeds.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Text;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using O365Service.Services;

namespace O365Service.Helpers
{
    /// <summary>
    /// Attaches the user of a valid bearer token to HttpContext.Items["User"]; every request is passed on.
    /// </summary>
    public class JwtMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly AppSettings _appSettings;

        public JwtMiddleware(RequestDelegate next, IOptions<AppSettings> appSettings)
        {
            _next = next;
            _appSettings = appSettings.Value;
        }

        public async Task Invoke(HttpContext context, IUserService userService)
        {
            // "Bearer abc" yields the token "abc"; a lower-case scheme fails the case-sensitive
            // StartsWith, so no user is attached.
            string authorization = context.Request.Headers.Authorization;
            if (authorization is not null && authorization.StartsWith("Bearer "))
                AttachUserToContext(context, userService, authorization["Bearer ".Length..]);

            await _next(context);
        }

        private void AttachUserToContext(HttpContext context, IUserService userService, string token)
        {
            try
            {
                // Only the signature, the algorithm and the lifetime are checked. With zero clock
                // skew, a token is refused from the second it expires.
                new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
                {
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(_appSettings.Secret)),
                    ValidAlgorithms = [SecurityAlgorithms.HmacSha256],
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ClockSkew = TimeSpan.Zero
                }, out SecurityToken validatedToken);

                // First throws when there is no "id" claim, which lands in the catch. An unknown
                // number stores whatever GetById returns for it.
                string id = ((JwtSecurityToken)validatedToken).Claims.First(x => x.Type == "id").Value;
                context.Items["User"] = userService.GetById(id);
            }
            catch (Exception)
            {
                // A missing or invalid token attaches no user; the request goes on as it is.
            }
        }
    }
}
