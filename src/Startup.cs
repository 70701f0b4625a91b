/*
 * Sets up the web host's services and request pipeline: MVC controllers, a SignalR hub, a
 * credentialed CORS policy, JWT middleware, Serilog logging and Coravel scheduling. Configuration
 * comes from appsettings.json plus environment variables. The scheduler runs the call check every
 * second, the expiry check hourly and the port check every minute.
 */
using Coravel;

using O365Service.Helpers;
using O365Service.Hubs;
using O365Service.Services;
using O365SyncService.Helpers;
using Serilog;

namespace O365SyncService
{
    using global::O365SyncService.Functions;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Cors.Infrastructure;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;

    public class Startup

    {

        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;


         
            // Replaces the injected configuration. appsettings.json is required and loading fails
            // without it; environment variables are added later, so they override JSON keys.
            var builder = new ConfigurationBuilder()
           .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
           .AddJsonFile(
                $"appsettings.json", optional: false, reloadOnChange: true).AddEnvironmentVariables();






            Configuration = builder.Build();



        }

        public IConfiguration Configuration { get; }


      

        public void ConfigureServices(IServiceCollection services)
        {


            services.AddControllers();
            // Singletons, so Program.Main and the scheduler resolve the same instances.
            services.AddSingleton<CallChecker>();
            services.AddSingleton<CallCheckHelperMethods>();
            services.AddLazyResolution();
            services.AddScoped<IUserService, UserService>();



            services.AddCors(options =>
            {
               
                options.AddPolicy("ApiCorsPolicy", builder =>
                {
                    builder.AllowAnyMethod()
                                .AllowAnyHeader()
                                .AllowCredentials()
                                .WithOrigins(Configuration.GetSection("AllowedOrigins").Get<string[]>() ?? []);
                });



            });

            services.AddLogging(configure =>
            {

                configure

               .AddSerilog(dispose: true);



            });

            


            services.Configure<AppSettings>(Configuration.GetSection("AppSettings"));

            services.AddSignalR();
            
         
            services.AddScheduler();

            

        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())

            {
                app.UseDeveloperExceptionPage();
            }

            var callChecker = (CallChecker)app.ApplicationServices.GetService(typeof(CallChecker));
            app.ApplicationServices.UseScheduler(scheduler =>
            {
                // The null check skips only the per-second call check; the other two jobs are
                // scheduled regardless.
                if(callChecker != null) { scheduler
                        .ScheduleAsync(callChecker.Check)
                        .EverySecond();
                }

                scheduler
                  .ScheduleAsync(Program.ExpiryChecks)
                  .Hourly();

                scheduler
                .ScheduleAsync(Program.HealthyPortCheck)
                .EveryMinute();

            });


            app.UseRouting();



            // Placed between UseRouting and UseEndpoints so that the policy applies to routed
            // endpoints.
            app.UseCors("ApiCorsPolicy");

            // Runs before the endpoints, so controllers and /MessageHub see what it sets on each
            // request.
            app.UseMiddleware<JwtMiddleware>();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapHub<MessageHub>("/MessageHub");
            });

        }
    }
}
