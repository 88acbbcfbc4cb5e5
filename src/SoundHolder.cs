/*
 * A Node that carries a sound file name and whether it is music; Get returns the name.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;  
using Sce.PlayStation.HighLevel.GameEngine2D.Base;  
using Sce.PlayStation.Core.Graphics;  
  
  
namespace VelbeNix  
{  
    public class SoundHolder : Node  
    {  
        public string	filename;  
        public bool		music;  
  
        /// <summary>
        /// music is false when the argument is omitted.
        /// </summary>
        public SoundHolder(string filename, bool music = false)  
        {  
            this.filename = filename;  
            this.music = music;  
        }  
  
        public string Get()  
        {  
            return filename;  
        }  
    }  
}
