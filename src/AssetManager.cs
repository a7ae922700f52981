/*
 * Caches game content by name in six dictionaries, one per asset kind, and fills each lazily from
 * the content pipeline under its own lock. LoadContent starts a background thread that runs fixed
 * lists of textures, models, fonts, sounds, songs and effects through the same Get methods, then
 * loads entity templates and sets IsLoaded. Game code can call any Get method meanwhile: if the
 * thread has not reached that asset yet, it is loaded on demand under the same lock, so each name
 * is loaded once. UnloadContent empties the caches. PlaySound and PlayMusic play cached sounds and
 * songs at volumes held in GameInfo.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Scenes;

namespace TelnoVel.Lotus
{
    /// <summary>
    /// Every Get method follows one pattern: lock the dictionary, load on a miss, cache the result
    /// and return it. A name that fails to load returns null and is not cached, so it is retried on
    /// each later call.
    /// </summary>
    public class AssetManager
    {
        // textures
        private Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();

        // models
        private Dictionary<string, Model> _models = new Dictionary<string, Model>();

        // fonts
        private Dictionary<string, SpriteFont> _fonts = new Dictionary<string, SpriteFont>();

        // sounds
        private Dictionary<string, SoundEffect> _sounds = new Dictionary<string, SoundEffect>();
        /// <summary>
        /// PlaySound prunes stopped instances from this list and refuses to play while its count
        /// exceeds _maxSoundInstances.
        /// </summary>
        private List<SoundEffectInstance> _soundInstances = new List<SoundEffectInstance>();
        const int _maxSoundInstances = 14;

        // music
        private Dictionary<string, Song> _music = new Dictionary<string, Song>();

        // effects
        private Dictionary<string, Effect> _effects = new Dictionary<string, Effect>();

        // loaded state
        private bool _loaded;
        /// <summary>
        /// Becomes true only after the background thread has gone through every list and the entity
        /// templates, so it can be polled to tell when preloading has finished.
        /// </summary>
        public bool IsLoaded { get { return _loaded; } }

        public AssetManager()
        {
        }

        /// <summary>
        /// Warms the texture cache. Return values are discarded because only the caching matters.
        /// Names resolve under the Textures folder, and the cache key is the exact string, so
        /// callers must use the same spelling, e.g. "Buttons/buttonA" as the lobby does.
        /// </summary>
        private void LoadTextures()
        {
            // background
            GetTexture("background00");
            GetTexture("background01");
            GetTexture("background02");
            GetTexture("background03");
            GetTexture("background04");
            GetTexture("background05");
            GetTexture("background06");
            GetTexture("background07");
            GetTexture("background08");
            GetTexture("background09");
            GetTexture("background10");
            GetTexture("background_panel");
            GetTexture("background_panel_overlay");

            // buttons
            GetTexture("Buttons/buttonA");
            GetTexture("Buttons/buttonB");
            GetTexture("Buttons/buttonX");
            GetTexture("Buttons/buttonY");
            GetTexture("Buttons/buttonRT");
            GetTexture("Buttons/thumbR_left");
            GetTexture("Buttons/thumbR_right");
            GetTexture("Buttons/thumbR_up");

            // capital ships
            GetTexture("capital_double_laser_light_icon");
            GetTexture("capital_double_laser_medium_icon");
            GetTexture("capital_double_laser_heavy_icon");
            GetTexture("capital_single_laser_light_icon");
            GetTexture("capital_turret_missile_icon");
            GetTexture("capital_turret_torpedo_icon");

            // chat bubble
            GetTexture("chatBubble");

            // circle
            GetTexture("circle");
            GetTexture("circle_large");

            // decoy
            GetTexture("decoy_icon");
            GetTexture("double_laser_icon");

            // engine icon
            GetTexture("engine_icon");

            // flag
            GetTexture("flag_icon");

            // help
            GetTexture("help_energy_bar");
            GetTexture("help_land_path");
            GetTexture("help_target_diagram");
            GetTexture("help_weapon_icons");

            // horizontal bar
            GetTexture("horiz_bar_empty");
            GetTexture("horiz_bar_set");
            GetTexture("horiz_bar_full");

            // land path
            GetTexture("land_path");

            // laser icon
            GetTexture("laser_icon");

            // link icon
            GetTexture("link_icon");

            // lotus bee
            GetTexture("lotusbee_laser_icon");

            // low energy
            GetTexture("low_energy");

            // menu buttons
            GetTexture("MenuButtons/button400x44_normal");
            GetTexture("MenuButtons/button400x44_highlight");

            // mines
            GetTexture("mine_icon");

            // missiles
            GetTexture("missile_icon");

            // not ready
            GetTexture("not_ready");

            // offscreen
            GetTexture("offscreen");

            // pixel
            GetTexture("pixel_black");
            GetTexture("pixel_white");

            // radar texture
            GetTexture("radar");
            GetTexture("radar_blip");
            GetTexture("radar_flag");

            // ready icon
            GetTexture("ready");

            // reticle
            GetTexture("reticle");
            GetTexture("reticle_locked");
            GetTexture("reticle_move");
            GetTexture("reticle_player");

            // shield icon
            GetTexture("shield_icon");

            // star waypoint
            GetTexture("star");

            // torpedo
            GetTexture("torpedo1_icon");
            GetTexture("torpedo2_icon");

            // vertical bar
            GetTexture("vert_bar_empty");
            GetTexture("vert_bar_set");
            GetTexture("vert_bar_full");

            // voice
            GetTexture("voice");
            GetTexture("voice_talking1");
            GetTexture("voice_talking2");
            GetTexture("voice_talking3");
            GetTexture("voice_mute");

            // waypoint
            GetTexture("waypoint");
        }

        /// <summary>
        /// Warms the model cache from the Models folder. A model that fails to load is skipped
        /// quietly because GetModel returns null.
        /// </summary>
        private void LoadModels()
        {
            // asteroids
            GetModel("asteroid_small1");
            GetModel("asteroid_small2");
            GetModel("asteroid_small3");
            GetModel("asteroid_small4");
            GetModel("asteroid_large1");
            GetModel("asteroid_large2");

            // capital ship turrets
            GetModel("capital_turret_single_light");
            GetModel("capital_turret_double_light");
            GetModel("capital_turret_double_medium");
            GetModel("capital_turret_double_heavy");
            GetModel("capital_turret_missile");
            GetModel("capital_turret_torpedo");

            // capital ships
            GetModel("capital1");
            GetModel("capital2");
            GetModel("capital3");

            // crate
            GetModel("crate");

            // depot
            GetModel("depot1");

            // dish
            GetModel("dish_large");
            GetModel("dish_small");

            // drone
            GetModel("drone1");

            // mine
            GetModel("mine");

            // missiles
            GetModel("missile");

            // lotus bee
            GetModel("lotusbee");

            // lotus bee turret
            GetModel("lotusbee_turret");

            // device
            GetModel("lotusdevice_hub");
            GetModel("lotusdevice_link");
            GetModel("lotusdevice_part3");
            GetModel("lotusdevice_part4");
            GetModel("lotusdevice_part5");
            GetModel("lotusdevice_part_corner");

            // pilot
            GetModel("pilot");

            // planets
            GetModel("planet00");
            GetModel("planet01");
            GetModel("planet02");
            GetModel("planet03");
            GetModel("planet04");

            // shield generators
            GetModel("shieldgenerator_large");
            GetModel("shieldgenerator_medium");
            GetModel("shieldgenerator_small");

            // ships
            GetModel("ship1");
            GetModel("ship2");
            GetModel("ship3");
            GetModel("ship4");
            GetModel("ship5");

            // satellite
            GetModel("satellite1");

            // soccer ball
            GetModel("soccerball");

            // station
            GetModel("station1");
            GetModel("starbase1");

            // torpedo
            GetModel("torpedo1");
            GetModel("torpedo2");

            // turrets
            GetModel("turret_double");
            GetModel("turret_single");
        }

        /// <summary>
        /// Warms the font cache from the Fonts folder. GUI elements refer to these by name, e.g.
        /// the lobby's scenario text uses "Miramo16BI".
        /// </summary>
        private void LoadFonts()
        {
            GetFont("Miramo10");
            GetFont("Miramo12");
            GetFont("Miramo14B");
            GetFont("Miramo14BI");
            GetFont("Miramo16B");
            GetFont("Miramo16BI");
            GetFont("Miramo18B");
        }

        /// <summary>
        /// Warms the sound cache from the Sounds folder. These are the names PlaySound expects.
        /// </summary>
        private void LoadSounds()
        {
            GetSound("collide");
            GetSound("decoy");
            GetSound("engine_loop");
            GetSound("explosion_missile");
            GetSound("explosion_ship");
            GetSound("laser_hit_shields");
            GetSound("laser_hit_ship");
            GetSound("missile_launch");
            GetSound("shield_lowered");
            GetSound("shield_raised");
            GetSound("ui_click");
            GetSound("ui_press");
            GetSound("ui_navigate");
        }

        /// <summary>
        /// Warms the song cache from the Music folder, for later use by PlayMusic.
        /// </summary>
        private void LoadMusic()
        {
            GetMusic("song1");
            GetMusic("song2");
            GetMusic("song3");
            GetMusic("song4");
        }

        /// <summary>
        /// Warms the shader effect cache from the Effects folder.
        /// </summary>
        private void LoadEffects()
        {
            GetEffect("beam");
            GetEffect("edge");
            GetEffect("gui");
            GetEffect("normaldepth");
            GetEffect("particles");
            GetEffect("starfield");
        }

        /// <summary>
        /// Body of the background loader. Entity templates load after every asset list, and _loaded
        /// is set last so IsLoaded means everything is done.
        /// </summary>
        private void LoadContentThread()
        {
            // SetProcessorAffinity is the Xbox 360 .NET Compact Framework call that picks the
            // hardware thread a managed thread runs on; here it is fixed to hardware thread 3.
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });
            LoadTextures();
            LoadModels();
            LoadFonts();
            LoadSounds();
            LoadMusic();
            LoadEffects();
            GameMain.Instance.EntityConfig.LoadEntityTemplates();
            _loaded = true;
        }

        /// <summary>
        /// Returns at once. The thread is neither kept nor joined, so completion can only be seen
        /// through IsLoaded.
        /// </summary>
        public void LoadContent()
        {
            Thread t = new Thread(LoadContentThread);
            t.Start();
        }

        /// <summary>
        /// Each cache is cleared under its own lock so the clear cannot interleave with a Get
        /// running on another thread. Only the dictionary entries are dropped, so the next Get for
        /// a name calls Content.Load again.
        /// </summary>
        public void UnloadContent()
        {
            // Textures
            lock (_textures)
            {
                _textures.Clear();
            }

            // Models
            lock (_models)
            {
                _models.Clear();
            }

            // Fonts
            lock (_fonts)
            {
                _fonts.Clear();
            }

            // Sounds
            lock (_sounds)
            {
                _sounds.Clear();
            }

            // Music
            lock (_music)
            {
                _music.Clear();
            }

            // Effects
            lock (_effects)
            {
                _effects.Clear();
            }
        }

        public Texture2D GetTexture(string name)
        {
            lock (_textures)
            {
                // The load happens while the lock is held, so a second thread asking for the same
                // name waits and then finds it cached instead of loading it twice.
                if (!_textures.ContainsKey(name))
                {
                    try
                    {
                        _textures[name] = GameMain.Instance.Content.Load<Texture2D>(Path.Combine("Textures", name));
                    }
                    catch (ContentLoadException)
                    {
                        // Only ContentLoadException is turned into a null result. Other exceptions
                        // propagate out of the lock to the caller.
                        return null;
                    }
                }
                return _textures[name];
            }
        }

        public Model GetModel(string name)
        {
            lock (_models)
            {
                // Same lock-load-cache pattern as GetTexture, resolving names under the Models
                // folder.
                if (!_models.ContainsKey(name))
                {
                    try
                    {
                        _models[name] = GameMain.Instance.Content.Load<Model>(Path.Combine("Models", name));
                    }
                    catch (ContentLoadException)
                    {
                        return null;
                    }
                }
                return _models[name];
            }
        }

        public SpriteFont GetFont(string name)
        {
            lock (_fonts)
            {
                // Same pattern, resolving names under the Fonts folder.
                if (!_fonts.ContainsKey(name))
                {
                    try
                    {
                        _fonts[name] = GameMain.Instance.Content.Load<SpriteFont>(Path.Combine("Fonts", name));
                    }
                    catch (ContentLoadException)
                    {
                        return null;
                    }
                }
                return _fonts[name];
            }
        }

        public SoundEffect GetSound(string name)
        {
            lock (_sounds)
            {
                // Same pattern, resolving names under the Sounds folder. PlaySound relies on this
                // for every play.
                if (!_sounds.ContainsKey(name))
                {
                    try
                    {
                        _sounds[name] = GameMain.Instance.Content.Load<SoundEffect>(Path.Combine("Sounds", name));
                    }
                    catch (ContentLoadException)
                    {
                        return null;
                    }
                }
                return _sounds[name];
            }
        }

        /// <summary>
        /// Plays a one-shot sound at the user's effect volume, with pitch and pan both at zero
        /// (unchanged pitch, centred).
        /// </summary>
        public void PlaySound(string name)
        {
            try
            {
                // Walks backwards so RemoveAt does not shift entries that are still to be checked.
                for (int i = _soundInstances.Count - 1; i >= 0; i--)
                {
                    SoundEffectInstance inst = _soundInstances[i];
                    if (inst.State == SoundState.Stopped)
                        _soundInstances.RemoveAt(i);
                }

                // With a limit of 14, playback is refused only once 15 or more live instances
                // remain in the list.
                if (_soundInstances.Count > _maxSoundInstances)
                    return;

                // If the name failed to load, GetSound returns null and this call throws. That
                // exception, like any failure from Play, is swallowed by the catch below, so
                // PlaySound never throws to its caller.
                SoundEffectInstance instance = GetSound(name).CreateInstance();
                instance.Volume = GameMain.Instance.Info.volumeSoundEffects;
                instance.Play();
                _soundInstances.Add(instance);
            }
            catch
            {
                // don't really care if triggering more sounds fails (max sounds per sec)
            }
        }

        public Song GetMusic(string name)
        {
            lock (_music)
            {
                // Same pattern, resolving names under the Music folder.
                if (!_music.ContainsKey(name))
                {
                    try
                    {
                        _music[name] = GameMain.Instance.Content.Load<Song>(Path.Combine("Music", name));
                    }
                    catch (ContentLoadException)
                    {
                        return null;
                    }
                }
                return _music[name];
            }
        }

        /// <summary>
        /// Fetches the song even when music is off, so it is cached either way.
        /// </summary>
        public void PlayMusic(string name, bool repeat)
        {
            Song song = GetMusic(name);
            if (GameMain.Instance.Info.music == true)
            {
                // Restarts only if this song is not the active one or the player is not playing,
                // so calling again while a song is playing leaves it undisturbed. Example: with
                // song1 playing, PlayMusic("song1", true) changes nothing but the repeat flag; if
                // song1 is paused, it is played again. Volume is applied only when playback
                // starts.
                if (MediaPlayer.Queue.ActiveSong != song || MediaPlayer.State != MediaState.Playing)
                {
                    MediaPlayer.Volume = GameMain.Instance.Info.volumeMusic;
                    MediaPlayer.Play(song);
                }
                // Applied every call, so the repeat setting can change without restarting the
                // song.
                MediaPlayer.IsRepeating = repeat;
            }
            else
                MediaPlayer.Stop();
        }

        /// <summary>
        /// Stops whatever the media player is playing, whichever caller started it.
        /// </summary>
        public void StopMusic()
        {
            MediaPlayer.Stop();
        }

        /// <summary>
        /// Effects are cached and shared, so every caller gets the same Effect instance and sees
        /// parameter values set by earlier users.
        /// </summary>
        public Effect GetEffect(string name)
        {
            lock (_effects)
            {
                if (!_effects.ContainsKey(name))
                {
                    try
                    {
                        _effects[name] = GameMain.Instance.Content.Load<Effect>(Path.Combine("Effects", name));
                    }
                    catch (ContentLoadException)
                    {
                        return null;
                    }
                }
                return _effects[name];
            }
        }
    }
}
