/*
 * Holds the claims read from a decoded access token's JSON payload; exp is later read as Unix
 * seconds.
 */
namespace Obletro.Login
{
	public class AuthToken
	{
		public string token_type { get; set; }

		public int exp { get; set; }

		public int iat { get; set; }

		public string jti { get; set; }

		public int user_id { get; set; }
	}
}
