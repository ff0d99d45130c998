using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// Base for generated schemas whose value is one of several possible types, held in
    /// ActualInstance.
    /// </summary>
    public abstract class AbstractOpenAPISchema
    {
        /// <summary>
        /// Custom JSON serializer
        /// </summary>
        public static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            // OpenAPI generated types generally hide default constructors.
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            MissingMemberHandling = MissingMemberHandling.Error,
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy
                {
                    OverrideSpecifiedNames = false // force original names
                }
            }
        };

        /// <summary>
        /// Same settings as SerializerSettings except that unknown JSON members are ignored rather
        /// than raising an error.
        /// </summary>
        public static readonly JsonSerializerSettings AdditionalPropertiesSerializerSettings = new JsonSerializerSettings
        {
            // OpenAPI generated types generally hide default constructors.
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy
                {
                    OverrideSpecifiedNames = false // force original names
                }
            }
        };

        /// <summary>
        /// Gets or Sets the actual instance
        /// </summary>
        /// <value>The actual instance</value>
        public abstract object ActualInstance { get; set; }

        /// <summary>
        /// Converts the instance into JSON string.
        /// </summary>
        /// <returns>A JSON string.</returns>
        public abstract string ToJson();

        /// <summary>
        /// Returns true if <see cref="ActualInstance"/> is nullable.
        /// </summary>
        /// <returns>True if <see cref="ActualInstance"/> is nullable; otherwise false.</returns>
        public bool IsNullable { get; protected set; }

        /// <summary>
        /// Returns the schema type
        /// </summary>
        /// <value>The schema type.</value>
        public string SchemaType { get; protected set; }
    }
}
