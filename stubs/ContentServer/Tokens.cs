// Stand-in for the content and sign-in server: JWT HS256 access and refresh tokens (claims token_type, exp, iat, jti, user_id).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ContentServer;

public class Tokens(byte[] key, TimeSpan accessLifetime, TimeSpan refreshLifetime)
{
    public string Access(long userId) => Issue(userId, "access", accessLifetime);
    public string Refresh(long userId) => Issue(userId, "refresh", refreshLifetime);

    string Issue(long userId, string type, TimeSpan lifetime)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var header = B64(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string> { ["alg"] = "HS256", ["typ"] = "JWT" }));
        var payload = B64(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
        {
            ["token_type"] = type, ["exp"] = now + (long)lifetime.TotalSeconds, ["iat"] = now,
            ["jti"] = Guid.NewGuid().ToString("N"), ["user_id"] = userId,
        }));
        return $"{header}.{payload}.{B64(Sign(header + "." + payload))}";
    }

    /// <summary>The token's user id if its signature is ours, its type is the one asked for and it has not expired.</summary>
    public long? Validate(string token, string type)
    {
        var parts = token?.Split('.');
        if (parts is not { Length: 3 }) return null;
        try
        {
            if (!CryptographicOperations.FixedTimeEquals(Sign(parts[0] + "." + parts[1]), UnB64(parts[2]))) return null;
            using var doc = JsonDocument.Parse(UnB64(parts[1]));
            var root = doc.RootElement;
            if (root.GetProperty("token_type").GetString() != type) return null;
            if (root.GetProperty("exp").GetInt64() <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
            return root.GetProperty("user_id").GetInt64();
        }
        catch (Exception e) when (e is FormatException or JsonException or KeyNotFoundException or InvalidOperationException) { return null; }
    }

    byte[] Sign(string data) => HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(data));
    static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    static byte[] UnB64(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
    }
}
