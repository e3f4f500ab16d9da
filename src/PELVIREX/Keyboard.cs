/*
 * Builds an on-screen keyboard as rows of key objects under keysrt and resizes that container
 * after each change. NewLine must be called before NewKey, because keys are always appended to the
 * last line. Key clicks reach the listener set by SetListener through InvokeClick. Each structural
 * change calls Recalculate, which runs only one sizing coroutine at a time and fires OnInit once
 * after a pass ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;

namespace PELVIREX {
public class Keyboard : MonoBehaviour {
public RectTransform keysrt;
public RectTransform size;
public GameObject linePrefab;
public GameObject keyPrefab;
List<Line> lines = new List<Line>();
UnityAction<string> ClickAction;
public UnityAction OnInit;
bool recalculating;

public void SetListener(UnityAction<string> action) {
ClickAction = action;
}
public void InvokeClick(string content) {
if (ClickAction != null)
ClickAction(content);}

public void NewLine() {
var go = Instantiate(linePrefab, keysrt.transform);
go.SetActive(true);
lines.Add(new Line(go));
Recalculate();}

public void RemoveLine() {
if (lines.Count > 0) {
lines.Last().Clear();
lines.RemoveAt(lines.Count - 1);
Debug.Log("Line removed!");}

Recalculate();}

public void NewKey(string content, float aspect = 1, Sprite sprite = null, bool showText = true) {
NewKey(content, aspect, sprite, Color.white, showText);}

public void NewKey(string content, float aspect, Sprite sprite, Color color, bool showText = true) {
if (lines.Count == 0) {
Debug.Log("Create line first!");}
else {
var go = Instantiate(keyPrefab, lines.Last().go.transform);
go.SetActive(true);
var key = go.GetComponent<Key>();
key.Init(content, aspect, sprite, this, color, showText);
lines.Last().keys.Add(key);
lines.Last().keysGo.Add(go);}

Recalculate();}

public void RemoveKey() {
if (lines.Count == 0) {
Debug.Log("There is no line!");}
else {
lines.Last().RemoveLast();}

Recalculate();}

public void Clear() {
foreach (Line line in lines) {
line.Clear();}

lines.Clear();
Recalculate();}

public void Recalculate() {
// A call made while a pass is running is dropped, so that pass only picks up changes made before
// its end-of-frame wait.
if (!recalculating) StartCoroutine(RecalculateSize());}

public bool IsRecalculating {
get { return recalculating; }}

IEnumerator RecalculateSize() {
recalculating = true;
// Sets a zero width offset and 70% of the reference height before layout is measured.
this.keysrt.sizeDelta = new Vector2(0, size.rect.height*0.7f);
size.GetComponent<Image>().enabled = true;

yield return new WaitForEndOfFrame();
LayoutRebuilder.ForceRebuildLayoutImmediate(keysrt);
var rts = keysrt.transform.GetComponentsInChildren<RectTransform>();
var maxW = 0f;
// Finds the widest direct child of keysrt, which is the widest line, and skips keysrt itself and
// the nested keys.
for (int i=0; i<rts.Length; i++) {
if (rts[i].rect.width > maxW && rts[i] != keysrt && rts[i].parent == keysrt.transform) {
maxW = rts[i].rect.width;}
}

this.keysrt.sizeDelta = UICalc.MatchAspectUpTo(maxW, keysrt.rect.height, size.rect.width, size.rect.height);
size.GetComponent<Image>().enabled = false;
LayoutRebuilder.ForceRebuildLayoutImmediate(keysrt);
recalculating = false;

// OnInit is cleared after one call, so a handler fires only for the first pass that completes
// after it is set.
if (OnInit != null) {
OnInit();
OnInit = null;}
}

public List<GameObject> GetKeys() {
var list = new List<GameObject>();
foreach (var line in lines) {
list.AddRange(line.keysGo);}

return list;}

public class Line {
public List<Key> keys;
public List<GameObject> keysGo;
public GameObject go;

public Line(GameObject go) {
keys = new List<Key>();
keysGo = new List<GameObject>();
this.go = go;}

/// <summary>
/// Destroying the line object also destroys its key objects, since they were instantiated as its
/// children.
/// </summary>
public void Clear() {
foreach (var key in keys) {
key.Clear();}

Destroy(go);}


public void RemoveLast() {
if (keys.Count == 0) {
Debug.Log("There is no key!");}
else {
var key = keys.Last();
key.Clear();
keys.RemoveAt(keys.Count - 1);
keysGo.RemoveAt(keysGo.Count - 1);
Destroy(key.gameObject);}
}
}
}
}
