/*
 * An integer 2D coordinate with mutable fields, built from ints or from a Unity Vector2.
 */
using UnityEngine;

namespace PELVIREX
{
    public class Vector2int
    {
        public int x;
        public int y;

        public Vector2int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector2int(Vector2 vector)
        {
            // The int cast truncates toward zero, so (1.7, -1.7) becomes (1, -1).
            this.x = (int)vector.x;
            this.y = (int)vector.y;
        }

        /// <summary>
        /// Zero returns one shared instance with public fields, so writing to Zero.x changes it for
        /// every caller.
        /// </summary>
        private static Vector2int zero = new Vector2int(0, 0);

        public static Vector2int Zero
        {
            get
            {
                return zero;
            }
        }
    }
}
