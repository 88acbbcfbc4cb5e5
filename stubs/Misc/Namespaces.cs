// Stand-in for a namespace the game imports but takes almost nothing from: ParticleSupport (the type of LevelUp's
// unused ParticleEffectsManager field).
namespace ParticleSupport
{
	public class ParticleEffectsManager
	{
	}
}
