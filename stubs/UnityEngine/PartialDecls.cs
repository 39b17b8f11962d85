// Stand-in for the Unity engine: the built-in component types the core refers to; their members live in other files.
namespace UnityEngine
{
	public partial class Animation : Behaviour { }
	public partial class Renderer : Component { }
	public partial class Collider : Component { }
	public partial class Rigidbody : Component { }
	public partial class NetworkView : Behaviour { }
	public partial class Camera : Behaviour { }
	public partial class ParticleSystem : Component { }
	public partial class AudioSource : Behaviour { }
}
