/*
 * Builds sprite animations from text files under Content/ and turns elapsed time into the current
 * frame. setTag empties the animation set, scans Content/Animations/ for .txt files whose names
 * start with the tag, loads each one through LoadAnimation and registers it under its name.
 * LoadAnimation reads lines of the form "name = x y w h" into frames that all share one texture
 * from loadTexture. Results are cached by file name without its folder and extension, and a
 * missing or empty file is cached as null. updateAnimation works out a frame index from elapsed
 * time and hands that frame to the target entity's SpriteComponent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AttractionLibrary.Animation;
using AttractionLibrary.Components;
using System.IO;

namespace AttractionLibrary.Animation
{
    public class SpriteAnimationPlayer : AnimationPlayer<SpriteAnimation>
    {
        TimeSpan _nextFrame = TimeSpan.Zero;
        /// <summary>
        /// Starts from Globals.Misc.FRAME_INTERVAL, read as whole milliseconds.
        /// </summary>
        TimeSpan _frameInterval = new TimeSpan(0, 0, 0, 0, (int)Globals.Misc.FRAME_INTERVAL);

        /// <summary>
        /// Exposed in whole milliseconds; the getter truncates any fraction and the setter replaces
        /// the TimeSpan outright.
        /// </summary>
        public int FrameInterval
        {
            get
            {
                return (int)_frameInterval.TotalMilliseconds;
            }

            set
            {
                _frameInterval = new TimeSpan(0, 0, 0, 0, value);
            }
        }

        private SpriteAnimation LoadAnimation(string filename)
        {
            string realPath = "Content/" + filename;
            string relPath = filename;

            // Drops the folder and the .txt extension, so "Animations/hero_walk.txt" becomes the
            // tag "hero_walk"; files with the same name in different folders therefore share one
            // cache entry.
            string tag = filename.Substring(filename.LastIndexOf("/") + 1).Replace(".txt", "");
            if (_animationCache.ContainsKey(tag))
            {
                return _animationCache[tag];
            }

            if (File.Exists(realPath))
            {
                using (StreamReader sr = new StreamReader(realPath))
                {
                    // An empty file skips this block and is cached as null below, the same as a
                    // missing file.
                    if (!sr.EndOfStream)
                    {
                        // loadTexture strips the .txt extension and looks for an image of the same
                        // name, for example "Content/Animations/hero_walk.png".
                        Texture2D texture = loadTexture(relPath);

                        SpriteAnimation ret = new SpriteAnimation();

                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            if (line.Trim().Length == 0) continue;
                            // Each line must hold "=" followed by four integers; a line missing
                            // either throws IndexOutOfRangeException or FormatException and stops
                            // the load.
                            string[] keyvalue = line.Split('=');
                            string[] xywhString = keyvalue[1].Trim().Split(' ');
                            Rectangle xywh = new Rectangle(
                            int.Parse(xywhString[0]), int.Parse(xywhString[1]), int.Parse(xywhString[2]), int.Parse(xywhString[3]));

                            // The origin is the frame's center by integer division, so a 33x20
                            // frame gets origin (16, 10).
                            ret.AddFrame(new Sprite(texture)
                            {
                                Origin = new Vector2(xywh.Width / 2, xywh.Height / 2),
                                SourceRectangle = xywh,
                                Name = keyvalue[0].Trim(),
                                Path = relPath
                            });
                        }

                        ret.Name = tag;
                        _animationCache[tag] = ret;
                        return ret;
                    }
                }
            }
            // Caching null means a missing file is not looked for again on later calls with the
            // same tag.
            _animationCache[tag] = null;
            return null;
        }

        /// <summary>
        /// Only textures read from PNG go into the static cache; the .xnb path goes through
        /// ContentManager.Load on each call.
        /// </summary>
        private Texture2D loadTexture(string relPath)
        {
            if(_textureCache.ContainsKey(relPath))
            {
                return _textureCache[relPath];
            }

            string filename;

            // Cuts at the last dot, so "Animations/a.txt" becomes "Animations/a" before ".png" or
            // ".xnb" is appended.
            int i = relPath.LastIndexOf('.');

            if(i >= 0)
            {
                filename = relPath.Substring(0, i);
            }
            else
            {
                filename = relPath;
            }

            if(File.Exists("Content/" + filename + ".png"))
            {
                // Texture2D.FromStream needs the GraphicsDevice, which is taken from the content
                // manager's service provider.
                IGraphicsDeviceService s = (IGraphicsDeviceService)ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
                GraphicsDevice g = s.GraphicsDevice;

                Texture2D ret;
                using(FileStream fs = new FileStream("Content/" + filename + ".png", FileMode.Open, FileAccess.Read))
                {
                    ret = Texture2D.FromStream(g, fs);
                }
                _textureCache[relPath] = ret;
                return ret;        
            }
            else if(File.Exists("Content/" + filename + ".xnb"))
            {
                return ContentManager.Load<Texture2D>(filename);
            }
            else
            {
                // Throws when neither image exists, so one bad animation file aborts setTag.
                throw new ArgumentOutOfRangeException("Unable to find texture '" + relPath + "'");
            }
        }

        /// <summary>
        /// Matching is by prefix: the tag "hero" picks up both "hero_walk.txt" and "heroine.txt". A
        /// null or empty tag leaves the set empty.
        /// </summary>
        protected override void setTag(string tag)
        {
            _animations.Clear();
            if (string.IsNullOrEmpty(tag)) return;
            DirectoryInfo d = new System.IO.DirectoryInfo("Content/Animations/");
            if (d.Exists)
            {
                foreach (var f in d.GetFiles("*.txt"))
                {
                    if (f.Name.StartsWith(tag))
                    {
                        SpriteAnimation s = LoadAnimation("Animations/" + f.Name);
                        // Each name is the file name without its extension, and file names are
                        // unique within one folder, so Add sees no duplicates here.
                        if (s != null) _animations.Add(s.Name, s);
                    }
                }
            }
        }

        protected override void updateAnimation()
        {
            // The index keeps growing with elapsed time, for example 250 ms at a 50 ms interval
            // gives frame 5; SetFrameIndex receives it unchanged.
            int i = (int)(Elapsed.TotalMilliseconds / FrameInterval);

            if(CurrentAnimation != null)
            {
                CurrentAnimation.SetFrameIndex(i);
                if(Target != null)
                {
                    SpriteComponent s = Target.GetComponent<SpriteComponent>();
                    if(s != null)
                    {
                        s.Sprite = CurrentAnimation.CurrentFrame;
                    }
                }
            }
        }

        /// <summary>
        /// Static, so every player shares these textures, keyed by the path relative to Content/.
        /// </summary>
        private readonly static Dictionary<string, Texture2D> _textureCache = new Dictionary<string, Texture2D>();
    }
}
