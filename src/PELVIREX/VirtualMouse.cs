/*
 * Drives an on-screen pointer from directional input instead of a real mouse, and feeds Unity's
 * EventSystem with synthetic pointer events. OnAppStart measures the movement bounds, publishes
 * this instance as the static self, registers the control settings and subscribes to their
 * changes. The virtualMouse setting then switches the pointer on or off. While it is on,
 * PointerModificator sets a direction that Update applies each frame, and the hovered object is
 * found by raycasting the shared PointerEventData. Callers drive presses through PointerDown,
 * PointerDragBegin, PointerDrag and PointerEnd, which become enter, exit, down, click, drag and up
 * events on the current target.
 */
namespace PELVIREX {
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class VirtualMouse : MonoBehaviourPELVIREX {
        [Header("VirualMouse General")]
        public Canvas canvas = null;
        public RectTransform workspace = null;
        /// <summary>
        /// UI-space rectangle that Update clamps the pointer to: the workspace rect if one is set,
        /// otherwise the whole screen converted to UI space.
        /// </summary>
        Bounds bounds;

        /// <summary>
        /// UI units per second for a unit direction; ChangeSens overwrites it from settings.
        /// </summary>
        public float speed = 500;
        public float minValue = 0.05f;
        public bool autoReturn = false;
        public float autoReturnTime = 5f;
        float returnTimer = 0;
        bool returning = false;
        /// <summary>
        /// Where SetChanges puts the pointer when pointer mode turns on; ChangeAutoReturn computes
        /// it.
        /// </summary>
        Vector3 startPosition;

        public bool autoCorrect = true;
        public float autoCorrectTime = 0.5f;
        float correctTimer = 0;
        bool correcting = false;
        bool nothingToCorrect = false;
        Vector3 correctPosition;

        /// <summary>
        /// Update uses horAdd as the x step and verAdd as the y step, each scaled by speed and
        /// frame time.
        /// </summary>
        float verAdd = 0;
        float horAdd = 0;

        [Header("Time Select")]
        public Image fillImage0;
        public Image fillImage1;
        public bool timeSelect = false;
        public bool timeSelected = true;
        public float selectTime = 5f;
        float selectTimer = 0;

        /// <summary>
        /// Index into the mouseRotation variants, 0 to 3 for 0°, 90°, 180° and 270°.
        /// </summary>
        int rotationID = 0;

        RectTransform rectTransform;

        [Header("Output Events")]
        public UnityEvent OnBoundUp = default;
        public UnityEvent OnBoundDown = default;
        public UnityEvent OnBoundLeft = default;
        public UnityEvent OnBoundRight = default;
        public UnityEvent OnUp = default;
        public UnityEvent OnUpStart = default;
        public UnityEvent OnUpStop = default;
        public UnityEvent OnDown = default;
        public UnityEvent OnDownStart = default;
        public UnityEvent OnDownStop = default;
        public UnityEvent OnLeft = default;
        public UnityEvent OnLeftStart = default;
        public UnityEvent OnLeftStop = default;
        public UnityEvent OnRight = default;
        public UnityEvent OnRightStart = default;
        public UnityEvent OnRightStop = default;
        public UnityEvent OnAnyKey = default;
        public UnityEvent OnKeyStart = default;
        public UnityEvent OnKeyStop = default;

        /// <summary>
        /// These static accessors dereference self, so they throw until OnAppStart has run.
        /// </summary>
        public static float SelectTime => self.selectTime;
        public static Vector3 VirtualPosition => self.rectTransform.position;
        public static bool IsTargetClickable => self.clickableTarget;
        /// <summary>
        /// Returns the real mouse while the left button is held, otherwise the virtual pointer, and
        /// falls back to the real mouse when no pointer exists.
        /// </summary>
        public static Vector3 Position {
            get {
                if (Input.GetMouseButton(0)) {
                    return Input.mousePosition;
                } else {
                    if (self.pointer != null) {
                        return self.pointer.position;
                    } else {
                        return Input.mousePosition;
                    }
                }
            }
            // Creates the shared pointer on first use, then moves it; Update overwrites this
            // position with the cursor's own on the next frame the pointer exists.
            set {
                if (self.pointer == null) {
                    self.pointer = new PointerEventData(EventSystem.current);
                    self.pointer.position = value;
                }
                self.pointer.position = value;
            }
        }

        float lastVertical = 0f;
        float lastHorizontal = 0f;
        bool keyDown = false;
        bool drag = false;
        bool clickableTarget = false;
        Vector2 startPos = Vector2.zero;

        GameObject target;
        GameObject clickTarget;
        PointerEventData pointer;
        static bool joyPressed = false;

        List<RaycastResult> results;

        /// <summary>
        /// True only after OnAppStart and while a pointer exists, that is, between On or
        /// PointerInit and Off or PointerClear.
        /// </summary>
        public static bool IsReady() {
            return self != null && self.pointer != null;
        }

        /// <summary>
        /// Single instance published in OnAppStart; most static members read it.
        /// </summary>
        public static VirtualMouse self;
        private static UnityAction keyboardSettingsChanged;

        public override void OnAppStart() {
            rectTransform = GetComponent<RectTransform>();
            // Bounds are measured only here and before Set, because ChangeAutoReturn, reached
            // through Set, clamps the start position to them.
            if (workspace != null) {
                bounds = UICalc.GetUIBounds(workspace, canvas);
            } else {
                bounds.SetMinMax(Vector3.zero, UICalc.ScreenToUIposition(new Vector2(Screen.width, Screen.height), canvas));
            }

            // self has to be assigned before Set, since SetChanges can call On, then PointerInit,
            // which reads self.
            self = this;
            Set();

            // Each handler re-reads its own value from Settings when its key changes.
            Settings.AddChangedEventListener(ChangeSens, "mouseSense");
            Settings.AddChangedEventListener(ChangeSelectTime, "mouseSelectTime");
            Settings.AddChangedEventListener(ChangeAutoReturnTime, "mouseAutoReturnTime");
            Settings.AddChangedEventListener(SetChanges, "virtualMouse");
            Settings.AddChangedEventListener(ChangeSelectTimeEnabled, "mouseSTenabled");
            Settings.AddChangedEventListener(ChangeAutoReturn, "mouseAutoReturn");
            Settings.AddChangedEventListener(ChangeRotation, "mouseRotation");
            Settings.AddChangedEventListener(ChangeCtrl, "ctrlWith");
            Settings.AddChangedEventListener(ChangeMarkerVertSense, "markerVertSense");
            Settings.AddChangedEventListener(MarkerAcMoEdHor, "markerAcMoEdHor");
            Settings.AddChangedEventListener(MarkerAcMoEdVer, "markerAcMoEdVer");
        }

        /// <summary>
        /// Mode checks by index into the virtualMouse variants: 0 touch, 1 pointerCtrl, 2
        /// switchCtrl. Set registers three variants, so IfEyes's index 3 has no entry there.
        /// </summary>
        public static bool IfTouch() {
            VariantsObj obj = Settings.GetVariantsObj("virtualMouse");
            return obj != null && obj.current == 0;
        }

        public static bool IfPointer() {
            VariantsObj obj = Settings.GetVariantsObj("virtualMouse");
            return obj != null && obj.current == 1;
        }

        public static bool IfSwitch() {
            VariantsObj obj = Settings.GetVariantsObj("virtualMouse");
            return obj != null && obj.current == 2;
        }

        public static bool IfEyes() {
            VariantsObj obj = Settings.GetVariantsObj("virtualMouse");
            return obj != null && obj.current == 3;
        }

        /// <summary>
        /// Registers every control setting with its default, range, format, visibility parent and
        /// order, then applies the current values.
        /// </summary>
        void Set() {
            List<string> variants = new List<string>();
            variants.Add("touch");
            variants.Add("pointerCtrl");
            variants.Add("switchCtrl");

            VariantsObj virtualMouse = new VariantsObj(
                "virtualMouse", variants, 0, new SettingObj.ExpectedParent[0]);

            // Converts a stored two-option virtualMouse value: index 0 becomes 1 and anything else
            // becomes 0. A stored list of any other size keeps its index.
            VariantsObj stored = Settings.GetVariantsObj("virtualMouse");
            if (stored != null) {
                if (stored.variants.Count == 2) {
                    if (stored.current == 0) {
                        virtualMouse.current = 1;
                    } else {
                        virtualMouse.current = 0;
                    }
                } else {
                    virtualMouse.current = stored.current;
                }
            }
            Settings.AddVariantsObj(
                virtualMouse, "control", true, 0);

            FloatObj mouseSense = new FloatObj("mouseSense",
                1f, 10f, 5f, "0.00", "virtualMouse", new string[] { "pointerCtrl" });
            Settings.AddFloatObj(mouseSense, "control", false, 1);

            List<string> yesNo = new List<string>();
            yesNo.Add("yes");
            yesNo.Add("no");
            VariantsObj selectTimeEnabled = new VariantsObj(
                "mouseSTenabled", yesNo, 0, "virtualMouse", new string[] { "pointerCtrl" });
            Settings.AddVariantsObj(selectTimeEnabled, "control", false, 2);

            // Select time is 1–6 s, default 5, and is visible only when mouseSTenabled is yes.
            UnitObj mouseSelectTime = new UnitObj(
                "mouseSelectTime", 1f, 6f, 5f, "0.00", "s", "mouseSTenabled", new string[] { "yes" });
            Settings.AddUnitObj(mouseSelectTime, "control", false, 3);

            List<string> autoReturnVariants = new List<string>();
            autoReturnVariants.Add("none");
            autoReturnVariants.Add("center");
            autoReturnVariants.Add("down");

            VariantsObj mouseAutoReturn = new VariantsObj(
                "mouseAutoReturn", autoReturnVariants, 0, "virtualMouse", new string[] { "pointerCtrl" });
            Settings.AddVariantsObj(mouseAutoReturn, "control", false, 4);

            // Return time is 0–10 s and is shown only when mouseAutoReturn is center or down.
            UnitObj mouseReturnTime = new UnitObj(
                "mouseAutoReturnTime", 0f, 10f, 5f, "0.00", "s", new SettingObj.ExpectedParent[] { new SettingObj.ExpectedParent("mouseAutoReturn", new string[] { "center", "down" }) });
            Settings.AddUnitObj(mouseReturnTime, "control", false, 5);

            List<string> rotations = new List<string>();
            rotations.Add("0°");
            rotations.Add("90°");
            rotations.Add("180°");
            rotations.Add("270°");

            VariantsObj mouseRotation = new VariantsObj(
                "mouseRotation", rotations, 0, "virtualMouse", new string[] { "pointerCtrl" });
            Settings.AddVariantsObj(mouseRotation, "control", false, 6);

            List<string> variantsCtrl = new List<string>();
            variantsCtrl.Add("joystick");
            variantsCtrl.Add("ble");
            variantsCtrl.Add("face");
            variantsCtrl.Add("marker");

            VariantsObj ctrl = new VariantsObj(
                "ctrlWith", variantsCtrl, 0, "virtualMouse", new string[] { "pointerCtrl" });
            Settings.AddVariantsObj(ctrl, "control", false, 2);

            FloatObj markerVertSense = new FloatObj("markerVertSense",
                1f, 5f, 3f, "0.0", "ctrlWith", new string[] { "marker" });
            Settings.AddFloatObj(markerVertSense, "control", false, 7);

            // The flip settings are visible when either ctrlWith or switch_type is face or marker.
            // yesNo is reused, so 0 means yes and default 1 means no.
            VariantsObj flipCamH = new VariantsObj(
                "flipCameraHorizontal", yesNo, 1, new SettingObj.ExpectedParent[] { new SettingObj.ExpectedParent("ctrlWith", new string[] { "face", "marker" }), new SettingObj.ExpectedParent("switch_type", new string[] { "face", "marker" }) });
            Settings.AddVariantsObj(flipCamH, "control", false, 8);

            VariantsObj flipCamV = new VariantsObj(
                "flipCameraVertical", yesNo, 1, new SettingObj.ExpectedParent[] { new SettingObj.ExpectedParent("ctrlWith", new string[] { "face", "marker" }), new SettingObj.ExpectedParent("switch_type", new string[] { "face", "marker" }) });
            Settings.AddVariantsObj(flipCamV, "control", false, 9);

            UnitObj markerAcceptanceMoveEdgeHorizontal = new UnitObj("markerAcMoEdHor",
                1f, 30f, 10f, "00", "%", new SettingObj.ExpectedParent[] { new SettingObj.ExpectedParent("ctrlWith", new string[] { "marker" }), new SettingObj.ExpectedParent("switch_type", new string[] { "marker" }) });
            Settings.AddUnitObj(markerAcceptanceMoveEdgeHorizontal, "control", false, 20);

            UnitObj markerAcceptanceMoveEdgeVertical = new UnitObj("markerAcMoEdVer",
                1f, 30f, 10f, "00", "%", new SettingObj.ExpectedParent[] { new SettingObj.ExpectedParent("ctrlWith", new string[] { "marker" }), new SettingObj.ExpectedParent("switch_type", new string[] { "marker" }) });
            Settings.AddUnitObj(markerAcceptanceMoveEdgeVertical, "control", false, 21);

            VariantsObj virtualKeyboard = new VariantsObj(
                "cyrorixKeyboard", yesNo, 1, new SettingObj.ExpectedParent[0]);
            Settings.AddVariantsObj(virtualKeyboard, "control", false, 22);
            Cyrorix.KeyboardField.UseSettings();
            // The lambda is cached in a static field, so every Set call passes the same delegate
            // instance to the listener.
            Settings.AddChangedEventListener(keyboardSettingsChanged ?? (keyboardSettingsChanged = () => {
                Cyrorix.KeyboardField.UseSettings();
            }), "cyrorixKeyboard");

            // Applies the current values now, the same way the change listeners would.
            SetChanges();
            MarkerAcMoEdHor();
            MarkerAcMoEdVer();
        }

        void MarkerAcMoEdHor() {
            UnitObj obj = Settings.GetUnitObj("markerAcMoEdHor");
            if (obj != null) {
            }
        }

        void MarkerAcMoEdVer() {
            UnitObj obj = Settings.GetUnitObj("markerAcMoEdVer");
            if (obj != null) {
            }
        }

        /// <summary>
        /// Mode 1 turns the pointer on and reloads every pointer setting before placing it.
        /// ChangeAutoReturn must run before the startPosition assignment because it computes that
        /// position. Modes 0 and 2 hide the pointer and give navigation back to the EventSystem.
        /// </summary>
        void SetChanges() {
            VariantsObj obj = Settings.GetVariantsObj("virtualMouse");
            switch (obj.current) {
                case 0:
                    Off();
                    break;
                case 1:
                    On();
                    ChangeCtrl();
                    ChangeAutoReturn();
                    ChangeAutoReturnTime();
                    ChangeSens();
                    ChangeSelectTime();
                    ChangeRotation();
                    ChangeSelectTimeEnabled();
                    rectTransform.position = startPosition;
                    break;
                case 2:
                    Off();
                    break;
            }
        }

        /// <summary>
        /// Picks the start point in screen pixels: none uses the top-left corner, center the screen
        /// middle and down the bottom middle. At 1920×1080, center is (960, 540) and down is (960,
        /// 0), using integer division.
        /// </summary>
        void ChangeAutoReturn() {
            VariantsObj obj = Settings.GetVariantsObj("mouseAutoReturn");
            switch (obj.current) {
                case 0:
                    autoReturn = false;
                    startPosition = new Vector3(0, Screen.height, 0);
                    break;
                case 1:
                    autoReturn = true;
                    startPosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
                    break;
                case 2:
                    autoReturn = true;
                    startPosition = new Vector3(Screen.width / 2, 0, 0);
                    break;
            }
            // Only a workspace clamps the start point; without one the point is used as computed.
            if (workspace != null) {
                startPosition = bounds.ClosestPoint(startPosition);
            }
        }

        void ChangeAutoReturnTime() {
            UnitObj obj = Settings.GetUnitObj("mouseAutoReturnTime");
            autoReturnTime = obj.value;
        }

        void ChangeRotation() {
            VariantsObj obj = Settings.GetVariantsObj("mouseRotation");
            rotationID = obj.current;
        }

        void ChangeSelectTime() {
            UnitObj obj = Settings.GetUnitObj("mouseSelectTime");
            selectTime = obj.value;
        }
        void ChangeSelectTimeEnabled() {
            VariantsObj obj = Settings.GetVariantsObj("mouseSTenabled");
            // Index 0 is "yes" in yesNo.
            timeSelect = obj.current == 0 ? true : false;
        }

        void ChangeSens() {
            FloatObj obj = Settings.GetFloatObj("mouseSense");
            // Sensitivity 1–10 maps to 30–300 units per second, and the default 5 gives 150.
            speed = obj.value * 30;
        }

        void ChangeMarkerVertSense() {
            FloatObj obj = Settings.GetFloatObj("markerVertSense");
            float f = obj.value;
        }

        void ChangeCtrl() {
        }

        // Each frame the pointer moves by the direction PointerModificator set (speed UI units a
        // second), within bounds; pushing past a bound raises that bound's event. Then the object
        // under it becomes the target, unless a drag holds it.
        void Update() {
            // Nothing moves until PointerInit or the Position setter creates the pointer.
            if (pointer == null) return;
            // Example: horAdd 1, speed 150 and a 0.02 s frame give a 3-unit step to the right.
            Vector3 p = rectTransform.position + new Vector3(horAdd, verAdd, 0f) * speed * Time.deltaTime;
            // Bound events fire on every frame the input keeps pushing past an edge, not just
            // once.
            if (p.y > bounds.max.y) OnBoundUp.Invoke();
            if (p.y < bounds.min.y) OnBoundDown.Invoke();
            if (p.x < bounds.min.x) OnBoundLeft.Invoke();
            if (p.x > bounds.max.x) OnBoundRight.Invoke();
            // Clamping holds the cursor on the edge, and the pointer copies the clamped spot so
            // raycasts and events use it.
            rectTransform.position = bounds.ClosestPoint(p);
            pointer.position = rectTransform.position;
            // During a drag the target is frozen, so end-drag and up reach the object that began
            // the drag.
            if (!drag) Raycast();
        }

        /// <summary>
        /// Treats a packet whose first byte is 'B' as a direction in its third byte, so such a
        /// packet needs at least three bytes. '1' passes vertical −1, '2' horizontal +1, '3'
        /// vertical +1 and '4' horizontal −1. Any other third byte leaves the direction unchanged,
        /// and any other first byte stops movement.
        /// </summary>
        void OnReadBLE(byte[] data) {
            if (data[0] == 'B') {
                switch (data[2]) {
                    case (byte)'1': PointerModificator(-1f, 0f); break;
                    case (byte)'2': PointerModificator(0f, 1f); break;
                    case (byte)'3': PointerModificator(1f, 0f); break;
                    case (byte)'4': PointerModificator(0f, -1f); break;
                }
            } else {
                PointerModificator(0f, 0f);
            }
        }

        /// <summary>
        /// An existing pointer is kept, so its position survives repeated On calls.
        /// </summary>
        public static void PointerInit() {
            if (self.pointer == null) {
                self.pointer = new PointerEventData(EventSystem.current);
            }
        }

        /// <summary>
        /// After this, IsReady is false and Update stops moving the cursor until PointerInit runs
        /// again.
        /// </summary>
        public static void PointerClear() {
            self.pointer = null;
        }

        void On() {
            gameObject.SetActive(true);
            // Turning navigation off keeps directional input from also changing the selected UI
            // element while this pointer is in use.
            EventSystem.current.sendNavigationEvents = false;
            PointerInit();
        }

        void Off() {
            gameObject.SetActive(false);
            EventSystem.current.sendNavigationEvents = true;
            // Dropping the pointer makes Position fall back to the real mouse.
            pointer = null;
        }

        /// <summary>
        /// Raycasts immediately rather than waiting for Update, so the target can change and fire
        /// exit and enter events even during a drag.
        /// </summary>
        public static GameObject GetRaycastedObject() {
            self.Raycast();
            return self.target;
        }

        /// <summary>
        /// Takes the topmost hit, but swaps in its nearest pointer-down ancestor when that ancestor
        /// was also hit; a label inside a button yields the button. When nothing is hit, the old
        /// target stays.
        /// </summary>
        void Raycast() {
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, results);
            if (results.Count > 0) {
                GameObject newTarget = results[0].gameObject;
                GameObject interactive = FindInteractive(newTarget);
                if (interactive != null && results.FindIndex(x => x.gameObject == interactive) >= 0) {
                    newTarget = interactive;
                }
                SetNewTarget(newTarget);
            }
            results.Clear();
        }

        /// <summary>
        /// Exit goes to the old target before the swap and enter to the new one after it; an
        /// unchanged target gets no events.
        /// </summary>
        public void SetNewTarget(GameObject newTarget) {
            if (target != newTarget) {
                PointerExit();
                target = newTarget;
                PointerEnter();
            }
        }

        /// <summary>
        /// Restarts the auto-correction state; clicked marks that there is nothing to correct.
        /// </summary>
        private void ResetAutoCorrection(bool clicked = false) {
            correctTimer = 0f;
            correcting = false;
            nothingToCorrect = clicked;
        }

        private void ResetAutoReturn() {
            returnTimer = 0f;
            returning = false;
        }

        /// <summary>
        /// Sets a held direction rather than a one-off step, so the pointer keeps moving until a
        /// call passes zeros. Values beyond ±1 scale the speed.
        /// </summary>
        public static void PointerModificator(float vertical, float horizontal) {
            self.verAdd = vertical;
            self.horAdd = horizontal;
        }

        /// <summary>
        /// Both fill images always show the same progress.
        /// </summary>
        void SelectAmount(float value) {
            fillImage0.fillAmount = value;
            fillImage1.fillAmount = value;
        }
        void PointerEnter() {
            if (target != null) {
                ExecuteEvents.Execute<IPointerEnterHandler>(target, pointer, ExecuteEvents.pointerEnterHandler);
                // clickableTarget checks the target itself only, not its parents.
                clickableTarget = target.GetComponent<IPointerDownHandler>() != null;
            }
        }

        void PointerExit() {
            if (target != null) {
                ExecuteEvents.Execute<IPointerExitHandler>(target, pointer, ExecuteEvents.pointerExitHandler);
                clickableTarget = false;
            }
        }

        /// <summary>
        /// Retargets to the nearest ancestor with a drag handler before sending begin-drag. If none
        /// exists the target becomes null, and it stays null until PointerEnd clears drag, because
        /// Update doesn't raycast during a drag.
        /// </summary>
        public void PointerDragBegin() {
            if (target != null) {
                target = FindDragable(target);
                ExecuteEvents.Execute<IBeginDragHandler>(target, pointer, ExecuteEvents.beginDragHandler);
                drag = true;
            }
        }
        public void PointerDrag() {
            if (target != null) {
                ExecuteEvents.Execute<IDragHandler>(target, pointer, ExecuteEvents.dragHandler);
            }
        }

        public void PointerDown() {
            if (target != null) {
                ExecuteEvents.Execute<IPointerDownHandler>(target, pointer, ExecuteEvents.pointerDownHandler);
                // Records the pressed object so PointerEnd clicks only when the release lands on
                // that same target.
                clickTarget = target;
                keyDown = true;
            }
        }

        /// <summary>
        /// Release order: end-drag if dragging, otherwise a click when the target is still the
        /// pressed one, then pointer-up in both cases. drag and keyDown reset even when there is no
        /// target.
        /// </summary>
        public void PointerEnd() {
            if (target != null) {
                if (drag) {
                    ExecuteEvents.Execute<IEndDragHandler>(target, pointer, ExecuteEvents.endDragHandler);
                } else if (clickTarget == target) {
                    ExecuteEvents.Execute<IPointerClickHandler>(target, pointer, ExecuteEvents.pointerClickHandler);
                }
                ExecuteEvents.Execute<IPointerUpHandler>(target, pointer, ExecuteEvents.pointerUpHandler);
            }
            drag = false;
            keyDown = false;
        }

        /// <summary>
        /// Sends a click at once, without down or up, regardless of clickTarget.
        /// </summary>
        public void PointerClick() {
            if (target != null) {
                ExecuteEvents.Execute<IPointerClickHandler>(target, pointer, ExecuteEvents.pointerClickHandler);
            }
        }

        /// <summary>
        /// Walks from go up through its parents and returns the first object with a pointer-down
        /// handler that isn't on layer 10; returns null if there is none.
        /// </summary>
        public GameObject FindInteractive(GameObject go) {
            Transform t = go.transform;
            while (t != null) {
                if (t.GetComponent<IPointerDownHandler>() != null && t.gameObject.layer != 10) {
                    return t.gameObject;
                }
                t = t.parent;
            }
            return null;
        }

        /// <summary>
        /// Same upward walk as FindInteractive, but for drag handlers and with no layer filter.
        /// </summary>
        GameObject FindDragable(GameObject go) {
            Transform t = go.transform;
            while (t != null) {
                if (t.GetComponent<IDragHandler>() != null) {
                    return t.gameObject;
                }
                t = t.parent;
            }
            return null;
        }

        /// <summary>
        /// Probes four points 50 pixels diagonally from the pointer, keeps each probe's clickable
        /// hit, and returns the one whose UI bounds lie closest to the pointer, with its screen
        /// position in vec. A pointer at (400, 300) probes (450, 350), (350, 250), (350, 350) and
        /// (450, 250). The same object may be collected more than once without changing the result.
        /// </summary>
        public GameObject GetClosest(out Vector3 vec) {
            List<GameObject> closest = new List<GameObject>();
            List<RaycastResult> results = new List<RaycastResult>();

            PointerEventData pointerEvent = new PointerEventData(EventSystem.current);
            pointerEvent.position = pointer.position + new Vector2(50, 50);
            PointerEventData pointerEvent2 = new PointerEventData(EventSystem.current);
            pointerEvent2.position = pointer.position + new Vector2(-50, -50);
            PointerEventData pointerEvent3 = new PointerEventData(EventSystem.current);
            pointerEvent3.position = pointer.position + new Vector2(-50, 50);
            PointerEventData pointerEvent4 = new PointerEventData(EventSystem.current);
            pointerEvent4.position = pointer.position + new Vector2(50, -50);

            EventSystem.current.RaycastAll(pointerEvent, results);
            if (results.Count > 0) {
                GameObject newTarget = results[0].gameObject;
                GameObject interactive = FindInteractive(newTarget);
                if (interactive != null && results.FindIndex(x => x.gameObject == interactive) >= 0) {
                    newTarget = interactive;
                }
                // A hit without its own pointer-down handler is dropped, even if an unhit ancestor
                // has one.
                if (newTarget.GetComponent<IPointerDownHandler>() != null) {
                    closest.Add(newTarget);
                }
            }
            EventSystem.current.RaycastAll(pointerEvent2, results);
            if (results.Count > 0) {
                GameObject newTarget = results[0].gameObject;
                GameObject interactive = FindInteractive(newTarget);
                if (interactive != null && results.FindIndex(x => x.gameObject == interactive) >= 0) {
                    newTarget = interactive;
                }
                if (newTarget.GetComponent<IPointerDownHandler>() != null) {
                    closest.Add(newTarget);
                }
            }
            EventSystem.current.RaycastAll(pointerEvent3, results);
            if (results.Count > 0) {
                GameObject newTarget = results[0].gameObject;
                GameObject interactive = FindInteractive(newTarget);
                if (interactive != null && results.FindIndex(x => x.gameObject == interactive) >= 0) {
                    newTarget = interactive;
                }
                if (newTarget.GetComponent<IPointerDownHandler>() != null) {
                    closest.Add(newTarget);
                }
            }
            EventSystem.current.RaycastAll(pointerEvent4, results);
            if (results.Count > 0) {
                GameObject newTarget = results[0].gameObject;
                GameObject interactive = FindInteractive(newTarget);
                if (interactive != null && results.FindIndex(x => x.gameObject == interactive) >= 0) {
                    newTarget = interactive;
                }
                if (newTarget.GetComponent<IPointerDownHandler>() != null) {
                    closest.Add(newTarget);
                }
            }

            if (closest.Count > 0) {
                float dist = Mathf.Infinity;
                int id = -1;
                for (int i = 0; i < closest.Count; i++) {
                    RectTransform tr = closest[i].GetComponent<RectTransform>();
                    Bounds bounds = UICalc.GetUIBounds(tr, canvas);
                    // Squared distance from the pointer to the candidate's bounds, which is 0 when
                    // the pointer lies inside them.
                    float d = bounds.SqrDistance(pointer.position);
                    if (d < dist) {
                        dist = d;
                        id = i;
                    }
                }
                if (id >= 0) {
                    vec = UICalc.UItoScreenPosition(closest[id].GetComponent<RectTransform>(), null);
                    return closest[id];
                }
            }
            // vec is zero and the result is null when no probe hits a clickable object.
            vec = Vector3.zero;
            return null;
        }
    }
}
