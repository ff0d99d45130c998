/*
 * Wraps a picture file on disk with a Unity texture decoded from its bytes, plus a caller-given id
 * and display name. Disposing destroys the texture but leaves the file in place.
 */
using System;
using System.IO;
using UnityEngine;

namespace Obletro.Creator
{
    public class AddedPicture : IDisposable
    {
        public string Name { get; private set; }
        public FileInfo FileInfo { get; private set; }
        public Texture2D Texture { get; private set; }
        public string FileName => FileInfo.Name;
        public Guid Id { get; private set; }

        public AddedPicture(Guid id, string name, string fileName)
        {
            this.Id = id;
            Name = name;
            FileInfo = new FileInfo(fileName);
            // LoadImage resizes this 1x1 placeholder to the decoded image's dimensions.
            Texture = new Texture2D(1, 1);
            Texture.LoadImage(File.ReadAllBytes(fileName));
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(Texture);
        }
    }
}
