/*
 * Adds Cache-Control: no-cache for any path containing api unless the header is already present,
 * then calls the next middleware.
 */
using Microsoft.Owin;
using System;
using System.Linq;
using System.Threading.Tasks;

public class RestCacheControlMiddleware:OwinMiddleware
{
    public RestCacheControlMiddleware(OwinMiddleware next) : base(next) { }
    public override async Task Invoke(IOwinContext context)
    {
        // The header is added before downstream middleware runs, so later code can still replace
        // it.
        if (context.Request.Path.Value.Contains("api") && !context.Response.Headers.Keys.Contains("Cache-Control")) {
            context.Response.Headers.Add("Cache-Control", new string[] { "no-cache" });
        }
        await Next.Invoke(context);
    }
}
