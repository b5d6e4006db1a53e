// The game's sounds: sound effects by name played relative to a listener, and music through MediaPlayer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace ExternalClasses.Sounds
{
    /// <summary>
    /// The game's sound effects, loaded from Content/sounds by name.
    /// </summary>
    public class SoundEffectsCollection
    {
        /// <summary>
        /// Each name is loaded from "sounds/&lt;name&gt;". Playing a name outside this list throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly string[] Names =
        {
            "0", "1", "2", "3", "4", "5", "DoubleKill", "FirstBlood", "Impact", "MonsterKill", "MultiKill",
            "PowerUpTake", "Prepare", "Punch", "Rampage", "Splash", "TripleKill", "UltraKill"
        };

        public SoundEffectsCollection(ContentManager content)
        {
            Effects = new Dictionary<string, SoundEffect>();
            foreach (string name in Names)
            {
                Effects[name] = content.Load<SoundEffect>("sounds/" + name);
            }
        }

        internal Dictionary<string, SoundEffect> Effects { get; private set; }
    }

    /// <summary>
    /// Plays sound effects panned and attenuated by their position relative to the listener (the camera).
    /// </summary>
    public class SoundEffectsPlayer
    {
        private readonly SoundEffectsCollection data;
        private readonly Vector3 listener;

        /// <summary>
        /// The instances started and not yet seen finished.
        /// </summary>
        internal readonly List<SoundEffectInstance> Playing = new List<SoundEffectInstance>();

        public SoundEffectsPlayer(SoundEffectsCollection data, Vector3 listener)
        {
            this.data = data;
            this.listener = listener;
        }

        public bool Muted { get; set; }

        public void PlaySoundEffect(string name, Vector2 position)
        {
            // Finished instances are disposed only here, when the next sound is requested, even
            // while muted.
            Playing.RemoveAll(instance =>
            {
                if (instance.State != SoundState.Stopped)
                    return false;
                instance.Dispose();
                return true;
            });
            if (Muted)
            {
                return;
            }
            Vector3 offset = new Vector3(position, 0) - listener;
            // Positions lie on z = 0, so the distance is at least |listener.Z|.
            float distance = offset.Length();
            SoundEffectInstance sound = data.Effects[name].CreateInstance();
            // For example, listener (0, 0, 10) and position (10, 0) give distance 14.14, pan 0.71
            // and volume 10 / 14.14 = 0.71.
            sound.Pan = offset.X / distance;
            // Volume is 1 straight in front of the listener and falls off as the sound moves
            // sideways.
            sound.Volume = MathHelper.Clamp(Math.Abs(listener.Z) / distance, 0f, 1f);
            sound.Play();
            Playing.Add(sound);
        }
    }

    /// <summary>
    /// Background music through MediaPlayer. DesktopGL has no media library (MediaLibrary.Songs is null there and
    /// SongCollection cannot be built outside MonoGame): PlayLibrary plays the .ogg files of Content/music one after
    /// the other instead, as the stand-in for the phone's music library.
    /// </summary>
    public static class MusicPlayer
    {
        private static readonly List<Song> library = new List<Song>();

        /// <summary>
        /// Index of the library song playing; -1 when the music is not the library's.
        /// </summary>
        private static int librarySong = -1;

        public static bool Repeating
        {
            get { return MediaPlayer.IsRepeating; }
            set { MediaPlayer.IsRepeating = value; }
        }

        /// <summary>
        /// While true Play and PlayLibrary start nothing.
        /// </summary>
        public static bool Interrupted { get; set; }

        public static void Play(ContentManager content, string assetPath, bool repeat)
        {
            if (Interrupted)
            {
                return;
            }
            // Setting -1 makes PlayNextLibrarySong ignore the end of this song.
            librarySong = -1;
            MediaPlayer.IsRepeating = repeat;
            MediaPlayer.Play(content.Load<Song>(assetPath));
        }

        public static void PlayLibrary()
        {
            if (Interrupted)
            {
                return;
            }
            // The library is read and the handler subscribed only when the library is empty, so
            // this happens once until Dispose clears it. Files play in path order.
            if (library.Count == 0)
            {
                foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Content", "music"), "*.ogg").OrderBy(f => f))
                {
                    library.Add(Song.FromUri(Path.GetFileNameWithoutExtension(file), new Uri(file)));
                }
                MediaPlayer.ActiveSongChanged += PlayNextLibrarySong;
            }
            librarySong = 0;
            // Content/music must contain at least one .ogg file, or library[0] throws.
            MediaPlayer.Play(library[0]);
        }

        /// <summary>
        /// A song that ends by itself stops MediaPlayer and raises ActiveSongChanged (MediaPlayer.Stop raises only
        /// MediaStateChanged): then the next library song starts.
        /// </summary>
        private static void PlayNextLibrarySong(object sender, EventArgs e)
        {
            // Short-circuiting means the index only advances after a library song has ended. After
            // the last song it equals Count, and nothing more plays until PlayLibrary starts
            // again.
            if (librarySong >= 0 && MediaPlayer.State == MediaState.Stopped && ++librarySong < library.Count)
            {
                MediaPlayer.Play(library[librarySong]);
            }
        }

        public static void Dispose()
        {
            // The index is reset and the handler removed before Stop, so no further library song
            // starts.
            librarySong = -1;
            MediaPlayer.ActiveSongChanged -= PlayNextLibrarySong;
            MediaPlayer.Stop();
            foreach (Song song in library)
            {
                song.Dispose();
            }
            library.Clear();
        }
    }
}
