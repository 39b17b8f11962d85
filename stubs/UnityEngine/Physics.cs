// Stand-in for the Unity engine: the physics step hook called by the frame loop (queries live in other files).
namespace UnityEngine
{
	public static partial class Physics
	{
		static partial void OnStep(float dt);
		internal static void Step(float dt) { OnStep(dt); }
	}
}
