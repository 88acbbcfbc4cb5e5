/*
 * Holds fixed per-level tables for the puzzle mode and looks them up by a one-based level number,
 * plus the count of levels offered to players.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace VelbeNix{
    public static class PuzzleCache
    {
        static Int32 PUBLIC_LEVEL_COUNT = 20;
        static Int32[] TARGET_MOVES = new Int32[]{ /* tutorial */ 4, 6, 6 /**/, 7, 6, 7, 8, 8, 9, 8, 10, 10, 12, 11, 10, 13, 13, 15, 9, 12, 15 };
        public static Int32[] PUZZLE_DIFFICULTY = new Int32[]{ /* tutorial */ 5, 5, 30 /**/, 15, 5, 5, 40, 50, 80, 35, 20, 30, 80, 90, 70, 95, 50, 95, 30, 100, 100 };
        
        
        
        public static Int32 GetPuzzleLevelTarget(Int32 level)
        {
            // Levels are one-based, so level 1 reads index 0. A level of 0 or one past the end of
            // the table throws IndexOutOfRangeException.
            return TARGET_MOVES[level-1];
        }
        
        public static Int32 GetNumberOfLevels()
        {
            return PUBLIC_LEVEL_COUNT;
        }
    }
    
}
