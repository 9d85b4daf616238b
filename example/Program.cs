using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using TBWebLib;
using TBWebLib.Example;

// the host application's part: Razor Pages, sign-in by cookie, TBWebLib's permission handler,
// runtime app data and user logbook
WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Services.AddRazorPages();
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie();
builder.Services.AddAuthorization();
builder.Services.AddSingleton<IAuthorizationHandler, AspNetUserAuthorizationCrudHandler>();
builder.Services.AddSingleton<TBRuntimeAppData>();
UserLogbook.PrepareLogBook(builder.Configuration.GetConnectionString("DefaultConnection"),
    builder.Configuration.GetConnectionString("DBConnection"));

WebApplication app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
app.MapRazorPages();
SignInStub.Map(app);
app.Run();
