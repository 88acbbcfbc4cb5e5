using Sce.PlayStation.Core;
namespace VelbeNix
{
	/*!
	* @class		GamePhysics
	* @discussion	Hard Values for Physics. Each is multiplied by the CONSTANT SIMULATION_SPEED
	* to compensate for the varying potential frame rates.
	*/
	public static class GamePhysics
	{
		// Physics
		public static readonly float BLOCK_BOUNCE = 0.17f; // FallBehaviourComponent
		public static readonly float BLOCK_MASS = 1f; // FallBehaviourComponent
		public static readonly float BLOCK_COR = 0.9f; // FallBehaviourComponent
		/// <summary>
		/// The product is fixed when GamePhysics is first used. A later change to SIMULATION_SPEED
		/// does not reach this value.
		/// </summary>
		public static readonly float WORLD_GRAVITY = 150f * CIConfig.SIMULATION_SPEED; // FallBehaviourComponent
		public static readonly float MAX_VELOCITY = -1900f; //FallBehaviourComponent
		public static readonly float EXPLOSION_MIN_IMPACT = 100f;
		public static readonly float EXPLOSION_IMPACT = 900f;
	}
}
