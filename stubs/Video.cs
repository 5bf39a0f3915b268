// Stand-in for XNA 4.0 Microsoft.Xna.Framework.Media.Video and VideoPlayer. MonoGame DesktopGL has
// these types but cannot load or play video, so the game's own types take their place (CS0436) and
// load through VideoReader from the placeholder content. Nothing is played and no frame is given.
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        internal Video()
        {
        }
    }

    public sealed class VideoPlayer : IDisposable
    {
        public bool IsLooped { get; set; }
        public MediaState State { get; private set; }

        public void Play(Video video)
        {
            State = MediaState.Playing;
        }

        public void Stop()
        {
            State = MediaState.Stopped;
        }

        public Texture2D GetTexture()
        {
            return null;
        }

        public void Dispose()
        {
            State = MediaState.Stopped;
        }
    }

    /// <summary>
    /// Reads a placeholder video, which holds no data.
    /// </summary>
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            return new Video();
        }
    }
}
