/*
 * When slashed, this awards 2 points, turns both image halves into physics bodies with random
 * spin, and removes its own circle collider.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    public class SlashableHalfs : MonoBehaviour,ISlashable
    {
    public Image[] images;
 
        //Methods
        public void Slash(Vector3 position)
        {
            NinjaGame.Instance.AddPoints(2, false);

            NinjaDrop.EnableRigidbody2D(images[0].GetComponent<Rigidbody2D>(), false, 1f);
            NinjaDrop.EnableRigidbody2D(images[1].GetComponent<Rigidbody2D>(), true, 1f);

            images[0].GetComponent<Rigidbody2D>().AddTorque(Random.Range(10f, 20f));
            images[1].GetComponent<Rigidbody2D>().AddTorque(Random.Range(10f, 20f));

            // Without its collider, the object gets no further trigger contacts from the pointer,
            // so it cannot be slashed or scored twice.
            Destroy(gameObject.GetComponent<CircleCollider2D>());
        }
    }
}
