/*
 * Keeps process-wide caches of loaded textures and font maps, keyed by the name callers pass, and
 * builds sprites from them. Each precache or lookup loads a file only when its key is missing.
 * Later calls reuse the same TextureInfo or FontMap until one of the remove or dispose methods
 * disposes it and drops the key. Sprite builders fill the cache on demand, and the tile helpers
 * convert between a flat tile index and the engine's column and row.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;

namespace VelbeNix
{
	public static class TextureCache
    {
        public static string FILE_PATH = "/Application/Resources/Textures/";
        public static TextureFilterMode DefaultTextureFilterMode = TextureFilterMode.Linear;
        
        public static Dictionary<string, TextureInfo> cachedInfos = new Dictionary<string, TextureInfo>();
        public static Dictionary<string, FontMap> cachedFonts = new Dictionary<string, FontMap>();
        
        public static void RemoveCachedTexture(string filename){
            if(cachedInfos.ContainsKey(filename)){
                cachedInfos[filename].Dispose();
                cachedInfos.Remove(filename);
            }
        }

        public static void DisposeAllTextures(bool removeLoading = false)
        {
            // Keys are gathered first and removed afterwards, since removing from a Dictionary
            // while enumerating it throws.
            List<string> keyremovalList = new List<string>();
            foreach (KeyValuePair<string, TextureInfo> file in cachedInfos)
            {
                // Unless removeLoading is true, keys starting with "loading" survive; with it
                // true, every texture is disposed.
                if (!removeLoading)
                {
                    if(!file.Key.StartsWith("loading"))
                        keyremovalList.Add(file.Key);
                }
                else
                    keyremovalList.Add(file.Key);
            }
            foreach (string filename in keyremovalList)
            {
                RemoveCachedTexture(filename);
            }
        }

        public static void DisposeLoadingTextures()
        {
            List<string> keyremovalList = new List<string>();
            foreach (KeyValuePair<string, TextureInfo> file in cachedInfos)
            {
                if(file.Key.StartsWith("loading"))
                    keyremovalList.Add(file.Key);
            }
            foreach (string filename in keyremovalList)
            {
                RemoveCachedTexture(filename);
            }
        }
        
        public static void RemoveCachedFontMap(string filename){
            if(cachedFonts.ContainsKey(filename)){
                cachedFonts[filename].Dispose();
                cachedFonts.Remove(filename);
            }
        }
        
        public static void PrecacheTiledTexture(string filename, int x, int y, int widthPX, int heightPX){
            if(!cachedInfos.ContainsKey(filename)){
                Texture2D tex = new Texture2D( FILE_PATH + filename, false, PixelFormat.Rgba4444 );
                float texw = tex.Width;
                float texh = tex.Height;
                
                TRS mTrs = TRS.Quad0_1;
                // Scale is one tile's share of the texture, so a 64 pixel tile on a 512 pixel
                // sheet gives 0.125, with no offset.
                mTrs.S = new Vector2(widthPX / texw, heightPX / texh);
                mTrs.T = new Vector2(0);
                
                // x and y are passed as the number of tiles across and down, inside the area set
                // by mTrs.
                cachedInfos[filename] = new TextureInfo(tex, new Vector2i(x, y), mTrs);
            }
        }
        
        public static void PrecacheTiledTexture(string filename, int x, int y){
            if(!cachedInfos.ContainsKey(filename)){
                Texture2D tex = new Texture2D( FILE_PATH + filename, false, PixelFormat.Rgba4444 );
                cachedInfos[filename] = new TextureInfo(tex, new Vector2i(x, y));
            }
        }
        
        public static void PrecacheSprite(string filename){
            PrecacheSprite(filename, PixelFormat.Rgba4444);
        }
        
        public static void PrecacheSprite(string filename, PixelFormat format){
            if(!cachedInfos.ContainsKey(filename)){
                Texture2D tex;
                
                // The key stays as given, so PrecacheSprite("bg") loads bg.png but caches it under
                // "bg".
                if(filename.EndsWith(".png"))
                    tex = new Texture2D( FILE_PATH + filename, false, format);
                else
                    tex = new Texture2D( FILE_PATH + filename+".png", false, format);
                
                cachedInfos[filename] = new TextureInfo(tex);
            }
        }
        
        public static void PrecacheFontMap(string filename)
        {
            if (!cachedFonts.ContainsKey(filename))
            {
                // Fonts load at size 100 from the Fonts folder, not FILE_PATH, and are cached by
                // file name.
                Font font = new Font("/Application/Resources/Fonts/" + filename, 100, FontStyle.Regular);

                cachedFonts[filename] = new FontMap(font, 512);
            }
        }

        public static TRS PxToUV(TextureInfo ti, int x, int y, int widthPx, int heightPx){
            TRS mTrs = TRS.Quad0_1;
            
            float texw = ti.TextureSizef.X;
            float texh = ti.TextureSizef.Y;
            
            mTrs.S = new Vector2(widthPx / texw, heightPx / texh);
            // Pixel rectangles count y from the top, UVs from the bottom: on a 512 sheet, a 64
            // high rect at y = 0 gets T.Y = 448 / 512 = 0.875.
            mTrs.T = new Vector2(x / texw, (texh - (y + heightPx)) / texh);
            
            return mTrs;
        }
        
        public static SpriteUV createWithSpriteFrameName(string frame){
            string filename = FrameCache.frame_Spritesheet[frame];

            if(!cachedInfos.ContainsKey(filename))
                PrecacheSprite(filename);
            
            TextureInfo ti = cachedInfos[filename];
            
            SpriteUV sprite = new SpriteUV(ti);
            sprite.UV = FrameCache.frame_TRS[frame];
            
            // The quad size equals the frame's size in pixels: a UV scale of 0.25 on a 512 sheet
            // gives 128.
            sprite.Quad.S = sprite.UV.S * sprite.TextureInfo.TextureSizef;
            sprite.CenterSprite();
            
            return sprite;
        }
        
        public static Texture2D GetTexture(string frame){
            string filename = FrameCache.frame_Spritesheet[frame];
            
            // Unlike createWithSpriteFrameName this does not load the sheet, so the indexer throws
            // KeyNotFoundException if the sheet is not cached yet.
            return cachedInfos[filename].Texture;
        }
        
        public static TRS GetTextureTRS(string frame){
            if(!FrameCache.frame_TRS.ContainsKey(frame))
                Console.WriteLine("Sprite Frame has not been Cached");
            return FrameCache.frame_TRS[frame];
        }
        
        
        public static TextureInfo GetTextureInfo(string fileName)
        {
            // Loads through PrecacheSprite, so a name without .png is still stored and returned
            // under that name.
            PrecacheSprite(fileName);
            
            return cachedInfos[fileName];
        }
        
        public static SpriteTile SpriteFromFile(string filename){
            if(!cachedInfos.ContainsKey(filename))
                cachedInfos[filename] = new TextureInfo(FILE_PATH + filename);
            
            TextureInfo ti = cachedInfos[filename];
            
            SpriteTile sprite = new SpriteTile(ti);
            sprite.Scale = new Vector2(1.0f, 1.0f);
            sprite.Pivot = new Vector2(0.5f, 0.5f);
            // Sized to one tile of the texture rather than the whole sheet, centred on its pivot.
            sprite.Quad.S = ti.TileSizeInPixelsf;
            sprite.CenterSprite();
            
            return sprite;
        }
        
        public static SpriteUV SpriteUVFromFile(string filename){
            if(!cachedInfos.ContainsKey(filename))
                cachedInfos[filename] = new TextureInfo(FILE_PATH + filename);
            
            TextureInfo ti = cachedInfos[filename];
            
            SpriteUV sprite = new SpriteUV(ti);
            // Sized to the full texture in pixels, ignoring any tile layout.
            sprite.Quad.S = new Vector2(ti.Texture.Width, ti.Texture.Height);
            sprite.CenterSprite();
            
            return sprite;
        }
        
        /// <summary>
        /// The flat index is split row by row using the tile count in X, the engine's tile order.
        /// With NumTiles.X = 4, n = 6 gives (2, 1); GetTileIndex2D below turns it back into n.
        /// </summary>
        public static void SetTile(SpriteTile sprite,int n){
            int mNumTilesX = sprite.TextureInfo.NumTiles.X;
            sprite.TileIndex2D = new Vector2i( n % mNumTilesX, n / mNumTilesX );
                      
        }
        
        public static int GetTileIndex2D(SpriteTile sprite){
            // A texture with a single tile reports index 0; otherwise tile (1, 2) with 3 columns
            // gives 2 * 3 + 1 = 7.
            if (sprite.TextureInfo.NumTiles.X <= 1 && sprite.TextureInfo.NumTiles.Y <= 1)
                return 0;
            else
                // Converts the 2-dimensional index of the tile back to an enumerated representation.
                return (sprite.TileIndex2D.Y * sprite.TextureInfo.NumTiles.X + sprite.TileIndex2D.X);
        }
        
        public static FontMap GetFontMap(string filename)
        {
            PrecacheFontMap(filename);
            return cachedFonts[filename];
        }

        public static void LogContents()
        {
            foreach (KeyValuePair<string, TextureInfo> file in cachedInfos)
            {
            }
            foreach (KeyValuePair<string, FontMap> file in cachedFonts)
            {
            }
        }

        public class SpriteMapping {
            TRS[] mUVs;
            
            public SpriteMapping(TRS[] uv){
                mUVs = uv;
            }
            
            public TRS GetIndex(int index){
                // Indexes at or past the end give a default TRS instead of throwing.
                if(index < mUVs.Length)
                    return mUVs[index];
                return new TRS();
            }
            
            public TRS[] GetMap(){
                // Returns the stored array itself, so changes made through it show in later
                // GetIndex calls.
                return mUVs;
            }
        }
    }
}
