using System;
using System.Text;
using System.Text.Json.Serialization;
using API.Services;
using Application;
using Application.Core;
using Application.DTOs;
using Application.ExternalServices;
using Application.Interfaces;
using Application.Services;
using Application.Settings;
using Domain;
using FluentValidation;
using FluentValidation.AspNetCore;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using Persistence;

// The handlers write DateTime.Now into timestamp columns.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

// Uploads are kept under the web root and served from it; it is created when missing.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, WebRootPath = "wwwroot" });
var config = builder.Configuration;
var services = builder.Services;

services.AddControllers(opt =>
{
    var policy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build();
    opt.Filters.Add(new AuthorizeFilter(policy));
}).AddJsonOptions(opt => opt.JsonSerializerOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles);

// Records read as tuples: PDFStudentsGrade projects a row into a ValueTuple, which Npgsql sends
// as a PostgreSQL record.
services.AddDbContext<DataContext>(opt => opt.UseNpgsql(config.GetConnectionString("DefaultConnection"),
    npgsql => npgsql.ConfigureDataSource(dataSource => dataSource.EnableRecordsAsTuples())));
services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(MappingProfiles).Assembly));
services.AddAutoMapper(cfg => { }, typeof(MappingProfiles).Assembly);
services.AddFluentValidationAutoValidation();
services.AddValidatorsFromAssemblyContaining<MappingProfiles>();
services.AddHttpContextAccessor();
services.AddScoped<IUserAccessor, UserAccessor>();
services.AddScoped<IFotoAccessor, FotoAccessor>();
services.AddScoped<TokenService>();
services.Configure<MailSettings>(config.GetSection("MailSettings"));
services.Configure<AppConfiguration>(config.GetSection("AppConfiguration"));
services.Configure<FileSettings>(config.GetSection("FileSettings"));
// A singleton, so that the singleton hosted services can take it.
services.AddSingleton<IMailService, MailService>();
services.AddHttpClient<Moodle>();
services.Configure<DocsSettings>(config.GetSection("DocsSettings"));
services.Configure<Signbox>(config.GetSection("Signbox"));
// The daily work (fee plans, lost receipts, agreements to expire) and the work queued on
// IBackgroundTaskQueue, which holds at most 100 waiting items.
services.AddSingleton<IBackgroundTaskQueue>(_ => new BackgroundTaskQueue(100));
services.AddHostedService<TimedHostedService>();
services.AddHostedService<QueuedHostedService>();

AppSettings.Current = config.GetSection("AppSettings").Get<AppSettings>();

services.AddIdentityCore<AppUser>(opt =>
    {
        // The agreement import (CAT_Convenios/ImportData) creates its users with a default password
        // of capitals and underscores.
        opt.Password.RequireDigit = false;
        opt.Password.RequireLowercase = false;
        opt.User.RequireUniqueEmail = true;
    })
    .AddRoles<IdentityRole>()
    .AddEntityFrameworkStores<DataContext>()
    .AddSignInManager<SignInManager<AppUser>>()
    .AddDefaultTokenProviders();

var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["TokenKey"]));
services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(opt =>
    {
        opt.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = key,
            ValidateIssuer = false,
            ValidateAudience = false
        };
    });

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    DbInitializer.Initialize(scope.ServiceProvider.GetRequiredService<DataContext>());
}

app.UseStaticFiles();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();

public partial class Program { }
