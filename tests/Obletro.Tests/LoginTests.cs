/*
 * Tests the login flow against a local content server that each test starts, driving the app
 * through its frame loop. Reflection reads two private fields: the bearer token held by the
 * ApiService's web request, and the Authorization header the CacheManager sends. This lets the
 * tests check that both clients carry the same token, before and after a refresh. Async API calls
 * are awaited by pumping the app until the task completes. Each call's result or exception is then
 * read directly.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Obletro.Api;
using Obletro.Data.Api.Model;
using Obletro.Host;
using Obletro.Tests.Support;
using TalviRen.Caching;
using UnityEngine;
using Xunit;

namespace Obletro.Tests
{
    [Collection("Engine")]
    public class LoginTests
    {
        /// <summary>
        /// Reads a non-public instance field by exact name from the runtime type. Private fields of
        /// base classes are not found. A missing or renamed field makes GetField return null, so
        /// GetValue throws here.
        /// </summary>
        static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        /// <summary>
        /// Two hops: the service's webRequest object, then that object's bearer string.
        /// </summary>
        static string ApiToken(ApiService api) => (string)Field(Field(api, "webRequest"), "bearer");

        /// <summary>
        /// Uses the first CacheManager found in the scene. The dictionary indexer throws
        /// KeyNotFoundException if no Authorization header has been set yet.
        /// </summary>
        static string CacheToken() =>
            ((Dictionary<string, string>)Field(UnityEngine.Object.FindObjectOfType<CacheManager>(), "headers"))["Authorization"];

        /// <summary>
        /// The task is finished by running the app loop, not by blocking on it.
        /// GetAwaiter().GetResult() rethrows the task's own exception rather than an
        /// AggregateException. That is what lets Assert.Throws match NotFoundException and
        /// WebException below.
        /// </summary>
        static T Await<T>(App app, Task<T> task)
        {
            Assert.True(app.RunUntil(() => task.IsCompleted, 30), "request did not finish");
            return task.GetAwaiter().GetResult();
        }

        [Fact]
        public void LoginShowsNameKeepsUserAndHandsTokenOn()
        {
            ContentServer.Start();
            using var app = new App();
            // Seeds a different user id and a preloaded list so the test can see login overwrite
            // the id with "1" and delete the preloaded_lessons key.
            PlayerPrefs.SetString("loggedInUser", "2");
            PlayerPrefs.SetString("preloaded_lessons", "[7]");

            app.Login();

            Assert.Contains("Welkom Vera Viewer!", app.Do("show UserNameText"));
            Assert.True(app.Scene.MainMenu.activeSelf);
            Assert.Equal("1", PlayerPrefs.GetString("loggedInUser"));
            Assert.False(PlayerPrefs.HasKey("preloaded_lessons"));
            var api = (ApiService)Commands.Find("ApiService");
            Assert.NotEmpty(ApiToken(api));
            // The cache header must be exactly "Bearer " plus the API token, so both clients send
            // the same credential.
            Assert.Equal("Bearer " + ApiToken(api), CacheToken());
            Assert.Equal("Vera Viewer", Await(app, api.GetUser()).FullName);
            Assert.Empty(app.Errors);
        }

        [Fact]
        public void RefreshTimerRenewsTheTokenForLaterCalls()
        {
            ContentServer.Start();
            using var app = new App();
            app.Login();
            var api = (ApiService)Commands.Find("ApiService");
            var first = ApiToken(api);

            // Polls until the refresh timer swaps in a new token. The checks after it show the
            // cache header follows the new value and the new token is still accepted.
            Assert.True(app.RunUntil(() => ApiToken(api) != first, 30), "token was not refreshed");

            Assert.Equal("Bearer " + ApiToken(api), CacheToken());
            Assert.Equal("Vera Viewer", Await(app, api.GetUser()).FullName);
            Assert.Empty(app.Errors);
        }

        [Fact]
        public void NotFoundUnauthorizedAndWrongPasswordBecomeWebExceptions()
        {
            ContentServer.Start();
            using var app = new App();
            app.Login();
            var api = (ApiService)Commands.Find("ApiService");

            // Id 999999 is expected not to exist, so the lookup surfaces as NotFoundException
            // rather than as a result.
            Assert.Throws<NotFoundException>(() => Await(app, api.GetVideoAsync(999999)));

            // An invalid bearer makes the server answer 401, which reaches the caller as a
            // WebException whose message contains the status code.
            api.SetBearerToken("not-a-token");
            var unauthorized = Assert.Throws<WebException>(() => Await(app, api.GetUser()));
            Assert.Contains("401", unauthorized.Message);

            // A fresh request object posting a wrong password to the login endpoint shows the same
            // 401-to-WebException mapping applies when no token is involved.
            var login = new AuthenticatedWebRequest().PostRequest<LoginBody, InlineResponse200>(
                new Uri(ContentServer.Url + "login"), new LoginBody("viewer@showplayer.example", "wrong"));
            var refused = Assert.Throws<WebException>(() => Await(app, login));
            Assert.Contains("401", refused.Message);
        }
    }
}
