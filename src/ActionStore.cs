/*
 * Declares an empty class whose constructor only calls the base constructor.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;

namespace VelbeNix
{
    public class ActionStore
    {
        public ActionStore() : base()
        {

        }

    }

}
