/*
 * Base of ContentBody and ContentIdBody that holds a Video360CreateBody as its oneOf instance. The
 * constructor sets the schema fields and passes the instance through the ActualInstance setter.
 * ToJson writes that instance with the shared SerializerSettings, and Parse reads one back.
 */
using System;
using Newtonsoft.Json;

namespace Obletro.Data.Api.Model
{
    /// <summary>
    /// A request body whose one schema is a Video360CreateBody, held in ActualInstance and written
    /// as that instance's own JSON.
    /// </summary>
    public abstract class Video360CreateBodySchema : AbstractOpenAPISchema
    {
        private object actualInstance;

        protected Video360CreateBodySchema(Video360CreateBody actualInstance)
        {
            IsNullable = false;
            SchemaType = "oneOf";
            ActualInstance = actualInstance;
        }

        public override object ActualInstance
        {
            get => actualInstance;
            set
            {
                // Null also fails the is test, so a null instance throws ArgumentException,
                // including when passed to the constructor.
                if (!(value is Video360CreateBody))
                {
                    throw new ArgumentException("Invalid instance found. Must be the following types: Video360CreateBody");
                }

                actualInstance = value;
            }
        }

        public override string ToJson()
        {
            return JsonConvert.SerializeObject(ActualInstance, SerializerSettings);
        }

        protected static Video360CreateBody Parse(string jsonString)
        {
            return JsonConvert.DeserializeObject<Video360CreateBody>(jsonString, SerializerSettings);
        }
    }
}
