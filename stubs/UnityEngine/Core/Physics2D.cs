// Stand-in for the game engine's 2D physics components: they keep their settings; nothing is simulated, so
// trigger messages (OnTriggerEnter2D) are never sent.
namespace UnityEngine
{
	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public float gravityScale { get; set; } = 1f;
		public bool simulated { get; set; } = true;

		public void AddTorque(float torque) { }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
	}
}
