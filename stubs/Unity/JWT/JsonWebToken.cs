// Stand-in for JWT.JsonWebToken (the old static API of the JWT plug-in): hands on to the JWT package's
// JwtDecoder and returns the payload JSON; without verify the key is not used (it may be empty).
using JWT.Algorithms;
using JWT.Serializers;

namespace JWT
{
    public static class JsonWebToken
    {
        public static string Decode(string token, string key, bool verify = true)
        {
#pragma warning disable CS0618 // HMAC factory is what HS256 tokens need
            var serializer = new JsonNetSerializer();
            var encoder = new JwtBase64UrlEncoder();
            IJwtDecoder decoder = verify
                ? new JwtDecoder(serializer, new JwtValidator(serializer, new UtcDateTimeProvider()), encoder, new HMACSHAAlgorithmFactory())
                : new JwtDecoder(serializer, encoder);
#pragma warning restore CS0618
            return verify ? decoder.Decode(token, key, true) : decoder.Decode(token);
        }
    }
}
