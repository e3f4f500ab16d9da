using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using PELVIREX;

namespace Cyrorix {
[RequireComponent(typeof(InputField))]
public class KeyboardField : MonoBehaviour, IPointerClickHandler {
public static bool Use;
static UnityAction<bool> wr;

public static void UseSettings() {
string code = "cyrorixKeyboard";

// The callback is built once and reused across calls.
if (wr == null) {
wr = (bool active) => {
Use = active;};}

Settings.CheckVariantYesNo(code, wr);}

public void OnPointerClick(PointerEventData pointerEventData) {
var input = GetComponent<InputField>();

if (Use) {
// Disabled so the normal input does not also take this click.
input.enabled = false;
MyKeyboard.Create(input.text, (str) => {
input.text = str;});}
else {
input.enabled = true;
input.OnPointerClick(pointerEventData);}
}
}
}
