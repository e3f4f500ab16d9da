/*
 * Drives the app from text commands. Run parses a line, dispatches it to a handler and then
 * advances frames through StandIn so the results take effect. The handlers find objects by path
 * through Find and send the UI the events a touch would cause. Tree, Print and Describe list the
 * active hierarchy with what each object shows. Click, Drag and Hold build a PointerEventData and
 * fire handlers through ExecuteEvents, while StandIn.SetMouse mirrors the pointer. The quit flag,
 * set through StandIn.QuitRequested, is the one shared state, and it ends the loop after the
 * current command.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The stand-in for screen and touch: one command a line (tree, click, call, type, drag, hold, key, wait,
    /// notification, ble, quit), with frames run after each. Paths are GameObject names from a scene root joined by '/'.
    /// </summary>
    public class CommandConsole
    {
        /// <summary>
        /// Seconds passed to StandIn.RunFor after each command, so the UI can react before the next
        /// line.
        /// </summary>
        const float FramesAfterCommand = 0.2f;
        readonly TextWriter output;

        bool quit;

        public CommandConsole(TextWriter output)
        {
            this.output = output;
            // The event only sets the flag; Run returns false at its next check, after the current
            // command's frames.
            StandIn.QuitRequested += () => quit = true;
        }

        /// <summary>Runs one command line; false when the program should end.</summary>
        public bool Run(string line)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without running any frames.
            if (line.Length == 0 || line.StartsWith("#")) return true;
            // Only the first space splits, so the rest keeps its own spaces, as in "type
            // Canvas/Field two words".
            string[] parts = line.Split(new[] { ' ' }, 2);
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0])
                {
                    case "quit": return false;
                    case "tree": Tree(rest); break;
                    case "click": Click(Find(rest)); break;
                    case "call": Call(rest); break;
                    // Only the argument open is accepted. The line is printed when the argument
                    // differs or OneSignal.TapNotification returns false.
                    case "notification": if (rest != "open" || !OneSignal.TapNotification()) output.WriteLine("no notification to open"); break;
                    // The text's ASCII bytes go through SendMessage to an OnReadBLE method on the
                    // object of VirtualMouse.self.
                    case "ble": PELVIREX.VirtualMouse.self.gameObject.SendMessage("OnReadBLE", System.Text.Encoding.ASCII.GetBytes(rest)); break;
                    case "type": Type(rest); break;
                    case "drag": Drag(rest); break;
                    case "hold": Hold(rest); break;
                    // Key names match KeyCode ignoring case, as in "key escape".
                    case "key": StandIn.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
                    // wait returns right away, so no extra frames run after it.
                    case "wait": StandIn.RunFor(float.Parse(rest, CultureInfo.InvariantCulture)); return !quit;
                    // An unknown command also skips the frames.
                    default: output.WriteLine("unknown command: " + parts[0]); return true;
                }
            }
            catch (Exception e)
            {
                // Reflection wraps a called method's exception in TargetInvocationException, so
                // the inner one is printed to show the error itself. After an error the frames
                // still run.
                output.WriteLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
            }
            StandIn.RunFor(FramesAfterCommand);
            return !quit;
        }

        /// <summary>The object at a path of names from a scene root, active ones first.</summary>
        public static GameObject Find(string path)
        {
            // "Canvas/List/Item[2]" takes the root Canvas, then its child List, then the third
            // child of List named Item.
            string[] names = path.Split('/');
            var level = StandIn.RootObjects().Select(g => g.transform);
            Transform found = null;
            foreach (string segment in names)
            {
                // "name[n]" picks the n-th (0-based) of same-named objects, active ones first.
                string name = segment;
                int nth = 0;
                int open = segment.LastIndexOf('[');
                // open > 0 requires a name before the bracket. If the number does not parse,
                // TryParse leaves nth at 0 and the whole segment, brackets included, serves as the
                // name.
                if (open > 0 && segment.EndsWith("]") && int.TryParse(segment.Substring(open + 1, segment.Length - open - 2), out nth))
                    name = segment.Substring(0, open);
                // Each segment searches only the direct children of the last match. OrderBy is
                // stable, so sibling order holds among the active objects and among the inactive
                // ones.
                var matches = level.Where(t => t.name == name).OrderBy(t => t.gameObject.activeInHierarchy ? 0 : 1).ToList();
                found = nth < matches.Count ? matches[nth] : null;
                // A missing segment fails the whole path, and the message names the full path.
                if (found == null) throw new ArgumentException("no object at " + path);
                level = Children(found);
            }
            return found.gameObject;
        }

        static System.Collections.Generic.IEnumerable<Transform> Children(Transform t)
        {
            for (int i = 0; i < t.childCount; i++) yield return t.GetChild(i);
        }

        void Tree(string path)
        {
            if (path.Length == 0)
                foreach (var root in StandIn.RootObjects()) Print(root.transform, 0);
            else
                Print(Find(path).transform, 0);
        }

        void Print(Transform t, int depth)
        {
            // Inactive objects and everything below them are left out.
            if (!t.gameObject.activeInHierarchy) return;
            // Indents two spaces per level of depth.
            output.WriteLine(new string(' ', depth * 2) + t.name + Describe(t.gameObject));
            foreach (var child in Children(t)) Print(child, depth + 1);
        }

        /// <summary>What a person would see on the object.</summary>
        static string Describe(GameObject go)
        {
            string s = "";
            var input = go.GetComponent<InputField>();
            // An InputField shows its text as input and then its Text component on the same object
            // is not printed; a disabled Text is not printed either.
            if (input != null) s += " [input \"" + input.text + "\"]";
            else
            {
                var text = go.GetComponent<Text>();
                if (text != null && text.enabled) s += " \"" + text.text + "\"";
            }
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null) s += toggle.isOn ? " [on]" : " [off]";
            var button = go.GetComponent<Button>();
            if (button != null) s += button.interactable ? " [button]" : " [button, disabled]";
            var slider = go.GetComponent<Slider>();
            if (slider != null) s += " [slider " + slider.value.ToString(CultureInfo.InvariantCulture) + "]";
            var dropdown = go.GetComponent<Dropdown>();
            // Prints the option text only when the value is a valid index, otherwise the bare
            // number.
            if (dropdown != null) s += " [dropdown " + (dropdown.options.Count > dropdown.value && dropdown.value >= 0 ? dropdown.options[dropdown.value].text : dropdown.value.ToString()) + "]";
            var image = go.GetComponent<Image>();
            if (image != null && image.sprite != null && image.sprite.texture != null)
                s += " [image " + image.sprite.texture.width + "x" + image.sprite.texture.height + "]";
            var raw = go.GetComponent<RawImage>();
            if (raw != null && raw.texture != null) s += " [image " + raw.texture.width + "x" + raw.texture.height + "]";
            return s;
        }

        static PointerEventData Pointer(GameObject go)
        {
            // Left button, with the object set as both entered and pressed, as a tap on it would
            // set them.
            return new PointerEventData(EventSystem.current) { pointerEnter = go, pointerPress = go, button = PointerEventData.InputButton.Left };
        }

        /// <summary>A tap: pointer down, up and click, each on the first handler from the object up.</summary>
        public static void Click(GameObject go)
        {
            var data = Pointer(go);
            // The screen point comes from the object's world position with no camera, which
            // matches screen space overlay canvases.
            data.position = RectTransformUtility.WorldToScreenPoint(null, go.transform.position);
            // StandIn.SetMouse holds the pointer down at that point during the events and releases
            // it afterwards.
            StandIn.SetMouse(data.position, true);
            // ExecuteHierarchy walks up from the object to the first one that has the handler, so
            // a button's child Text still reaches the button.
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
            StandIn.SetMouse(data.position, false);
        }

        /// <summary>What an inspector-wired button does: a public method of a component on the object.</summary>
        void Call(string rest)
        {
            // Syntax: path, method, optional argument. The split limit of 3 keeps spaces inside
            // the argument.
            string[] p = rest.Split(new[] { ' ' }, 3);
            var go = Find(p[0]);
            string arg = p.Length > 2 ? p[2] : null;
            // All components are searched. The first public instance method with that name is
            // called if it takes no parameter and no argument was given, or one parameter the
            // argument converts to. Overloads taking other types are passed over.
            foreach (var c in go.GetComponents<Component>())
                foreach (var m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (m.Name != p[1]) continue;
                    var ps = m.GetParameters();
                    if (arg == null && ps.Length == 0) { m.Invoke(c, null); return; }
                    if (arg != null && ps.Length == 1 && TryConvert(arg, ps[0].ParameterType, out object value)) { m.Invoke(c, new[] { value }); return; }
                }
            throw new ArgumentException("no public method " + p[1] + " on " + p[0]);
        }

        static bool TryConvert(string arg, Type type, out object value)
        {
            value = null;
            try
            {
                // Only string, int, float and bool parameters are handled. Numbers use the
                // invariant culture, so they take a decimal point, not a comma.
                if (type == typeof(string)) value = arg;
                else if (type == typeof(int)) value = int.Parse(arg, CultureInfo.InvariantCulture);
                else if (type == typeof(float)) value = float.Parse(arg, CultureInfo.InvariantCulture);
                else if (type == typeof(bool)) value = bool.Parse(arg);
                else return false;
                return true;
            }
            catch (FormatException) { return false; }
        }

        /// <summary>Types into an InputField: the text (onValueChanged), then onEndEdit.</summary>
        void Type(string rest)
        {
            // Syntax: path, then the text; with no text the field is emptied.
            string[] p = rest.Split(new[] { ' ' }, 2);
            var field = Find(p[0]).GetComponent<InputField>();
            if (field == null) throw new ArgumentException("no InputField at " + p[0]);
            field.text = p.Length > 1 ? p[1] : "";
            field.onEndEdit.Invoke(field.text);
        }

        /// <summary>Begin drag on the object, drag over and drop on the target, end drag.</summary>
        void Drag(string rest)
        {
            // Splits on every space, so neither path may contain one.
            string[] p = rest.Split(' ');
            var go = Find(p[0]);
            var target = Find(p[1]);
            var data = Pointer(go);
            data.pointerDrag = go;
            data.position = RectTransformUtility.WorldToScreenPoint(null, go.transform.position);
            StandIn.SetMouse(data.position, true);   // the pointer is held on the object, then moves over the target
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.beginDragHandler);
            // A frame between begin drag and the move lets the handlers' changes take effect.
            StandIn.Frame();
            data.pointerEnter = target;
            Canvas.ForceUpdateCanvases();   // the layout without the dragged object, as the engine's canvas shows it by now
            Vector2 over = RectTransformUtility.WorldToScreenPoint(null, target.transform.position);
            // delta is the whole move from the object to the target, done in one step.
            data.delta = over - data.position;
            data.position = over;
            StandIn.SetMouse(over, true);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.dragHandler);
            StandIn.Frame();
            // The drop goes to the target; end drag and pointer up go back to the dragged object.
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.dropHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.endDragHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
            StandIn.SetMouse(over, false);
        }

        /// <summary>A long press: pointer down on the object, frames for the given seconds, pointer up.</summary>
        void Hold(string rest)
        {
            // The last space separates the path from the seconds, so the path may contain spaces:
            // "Canvas/Big Button 1.5" holds Big Button for 1.5 seconds.
            int space = rest.LastIndexOf(' ');
            var go = Find(rest.Substring(0, space));
            var data = Pointer(go);
            data.position = RectTransformUtility.WorldToScreenPoint(null, go.transform.position);
            StandIn.SetMouse(data.position, true);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            // Frames run for that time between pointer down and pointer up.
            StandIn.RunFor(float.Parse(rest.Substring(space + 1), CultureInfo.InvariantCulture));
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
            StandIn.SetMouse(data.position, false);
        }
    }
}
