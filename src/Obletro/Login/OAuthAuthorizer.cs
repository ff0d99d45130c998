/*
 * Signs a user in and keeps the API bearer token renewed. LoginAsync either logs in directly
 * through apiService, or opens the system browser at the authorization endpoint and waits on a
 * loopback HttpListener for one callback whose query string carries access and refresh tokens.
 * Either way it decodes the access token's payload into an AuthToken, starts RefreshTimer in the
 * background, fetches the user, resets PlayerPrefs if a different user was stored, raises LoggedIn
 * and hands the user's full name to the student-device repository. RefreshTimer reschedules itself
 * after each successful refresh.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using JWT;
using Obletro.Api;
using Obletro.Data.Api.Model;
using Obletro.StudentDeviceManagement;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using Zenject;
using User = Obletro.Data.Api.Model.User;

namespace Obletro.Login
{
	public class OAuthAuthorizer : MonoBehaviour
	{
		public UnityEvent<User> LoggedIn;
		/// <summary>
		/// PlayerPrefs key under which the id of the last logged-in user is stored.
		/// </summary>
		private const string loggedInUser = "loggedInUser";

		[SerializeField]
		private string authorizationEndpoint;
		[SerializeField]
		private string signingKey;
		/// <summary>
		/// When true, LoginAsync skips the browser flow and uses apiService.LoginAsync instead.
		/// </summary>
		[SerializeField]
		private bool autoLoginUsingHardcodedCredentials;

		[Inject]
		private ApiService apiService;

		/// <summary>
		/// Resolved on first access to Value, which happens here only after a user has been
		/// fetched.
		/// </summary>
		[Inject]
		private LazyInject<StudentDevicesRepository> studentDevicesManager;

		public User CurrentUser { get; private set; }

		public async Task LoginAsync()
		{
			if (autoLoginUsingHardcodedCredentials)
			{
				var jwtToken = await apiService.LoginAsync();

				CurrentUser = await apiService.GetUser();
				UpdatePlayerPrefs(CurrentUser.Id.ToString());
				LoggedIn.Invoke(CurrentUser);

				studentDevicesManager.Value.TeacherName = CurrentUser.FullName;
				var json = JsonWebToken.Decode(jwtToken.Access, signingKey, false);

				var accessToken = JsonConvert.DeserializeObject<AuthToken>(json);
				// Not awaited, so the refresh loop keeps running after LoginAsync returns.
				RefreshTimer(accessToken, jwtToken.Refresh).WrapErrors();
			}
			else
			{
				// Port 0 lookup gives a free loopback port, and this address is where the browser
				// is sent back.
				var url = $"http://{IPAddress.Loopback}:{GetRandomUnusedPort()}/";

				using (var listener = new HttpListener())
				{
					listener.Prefixes.Add(url);
					listener.Start();

					var authorizationUrl = authorizationEndpoint + "?next=" + System.Uri.EscapeDataString(url);
					print(authorizationUrl);
					// If the composed URL is not absolute, no login happens and the listener is
					// disposed.
					if (System.Uri.TryCreate(authorizationUrl, System.UriKind.Absolute, out var webAuthUri))
					{
						// UseShellExecute lets the OS open the URL in the default browser.
						WrapProcess(Process.Start(new ProcessStartInfo(webAuthUri.AbsoluteUri) { UseShellExecute = true }));

						// Only the first incoming request is awaited, and its tokens are the ones
						// used.
						var context = await listener.GetContextAsync();
						SendLoginResponse(context.Response).WrapErrors();

						var accessToken = context.Request.QueryString.Get("access");
						var refreshToken = context.Request.QueryString.Get("refresh");

						var jsonAccessToken = JsonWebToken.Decode(accessToken, signingKey, false);
						var jsonRefreshToken = JsonWebToken.Decode(refreshToken, signingKey, false);
						// The access token is placed on apiService before GetUser is called below.
						apiService.SetBearerToken(accessToken);
						var decodedAccessToken = JsonConvert.DeserializeObject<AuthToken>(jsonAccessToken);
						RefreshTimer(decodedAccessToken, refreshToken).WrapErrors();

						CurrentUser = await apiService.GetUser();
						UpdatePlayerPrefs(CurrentUser.Id.ToString());
						LoggedIn.Invoke(CurrentUser);

						studentDevicesManager.Value.TeacherName = CurrentUser.FullName;
					}
				}
			}
		}

		[ContextMenu(nameof(Login))]
		public void Login()
		{
			LoginAsync().WrapErrors();
		}

		/// <summary>
		/// Writes a short HTML page telling the user to return to the app, whose meta refresh moves
		/// the browser on after ten seconds. Closing the stream completes the response.
		/// </summary>
		private static async Task SendLoginResponse(HttpListenerResponse response)
		{
			const string responseString = "<html><head><meta http-equiv='refresh' content='10;url=https://google.com'></head><body>Please return to the app.</body></html>";
			var buffer = Encoding.UTF8.GetBytes(responseString);
			response.ContentLength64 = buffer.Length;

			var responseOutput = response.OutputStream;
			await responseOutput.WriteAsync(buffer, 0, buffer.Length);
			responseOutput.Close();
		}

		/// <summary>
		/// Binding to port 0 makes the OS choose a free port; the listener is stopped at once so
		/// HttpListener can take that port.
		/// </summary>
		private static int GetRandomUnusedPort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static async void WrapProcess(Process process)
		{
			await process;
		}

		/// <summary>
		/// Waits until 60 seconds before exp, e.g. exp 1000 seconds from now gives a 940-second
		/// wait. It then trades the refresh token for a new access token and schedules itself again
		/// from the new token's exp. The same refreshToken string is passed to every later round,
		/// and an exception stops the chain.
		/// </summary>
		private async Task RefreshTimer(AuthToken accessToken, string refreshToken)
		{
			await Awaiters.Seconds(accessToken.exp - System.DateTimeOffset.Now.ToUnixTimeSeconds() - 60);
			UnityEngine.Debug.Log("Update refresh token");

			var refreshedToken = await apiService.GetRefreshToken(new TokenRefreshBody { Refresh = refreshToken });
			apiService.SetBearerToken(refreshedToken.Access);
			var decodedAccessToken = JsonConvert.DeserializeObject<AuthToken>(JsonWebToken.Decode(refreshedToken.Access, signingKey, false));
			RefreshTimer(decodedAccessToken, refreshToken).WrapErrors();
		}

		/// <summary>
		/// When a different user id was stored, every PlayerPrefs entry is deleted so values saved
		/// under another user don't carry over. A first login with no stored id deletes nothing.
		/// </summary>
		private void UpdatePlayerPrefs(string userId)
		{
			if (PlayerPrefs.HasKey(loggedInUser) && PlayerPrefs.GetString(loggedInUser) != userId)
			{
				PlayerPrefs.DeleteAll();
			}

			PlayerPrefs.SetString(loggedInUser, userId);
		}
	}
}
