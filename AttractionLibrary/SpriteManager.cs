/*
 * Keeps a name-to-Sprite registry and a texture cache, filled from images under Content/Textures/.
 * The constructor registers the fallback "potatoHead" sprite before anything else, because Load
 * returns it whenever a lookup fails. It then reads the sprite packs. Load splits "sheet:part"
 * names, builds all 32 cells of a fixed 8x4 sprite sheet, or falls back to one whole-texture
 * sprite searched across several folders. loadTexture caches every path, misses included, and
 * premultiplies alpha for PNGs read straight from disk.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AttractionLibrary;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using System.IO;

namespace AttractionLibrary
{
    public class SpriteManager
    {
        private ContentManager _content;

        /// <summary>
        /// When oldName is set, the rename goes ahead only if oldName currently maps to this exact
        /// sprite; Add throws if newName is already taken.
        /// </summary>
        internal bool changeSpriteName(Sprite sprite, string oldName, string newName)
        {
            if (!string.IsNullOrEmpty(oldName))
            {
                Sprite currSprite;
                _sprites.TryGetValue(oldName, out currSprite);
                if (currSprite == sprite)
                {
                    _sprites.Add(newName, sprite);
                    _sprites.Remove(oldName);
                    return true; //this is allowed
                }
            }
            else
            {
                // With no old name the sprite is registered only if newName is free; an existing
                // entry under newName is kept.
                if (!_sprites.ContainsKey(newName))
                {
                    _sprites.Add(newName, sprite);
                }

                return true; //the getter made the change for us
            }

            return false; //there was a error
        }

        public ContentManager Content
        {
            get
            {
                return _content;
            }
        }

        private Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
        private Dictionary<string, Texture2D> _textureList = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Scratch buffer for one row of pixels in PreMultiplyAlphas, so a PNG texture may be at
        /// most 4196 pixels wide.
        /// </summary>
        private Byte4[] _multAlphaArray = new Byte4[multAlphaArrayLen];

        private const int multAlphaArrayLen = 4196;

        public SpriteManager(ContentManager content)
        {
            _content = content;

            // Has to come first: every failed lookup returns _sprites["potatoHead"], and if that
            // texture is missing even this call throws KeyNotFoundException.
            Load("potatoHead");
            // Each pack needs a matching .txt file under Content/Textures/; StreamReader throws if
            // one is missing.
            LoadPack("Doodads/zone1(cave)/zone1");
            LoadPack("Doodads/zone2(city)/zone2");
            LoadPack("Doodads/zone3(mushroom)/zone3");
            LoadPack("beta3");
        }

        public Sprite Load(string name)
        {
            // The last colon splits sheet from part, so "rock:topcap" gives ["rock", "topcap"]; a
            // name with no colon gets an empty part.
            int endIndex = name.LastIndexOf(':');
            if(endIndex < 0) endIndex = name.Length;
            string[] textureInfo = new string[2] { name.Substring(0, endIndex), string.Empty };
            if(endIndex < name.Length)
            {
                textureInfo[1] = name.Substring(endIndex + 1);
            }

            Texture2D texture = null;

            //grab sprite sheet of the names
            string[] actualTexturePath = { "Paintable/", "GUI/" };
            foreach (string path in actualTexturePath)
            {
                // loadTexture adds the Content/Textures/ root, so these look in
                // Content/Textures/Paintable/ and then Content/Textures/GUI/.
                texture = loadTexture(path + textureInfo[0]);
                if (texture != null) break;
            }

            //we found a sprite sheet
            if (texture != null)
            {
                if(textureInfo[0].EndsWith(".png"))
                {
                    // Trims ".png" from both the sheet name and the lookup key: "rock.png:topcap"
                    // becomes "rock:topcap" with endIndex 4, and "rock.png" becomes "rock" with
                    // endIndex 4 and no part.
                    textureInfo[0] = name.Substring(0, endIndex-4);

                    name = textureInfo[0] + (endIndex < name.Length ? ":" + textureInfo[1] : string.Empty);
                    endIndex = textureInfo[0].Length;
                }

                Vector2 origin = new Vector2(32, 32);
                Rectangle xywh = new Rectangle(1, 1, 64, 64);

                //load all sprites within the spritesheet in a cycle one after the other
                if (endIndex < name.Length)
                {
                    for(int i = 0; i < _SPRITESHEET_SPRITES.Length; i++)
                    {
                        string spriteSheetSprite = textureInfo[0] + ":" + _SPRITESHEET_SPRITES[i];
                        Sprite newSprite;
                        _sprites.TryGetValue(spriteSheetSprite, out newSprite);

                        if (newSprite == null)
                        {
                            _sprites[spriteSheetSprite] = newSprite = new Sprite(texture);
                        }
                        else
                        {
                            newSprite.Texture = texture;
                        }
                        newSprite.Origin = origin;
                        newSprite.SourceRectangle = xywh;
                        newSprite.Name = spriteSheetSprite;
                        newSprite.Path = textureInfo[0];

                        // Cells are 64 pixels with a 2-pixel gap, starting at (1, 1). X runs 1,
                        // 67, … 463, and the next step to 529 wraps, giving 8 columns per row.
                        xywh.X += 66;
                        if (xywh.X >= 512)
                        {
                            xywh.X = 1;
                            xywh.Y += 66;
                        }
                    }
                }
                else
                {
                    string name1 = textureInfo[0]; //this is a filename without : in it
                    Sprite newSprite;
                    _sprites.TryGetValue(name1, out newSprite);

                    if (newSprite == null)
                    {
                        _sprites[name1] = newSprite = new Sprite(texture);
                    }
                    else
                    {
                        newSprite.Texture = texture;
                    }
                    newSprite.Origin = new Vector2(texture.Width * 0.5f, texture.Height * 0.5f);
                    newSprite.SourceRectangle = texture.Bounds;
                    newSprite.Name = name1;
                    newSprite.Path = textureInfo[0];
                }

                // A part name that is not in _SPRITESHEET_SPRITES, such as "rock:foo", gets the
                // fallback sprite.
                return _sprites.ContainsKey(name) ? _sprites[name] : _sprites["potatoHead"]; //default sprite for a part the sheet lacks
            }
            else //search the other content folders
            {
                // Only reached when neither Paintable/ nor GUI/ has the texture; the full name,
                // colon part included, is tried under five more folders in order.
                texture = loadTexture(name);
                if (texture == null)
                {
                    texture = loadTexture("Doodads/" + name);
                }
                if (texture == null)
                {
                    texture = loadTexture("Doodads/zone1/" + name);
                }
                if (texture == null)
                {
                    texture = loadTexture("Doodads/zone2/" + name);
                }
                if (texture == null)
                {
                    texture = loadTexture("Doodads/zone3/" + name);
                }
                if (texture == null)
                {
                    texture = loadTexture("Doodads/zone4/" + name);
                }

                if (texture != null)
                {
                    Vector2 origin = new Vector2(texture.Width * 0.5f, texture.Height * 0.5f);
                    Rectangle xywh = texture.Bounds;

                    Sprite existingSprite;
                    // Registered under the name as given, and Path keeps that same name instead of
                    // the folder where it was found.
                    _sprites.TryGetValue(name, out existingSprite);

                    if (existingSprite == null)
                    {
                        _sprites[name] = existingSprite = new Sprite(texture);
                    }
                    else
                    {
                        existingSprite.Texture = texture;
                    }
                    existingSprite.Origin = origin;
                    existingSprite.SourceRectangle = xywh;
                    existingSprite.Name = name;
                    existingSprite.Path = name;

                    return existingSprite;
                }
                else //file does not exist
                {
                    return _sprites["potatoHead"]; //return default sprite
                }
            }
        }

        public void Load(string name, string path)
        {
            if (path.Length > 0)
            {
                // The sprite is bound to this manager with no texture, and this method does not
                // add it to _sprites itself; a null path throws NullReferenceException.
                Sprite newSprite = new Sprite(this, (Texture2D)null);
                newSprite.Name = name;
                newSprite.Path = path;
            }
            else
            {
                Load(name);
            }
        }

        public Sprite this[string name]
        {
            get
            {
                // A miss calls Load, which may register the sprite under a different key (for
                // example "rock.png:x" as "rock:x") or return the fallback, so such names go
                // through Load on every lookup.
                if (!_sprites.ContainsKey(name))
                {
                    return Load(name);
                }
                return _sprites[name];
            }
            set
            {
                // Replaces the entry without changing the sprite's own Name.
                _sprites[name] = value;
            }
        }

        public Dictionary<string, Sprite> Sprites
        {
            get
            {
                // Returns the live dictionary, so callers' changes affect lookups directly.
                return _sprites;
            }
        }

        public void Clear()
        {
            // Leaves _textureList alone, so textures stay cached. It also removes "potatoHead", so
            // a Load that has to fall back throws KeyNotFoundException until that sprite is loaded
            // again.
            _sprites.Clear();
        }

        private Texture2D loadTexture(string relPath)
        {
            // Misses are cached as null at the end, so a path that was not found is never checked
            // on disk again.
            if (_textureList.ContainsKey(relPath))
            {
                return _textureList[relPath];
            }

            string filename;

            // Cuts at the last dot to drop an extension; "Doodads/zone1(cave)/zone1" has no dot
            // and is used whole.
            int i = relPath.LastIndexOf('.');

            if (i >= 0)
            {
                filename = relPath.Substring(0, i);
            }
            else
            {
                filename = relPath;
            }

            Texture2D texture;

            if (File.Exists("Content/Textures/" + filename + ".png"))
            {
                IGraphicsDeviceService s = (IGraphicsDeviceService)_content.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
                GraphicsDevice g = s.GraphicsDevice;

                Texture2D ret;
                using (FileStream fs = new FileStream("Content/Textures/" + filename + ".png", FileMode.Open, FileAccess.Read))
                {
                    ret = Texture2D.FromStream(g, fs);
                }

                // Only textures read from raw PNG are premultiplied here; .xnb textures come from
                // the content pipeline unchanged.
                PreMultiplyAlphas(ret);

                texture = ret;
            }
            else if (File.Exists("Content/Textures/" + filename + ".xnb"))
            {
                // The content manager takes a path relative to its root, here with a backslash
                // separator.
                texture = _content.Load<Texture2D>("Textures\\" + filename);
            }
            else
            {
                texture = null;
            }

            _textureList[relPath] = texture;
            return texture;
        }

        private void PreMultiplyAlphas(Texture2D ret)
        {
            int width = ret.Width;
            int height = ret.Height;

            Rectangle lineSelector = new Rectangle(0, 0, ret.Width, 1);
            Vector4 premultAlpha;
            // Works one row at a time so a single buffer of _multAlphaArray's length is enough.
            for (int y = 0; y < ret.Height; y++)
            {
                lineSelector.Y = y;
                ret.GetData(0, lineSelector, _multAlphaArray, 0, ret.Width);
                for (int x = 0; x < ret.Width; x++)
                {
                    premultAlpha = _multAlphaArray[x].ToVector4();
                    // Byte4.ToVector4 gives channels from 0 to 255, so alpha is scaled to 0..1 and
                    // each color channel is truncated after scaling. Alpha 128 with red 100 gives
                    // 128/255 ≈ 0.502 and red 50.
                    float a = (premultAlpha.W / 255.0f);
                    uint alpha = (uint)premultAlpha.W;
                    uint red = (uint)(a * premultAlpha.X);
                    uint green = (uint)(a * premultAlpha.Y);
                    uint blue = (uint)(a * premultAlpha.Z);

                    // Packs alpha into the top byte and red into the low byte, the same byte order
                    // that was read in, since Byte4's X is the low byte.
                    uint packedValue = (alpha << 24) + (blue << 16) + (green << 8) + (red);
                    _multAlphaArray[x].PackedValue = packedValue;
                }
                ret.SetData(0, lineSelector, _multAlphaArray, 0, ret.Width);
            }
        }

        /// <summary>
        /// Cell order on the sheet: entry i sits in column i % 8 and row i / 8, at x = 1 + 66·(i %
        /// 8), y = 1 + 66·(i / 8); for example "box" (23) is at (463, 133).
        /// </summary>
        public static readonly string[] _SPRITESHEET_SPRITES =
        {
            "topcap", "tl_45", "tr_45", "tl1_30", "tophalf", "tl2_30", "tr1_30", "tr2_30", //0-7
            "leftright", "left", "right", "br1_30", "bothalf", "br2_30", "bl1_30", "bl2_30", //8-15
            "botcap", "bl_45", "br_45", "und1", "tl_corner", "tr_corner", "top", "box", //16-23
            "topbot", "leftcap", "rightcap", "und2", "bl_corner", "br_corner", "bot", "mid" //24-31
        };

        public void LoadPack(string filename)
        {
            using (StreamReader sr = new StreamReader("Content/Textures/" + filename + ".txt"))
            {
                // Reads the image with the same base name as the .txt file. If neither the .png
                // nor the .xnb exists, the sprites below get a null texture.
                Texture2D texture = loadTexture(filename);

                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    if (line.Trim().Length == 0) continue;
                    string[] keyvalue = line.Split('=');
                    string[] xywhString = keyvalue[1].Trim().Split(' ');
                    Rectangle xywh = new Rectangle(
                    int.Parse(xywhString[0]), int.Parse(xywhString[1]), int.Parse(xywhString[2]), int.Parse(xywhString[3]));

                    Vector2 origin = new Vector2(xywh.Width / 2, xywh.Height / 2);
                    // Unlike Load, this puts a new Sprite object in place of any existing entry,
                    // so references held to the old sprite are not updated.
                    _sprites[keyvalue[0].Trim()] = new Sprite(texture)
                    {
                        Origin = origin,
                        SourceRectangle = xywh,
                        Name = keyvalue[0].Trim(),
                        Path = filename
                    };
                }
            }
        }
    }
}
