/*
 * Routes a click on an InputField either to a custom on-screen keyboard or to the field's own
 * click handling, depending on a static flag that a settings check sets.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using PELVIREX;

namespace Cyrorix {
[RequireComponent(typeof(InputField))]
public class KeyboardField : MonoBehaviour, IPointerClickHandler {
public static bool Use;

public static void UseSettings() {
string code = "cyrorixKeyboard";

Settings.CheckVariantYesNo(code, (bool active) => {
Use = active;});}

public void OnPointerClick(PointerEventData pointerEventData) {
var input = GetComponent<InputField>();

if (Use) {
// The field is disabled while the custom keyboard edits its text, and the result is written back
// through the callback.
input.enabled = false;
MyKeyboard.Create(input.text, (str) => {
input.text = str;});}
else {
input.enabled = true;
input.OnPointerClick(pointerEventData);}
}
}
}
