using UnityEngine;
using UnityEngine.UI;

namespace PELVIREX
{
    /// <summary>
    /// Score keeper of the slashing game: slashed objects add points, shown in pointsText.
    /// </summary>
    public class NinjaGame : MonoBehaviour
    {
        public Text pointsText;

        int points;

        private static NinjaGame instance;
        public static NinjaGame Instance
        {
            get
            {
                if (instance == null) instance = Resources.FindObjectsOfTypeAll(typeof(NinjaGame))[0] as NinjaGame;
                return instance;
            }
        }

        /// <summary>
        /// Adds the points, or takes them away when substract is set; the score never goes below 0.
        /// </summary>
        public void AddPoints(int value, bool substract)
        {
            points += substract ? -value : value;
            if (points < 0)
                points = 0;
            if (pointsText != null)
                pointsText.text = "Wynik: " + points;
        }
    }
}
