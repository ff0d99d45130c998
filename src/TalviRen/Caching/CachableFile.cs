using System.IO;

using UnityEngine;

namespace TalviRen.Caching
{
    /// <summary>
    /// Describes one file to keep in the cache. The ID is used as part of the cache file name, so
    /// it must only contain valid filename characters.
    /// </summary>
    public class CachableFile
    {
        public string ID { get; private set; }
        public string URL { get; private set; }
        public string FallbackExtension { get; private set; } // If the URL does not end in an extension, this is the extension that will be appended to the filename in the cache.
        public long SizeBytes { get; private set; }
        public long LastChangedUTC { get; private set; }

        public CachableFile(string id, string url, string fallbackExtension, long sizeBytes, long lastChangedUTC)
        {
            // Invalid characters are stripped rather than rejected, so two IDs differing only in
            // such characters end up with the same ID and cache path.
            if( id.IndexOfAny( Path.GetInvalidFileNameChars() ) >= 0 )
            {
                string invalidCharactersString = new string( Path.GetInvalidFileNameChars() );
                Debug.LogError( $"Trying to make a cachable file with an ID that contains invalid characters. They will be removed from the ID. ID = {id}, all invalid filename characters = {invalidCharactersString}");

                // Remove all invalid characters from the ID.
                foreach( char c in Path.GetInvalidFileNameChars() )
                {
                    id = id.Replace( c.ToString(), string.Empty );
                }
            }
            ID = id;
            URL = url;
            FallbackExtension = fallbackExtension;
            SizeBytes = sizeBytes;
            LastChangedUTC = lastChangedUTC;
        }
    }
}
