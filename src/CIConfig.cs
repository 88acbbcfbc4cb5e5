/*
 * Holds static game settings: a version string stamped with the current date, the 1280x900 design
 * resolution, sprite and simulation scale factors, one shared random generator and a tint colour
 * for each crystal type. The viewport size is read live from the Director's GL context on each
 * call.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using System;

namespace VelbeNix
{
    public class CIConfig
    {
        /// <summary>
        /// The date is read once, when the class is first initialised, so it shows the day the game
        /// was started.
        /// </summary>
        public static readonly string VERSION = "1.1.3  : " + DateTime.Today.ToShortDateString ();

        public static readonly Vector2 DESIGN_RESOLUTION = new Vector2 (1280f, 900f);

        // Gets the scale of our sprites so they have a consistent size screen to screen
        public static readonly float ASSET_SCALE = 0.625f;

        public static readonly float SIMULATION_SPEED = 1f;

		/// <summary>
		/// Computed once at class initialisation, so the Director's GL context must already exist
		/// when CIConfig is first used; for example, a 960-wide viewport gives 960 / 1280 = 0.75.
		/// </summary>
		public static readonly float VIEW_SCALE = GetViewPortWidth()/DESIGN_RESOLUTION.X;

        /// <summary>
        /// A single shared instance, so every caller draws from the same random sequence.
        /// </summary>
        public static Random RANDOM = new Random ();

        public CIConfig ()
        {

        }

        public static float GetViewPortWidth ()
        {
            
            return Director.Instance.GL.Context.GetViewport ().Width;
        }

        public static float GetViewPortHeight ()
        {
            
            return Director.Instance.GL.Context.GetViewport ().Height;
        }

        public static Vector4 GetColour (CrystalType crystalType)
        {
            // Blue uses a custom light blue rather than a preset colour.
            switch (crystalType) {
            case CrystalType.Blue:
                return new Vector4 (0, 0.8f, 1, 1);
            case CrystalType.Green:
                return Colors.Green;
            case CrystalType.Purple:
                return Colors.Purple;
            case CrystalType.Red:
                return Colors.Red;
            case CrystalType.Yellow:
                return Colors.Yellow;
            }
            // Any type not matched above, such as None, falls back to white.
            return Colors.White;
        }

        /// <summary>
        /// Logs system memory usage.
        /// </summary>
        public static void MemoryDump ()
        {
            Sce.PlayStation.Core.Environment.SystemMemory.Dump ();
        }
    }
}
