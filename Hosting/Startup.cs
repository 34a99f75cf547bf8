/*
 * Builds the OWIN pipeline for the web host. Middleware runs in the order it is added, so requests
 * pass through the forms-redirect switch and cache-control, then Autofac, CORS, bearer
 * authentication, Web API and static files, then the redirect middleware, static files again and
 * finally the proxy. One Autofac container is built first and later extended by ConfigureWebApi.
 * The filters and the proxy middleware are resolved from it only after that step. A single static
 * JSON settings object is shared by the Web API formatter and JsonConvert.
 */
using Autofac;
using Autofac.Integration.WebApi;
using GalsaRio.MilazaRiskAssessment.Infrastructure.Data;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.Security.Infrastructure;
using Microsoft.Owin.Security.OAuth;
using Owin;
using ElrirexRis;
using ElrirexRis.Infrastructure.Configuration;
using ElrirexRis.Infrastructure.Jobs;
using ElrirexRis.Infrastructure.Logger;
using ElrirexRis.Infrastructure.Owin;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using ElrirexRis.Infrastructure.Logger.Filters;
using System.Net.Http.Headers;
using Microsoft.Owin.StaticFiles;
using System.IO;

namespace Hosting
{
    public class Startup
    {
        /// <summary>
        /// The same instance is handed to the Web API formatter and to JsonConvert.DefaultSettings,
        /// so changes here affect both. Property names become camelCase, so "UserName" is written
        /// as "userName", and reference loops are skipped rather than raising an error.
        /// </summary>
        private static JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings()
        {
            Formatting = Formatting.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            DefaultValueHandling = DefaultValueHandling.Include,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public void Configuration(IAppBuilder app)
        {
            app.Use(async (context, next) =>
            {
                // This depends on HttpContext.Current, which only exists under the System.Web
                // host; it keeps 401 responses from being turned into login redirects.
                HttpContext.Current.Response.SuppressFormsAuthenticationRedirect = true;
                await next();
            });

            app.Use(typeof(RestCacheControlMiddleware));

            var container = CreateAutofacContainer();

            // config for EF entity framewrok mapping
            DbConfiguration.SetConfiguration(new EntityFrameworkConfiguration());
            // The Autofac middleware has to come before any middleware resolved from the
            // container, such as the proxy added at the end.
            app.UseAutofacMiddleware(container);
            app.UseCors(CorsOptions.AllowAll);

            ConfigureOAuth(app, container);
            ConfigureWebApi(app, container);
            ConfigureStaticFiles(app);

            // Jobs start once, at startup, after ConfigureWebApi has added its registrations to
            // the container.
            StartJobs(container);

            app.Use(typeof(RedirectMiddleware));
            // A client-side route, rewritten to the root above, is served index.html.
            ConfigureStaticFiles(app);

            // ProxyMiddleware is registered in ConfigureWebApi, so that call must come first;
            // being last, it only sees requests that no earlier stage answered.
            app.UseMiddlewareFromContainer<ProxyMiddleware>();
        }

        public static IContainer CreateAutofacContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ElrirexRisModule());

            return builder.Build();
        }

        public static void ConfigureOAuth(IAppBuilder app, IContainer container)
        {

            var section = (SessionStateSection)WebConfigurationManager.GetSection("system.web/sessionState");
            var OAuthServerOptions = new OAuthBearerAuthenticationOptions()
            {
                Provider = container.Resolve<IOAuthBearerAuthenticationProvider>(),
                AccessTokenProvider = new AuthenticationTokenProvider()
                {
                    //Initialize non-async authentication ticket reception to store the associated ticket in the
                    //OwinContext environment dictionary using "oauth.Properties" as the key
                    OnReceive = c =>
                    {
                        //Deserialize the token into an authentication ticket and assign it to the OwinContext environment dictionary using "oauth.Properties" as the key
                        c.DeserializeTicket(c.Token);
                        // Ticket stays null when the token cannot be deserialized, so nothing is
                        // stored and the request remains unauthenticated.
                        if (c.Ticket != null)
                        {
                            c.OwinContext.Environment["oauth.Properties"] = c.Ticket.Properties;
                        }
                    }
                }
            };

            app.UseOAuthBearerAuthentication(OAuthServerOptions);
        }

        public static void ConfigureWebApi(IAppBuilder app, IContainer container)
        {
            var httpConfiguration = new HttpConfiguration();

            // A second builder adds Web API registrations to the already-built container through
            // Update; the filters below can only be resolved after this.
            var builder = new ContainerBuilder();
            builder.RegisterHttpRequestMessage(httpConfiguration);
            builder.RegisterType<CustomLogger>().As<ICustomLogger>();
            builder.RegisterType<DomainErrorExceptionFilter>();
            builder.RegisterType<CustomExceptionFilter>();
            builder.RegisterType<CustomActionFilter>();

            builder.RegisterType<ProxyMiddleware>();

            builder.Update(container);

            // Only attribute routes are mapped, through the custom provider, and no convention
            // routes are added.
            httpConfiguration.MapHttpAttributeRoutes(new CustomDirectRouteProvider());

            // With host authentication suppressed, only the bearer filter below sets the principal
            // Web API sees.
            httpConfiguration.SuppressDefaultHostAuthentication();

            httpConfiguration.Filters.Add(new HostAuthenticationFilter(Microsoft.Owin.Security.OAuth.OAuthDefaults.AuthenticationType));
            httpConfiguration.Filters.Add(container.Resolve<DomainErrorExceptionFilter>());
            httpConfiguration.Filters.Add(container.Resolve<CustomExceptionFilter>());
            httpConfiguration.Filters.Add(container.Resolve<CustomActionFilter>());


            httpConfiguration.Formatters.JsonFormatter.SerializerSettings = JsonSerializerSettings;
            // Adding text/html lets a browser that asks for HTML still get JSON back.
            httpConfiguration.Formatters.JsonFormatter.SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/html"));

            JsonConvert.DefaultSettings = () => JsonSerializerSettings;

            // UseAutofacWebApi must come before UseWebApi, so that Web API shares the OWIN
            // request's lifetime scope.
            app.UseAutofacWebApi(httpConfiguration);
            app.UseWebApi(httpConfiguration);
        }

        public static void ConfigureStaticFiles(IAppBuilder app)
        {
            try
            {
                var path = "./App";
                var myFileSystem = new PhysicalFileSystem(path);
                var options = new FileServerOptions
                {
                    EnableDefaultFiles = true,
                    FileSystem = myFileSystem
                };
                options.StaticFileOptions.ServeUnknownFileTypes = true;
                options.StaticFileOptions.OnPrepareResponse = c =>
                {
                    // Contains matches anywhere in the path, so "/app.json" also gets no-cache
                    // because it contains ".js".
                    if (c.OwinContext.Request.Path.Value.Contains(".html") || c.OwinContext.Request.Path.Value.Contains(".js"))
                    {
                        c.OwinContext.Response.Headers.Add("Cache-Control", new string[] { "no-cache" });
                    }
                };
                // A request for "/" or for a folder is answered with its index.html.
                options.DefaultFilesOptions.DefaultFileNames = new[] { "index.html" };

                app.UseFileServer(options);
            }
            catch (Exception ex)
            {

            }
        }

        public static void StartJobs(IContainer container)
        {
            // Every registered IJob is resolved, and each is wrapped in its own JobHost; if none
            // are registered, nothing starts.
            var jobs = container.Resolve<IJob[]>();

            foreach (var job in jobs)
            {
                new JobHost(job).Start();
            }
        }
    }
}
