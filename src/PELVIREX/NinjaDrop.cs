using UnityEngine;

namespace PELVIREX
{
    /// <summary>
    /// Lets falling pieces of the slashing game go.
    /// </summary>
    public class NinjaDrop : MonoBehaviour
    {
        /// <summary>
        /// Turns the body's physics on with the given gravity and pushes it sideways, to the right
        /// or to the left, so two halves fall apart.
        /// </summary>
        public static void EnableRigidbody2D(Rigidbody2D body, bool right, float gravity)
        {
            body.simulated = true;
            body.gravityScale = gravity;
            body.velocity = new Vector2(right ? 1f : -1f, 1f);
        }
    }
}
