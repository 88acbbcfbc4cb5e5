/*
 * Registers the named frames of sprite sheets so other code can look them up by frame name.
 * addSpriteFramesWithFile precaches the sheet image through TextureCache, reads the matching XML
 * frame list, and fills three static dictionaries keyed by frame name. These hold the texture
 * transform, the owning sheet file and the pixel rectangle for each frame. The dictionaries stay
 * null until the first sheet is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;

namespace VelbeNix
{
    public static class FrameCache
    {
        /// <summary>
        /// All three dictionaries share the same frame-name keys and are filled together, so a name
        /// present in one is present in the others.
        /// </summary>
        public static Dictionary<string, TRS> frame_TRS;
        public static Dictionary<string, string> frame_Spritesheet;
        public static Dictionary<string, Sce.PlayStation.Core.Imaging.ImageRect> frame_ImageRect;

        public static void addSpriteFramesWithFile(string filename, bool loading)
        {
            // Frames are registered only when the sheet's texture is not yet cached; calling this
            // again for an already cached sheet changes nothing.
            if (!TextureCache.cachedInfos.ContainsKey(filename)) // not loaded yet
            {
                // When the loading flag is false, the sheet is cached in the 16-bit Rgba4444 format.
                // When it is true, the sheet is cached in full Rgba.
                if(!loading)
                {
                	TextureCache.PrecacheSprite(filename, PixelFormat.Rgba4444);
                }
                else
                {
                	TextureCache.PrecacheSprite(filename, PixelFormat.Rgba);
                }

                // Only frame_Spritesheet is tested because the three dictionaries are always
                // created together here.
                if (frame_Spritesheet == null)
                {
                    frame_Spritesheet = new Dictionary<string, string>();
                    frame_TRS = new Dictionary<string, TRS>();
                    frame_ImageRect = new Dictionary<string, Sce.PlayStation.Core.Imaging.ImageRect>();
                }



                // Returns early when any frame is already mapped to this sheet.
                if (frame_Spritesheet.ContainsValue(filename))
                {
                    return;
                }


                // Each sprite element supplies the name "n" and the pixel values x, y, w and h.
                // The int casts throw if an attribute is missing or is not an integer.
                XDocument doc = XDocument.Load(TextureCache.FILE_PATH + filename + ".xml");

                var frames = from sprite in doc.Root.Elements("sprite")
                             select new { frame_Name = sprite.Attribute("n").Value, frame_xPos = (int)sprite.Attribute("x"), frame_yPos = (int)sprite.Attribute("y"), frame_height= (int)sprite.Attribute("h"), frame_width= (int)sprite.Attribute("w") };


                TextureInfo info = TextureCache.cachedInfos[filename];


                foreach (var frame in frames)
                {
                    // Frame names are global across sheets, so a later sheet that reuses a name
                    // replaces all three entries for it, and the last sheet loaded wins.
                    if (frame_TRS.ContainsKey(frame.frame_Name))
                    {
                        frame_TRS.Remove(frame.frame_Name);
                    }
                    // Stores the TRS that TextureCache.PxToUV builds from the pixel rectangle; the
                    // raw pixels go to frame_ImageRect below.
                    frame_TRS.Add(frame.frame_Name, TextureCache.PxToUV(info, frame.frame_xPos, frame.frame_yPos, frame.frame_width, frame.frame_height));

                    if (frame_Spritesheet.ContainsKey(frame.frame_Name))
                    {
                        frame_Spritesheet.Remove(frame.frame_Name);
                    }
                    frame_Spritesheet.Add(frame.frame_Name, filename);

                    if (frame_ImageRect.ContainsKey(frame.frame_Name))
                    {
                        frame_ImageRect.Remove(frame.frame_Name);
                    }
                    frame_ImageRect.Add(frame.frame_Name, new Sce.PlayStation.Core.Imaging.ImageRect(frame.frame_xPos, frame.frame_yPos, frame.frame_width, frame.frame_height));
                }
            }
        }
    }
}
