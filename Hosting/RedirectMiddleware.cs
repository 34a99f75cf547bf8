/*
 * Rewrites the path of any request that is neither the root nor contains api to /, then always
 * calls the next middleware, so non-API routes are served the root resource.
 */
using Microsoft.Owin;
using Microsoft.Owin.Extensions;
using Owin;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Hosting
{
    public class RedirectMiddleware : OwinMiddleware
    {
        public RedirectMiddleware(OwinMiddleware next) : base(next) { }

        public override async Task Invoke(IOwinContext context)
        {
            if (context.Request.Path.Value != "/")
            {
                // This is a case-sensitive substring test, so a path such as /capital also counts
                // as API and keeps its path.
                if (!context.Request.Path.Value.Contains("api"))
                {
                    context.Request.Path = new PathString("/");
                }
            }
            await Next.Invoke(context);
        }
    }
}
