using System;
using System.Collections.Generic;
using System.Linq;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The prefabs the code loads (Resources.Load) or instantiates from inspector fields. They are built with
    /// Awake deferred and kept out of the scene (StandIn.BuildPrefab); their serialized references are filled by
    /// SceneWiring within the prefab.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>Resources paths of the loaded prefabs and their component.</summary>
        static readonly (string path, Type type)[] LoadedPrefabs =
        {
            ("Dialogs/Information", typeof(Information)), ("Dialogs/PopUpYesNo", typeof(PopUpYesNo)),
            ("Dialogs/TextPopUp", typeof(PopUpText)), ("Dialogs/Toast", typeof(Toast)),
            ("Dialogs/TimePicker", typeof(TimePicker)), ("KeyboardT", typeof(Cyrorix.KeyboardCyrorix)),
            ("Prefabs/HierarchyContainer", typeof(HierarchyContainer)),
        };

        /// <summary>Prefab fields ("DeclaringType.field") and the prefab they hold.</summary>
        static readonly Dictionary<string, Func<GameObject>> PrefabFields = new Dictionary<string, Func<GameObject>>
        {
            { "Settings.sliderSetPrefab", () => Prefab("SliderSet", typeof(SliderSet)) },
            { "Settings.dropdownSetPrefab", () => Prefab("DropdownSet", typeof(DropdownSet)) },
            { "Settings.switchSetPrefab", () => Prefab("SwitchSet", typeof(DropdownSet)) },
            { "Settings.inputFieldSetPrefab", InputFieldSetPrefab },
            { "Settings.categoryPrefab", () => Prefab("CatPanel", typeof(CatPanel)) },
            { "Settings.categoryBtn", () => Prefab("CatBtn", typeof(CatBtn), typeof(Image)) },
            { "SpeakerController.adnroidButtonPrefab", () => Prefab("VoicesButton", typeof(Image), typeof(Button)) },
            { "ScheduleManager.dayPrefab", () => Prefab("DayController", typeof(DayController)) },
            { "DayController.prefab", () => Prefab("ScheduleTask", typeof(ScheduleTask)) },
            { "TasksManager.taskElement", TaskElementPrefab },
            { "TemplatesManager.templateElement", TemplateElementPrefab },
            { "View_Entertaiment.levelButtonPrefab", () => Prefab("EntertaimentLvlBtn", typeof(EntertaimentLvlBtn)) },
            { "View_Entertaiment.rankingPositionPrefab", () => Prefab("EntertaimentPosition", typeof(EntertaimentPosition)) },
            { "Tutorial_PopUp.chapterPrefab", () => Prefab("TutorialChapter", typeof(TutorialChapter), typeof(Image)) },
            { "MailComposer.universalPrefab", () => Prefab("UniversalBreak", typeof(UniversalBreak), typeof(LayoutElement)) },
            { "MailComposer.resourcePrefab", UniversalResourcePrefab },
            { "Sub_Mailer.resPrefab", () => Prefab("MessangerClient_Prefab", typeof(MessangerClient_Prefab), typeof(Image), typeof(LayoutElement)) },
            { "ChatController.prefab", ChatUnitPrefab },
            { "Resources_Mine.resPrefab", UniversalResourcePrefab },
            { "Resources_Mine.resourceToShareAccept", () => UniversalResourcePrefab(typeof(UniversalYesNo)) },
            { "Resources_Mine.breakPrefab", () => Prefab("UniversalBreak", typeof(UniversalBreak), typeof(LayoutElement)) },
            { "Resources_Mine.contactPrefab", () => Prefab("ContactUnit", typeof(ContactUnit), typeof(Image)) },
            { "Resources_Global.categoryPrefab", ResourcesCategoryPrefab },
            { "Resources_Global.elementPrefab", () => Prefab("ResourceUnit", typeof(ResourceUnit)) },
            { "ResourcesCategory.elementPrefab", () => Prefab("ResourceUnit", typeof(ResourceUnit)) },
            { "View_Backups.backupPrefab", () => Prefab("BackupElement", typeof(BackupElement)) },
            { "Keyboard.linePrefab", () => Prefab("KeyLine") },
            { "HierarchyContainer.rowPrefab", () => Prefab("HierarchyContainerRow", typeof(HierarchyContainerRow)) },
            { "TimePicker.unit", TimePickerUnitPrefab },
            { "Painter.pickerPrefab", ColorPickerPrefab },
            { "Painter.rendererPrefab", RenderPrefab }, { "FrameCtrl.rendererPrefab", RenderPrefab },
            { "PictogramComposer.rendererPrefab", RenderPrefab }, { "GridToPDF.rendererPrefab", RenderPrefab },
            { "GridToPDF.elementPrefab", () => Cell("ContainerElement", typeof(ContainerElement)) },
            { "GridContainer.elementPrefab", () => Cell("ContainerElement", typeof(ContainerElement)) },
            { "GridContainer.numberPrefab", () => Prefab("NumButton", typeof(Text), typeof(NumButton), typeof(Button)) },
            { "CandyGame.place", () => Prefab("CandyElement", typeof(CandyElement), typeof(Image), typeof(Button)) },
            { "PuzzleManager.puzzle", () => Prefab("PuzzlePiece", () => Triggers(Node(null, "PuzzlePiece", typeof(PuzzlePiece), typeof(Animator), typeof(Image)),
                typeof(PuzzlePiece), (EventTriggerType.BeginDrag, "OnBeginDrag"), (EventTriggerType.Drag, "OnDrag"),
                (EventTriggerType.EndDrag, "EndDrag"), (EventTriggerType.PointerClick, "OnClick"))) },
            { "PuzzleManager.place", () => Prefab("PuzzlePlace", () => Triggers(Node(null, "PuzzlePlace", typeof(PuzzlePlace), typeof(Image)),
                typeof(PuzzlePlace), (EventTriggerType.Drop, "OnDrop"), (EventTriggerType.PointerEnter, "PointerEnter"),
                (EventTriggerType.PointerExit, "PointerExit"))) },
            { "UniversalElements.list", ListPrefab },
            { "UniversalElements.listVerticalPrefab", () => ListVerticalPrefab },
            { "StaticElements.listVerticalPrefab", () => ListVerticalPrefab },
            { "View_EditElement.listVerticalPrefab", () => ListVerticalPrefab },
            { "PictogramTypes.listVerticalElement", () => ListVerticalPrefab },
            { "UniversalElements.listVerticalImage", () => Prefab("ListVerticalImage", typeof(ListVerticalImage), typeof(LayoutElement)) },
            { "UniversalElements.rectRenderPrefab", RenderPrefab },
            { "UniversalElements.fastInfo", FastInfoPrefab },
            { "UniversalElements.yesNoImage", () => Prefab("YesNoImage", typeof(YesNoImage)) },
            { "UniversalElements.popUpRecord", PopUpRecordPrefab },
            { "UniversalElements.puYesNo", () => Dialogs["Dialogs/PopUpYesNo"] },
            { "UniversalElements.information", () => Dialogs["Dialogs/Information"] },
            { "UniversalElements.puText", () => Dialogs["Dialogs/TextPopUp"] },
            { "PictogramTypes.onlyImage", () => Cell("OnlyImage", typeof(ContainerElement)) },
            { "PictogramTypes.imageText", () => Cell("ImageText", typeof(ContainerElement)) },
            { "PictogramTypes.containerElement", () => Cell("ContainerElement", typeof(ContainerElement)) },
        };

        /// <summary>SceneWiring's look-up of PrefabFields.</summary>
        static GameObject PrefabFor(Component owner, System.Reflection.FieldInfo field)
        {
            Func<GameObject> build;
            return PrefabFields.TryGetValue(field.DeclaringType.Name + "." + field.Name, out build) ? build() : null;
        }

        static readonly Dictionary<string, GameObject> Dialogs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, GameObject> Built = new Dictionary<string, GameObject>();

        /// <summary>Registers the prefabs Resources.Load finds (called with the scenes).</summary>
        static void RegisterPrefabs()
        {
            Dialogs.Clear();
            Built.Clear();
            SceneWiring.PrefabFor = PrefabFor;
            SceneWiring.Makers[typeof(GridContainer)] = (parent, name) => Grid(parent, name, null);
            SceneWiring.Unset.UnionWith(new[] { "ListVerticalTextElement.listController", "ListVerticalImage.listController",   // SetList
                "ScrollRectNested.parentScrollRect", "ScrollRect.m_Viewport",   // SetNestedContainer; no viewport: the scroll view's own rect
                "PuzzlePiece.container", "PuzzlePiece.myPlace", "PuzzlePlace.myPiece",   // PuzzleManager.Generate, the drops
                "HierarchyContainerRow.panel", "HierarchyContainer.elementPrefab" });   // a row's text panel (with its click button), made by Init when there is no element prefab
            foreach (var (path, type) in LoadedPrefabs)
            {
                var prefab = type == typeof(HierarchyContainer) ? HierarchyPrefab()
                    : type == typeof(Cyrorix.KeyboardCyrorix) ? KeyboardPrefab() : Prefab(type.Name, type);
                StandIn.RegisterPrefab(path, prefab);
                Dialogs[path] = prefab;
            }
            // the colour bar of an information, by its InfoType (Info, Warning, Error)
            Dialogs["Dialogs/Information"].GetComponent<Information>().colorTypes =
                new[] { new Color(0.2f, 0.5f, 1f), new Color(1f, 0.7f, 0f), new Color(0.9f, 0.1f, 0.1f) };
            Dialogs["Dialogs/TextPopUp"].GetComponent<PopUpText>().iField.gameObject.AddComponent<Cyrorix.KeyboardField>();   // the text dialog's field: the on-screen keyboard when chosen
        }

        /// <summary>A prefab named name with the given components (one per name), its references filled within it.</summary>
        static GameObject Prefab(string name, params Type[] components)
        {
            return Prefab(name, () => Node(null, name, components));
        }

        static GameObject Prefab(string name, Func<GameObject> build)
        {
            GameObject prefab;
            if (!Built.TryGetValue(name, out prefab))
                Built[name] = prefab = StandIn.BuildPrefab(() =>
                {
                    var go = build();
                    SceneWiring.Fill(go);
                    WireButtons(go);
                    return go;
                });
            return prefab;
        }

        /// <summary>An EventTrigger on go whose events call the methods of its component of type target, wired in the inspector.</summary>
        static GameObject Triggers(GameObject go, Type target, params (EventTriggerType id, string method)[] calls)
        {
            go.AddComponent<EventTrigger>();
            foreach (var (id, method) in calls)
            {
                var call = go.AddComponent<InspectorCall>();
                call.target = go.GetComponent(target);
                call.method = method;
                call.uiEvent = InspectorCall.UIEvent.Trigger;
                call.trigger = id;
            }
            return go;
        }

        /// <summary>A grid cell (GridElement): its root Button and Image (GridElement.Init hooks the Button); the board's and
        /// ContainerElement's long press takes pointer down/up from its trigger (PressTrigger).</summary>
        static GameObject Cell(string name, params Type[] components)
        {
            var all = components.Concat(new[] { typeof(Image), typeof(Button) }).ToArray();
            var press = components.FirstOrDefault(t => t == typeof(View_MainElement) || t == typeof(ContainerElement));
            return press == null ? Prefab(name, all) : Prefab(name, () =>
            {
                var cell = Node(null, name, all);
                cell.AddComponent<PressTrigger>().target = cell.GetComponent(press);
                return cell;
            });
        }

        /// <summary>The list row shared by StaticElements, UniversalElements and View_EditElement; its move and edit
        /// buttons are hidden until Initialize is given their actions.</summary>
        static GameObject ListVerticalPrefab
        {
            get
            {
                return Prefab("ListVerticalTextElement", () =>
                {
                    var go = Node(null, "ListVerticalTextElement", typeof(ListVerticalTextElement), typeof(Image), typeof(LayoutElement));
                    var row = go.GetComponent<ListVerticalTextElement>();
                    row.moveUpButton = Inactive(go.transform, "moveUpButton");
                    row.moveDownButton = Inactive(go.transform, "moveDownButton");
                    row.editButton = Inactive(go.transform, "editButton");
                    return go;
                });
            }
        }

        /// <summary>UniversalElements.list: the rows' container in a scroll view; the add button (a row: LayoutElement) and
        /// the search field hidden until used.</summary>
        static GameObject ListPrefab()
        {
            return Prefab("ListController", () =>
            {
                var go = Node(null, "ListController", typeof(PELVIREX.UI.ListController));
                var list = go.GetComponent<PELVIREX.UI.ListController>();
                list.addButton = Inactive(go.transform, "addButton", typeof(Image), typeof(Button), typeof(LayoutElement));
                list.container = ScrollView(go.transform, "scroll", null, null, typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
                list.searchIF = Inactive(go.transform, "searchIF", typeof(InputField)).GetComponent<InputField>();
                return go;
            });
        }

        /// <summary>TasksManager.taskElement: the steps' row (nested scroll view) and the time bar, hidden until scheduled.</summary>
        static GameObject TaskElementPrefab()
        {
            return Prefab("TaskElement", () =>
            {
                var go = Node(null, "TaskElement", typeof(TaskElement));
                var row = go.GetComponent<TaskElement>();
                row.container = PictogramsRow(go.transform);
                row.timeObject = Inactive(go.transform, "timeObject");
                row.timeCircle = Child<Image>(row.timeObject.transform, "timeCircle");
                row.timeText = Child<Text>(row.timeObject.transform, "timeText");
                return go;
            });
        }

        /// <summary>TemplatesManager.templateElement: title, description and the pictograms' row (nested scroll view).</summary>
        static GameObject TemplateElementPrefab()
        {
            return Prefab("TemplateElement", () =>
            {
                var go = Node(null, "TemplateElement", typeof(TemplateElement));
                go.GetComponent<TemplateElement>().container = PictogramsRow(go.transform);
                return go;
            });
        }

        /// <summary>The content of a horizontal scroll view inside a list (its ScrollRectNested hands cross drags to the list).</summary>
        static Transform PictogramsRow(Transform parent)
        {
            var scroll = Node(parent, "scroll", typeof(ScrollRectNested), typeof(RectMask2D)).GetComponent<ScrollRectNested>();
            var content = Node(scroll.transform, "container");
            scroll.content = content.GetComponent<RectTransform>();
            return content.transform;
        }

        /// <summary>TimePicker.unit: the number field (onEndEdit -> OnEndEdit) and its slider (onValueChanged ->
        /// OnSliderValueChanged); Up and Down are inspector buttons.</summary>
        static GameObject TimePickerUnitPrefab()
        {
            return Prefab("TimePickerUnitPrefab", () =>
            {
                var go = Node(null, "TimePickerUnitPrefab", typeof(TimePickerUnitPrefab));
                var unit = go.GetComponent<TimePickerUnitPrefab>();
                unit.digit = Child<InputField>(go.transform, "digit");
                unit.slider = Child<Slider>(go.transform, "slider");
                Listen(unit.digit.gameObject, unit, "OnEndEdit", InspectorCall.UIEvent.EndEdit);
                Listen(unit.slider.gameObject, unit, "OnSliderValueChanged", InspectorCall.UIEvent.SliderChanged);
                return go;
            });
        }

        /// <summary>Settings.inputFieldSetPrefab: the text field's onEndEdit -> OnValueChange(text).</summary>
        static GameObject InputFieldSetPrefab()
        {
            return Prefab("InputFieldSet", () =>
            {
                var go = Node(null, "InputFieldSet", typeof(InputFieldSet));
                var set = go.GetComponent<InputFieldSet>();
                set.inputField = Child<InputField>(go.transform, "inputField");
                Listen(set.inputField.gameObject, set, "OnValueChange", InspectorCall.UIEvent.EndEdit);
                return go;
            });
        }

        /// <summary>Painter.pickerPrefab: the colour picker, its R/G/B/brightness sliders and R/G/B fields wired to its handlers.</summary>
        static GameObject ColorPickerPrefab()
        {
            return Prefab("ColorPicker", () =>
            {
                var go = Node(null, "ColorPicker", typeof(ColorPicker));
                var picker = go.GetComponent<ColorPicker>();
                foreach (var (name, slider, field) in new[] { ("Red", "rSlider", "rField"), ("Green", "gSlider", "gField"), ("Blue", "bSlider", "bField") })
                {
                    var s = Child<Slider>(go.transform, slider);
                    var f = Child<InputField>(go.transform, field);
                    typeof(ColorPicker).GetField(slider).SetValue(picker, s);
                    typeof(ColorPicker).GetField(field).SetValue(picker, f);
                    Listen(s.gameObject, picker, "ColorSliderChanged" + name, InspectorCall.UIEvent.SliderChanged);
                    Listen(f.gameObject, picker, "ColorFieldValueChanged" + name, InspectorCall.UIEvent.EndEdit);
                }
                picker.graySlider = Child<Slider>(go.transform, "graySlider");
                Listen(picker.graySlider.gameObject, picker, "GrayscaleSliderChanged", InspectorCall.UIEvent.SliderChanged);
                return go;
            });
        }

        static InspectorCall Listen(GameObject holder, Component target, string method, InspectorCall.UIEvent uiEvent)
        {
            var call = holder.AddComponent<InspectorCall>();
            call.target = target;
            call.method = method;
            call.uiEvent = uiEvent;
            return call;
        }

        /// <summary>UniversalElements.fastInfo: a RectTransform with a Text child.</summary>
        static GameObject FastInfoPrefab()
        {
            return Prefab("FastInfo", () =>
            {
                var go = Node(null, "FastInfo", typeof(FastInfo));
                Node(go.transform, "Text", typeof(Text));
                return go;
            });
        }

        /// <summary>"Prefabs/HierarchyContainer": its rows' content (a VerticalLayoutGroup) in a scroll view wired to CheckHeight.</summary>
        static GameObject HierarchyPrefab()
        {
            return Prefab("HierarchyContainer", () =>
            {
                var go = Node(null, "HierarchyContainer", typeof(HierarchyContainer));
                var hierarchy = go.GetComponent<HierarchyContainer>();
                hierarchy.content = ScrollView(go.transform, "Scroll", hierarchy, "CheckHeight", typeof(VerticalLayoutGroup));
                hierarchy.layout = hierarchy.content.GetComponent<VerticalLayoutGroup>();
                hierarchy.scrollbarVertical = Node(go.transform, "scrollbarVertical", typeof(Image), typeof(Scrollbar));   // its size shows the visible part
                hierarchy.textpanelPrefab = Prefab("TextPanel", () => { var panel = Node(null, "TextPanel"); Child<Text>(panel.transform, "text"); return panel; });   // a row's name when no prefab of its own ([HideInInspector]: set here)
                return go;
            });
        }

        /// <summary>A chat message (ChatUnitExpendable): its sentence picture sits in a nested scroll view inside the message panel.</summary>
        static GameObject ChatUnitPrefab()
        {
            return Prefab("ChatUnitExpendable", () =>
            {
                var go = Node(null, "ChatUnitExpendable", typeof(ChatUnitExpendable), typeof(VerticalLayoutGroup), typeof(LayoutElement));
                var unit = go.GetComponent<ChatUnitExpendable>();
                unit.mainPanel = Node(go.transform, "mainPanel", typeof(Image), typeof(LayoutElement)).transform;
                var scroll = Node(unit.mainPanel, "sentence", typeof(ScrollRectNested), typeof(Image), typeof(RectMask2D)).GetComponent<ScrollRectNested>();
                unit.sentenceImage = Node(scroll.transform, "sentenceImage", typeof(Image)).GetComponent<Image>();
                scroll.content = unit.sentenceImage.rectTransform;
                return go;
            });
        }

        /// <summary>A catalogue category (ResourcesCategory): its tiles' container sits in a nested scroll view (Resources_Global sets its parent scroll).</summary>
        static GameObject ResourcesCategoryPrefab()
        {
            return Prefab("ResourcesCategory", () =>
            {
                var go = Node(null, "ResourcesCategory", typeof(ResourcesCategory));
                var scroll = Node(go.transform, "Scroll", typeof(ScrollRectNested), typeof(Image), typeof(RectMask2D)).GetComponent<ScrollRectNested>();
                go.GetComponent<ResourcesCategory>().container = scroll.content = Node(scroll.transform, "container", typeof(GridLayoutGroup)).GetComponent<RectTransform>();
                return go;
            });
        }

        /// <summary>A resource row (UniversalResource): DisplayAsList/AsGrid move its image and texts into the row's layout parents.</summary>
        static GameObject UniversalResourcePrefab() { return UniversalResourcePrefab(typeof(UniversalResource)); }

        static GameObject UniversalResourcePrefab(Type type)
        {
            return Prefab(type.Name, () =>
            {
                var go = Node(null, type.Name, type, typeof(LayoutElement));
                var row = go.GetComponent<UniversalResource>();
                row.listLayout = new UniversalResourceLayoutSet { imgParent = go.transform, txtParent = go.transform, txtSizeParent = go.transform };
                row.gridLayout = new UniversalResourceLayoutSet { imgParent = go.transform, txtParent = go.transform, txtSizeParent = go.transform };
                return go;
            });
        }

        /// <summary>"KeyboardT": the keyboard (Keyboard with its keys area and the Image-carrying area that sizes it).</summary>
        static GameObject KeyboardPrefab()
        {
            return Prefab("KeyboardT", () =>
            {
                var go = Node(null, "KeyboardT", typeof(Cyrorix.KeyboardCyrorix));
                var keyboard = Child<Keyboard>(go.transform, "keyboard");
                go.GetComponent<Cyrorix.KeyboardCyrorix>().keyboard = keyboard;
                keyboard.size = Node(keyboard.transform, "size", typeof(Image)).GetComponent<RectTransform>();
                keyboard.keysrt = Node(keyboard.size, "keys").GetComponent<RectTransform>();
                var kt = go.GetComponent<Cyrorix.KeyboardCyrorix>();   // the learned-word suggestions: buttons calling SetWord(i)
                kt.bt = Enumerable.Range(0, 3).Select(i => Node(go.transform, "suggestion" + i, typeof(Button)).GetComponent<Button>()).ToArray();
                kt.su = kt.bt.Select(b => Child<Text>(b.transform, "text")).ToArray();
                for (int i = 0; i < kt.bt.Length; i++)
                {
                    var call = kt.bt[i].gameObject.AddComponent<InspectorCall>();
                    call.target = kt;
                    call.method = "SetWord";
                    call.argument = i;
                }
                // its field: a tap reads the caret from it (ClickField), the release keeps it (SaveCaretPosition); the keys
                // (a template NewKey copies) also play the click sound (ClickAny)
                kt.input = Child<InputField>(go.transform, "input");
                kt.input.gameObject.AddComponent<EventTrigger>();
                Listen(kt.input.gameObject, kt, "ClickField", InspectorCall.UIEvent.Trigger).trigger = EventTriggerType.PointerClick;
                Listen(kt.input.gameObject, kt, "SaveCaretPosition", InspectorCall.UIEvent.Trigger).trigger = EventTriggerType.PointerUp;
                keyboard.keyPrefab = Inactive(keyboard.transform, "Key", typeof(Key), typeof(Image), typeof(Button));
                OnClick(keyboard.keyPrefab, kt, "ClickAny");
                return go;
            });
        }

        /// <summary>UniversalElements.popUpRecord: a PopUpMicrophone, the component disabled until used; its record, stop
        /// and play buttons.</summary>
        static GameObject PopUpRecordPrefab()
        {
            return Prefab("PopUpMicrophone", () =>
            {
                var go = Node(null, "PopUpMicrophone", typeof(PopUpMicrophone));
                var mic = go.GetComponent<PopUpMicrophone>();
                mic.enabled = false;
                mic.stopGO = Inactive(go.transform, "stopGO");   // shown while recording
                mic.playGO = Inactive(go.transform, "playGO");
                return go;
            });
        }

        /// <summary>A render prefab: a Camera and a RenderCanvas whose canvasTransform is a child canvas.</summary>
        static GameObject RenderPrefab()
        {
            return Prefab("RenderCanvas", () =>
            {
                var go = Node(null, "RenderCanvas", typeof(Camera), typeof(RenderCanvas));
                var render = go.GetComponent<RenderCanvas>();
                render.cam = go.GetComponent<Camera>();
                render.canvasTransform = Node(go.transform, "Canvas", typeof(Canvas)).transform;
                return go;
            });
        }
    }
}
