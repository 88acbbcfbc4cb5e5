/*
 * A Node subclass with no members beyond an empty constructor, adding nothing to Node.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;  
using Sce.PlayStation.HighLevel.GameEngine2D.Base;  
using Sce.PlayStation.Core.Graphics;  
  
  
namespace VelbeNix  
{  
    public class BgmHolder : Node  
    {  
          
        public BgmHolder()  
        {  
        }  
    }  
}
