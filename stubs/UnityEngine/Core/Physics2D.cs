// Stand-in for the game engine's 2D physics, plain: each frame before Update a simulated Rigidbody2D falls under
// gravity (velocity, spin), and two enabled circle colliders that begin to overlap send OnTriggerEnter2D(other)
// to the MonoBehaviours of both objects. No collisions, no bodies pushing each other.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	internal static class Physics2D
	{
		static readonly Vector2 gravity = new Vector2(0f, -9.81f);
		static HashSet<(Collider2D, Collider2D)> s_Touching = new HashSet<(Collider2D, Collider2D)>();

		internal static void Step(float dt)
		{
			foreach (Rigidbody2D body in Engine.FindObjects(typeof(Rigidbody2D), false, false).ToList())
				if (body.simulated)
				{
					body.velocity += gravity * body.gravityScale * dt;
					body.transform.position += (Vector3)(body.velocity * dt);
					body.transform.rotation = body.transform.rotation * Quaternion.Euler(0f, 0f, body.angularVelocity * dt);
				}
			var colliders = Engine.FindObjects(typeof(CircleCollider2D), false, false).Cast<CircleCollider2D>().Where(c => c.enabled).ToList();
			var touching = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					CircleCollider2D a = colliders[i], b = colliders[j];
					if (Vector2.Distance(a.transform.position, b.transform.position) >= a.radius + b.radius) continue;
					touching.Add((a, b));
					if (s_Touching.Contains((a, b))) continue;
					foreach (MonoBehaviour mb in a.GetComponents<MonoBehaviour>()) Engine.SendLifecycle(mb, "OnTriggerEnter2D", b);
					foreach (MonoBehaviour mb in b.GetComponents<MonoBehaviour>()) Engine.SendLifecycle(mb, "OnTriggerEnter2D", a);
				}
			s_Touching = touching;
		}
	}

	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public float gravityScale { get; set; } = 1f;
		public bool simulated { get; set; } = true;

		public void AddTorque(float torque) { angularVelocity += torque; }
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
