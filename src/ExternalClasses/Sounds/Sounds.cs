using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ExternalClasses.Sounds
{
    public class SoundEffectsCollection
    {
        public SoundEffectsCollection(ContentManager content) { throw new NotImplementedException(); }
    }

    public class SoundEffectsPlayer
    {
        public SoundEffectsPlayer(SoundEffectsCollection data, Vector3 listener) { throw new NotImplementedException(); }
        public bool Muted { get; set; }
        public void PlaySoundEffect(string name, Vector2 position) { throw new NotImplementedException(); }
    }

    public static class MusicPlayer
    {
        public static bool Repeating { get; set; }
        public static bool Interrupted { get; set; }
        public static void Play(ContentManager content, string assetPath, bool repeat) { throw new NotImplementedException(); }
        public static void PlayLibrary() { throw new NotImplementedException(); }
        public static void Dispose() { }
    }
}
