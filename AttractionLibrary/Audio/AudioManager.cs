/*
 * Loads songs and sounds as SoundEffect assets under the Songs and Sounds folders. Music plays
 * through a single SoundEffectInstance, so its volume can change while it plays and its state can
 * be polled. playlist points at one of the named lists, and Update, called once per frame as a
 * game component, starts or advances it while PlaylistPlaying is set. LoadAllSongs and
 * LoadAllSounds must run before PlaySong or PlaySound, which look names up in the loaded tables.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace AttractionLibrary
{
    /// <summary>
    /// Plays the game's songs and sound effects from the content manager it is given.
    /// Songs are played one at a time from the current playlist; while the playlist is
    /// playing, the next song follows when one ends.
    /// </summary>
    public class AudioManager : GameComponent
    {
        private const string songFolder = "Songs\\";
        private const string soundFolder = "Sounds\\";
        private static readonly string[] soundNames =
        {
            "menu_click", "go_to_new_menu", "magnet_woosh", "explosion", "death_laser", "death_water"
        };

        private ContentManager _content;
        /// <summary>
        /// Both tables are keyed by asset name without the folder; a name that was not loaded
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, SoundEffect> _songs = new Dictionary<string, SoundEffect>();
        private Dictionary<string, SoundEffect> _sounds = new Dictionary<string, SoundEffect>();
        private SoundEffectInstance _song;
        private float _musicVolume = 1f;

        public List<string> main_menu_playlist = new List<string> { "Ambient-Moving-Menu" };
        public List<string> zone_1_playlist = new List<string> { "Rhapsody-In-Blue" };
        public List<string> zone_2_playlist = new List<string> { "Golden-Age" };
        public List<string> zone_3_playlist = new List<string> { "Lost-Generation" };
        public List<string> zone_4_playlist = new List<string> { "Ambient-Moving-Menu" };
        /// <summary>
        /// Refers to one of the lists above rather than to a copy; assigning another list switches
        /// what Update plays next.
        /// </summary>
        public List<string> playlist;

        public AudioManager(Game game, ContentManager content)
            : base(game)
        {
            _content = content;
            playlist = main_menu_playlist;
            SoundVolume = 1f;
        }

        public bool PlaylistPlaying { get; set; }

        public int CurrentSongIdx { get; set; }

        public float SoundVolume { get; set; }

        public float MusicVolume
        {
            get { return _musicVolume; }
            // Applied to the playing instance at once, and copied onto each new instance in
            // PlaySong.
            set
            {
                _musicVolume = value;
                if (_song != null)
                {
                    _song.Volume = value;
                }
            }
        }

        public void LoadAllSongs()
        {
            foreach (List<string> list in new[] { main_menu_playlist, zone_1_playlist, zone_2_playlist, zone_3_playlist, zone_4_playlist })
            {
                foreach (string name in list)
                {
                    _songs[name] = _content.Load<SoundEffect>(songFolder + name);
                }
            }
        }

        public void LoadAllSounds()
        {
            foreach (string name in soundNames)
            {
                _sounds[name] = _content.Load<SoundEffect>(soundFolder + name);
            }
        }

        public void PlaySong(string name)
        {
            // The old instance is stopped and disposed first, so at most one song plays.
            if (_song != null)
            {
                _song.Stop();
                _song.Dispose();
            }
            _song = _songs[name].CreateInstance();
            _song.Volume = _musicVolume;
            _song.Play();

            // A song outside the current playlist leaves CurrentSongIdx as it was, so the playlist
            // later resumes from its previous position.
            int index = playlist.IndexOf(name);
            if (index >= 0)
            {
                CurrentSongIdx = index;
            }
        }

        public void StopSong()
        {
            if (_song != null)
            {
                _song.Stop();
                _song.Dispose();
                _song = null;
            }
            // Clearing the flag keeps Update from starting the playlist again on the next frame.
            PlaylistPlaying = false;
        }

        public void PlaySound(string name)
        {
            // Each call starts a separate one-shot playback at SoundVolume with no pitch shift and
            // centre pan, so repeated calls overlap.
            _sounds[name].Play(SoundVolume, 0f, 0f);
        }

        public override void Update(GameTime gameTime)
        {
            // With no song, the playlist starts at CurrentSongIdx; once the song has stopped, the
            // next index plays. With three songs and index 2, the next is (2 + 1) % 3 = 0, the
            // first. The modulo also keeps an index valid after switching to a shorter list: index
            // 2 in a one-song list plays song 0. A paused song is not Stopped, so it does not
            // advance.
            if (PlaylistPlaying && playlist.Count > 0)
            {
                if (_song == null)
                {
                    PlaySong(playlist[CurrentSongIdx % playlist.Count]);
                }
                else if (_song.State == SoundState.Stopped)
                {
                    PlaySong(playlist[(CurrentSongIdx + 1) % playlist.Count]);
                }
            }
            base.Update(gameTime);
        }
    }
}
