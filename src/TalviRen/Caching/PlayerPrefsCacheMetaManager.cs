/*
 * Keeps cached-file records in Unity PlayerPrefs as JSON. Each record sits under its own key, made
 * of a prefix plus the file ID, while a separate key holds a JSON list of every ID. Adding and
 * deleting update both the record key and the ID list, then save. Listing walks the ID list and
 * skips any ID that has no record key.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Newtonsoft.Json;

namespace TalviRen.Caching
{
    public class PlayerPrefsCacheMetaManager : ICacheMetaManager
    {
        private const string PPFileKeyPrefix = "cachedfile_";
        private const string PPIDs = "cachedfiles";
        

        public void AddMeta( CachableFile file, string path )
        {
            string filePPKey = GetFilePPKey( file.ID );
            string metaJson = JsonConvert.SerializeObject( new CachedFileMeta( file.ID, path, file.URL, file.LastChangedUTC ) );
            PlayerPrefs.SetString( filePPKey, metaJson );

            // An ID already listed (a file added again) is not listed twice.
            IdsCollection ids = GetAllIDs();
            var idList = ids.Ids.ToList();
            if( !idList.Contains( file.ID ) )
                idList.Add( file.ID );
            ids.Ids = idList.ToArray();
            var idsJson = JsonConvert.SerializeObject( ids );
            Debug.Log( $"AddMeta: ids count = {ids.Ids.Length}, json = {idsJson}" );
            PlayerPrefs.SetString( PPIDs, idsJson );

            // Save flushes both SetString writes to disk, so the record and the ID list persist
            // together.
            PlayerPrefs.Save();
        }

        public void DeleteMeta( string id )
        {
            string filePPKey = GetFilePPKey( id );
            if( PlayerPrefs.HasKey( filePPKey ) )
            {
                PlayerPrefs.DeleteKey( filePPKey );
            }

            IdsCollection ids = GetAllIDs();
            var idList = ids.Ids.ToList();
            // An ID that is not in the list leaves the list key untouched, though its record key
            // is still deleted if present.
            if( idList.Remove( id ) )
            {
                ids.Ids = idList.ToArray();
                PlayerPrefs.SetString( PPIDs, JsonConvert.SerializeObject( ids ) );
            }

            PlayerPrefs.Save();
        }

        public void DeleteMeta( CachedFileMeta meta )
        {
            DeleteMeta( meta.ID );
        }

        public bool TryGetFile( string id, out CachedFileMeta meta )
        {
            string key = GetFilePPKey( id );
            if( PlayerPrefs.HasKey( key ) )
            {
                string json = PlayerPrefs.GetString( key );
                meta = JsonConvert.DeserializeObject<CachedFileMeta>(json);
                return true;
            }
            else
            {
                meta = null;
                return false;
            }
        }

        public IEnumerable<CachedFileMeta> GetFilesInCache()
        {
            // With no ID list key stored, an empty array is returned without reading any record
            // keys.
            if( !PlayerPrefs.HasKey( PPIDs ) )
            {
                return new CachedFileMeta[0];
            }

            IdsCollection ids = GetAllIDs();
            List<CachedFileMeta> metas = new List<CachedFileMeta>( ids.Ids.Length );
            foreach( var id in ids.Ids )
            {
                string key = GetFilePPKey( id );
                // An ID listed without its record key is skipped, so the result can be shorter
                // than the ID list.
                if( PlayerPrefs.HasKey( key ) )
                {
                    metas.Add( JsonConvert.DeserializeObject<CachedFileMeta>( PlayerPrefs.GetString( key ) ) );
                }
            }

            return metas;
        }

        private IdsCollection GetAllIDs()
        {
            if( PlayerPrefs.HasKey( PPIDs ) )
            {
                var json= PlayerPrefs.GetString( PPIDs );
                var idCollection = JsonConvert.DeserializeObject<IdsCollection>( json );
                Debug.Log( $"GetAllIDs: ids count = {idCollection.Ids.Length}, json = {json}" );
                return idCollection;
            } else
            {
                // Without a stored list, an empty collection is returned but not saved; AddMeta
                // writes the list key the first time it runs.
                var idCollection = new IdsCollection();
                idCollection.Ids = new string[0];
                var ser = JsonConvert.SerializeObject(idCollection);
                Debug.Log( $"GetAllIDs: ids count = {idCollection.Ids.Length}, json = {ser}" );

                return idCollection;
            }
        }

        private string GetFilePPKey( string id )
        {
            // Example: ID "intro" maps to the key "cachedfile_intro".
            return PPFileKeyPrefix + id;
        }

        /// <summary>
        /// Wrapper so the ID list serializes as a JSON object holding an Ids array, for example
        /// {"Ids":["a","b"]}.
        /// </summary>
        private class IdsCollection
        {
            public string[] Ids { get; set; }
        }
    }
}
