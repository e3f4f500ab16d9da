/*
 * On Awake, registers its GameObject with Settings as a custom category.
 */
using UnityEngine;

namespace PELVIREX {
    public class CatPanelAutoinit : CatPanel {
        void Awake() {
            Settings.self.SetCustomCategory(this.gameObject);
        }
    }
}
