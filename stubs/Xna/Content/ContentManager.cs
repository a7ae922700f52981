// Stand-in for XNA 3.1 ContentManager and ContentLoadException: loads placeholder files (.png, .spritefont, .fx, .wav) in place of compiled content.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Loads assets by turning the asset type into a file extension, reading that file under the
    /// program folder and caching the result by name, so a later Load of the same name reuses the
    /// first object. Only Texture2D, SpriteFont, Effect, SoundEffect, Song and Model are known, and
    /// failures surface as ContentLoadException.
    /// </summary>
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message)
        {
        }

        public ContentLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ContentManager
    {
        readonly object _sync = new object();
        readonly Dictionary<string, object> _loaded = new Dictionary<string, object>();

        /// <summary>
        /// The service provider is ignored in this stub, unlike XNA, which keeps it in
        /// ContentManager.ServiceProvider for its content readers.
        /// </summary>
        public ContentManager(IServiceProvider serviceProvider)
        {
            RootDirectory = "";
        }

        public string RootDirectory { get; set; }

        /// <summary>
        /// Loads "name" from &lt;program folder&gt;/&lt;RootDirectory&gt;/name.&lt;ext&gt;, the extension
        /// following the asset type: Texture2D .png, SpriteFont .spritefont, Effect .fx,
        /// SoundEffect and Song .wav, Model .fbx. An asset is loaded once and then shared; a
        /// missing or unreadable file throws ContentLoadException. Safe from several threads.
        /// </summary>
        public virtual T Load<T>(string assetName)
        {
            if (string.IsNullOrEmpty(assetName))
                throw new ArgumentNullException("assetName");
            string name = assetName.Replace('\\', '/');
            lock (_sync)
            {
                object asset;
                if (!_loaded.TryGetValue(name, out asset))
                {
                    asset = Read(typeof(T), name);
                    _loaded[name] = asset;
                }
                if (!(asset is T))
                    throw new ContentLoadException(string.Format("Error loading \"{0}\": it was loaded as {1}, not {2}.", assetName, asset.GetType().Name, typeof(T).Name));
                return (T)asset;
            }
        }

        object Read(Type type, string name)
        {
            // This stub reads placeholder files with these extensions, where XNA reads .xnb files
            // built by the content pipeline.
            string extension =
                type == typeof(Texture2D) ? ".png" :
                type == typeof(SpriteFont) ? ".spritefont" :
                type == typeof(Effect) ? ".fx" :
                type == typeof(SoundEffect) || type == typeof(Song) ? ".wav" :
                type == typeof(Model) ? ".fbx" : null;
            if (extension == null)
                throw new ContentLoadException(string.Format("Error loading \"{0}\": no reader for {1}.", name, type.Name));
            string path = Path.Combine(AppContext.BaseDirectory, RootDirectory ?? "", name + extension);
            if (!File.Exists(path))
                throw new ContentLoadException(string.Format("Error loading \"{0}\". File not found: {1}", name, path));
            try
            {
                if (type == typeof(Texture2D))
                    return PlaceholderFiles.ReadPng(path);
                if (type == typeof(SpriteFont))
                    return SpriteFont.Read(path);
                if (type == typeof(Effect))
                    return Effect.Read(path);
                if (type == typeof(SoundEffect))
                    return new SoundEffect(PlaceholderFiles.WavDuration(path));
                if (type == typeof(Song))
                    return new Song(PlaceholderFiles.WavDuration(path));
                // model geometry is not read: the model has no bones or meshes
                return new Model();
            }
            catch (Exception e)
            {
                throw new ContentLoadException(string.Format("Error loading \"{0}\": {1}", name, e.Message), e);
            }
        }
    }

    static class PlaceholderFiles
    {
        /// <summary>
        /// A texture of the PNG's size (width and height from its IHDR chunk).
        /// </summary>
        internal static Texture2D ReadPng(string path)
        {
            byte[] head = new byte[24];
            using (FileStream file = File.OpenRead(path))
                if (file.Read(head, 0, head.Length) < head.Length || head[1] != 'P' || head[2] != 'N' || head[3] != 'G' || head[12] != 'I' || head[13] != 'H' || head[14] != 'D' || head[15] != 'R')
                    throw new InvalidDataException("not a PNG file");
            return new Texture2D(null, BigEndian(head, 16), BigEndian(head, 20));
        }

        /// <summary>
        /// Play time of a RIFF WAVE file: size of the data chunk over the byte rate of the fmt chunk.
        /// </summary>
        internal static TimeSpan WavDuration(string path)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                if (new string(reader.ReadChars(4)) != "RIFF")
                    throw new InvalidDataException("not a RIFF file");
                reader.ReadInt32();
                if (new string(reader.ReadChars(4)) != "WAVE")
                    throw new InvalidDataException("not a WAVE file");
                int byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string chunk = new string(reader.ReadChars(4));
                    uint size = reader.ReadUInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (chunk == "fmt ")
                    {
                        reader.ReadBytes(8);
                        byteRate = reader.ReadInt32();
                    }
                    else if (chunk == "data")
                    {
                        if (byteRate <= 0)
                            throw new InvalidDataException("no fmt chunk before the data");
                        return TimeSpan.FromSeconds((double)size / byteRate);
                    }
                    reader.BaseStream.Position = next;
                }
                throw new InvalidDataException("no data chunk");
            }
        }

        static int BigEndian(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }
    }
}
