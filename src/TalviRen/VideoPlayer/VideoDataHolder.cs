/*
 * ScriptableObject asset holding a list of name/key pairs; AddPath appends a new entry copied from
 * nameOfNewFolder and key, with no check for duplicates or empty values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviRen.VideoPlayer
{
    [System.Serializable]
    public class DataHolder
    {
        public string name;
        public string key;
    }

    [CreateAssetMenu]
    public class VideoDataHolder : ScriptableObject
    {
        [SerializeField] public List<DataHolder> pathData = new List<DataHolder>();
        public string nameOfNewFolder;
        public string key;

        public void AddPath()
        {
            DataHolder holder = new DataHolder
            {
                name = nameOfNewFolder,
                key = key
            };

            pathData.Add(holder);
        }
    }
}
