/*
 * Tests whether a world point falls inside a node's local content bounds widened by a padding on
 * every side.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
    static public class Support
    {
        /// <summary>
        /// A scratch Bounds2 reused by every call and overwritten before each use.
        /// </summary>
        static Bounds2 bounds = new Bounds2();
        static public bool IsPointInPaddedBounds(Node node, Vector2 point, float padding)
        {
            Vector2 paddingVec = new Vector2(padding, padding);
            node.GetlContentLocalBounds(ref bounds);
           
            bounds.Min -= paddingVec;
            bounds.Max += paddingVec;
            // The point is converted into the node's local space to match the bounds. For example,
            // a padding of 10 widens a 0..50 box to -10..60.
            return bounds.IsInside( node.WorldToLocal( point ) );
        }
    }
}
