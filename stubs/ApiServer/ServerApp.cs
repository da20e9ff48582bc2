// Replacement for the study's backend: the web side of it. The OAuth2 token endpoint,
// the app calls /api/App/Login, /Result, /Support, /ResetReferenceDay and the small
// pages the app strings point at. Each request is logged on the console: endpoint,
// user, status and how many rows of each list were stored.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace DormeLia.ApiServer
{
    /// <summary>
    /// Builds the web application over one StudyStore; the address comes from --urls.
    /// </summary>
    public static class ServerApp
    {
        public static WebApplication Create(string[] args, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            var store = new StudyStore(dataFile ?? Path.Combine(AppContext.BaseDirectory, "apiserver.data.json"));
            builder.Services.AddSingleton(store);

            var app = builder.Build();
            app.MapPost("/connect/token", ctx => TokenAsync(ctx, store));
            app.MapPost("/api/App/Login", ctx => AccountAsync(ctx, store));
            app.MapPost("/api/App/Result", ctx => AccountAsync(ctx, store));
            app.MapPost("/api/App/Support", ctx => SupportAsync(ctx, store));
            app.MapPost("/api/App/ResetReferenceDay", ctx => ResetAsync(ctx, store));
            app.MapGet("/pages/{name}/{lang}", ctx => PageAsync(ctx, store));
            return app;
        }

        /// <summary>
        /// Password grant: the client from Basic auth or the form, then the user's password.
        /// </summary>
        private static async Task TokenAsync(HttpContext ctx, StudyStore store)
        {
            string user = null;
            try
            {
                var form = await ctx.Request.ReadFormAsync();
                user = form["username"];
                string clientId = form["client_id"], secret = form["client_secret"];
                var auth = ctx.Request.Headers.Authorization.ToString();
                if (auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim()));
                    var colon = pair.IndexOf(':');
                    clientId = WebUtility.UrlDecode(colon < 0 ? pair : pair.Substring(0, colon));
                    secret = colon < 0 ? null : WebUtility.UrlDecode(pair.Substring(colon + 1));
                }

                if (form["grant_type"] != "password")
                {
                    await SendAsync(ctx, 400, new { error = "unsupported_grant_type" }, user);
                    return;
                }

                var token = store.IssueToken(clientId, secret, user, form["password"]);
                // The token reply carries no Cache-Control: no-store header, which OAuth2 asks of
                // a token endpoint.
                if (token == null)
                    await SendAsync(ctx, 400, new { error = "invalid_grant" }, user);
                else
                    await SendAsync(ctx, 200, new { access_token = token, token_type = "Bearer", expires_in = store.TokenLifetimeSeconds }, user);
            }
            catch (Exception ex)
            {
                await SendAsync(ctx, 400, new { error = "invalid_request" }, user, " " + ex.Message);
            }
        }

        /// <summary>
        /// Login and Result take the same body and answer the same full user.
        /// </summary>
        private static async Task AccountAsync(HttpContext ctx, StudyStore store)
        {
            string who = null;
            try
            {
                var body = await JsonSerializer.DeserializeAsync<LoginBody>(ctx.Request.Body, StudyStore.ReadOptions);
                who = body?.Username;
                var user = store.UserOfToken(Bearer(ctx));
                if (user == null || body == null || !string.Equals(user.Account.Username, body.Username, StringComparison.OrdinalIgnoreCase))
                {
                    await SendAsync(ctx, 401, null, who);
                    return;
                }

                var reply = store.Account(user, body, BaseUrl(ctx), out var stored);
                await SendAsync(ctx, 200, reply, who, stored);
            }
            catch (Exception ex)
            {
                await SendAsync(ctx, 400, null, who, " " + ex.Message);
            }
        }

        private static async Task SupportAsync(HttpContext ctx, StudyStore store)
        {
            string who = null;
            try
            {
                var body = await JsonSerializer.DeserializeAsync<SupportBody>(ctx.Request.Body, StudyStore.ReadOptions);
                var user = store.UserOfToken(Bearer(ctx));
                who = user?.Account.Username ?? body?.Username;
                if (user == null || body == null)
                {
                    await SendAsync(ctx, user == null ? 401 : 400, null, who);
                    return;
                }

                store.Support(user, body);
                await SendAsync(ctx, 200, true, who, " stored SupportRequests=1");
            }
            catch (Exception ex)
            {
                await SendAsync(ctx, 400, null, who, " " + ex.Message);
            }
        }

        /// <summary>
        /// Sets a user's step and reference days; the user itself or an admin may ask.
        /// </summary>
        private static async Task ResetAsync(HttpContext ctx, StudyStore store)
        {
            string who = null;
            try
            {
                var body = await JsonSerializer.DeserializeAsync<ResetBody>(ctx.Request.Body, StudyStore.ReadOptions);
                who = body?.Username;
                var caller = store.UserOfToken(Bearer(ctx));
                var target = store.Find(body?.Username);
                if (caller == null || (target != caller && !caller.IsAdmin))
                {
                    await SendAsync(ctx, 401, null, who);
                    return;
                }

                if (target == null)
                {
                    await SendAsync(ctx, 400, null, who, " unknown user");
                    return;
                }

                store.Reset(target, body);
                await SendAsync(ctx, 200, true, who, $" step={body.Step} day={body.ReferenceDay:yyyy-MM-dd}");
            }
            catch (Exception ex)
            {
                await SendAsync(ctx, 400, null, who, " " + ex.Message);
            }
        }

        private static async Task PageAsync(HttpContext ctx, StudyStore store)
        {
            var html = store.Page((string)ctx.Request.RouteValues["name"], (string)ctx.Request.RouteValues["lang"], ctx.Request.Query["user"]);
            ctx.Response.StatusCode = html == null ? 404 : 200;
            Log(ctx, ctx.Request.Query["user"], "");
            if (html != null)
            {
                ctx.Response.ContentType = "text/html; charset=utf-8";
                await ctx.Response.WriteAsync(html);
            }
        }

        private static string Bearer(HttpContext ctx)
        {
            var auth = ctx.Request.Headers.Authorization.ToString();
            return auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;
        }

        private static string BaseUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

        private static async Task SendAsync(HttpContext ctx, int status, object body, string user, string detail = "")
        {
            // A 401 from here goes out without a WWW-Authenticate header, which HTTP requires with
            // that status.
            ctx.Response.StatusCode = status;
            Log(ctx, user, detail);
            if (body != null)
                await ctx.Response.WriteAsJsonAsync(body, body.GetType(), StudyStore.WriteOptions);
        }

        private static void Log(HttpContext ctx, string user, string detail)
        {
            Console.WriteLine($"[ApiServer {DateTime.Now:HH:mm:ss}] {ctx.Request.Method} {ctx.Request.Path} user={(string.IsNullOrEmpty(user) ? "-" : user)} status={ctx.Response.StatusCode}{detail}");
        }
    }
}
