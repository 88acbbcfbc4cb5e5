using Sce.PlayStation.HighLevel.GameEngine2D;  
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using System;  
using System.Collections.Generic;  
using System.Linq;  
using System.Xml.Linq;  
using Math = System.Math;
  
namespace VelbeNix  
{  
    public static class LayoutParser  
    {  
        /// <summary>
        /// Returns six lists, one per column, each filled top to bottom from attributes row1..row9.
        /// If no puzzle has n equal to levelID, all six lists come back empty.
        /// </summary>
        public static List<CrystalType>[] ParsePuzzleLevel(int levelID,  
                                                    String filename = "puzzle_mode_levels.xml")  
        {  
            // Note that this assumes the input puzzle data is in column-major order  
            // Array of 6 columns  
            int[] digitsArray = new int[6];  
            List<CrystalType>[] colArray = new List<CrystalType>[6];
            int i, j;
  
            for (i = 0; i < 6; i++)  
            {  
                colArray[i] = new List<CrystalType>();   
            }  
  
            // Throws if the file is missing or a puzzle lacks any of the attributes n or
            // row1..row9, since the int casts on a missing attribute fail.
            XDocument doc = XDocument.Load(TextureCache.FILE_PATH + filename);  
            var puzzles = doc.Root.Elements("puzzle").Select(puzzle =>  
                new  
                {  
                    num = (int)puzzle.Attribute("n"),  
                    row1 = (int)puzzle.Attribute("row1"),  
                    row2 = (int)puzzle.Attribute("row2"),  
                    row3 = (int)puzzle.Attribute("row3"),  
                    row4 = (int)puzzle.Attribute("row4"),  
                    row5 = (int)puzzle.Attribute("row5"),  
                    row6 = (int)puzzle.Attribute("row6"),  
                    row7 = (int)puzzle.Attribute("row7"),  
                    row8 = (int)puzzle.Attribute("row8"),  
                    row9 = (int)puzzle.Attribute("row9")  
                });  
            foreach (var puzzle in puzzles)  
            {  
                // Only the first puzzle with a matching n is used; the break below skips any later
                // duplicates.
                if (puzzle.num == levelID)  
                {  
                    // loop through each row of the puzzle data  
                    for (i = 1; i <= 9; i++)   
                    {  
                        switch (i)  
                        {  
                            // Each row value is a decimal number whose digits are the six cells of
                            // that row, left to right.
                            case 1: digitsArray = ToDigitArray(puzzle.row1); break;  
                            case 2: digitsArray = ToDigitArray(puzzle.row2); break;  
                            case 3: digitsArray = ToDigitArray(puzzle.row3); break;  
                            case 4: digitsArray = ToDigitArray(puzzle.row4); break;  
                            case 5: digitsArray = ToDigitArray(puzzle.row5); break;  
                            case 6: digitsArray = ToDigitArray(puzzle.row6); break;  
                            case 7: digitsArray = ToDigitArray(puzzle.row7); break;  
                            case 8: digitsArray = ToDigitArray(puzzle.row8); break;  
                            case 9: digitsArray = ToDigitArray(puzzle.row9); break;  
                        }  
  
                        // Now map the digits to CrystalTypes  
                        // Remember that we're working with column-major order  
                        for (j = 1; j <= 6; j++)   
                        {  
                            // Digit j-1 of the row goes to column j-1, so each column gains one
                            // cell per row and ends with nine. A row value with fewer than six
                            // digits lost its leading zeros, which are empty (None) cells.
                            colArray[j-1].Add(PuzzleDataToCrystalType(j + digitsArray.Length > 6 ? digitsArray[j + digitsArray.Length - 7] : 0));  
                        }  
                    }  
                    break;  
                }  
            }  
            return colArray;  
        }
        // Return an array with each index representing a digit in n
        // going from left to right
        // Input: n = 2015
        // Output: digitArray = [2,0,1,5]
        public static int[] ToDigitArray(int n)
        {
            // Digits are written from the right end backwards, so the most significant digit lands
            // at index 0.
            int[] digitArray = new int[GetDigitArrayLength(n)];
            int i;
            for (i = 0; i < digitArray.Length; i++)
            {
                digitArray[digitArray.Length - i - 1] = n % 10;
                n /= 10;
            }
            return digitArray;
        }

        // Used for determining how big we should make the digit array
        private static int GetDigitArrayLength(int n)
        {
            if (n == 0) return 1;
            // Example: n = 2015 gives Log10 about 3.3, so the length is 4. A negative n makes
            // Log10 return NaN, so the length is not a usable digit count.
            return 1 + (int)Math.Log10(n);
        }

        /// <summary>
        /// Digits 1 to 8 map to crystals. Any other digit, including 0 and 9, yields None.
        /// </summary>
        private static CrystalType PuzzleDataToCrystalType(int data)
        {
            switch (data)
            {
                case 1:
                    return CrystalType.Red;
                case 2:
                    return CrystalType.Blue;
                case 3:
                    return CrystalType.Purple;
                case 4:
                    return CrystalType.Green;
                case 5:
                    return CrystalType.Yellow;
                case 6:
                    return CrystalType.Vortex;
                case 7:
                    return CrystalType.Lightning;
                case 8:
                    return CrystalType.Diamond;
                default:
                    return CrystalType.None;
            }
        }
  
    }  
}
