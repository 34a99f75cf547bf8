/*
 * Forwards requests whose path contains a configured fragment to a backend base URL looked up by
 * system key, copying method, body, headers and query string, and then copies the backend's
 * status, headers and body back to the OWIN response. For token requests it takes the user name
 * from the form body and records an action workflow entry before sending. It records a second
 * entry afterwards, marked successful for 2xx statuses and denied otherwise. A token response
 * carrying an access token is checked against the backend's /api/auth; if that call fails or the
 * user type is not accepted, the status is replaced and the body is withheld. Requests with no
 * matching fragment go to the next middleware.
 */
using Autofac;
using Microsoft.Owin;
using ElrirexRis.ActionWorkflows.Models;
using ElrirexRis.ActionWorkflows.Services;
using ElrirexRis.Infrastructure.Configuration;
using ElrirexRis.Infrastructure.OAuth;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Hosting
{
    public class ProxyConfiguration
    {
        /// <summary>
        /// Each pair maps a path fragment, tested as a substring of the lowercased request path, to
        /// a key into the configured Urls dictionary.
        /// </summary>
        public static List<Tuple<string, string>> Mappings = new List<Tuple<string, string>>{
            Tuple.Create("/api/token","ems"),
        Tuple.Create("/api/user","ems"),
        Tuple.Create("api/electronicdocument","ems")
        };
    }

    public class ProxyMiddleware : OwinMiddleware
    {
        /// <summary>
        /// Receives the login attempt, success and denial records.
        /// </summary>
        private readonly ActionWorkflowService actionWorkflowService;

        private const string AuthHeader = "Authorization";

        public ProxyMiddleware(OwinMiddleware next, ActionWorkflowService actionWorkflowService) : base(next)
        {
            this.actionWorkflowService = actionWorkflowService;
        }

        public override async Task Invoke(IOwinContext context)
        {
            // SingleOrDefault returns null when no fragment matches and throws if a path contains
            // more than one fragment.
            var match = ProxyConfiguration.Mappings.SingleOrDefault(e => context.Request.Path.Value.ToLower().Contains(e.Item1));

            if (match != null)
            {
                var client = new HttpClient();
                // The whole incoming path is appended to the base URL, not just the part after the
                // fragment, so /api/user/5 is sent to the ems base URL + /api/user/5 with the
                // original query string.
                var message = new HttpRequestMessage()
                {
                    Method = new HttpMethod(context.Request.Method),
                    RequestUri = new Uri(GetUrl(match.Item2) + context.Request.Path.Value + context.Request.QueryString)
                };

                var method = new HttpMethod(context.Request.Method);

                // Only POST and PUT get a body; for other methods Content stays null, which is why
                // content headers are added only under the same condition below.
                if (method == HttpMethod.Post || method == HttpMethod.Put)
                {
                    message.Content = new StreamContent(context.Request.Body);
                }


                foreach (var header in context.Request.Headers)
                {
                    // Headers whose names contain Content, such as Content-Type, go on
                    // HttpContent, because HttpRequestMessage.Headers rejects content headers.
                    if (header.Key.Contains("Content"))
                    {
                        if (method == HttpMethod.Post || method == HttpMethod.Put)
                        {
                            message.Content.Headers.Add(header.Key, header.Value);
                        }
                    }
                    else
                    {
                        message.Headers.Add(header.Key, header.Value);
                    }
                }

                string userName = string.Empty;
                // This is an exact comparison with the mapping fragment, so this branch runs only
                // for the token mapping.
                if (match.Item1 == "/api/token")
                {
                    var messageContent = message.Content.ReadAsStringAsync().Result;
                    // For a body of grant_type=password&username=u1&password=p, indexFrom points
                    // just past username= and indexTo at the next &, giving u1; when username is
                    // the last field, indexTo becomes the body length.
                    var indexFrom = messageContent.IndexOf("username=") + "username=".Length;
                    var indexTo = messageContent.IndexOf("&", indexFrom);
                    if (indexTo < 0)
                    {
                        indexTo = messageContent.Length;
                    }

                    userName = messageContent.Substring(indexFrom, indexTo - indexFrom);

                    var loginAttemptActionWorkflow = new ElrirexRis.ActionWorkflows.Models.ActionWorkflow()
                    {
                        Note = $"Token:Login:Attempt: Опит за логване на потребител - {userName}"
                    };

                    // The attempt is recorded before the backend is called, so it is logged even
                    // if sending fails.
                    actionWorkflowService.Create(loginAttemptActionWorkflow);
                }

                using (var responseMessage = await client.SendAsync(message))
                {
                    foreach (var header in responseMessage.Headers)
                    {
                        // Headers that earlier middleware already set on the response are kept,
                        // not overwritten.
                        if (!context.Response.Headers.ContainsKey(header.Key))
                        {
                            context.Response.Headers.Add(header.Key, header.Value.ToArray());
                        }
                    }

                    if (responseMessage.Content.Headers.ContentType != null)
                    {
                        context.Response.ContentType = responseMessage.Content.Headers.ContentType.MediaType;
                    }

                    context.Response.StatusCode = (int)responseMessage.StatusCode;

                    // Success or denial is judged on the backend's status alone, before the
                    // /api/auth check below can change the status.
                    if (match.Item1 == "/api/token")
                    {
                        if (context.Response.StatusCode < 300 && context.Response.StatusCode >= 200)
                        {
                            var loginAttemptActionWorkflow = new ElrirexRis.ActionWorkflows.Models.ActionWorkflow()
                            {
                                Note = $"Token:Login:Successful: Успешен опит за логване на потребител - {userName}"
                            };

                            actionWorkflowService.Create(loginAttemptActionWorkflow);
                        }
                        else
                        {
                            var loginAttemptActionWorkflow = new ElrirexRis.ActionWorkflows.Models.ActionWorkflow()
                            {
                                Note = $"Token:Login:Denied: Неуспешен опит за логване на потребител - {userName}"
                            };

                            actionWorkflowService.Create(loginAttemptActionWorkflow);
                        }
                    }

                    // Image responses are copied as raw bytes and return before the token check.
                    if (context.Response.ContentType != null && context.Response.ContentType.Contains("image"))
                    {
                        var contentImage = await responseMessage.Content.ReadAsByteArrayAsync();
                        await context.Response.WriteAsync(contentImage);
                        return;
                    }

                    // Octet-stream responses are relabelled as JSON and written out as text after
                    // the backend's Transfer-Encoding header is dropped.
                    if (context.Response.ContentType != null && context.Response.ContentType.Contains("octet"))
                    {
                        context.Response.ContentType = "application/json";
                        context.Response.Headers.Remove("Transfer-Encoding");
                        var contentFile = (await responseMessage.Content.ReadAsStringAsync()).ToString();
                        await context.Response.WriteAsync(contentFile);
                        return;
                    }

                    var res = await responseMessage.Content.ReadAsStringAsync();
                    // When set, the status has already been replaced and no body is written to the
                    // client.
                    var tokenRejected = false;
                    if (match.Item1 == "/api/token")
                    {
                        TokenResponse token = JsonConvert.DeserializeObject<TokenResponse>(res);

                        // Only a non-blank access token triggers the check; otherwise the backend
                        // body is passed through unchanged.
                        if (!string.IsNullOrWhiteSpace(token.Access_token))
                        {
                            var authMessage = new HttpRequestMessage()
                            {
                                Method = HttpMethod.Get,
                                RequestUri = new Uri(GetUrl(match.Item2) + "/api/auth")
                            };

                            // The token is presented as a bearer token to the same backend system
                            // that issued it.
                            authMessage.Headers.Add(AuthHeader, "Bearer " + token.Access_token);

                            var notificationMessageClient = new HttpClient();

                            using (var authorizeResponseMessage = await notificationMessageClient.SendAsync(authMessage))
                            {
                                if (authorizeResponseMessage.StatusCode != System.Net.HttpStatusCode.OK)
                                {
                                    context.Response.StatusCode = (int)authorizeResponseMessage.StatusCode;
                                    tokenRejected = true;
                                }
                                else
                                {
                                    AuthResponse authInfo = JsonConvert.DeserializeObject<AuthResponse>(await authorizeResponseMessage.Content.ReadAsStringAsync());

                                    // A user type is accepted if it is exactly emsUser after
                                    // trimming, or if it contains rndSpecialityUser or rndUser;
                                    // any other value, including a missing one, yields 400.
                                    if (authInfo.UserType == null || (
                                        authInfo.UserType.Trim() != "emsUser" && 
                                        !authInfo.UserType.Contains("rndSpecialityUser") &&
                                        !authInfo.UserType.Contains("rndUser")))
                                    {
                                        context.Response.StatusCode = 400;
                                        tokenRejected = true;
                                    }
                                }
                            }
                        }
                    }
                    if (!tokenRejected)
                    {
                        await context.Response.WriteAsync(res);
                    }
                }
                // Matched requests are handled entirely here and never reach later middleware.
                return;
            }

            await Next.Invoke(context);
        }

        /// <summary>
        /// Returns the configured base URL for a system key such as ems.
        /// </summary>
        private string GetUrl(string system)
        {
            return ConfigurationProvider.Configuration.Urls[system];
        }
    }
}
