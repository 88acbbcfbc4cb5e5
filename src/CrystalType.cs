/*
 * Names the crystal kinds; Goo and Multi share the Yellow and Vortex values, so each compares
 * equal to its partner.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;

namespace VelbeNix
{
    public enum CrystalType
    {
        None,
        Red,
        Blue,
        Purple,
        Green,
        Yellow,
        Vortex,
        Lightning,
        Diamond,
        Goo = Yellow,
        Multi = Vortex
    }
}
