using System;
using System.Collections.Generic;
using System.Linq;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using UnityEngine;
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
            { "Settings.inputFieldSetPrefab", () => Prefab("InputFieldSet", typeof(InputFieldSet)) },
            { "Settings.categoryPrefab", () => Prefab("CatPanel", typeof(CatPanel)) },
            { "Settings.categoryBtn", () => Prefab("CatBtn", typeof(CatBtn), typeof(Image)) },
            { "SpeakerController.adnroidButtonPrefab", () => Prefab("VoicesButton", typeof(Image), typeof(Button)) },
            { "ScheduleManager.dayPrefab", () => Prefab("DayController", typeof(DayController)) },
            { "DayController.prefab", () => Prefab("ScheduleTask", typeof(ScheduleTask)) },
            { "TasksManager.taskElement", () => Prefab("TaskElement", typeof(TaskElement)) },
            { "TemplatesManager.templateElement", () => Prefab("TemplateElement", typeof(TemplateElement)) },
            { "View_Entertaiment.levelButtonPrefab", () => Prefab("EntertaimentLvlBtn", typeof(EntertaimentLvlBtn)) },
            { "View_Entertaiment.rankingPositionPrefab", () => Prefab("EntertaimentPosition", typeof(EntertaimentPosition)) },
            { "Tutorial_PopUp.chapterPrefab", () => Prefab("TutorialChapter", typeof(TutorialChapter), typeof(Image)) },
            { "MailComposer.universalPrefab", () => Prefab("UniversalBreak", typeof(UniversalBreak), typeof(LayoutElement)) },
            { "MailComposer.resourcePrefab", () => Prefab("UniversalResource", typeof(UniversalResource), typeof(LayoutElement)) },
            { "Sub_Mailer.resPrefab", () => Prefab("MessangerClient_Prefab", typeof(MessangerClient_Prefab), typeof(Image), typeof(LayoutElement)) },
            { "ChatController.prefab", () => Prefab("ChatUnitExpendable", typeof(ChatUnitExpendable), typeof(VerticalLayoutGroup), typeof(LayoutElement)) },
            { "Resources_Mine.resPrefab", () => Prefab("UniversalResource", typeof(UniversalResource), typeof(LayoutElement)) },
            { "Resources_Mine.breakPrefab", () => Prefab("UniversalBreak", typeof(UniversalBreak), typeof(LayoutElement)) },
            { "Resources_Mine.contactPrefab", () => Prefab("ContactUnit", typeof(ContactUnit), typeof(Image)) },
            { "Resources_Global.categoryPrefab", () => Prefab("ResourcesCategory", typeof(ResourcesCategory)) },
            { "Resources_Global.elementPrefab", () => Prefab("ResourceUnit", typeof(ResourceUnit)) },
            { "ResourcesCategory.elementPrefab", () => Prefab("ResourceUnit", typeof(ResourceUnit)) },
            { "View_Backups.backupPrefab", () => Prefab("BackupElement", typeof(BackupElement)) },
            { "Keyboard.linePrefab", () => Prefab("KeyLine") },
            { "Keyboard.keyPrefab", () => Prefab("Key", typeof(Key), typeof(Image), typeof(Button)) },
            { "HierarchyContainer.rowPrefab", () => Prefab("HierarchyContainerRow", typeof(HierarchyContainerRow)) },
            { "HierarchyContainer.textpanelPrefab", () => Prefab("TextPanel", typeof(Text)) },
            { "TimePicker.unit", () => Prefab("TimePickerUnitPrefab", typeof(TimePickerUnitPrefab)) },
            { "Painter.pickerPrefab", () => Prefab("ColorPicker", typeof(ColorPicker)) },
            { "Painter.rendererPrefab", RenderPrefab }, { "FrameCtrl.rendererPrefab", RenderPrefab },
            { "PictogramComposer.rendererPrefab", RenderPrefab }, { "GridToPDF.rendererPrefab", RenderPrefab },
            { "GridToPDF.elementPrefab", () => Cell("ContainerElement", typeof(ContainerElement)) },
            { "GridContainer.elementPrefab", () => Cell("ContainerElement", typeof(ContainerElement)) },
            { "GridContainer.numberPrefab", () => Prefab("NumButton", typeof(Text), typeof(NumButton), typeof(Button)) },
            { "CandyGame.place", () => Prefab("CandyElement", typeof(CandyElement), typeof(Image), typeof(Button)) },
            { "PuzzleManager.puzzle", () => Prefab("PuzzlePiece", typeof(PuzzlePiece), typeof(Animator), typeof(Image)) },
            { "PuzzleManager.place", () => Prefab("PuzzlePlace", typeof(PuzzlePlace), typeof(Image)) },
            { "UniversalElements.list", () => Prefab("ListController", typeof(PELVIREX.UI.ListController)) },
            { "UniversalElements.listVerticalPrefab", () => ListVerticalPrefab },
            { "StaticElements.listVerticalPrefab", () => ListVerticalPrefab },
            { "View_EditElement.listVerticalPrefab", () => ListVerticalPrefab },
            { "PictogramTypes.listVerticalElement", () => ListVerticalPrefab },
            { "UniversalElements.listVerticalImage", () => Prefab("ListVerticalImage", typeof(ListVerticalImage)) },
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
            foreach (var (path, type) in LoadedPrefabs)
            {
                var prefab = type == typeof(HierarchyContainer) ? HierarchyPrefab()
                    : type == typeof(Cyrorix.KeyboardCyrorix) ? KeyboardPrefab() : Prefab(type.Name, type);
                StandIn.RegisterPrefab(path, prefab);
                Dialogs[path] = prefab;
            }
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

        /// <summary>A grid cell (GridElement): its root Button and Image (GridElement.Init hooks the Button).</summary>
        static GameObject Cell(string name, params Type[] components)
        {
            return Prefab(name, components.Concat(new[] { typeof(Image), typeof(Button) }).ToArray());
        }

        /// <summary>The list row shared by StaticElements, UniversalElements and View_EditElement.</summary>
        static GameObject ListVerticalPrefab { get { return Prefab("ListVerticalTextElement", typeof(ListVerticalTextElement), typeof(Image), typeof(LayoutElement)); } }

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
                return go;
            });
        }

        /// <summary>UniversalElements.popUpRecord: a PopUpMicrophone, the component disabled until used.</summary>
        static GameObject PopUpRecordPrefab()
        {
            return Prefab("PopUpMicrophone", () =>
            {
                var go = Node(null, "PopUpMicrophone", typeof(PopUpMicrophone));
                go.GetComponent<PopUpMicrophone>().enabled = false;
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
