// Stand-ins for namespaces the game imports but takes nothing or almost nothing from: ParticleSupport (the type of
// LevelUp's unused ParticleEffectsManager field) and GameEngine2D.Collision (imported by SpriteListTintTo.cs).
namespace ParticleSupport
{
	public class ParticleEffectsManager
	{
	}
}

namespace Sce.PlayStation.HighLevel.GameEngine2D.Collision
{
	/// <summary>Placeholder: no collision type is used.</summary>
	public static class CollisionPlaceholder
	{
	}
}
