using System;
using System.Collections.Generic;
using System.Linq;
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// "Main" as the engine would load it: the singletons and screens the code looks up, with the inspector wiring
    /// and prefab fields the code reads. The rest of the serialized references are filled by SceneWiring.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>Roots that wake before the CommonManager, which starts the app (OnAppStart) when it wakes.</summary>
        static readonly Type[] EarlyRoots = { typeof(PELVIREX.Settings), typeof(Lang), typeof(Data), typeof(Config_CYRORIX), typeof(Async) };

        /// <summary>Scene singletons without a screen of their own (roots, after the CommonManager).</summary>
        static readonly Type[] Managers =
        {
            typeof(UserConfig), typeof(AudioController), typeof(ColorsController), typeof(ImageUtility), typeof(FloodFill),
            typeof(ImageEditor), typeof(OneSignalManager), typeof(MessangerService), typeof(ServerStatistics),
            typeof(SkinController), typeof(SpeakerController), typeof(SuggestionsController), typeof(SynchLoaderCtrl),
            typeof(DemoLocalTimer), typeof(VersionNotification), typeof(UniversalElements),
            typeof(StaticElements), typeof(PictogramTypes), typeof(TimeButtonsSelector),
        };

        /// <summary>Scene singletons that wait inactive until their game or panel turns them on.</summary>
        static readonly Type[] InactiveManagers = { typeof(SwordPointer) };

        /// <summary>UI singletons under the canvas: (type, active at load).</summary>
        static readonly (Type type, bool active)[] Screens =
        {
            (typeof(View_Login), true), (typeof(View_LeftMenu), true), (typeof(View_LeftBar), false),
            (typeof(View_Menu), false), (typeof(View_Main), false), (typeof(View_Book), false),
            (typeof(View_Communicate), false), (typeof(View_EditElement), false), (typeof(View_NewPictogramType), false),
            (typeof(View_OneElement), false), (typeof(View_Passport), false), (typeof(View_PickElements), false),
            (typeof(View_PlacePicker), false), (typeof(View_Resources), false), (typeof(View_SendMessage), false),
            (typeof(View_Settings), false), (typeof(View_Statistics), false), (typeof(View_TaskManager), false),
            (typeof(View_Entertaiment), false), (typeof(View_Backups), false), (typeof(Tutorial), false),
            (typeof(Tutorial_PopUp), false), (typeof(CandyGame), false), (typeof(ColoringGame), false),
            (typeof(PuzzleGame), false), (typeof(RegisterSerial), false), (typeof(UserForm), false),
            (typeof(Painter), false), (typeof(PictogramComposer), false), (typeof(PictogramCrop), false),
            (typeof(GridToPDF), false), (typeof(GridContainerSettings), false), (typeof(GCScrollHelper), false),
            (typeof(VirtualMouse), true), (typeof(CyrorixDemo), true), (typeof(PercentageLoader), false),
            (typeof(DownloadUploadStatus), true), (typeof(ImportLAN), false), (typeof(ResourceDetail), false),
        };

        static void BuildMain()
        {
            foreach (var t in EarlyRoots) Node(null, t.Name, t);
            Node(null, "EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            Node(null, "Main Camera", typeof(Camera)).tag = "MainCamera";
            Node(null, "CommonManager", typeof(CommonManager));
            var canvas = NewCanvas().transform;
            foreach (var t in Managers) Node(null, t.Name, t);
            foreach (var t in InactiveManagers) Node(null, t.Name, t).SetActive(false);
            foreach (var (type, active) in Screens) Node(canvas, type.Name, type).SetActive(active);

            WireMain(canvas);

            var roots = StandIn.RootObjects();
            foreach (var root in roots) SceneWiring.Fill(root, roots);
            foreach (var root in roots) WireButtons(root);
            var painter = One<Painter>();   // the painter's sheet and tools belong to its editor (root), shown once open
            foreach (var child in Enumerable.Range(0, painter.transform.childCount).Select(painter.transform.GetChild).ToList())
                if (child != painter.root.transform)
                    child.SetParent(painter.root.transform, false);
            WireEvents();
        }

        static T One<T>() where T : Component
        {
            return StandIn.RootObjects().SelectMany(r => r.GetComponentsInChildren<T>(true)).First();
        }

        /// <summary>The fields the code reads that SceneWiring cannot guess: prefabs, values, events, sub-screens.</summary>
        static void WireMain(Transform canvas)
        {
            var settings = One<PELVIREX.Settings>();
            var view_Settings = One<View_Settings>();
            view_Settings.settings = settings;
            settings.settingsPanel = Node(view_Settings.transform, "settingsPanel");
            settings.categoriesParent = Node(settings.settingsPanel.transform, "categoriesParent").transform;
            settings.catBtnsParent = Node(settings.settingsPanel.transform, "catBtnsParent").transform;
            var imageUtility = One<ImageUtility>();
            imageUtility.imageSizesPaths = new[] { "50", "150", "400", "700", "1000" };   // ImageUtility.ImageSize, the folders of Images/

            var universal = One<UniversalElements>();
            universal.pcsPCinfo = Node(universal.transform, "pcsPCinfo");
            universal.modulesParent = Node(canvas, "modulesParent").transform;

            var statics = One<StaticElements>();
            statics.mainCanvas = canvas.GetComponent<Canvas>();
            statics.canvasContainer = canvas;
            statics.deleteCover = Inactive(canvas, "deleteCover");

            // the screens with a grid of elements (other GridContainers get ContainerElement cells)
            var main = One<View_Main>();
            main.container = Grid(main.transform, "container", Cell("View_MainElement", typeof(View_MainElement)));
            var help = Node(main.transform, "helpContainer", typeof(AdditionalContMW)).GetComponent<AdditionalContMW>();
            main.helpContainer = help;
            help.mainContainer = main.container.GetComponent<RectTransform>();
            help.additionalContainerParent = Inactive(main.transform, "additionalContainerParent");
            help.additionalContainer = Grid(help.additionalContainerParent.transform, "additionalContainer", null);
            One<View_Book>().container = Grid(One<View_Book>().transform, "container", Cell("BookElement", typeof(BookElement)));
            One<View_Communicate>().container = Grid(One<View_Communicate>().transform, "container",
                Cell("PCommand", typeof(PCommand), typeof(LayoutElement)));
            One<View_PickElements>().container = Grid(One<View_PickElements>().transform, "container", Cell("PickElement", typeof(PickElement)));

            // the resources screen: its sub-screens; the local and cloud lists scroll under an InstancesCtrl
            var resources = One<View_Resources>();
            resources.globalResources = Inactive(resources.transform, "globalResources", typeof(Resources_Global)).GetComponent<Resources_Global>();
            var mine = Inactive(resources.transform, "localResources", typeof(Resources_Mine)).GetComponent<Resources_Mine>();
            resources.localResources = mine;
            mine.localContainer = Instances(mine.transform, "local", typeof(GridLayoutGroup));
            mine.cloudContainer = Instances(mine.transform, "cloud", typeof(GridLayoutGroup));
            var mailer = Inactive(resources.transform, "mailer", typeof(Sub_Mailer)).GetComponent<Sub_Mailer>();
            resources.mailer = mailer;
            mailer.chat = Inactive(mailer.transform, "chat", typeof(ChatController)).GetComponent<ChatController>();
            mailer.chat.container = Instances(mailer.chat.transform, "messages", typeof(VerticalLayoutGroup));
            mailer.chat.sRect = mailer.chat.container.parent.GetComponent<ScrollRect>();

            // the editors: the picture (RawImage img on the sheet object) is fitted into the sheet's parent
            foreach (var editor in StandIn.RootObjects().SelectMany(r => r.GetComponentsInChildren<Sheet>(true)))
            {
                editor.sheet = Node(Node(editor.transform, "workspace").transform, "sheet", typeof(RawImage));
                editor.img = editor.sheet.GetComponent<RawImage>();
            }
            // the composer's templates (inactive, copied next to themselves): a layer on the sheet, a row of the layer list
            var composer = One<PictogramComposer>();
            composer.layerPrefab = Inactive(composer.sheet.transform, "layerPrefab", typeof(Image));
            Node(composer.layerPrefab.transform, "frame", typeof(Image));
            composer.layerListContent = Node(composer.transform, "layerListContent", typeof(VerticalLayoutGroup)).transform;
            composer.layerListElementPrefab = Inactive(composer.layerListContent, "layerListElementPrefab", typeof(ImageLayerListElement), typeof(Image));

            // the painter: its gesture control (PS, next to the sheet's parent, which it takes under itself while
            // pinching) starts disabled, the sheet turns it on when touched
            var painter = One<Painter>();
            painter.root = Inactive(painter.transform, "root");
            painter.ps = Child<PS>(painter.transform, "ps");
            painter.ps.enabled = false;
            painter.painterSheet = painter.sheet.AddComponent<PainterSheet>();
            painter.painterSheet.painter = painter;
            painter.painterSheet.ps = painter.ps;
            painter.btns = new Image[Enum.GetValues(typeof(Painter.Tool)).Length];   // the tool buttons -> SetTool(tool)
            for (int i = 0; i < painter.btns.Length; i++)
            {
                int tool = i;
                painter.btns[i] = Button(painter.root.transform, ((Painter.Tool)i).ToString(), () => painter.SetTool(tool)).image;
            }
            painter.choosenToolColor = new Color(1f, 0.8f, 0.3f);
            painter.layerAcceptBtn = Inactive(painter.root.transform, "layerAcceptBtn");
            painter.layerCancelBtn = Inactive(painter.root.transform, "layerCancelBtn");
            Node(painter.layerAcceptBtn.transform, "animation", typeof(Animation));
            Node(painter.layerCancelBtn.transform, "animation", typeof(Animation));

            foreach (var view in new View[] { One<View_Main>(), One<View_Book>(), One<View_Communicate>() }) view.editable = true;

            var editElement = One<View_EditElement>();
            editElement.editorGO = Inactive(editElement.transform, "editorGO");
            editElement.editor = Child<EditData>(editElement.editorGO.transform, "editor");

            var tasks = One<View_TaskManager>();
            tasks.categoriesButton = new Button[3];
            for (int i = 0; i < 3; i++)
            {
                int id = i;
                tasks.categoriesButton[i] = Button(tasks.transform, "category" + i, () => tasks.ChangeCategory(id));
            }

            var leftMenu = One<View_LeftMenu>();
            leftMenu.newVersionButton = Inactive(leftMenu.transform, "newVersionButton");
            leftMenu.wideMenu = Inactive(leftMenu.transform, "wideMenu");

            var speaker = One<SpeakerController>();
            speaker.speakerSettings = new SpeakerSettings { volumes = new[] { 0.3f, 0.6f, 1f }, tempos = new[] { 0.7f, 1f, 1.3f } };

            One<View_Communicate>().sampleMaterials = new List<SampleMaterialsPair>
            {
                new SampleMaterialsPair { name = "Polski", json = Resources.Load<TextAsset>("SampleCommunicationTables/Polish") },
            };

            var demo = One<CyrorixDemo>();   // the full version: no demo marks or lock overlays
            demo.demoIcon = Inactive(demo.transform, "demoIcon");
            demo.lockOverlay = Inactive(demo.transform, "lockOverlay");
            demo.conditionOverlay = Inactive(demo.transform, "conditionOverlay");

            // the games' entries on the entertainment screen (button -> OnClick opens the info with the levels)
            var games = One<View_Entertaiment>();
            games.infoPanel = Inactive(games.transform, "infoPanel");
            games.infoTitle = Child<Text>(games.infoPanel.transform, "infoTitle");
            games.infoDescription = Child<Text>(games.infoPanel.transform, "infoDescription");
            games.levelsParent = Node(games.infoPanel.transform, "levelsParent").transform;
            games.rankingParent = Node(games.infoPanel.transform, "rankingParent").transform;
            // the games draw their pictures from catalogues of the bundled pictograms (ids of AppStruct)
            var candy = One<CandyGame>();
            var board = Node(Node(candy.transform, "board").transform, "placeContainer", typeof(GridLayoutGroup));
            candy.placeContainer = board.transform;
            candy.group = board.GetComponent<GridLayoutGroup>();
            candy.categories = new[] { 3, 4, 6, 7 };
            candy.rightAmount = 3;
            candy.normalCross = Color.white;
            candy.cross3 = new Color(1f, 1f, 0f);
            candy.cross4 = new Color(1f, 0.5f, 0f);
            candy.cross5 = candy.cross6andmore = Color.red;
            One<ColoringGame>().categories = new List<int> { 3, 4, 5, 6, 7 };
            Game(games, "Candy", "Cukierki", candy, 5, 6, 7);
            Game(games, "Coloring", "Kolorowanie", One<ColoringGame>(), 1, 2, 3);
            Game(games, "Puzzle", "Puzzle", One<PuzzleGame>(), 2, 3, 4);
        }

        /// <summary>Inspector events between objects that SceneWiring made: notifications, the virtual mouse's bounds.</summary>
        static void WireEvents()
        {
            var push = One<OneSignalManager>();
            var chat = One<ChatController>();
            var mine = One<Resources_Mine>();
            Receiver(push, "Message", chat.NotificationReceived, chat.NotificationOpened);
            Receiver(push, "SharedResource", mine.NotificationReceivedSharedRes, mine.NotificationOpenedSharedRes);
            Receiver(push, "NewFriend", mine.NotificationReceivedNewFriend, mine.NotificationOpenedNewFriend);

            var main = One<View_Main>();   // the read buttons of the sentence bar
            OnClick(main.readBtnBig.gameObject, main.sentenceBar, "Read");
            OnClick(main.readBtnSmall.gameObject, main.sentenceBar, "Read");

            var mouse = One<VirtualMouse>();
            var scrolls = One<GCScrollHelper>();
            mouse.OnBoundUp.AddListener(scrolls.OnBoundUp);
            mouse.OnBoundDown.AddListener(scrolls.OnBoundDown);
            mouse.OnBoundLeft.AddListener(scrolls.OnBoundLeft);
            mouse.OnBoundRight.AddListener(scrolls.OnBoundRight);
        }

        static void Receiver(OneSignalManager push, string type, UnityEngine.Events.UnityAction<OSNotification> received,
            UnityEngine.Events.UnityAction<OSNotification> opened)
        {
            var receiver = new OneSignalManager.OSNType { type = type, OnReceived = new OneSignalManager.OSNUnityEvent(), OnOpened = new OneSignalManager.OSNUnityEvent() };
            receiver.OnReceived.AddListener(received);
            receiver.OnOpened.AddListener(opened);
            push.receivers.Add(receiver);
        }

        /// <summary>A GridContainer: content (GridLayoutGroup) inside a scroll view whose scroll feeds LazyLoadingCheck;
        /// elementPrefab null: the prefab field table's default.</summary>
        static GridContainer Grid(Transform parent, string name, GameObject elementPrefab)
        {
            var grid = Node(parent, name, typeof(GridContainer)).GetComponent<GridContainer>();
            var scroll = Node(grid.transform, "Scroll", typeof(ScrollRect), typeof(RectMask2D)).GetComponent<ScrollRect>();
            var content = Node(scroll.transform, "content", typeof(GridLayoutGroup));
            scroll.content = content.GetComponent<RectTransform>();
            OnScroll(scroll, grid, "LazyLoadingCheck");
            grid.content = content.transform;
            grid.elementPrefab = elementPrefab;
            return grid;
        }

        /// <summary>A list whose scroll view's parent carries an InstancesCtrl (content, CheckHeight); returns the content.</summary>
        static Transform Instances(Transform parent, string name, Type layout)
        {
            var ctrl = Node(parent, name, typeof(ScrollRect), typeof(RectMask2D), typeof(InstancesCtrl)).GetComponent<InstancesCtrl>();
            var scroll = ctrl.GetComponent<ScrollRect>();
            ctrl.content = Node(ctrl.transform, "content", layout).transform;
            scroll.content = ctrl.content.GetComponent<RectTransform>();
            OnScroll(scroll, ctrl, "CheckHeight");
            return ctrl.content;
        }

        /// <summary>The inspector wiring ScrollRect.onValueChanged -> target.method(Vector2).</summary>
        static void OnScroll(ScrollRect scroll, Component target, string method)
        {
            var call = scroll.gameObject.AddComponent<InspectorCall>();
            call.uiEvent = InspectorCall.UIEvent.Scroll;
            call.target = target;
            call.method = method;
        }

        /// <summary>A scroll view under parent: ScrollRect (onValueChanged -> target.method) with a content child; returns the content.</summary>
        static Transform ScrollView(Transform parent, string name, Component target, string method, params Type[] contentComponents)
        {
            var scroll = Node(parent, name, typeof(ScrollRect), typeof(RectMask2D)).GetComponent<ScrollRect>();
            var content = Node(scroll.transform, "content", contentComponents);
            scroll.content = content.GetComponent<RectTransform>();
            if (target != null) OnScroll(scroll, target, method);
            return content.transform;
        }

        static GameObject Inactive(Transform parent, string name, params Type[] components)
        {
            var go = Node(parent, name, components);
            go.SetActive(false);
            return go;
        }

        static readonly string[] LevelNames = { "Łatwy", "Średni", "Trudny" };

        /// <summary>A button of the entertainment screen for a game, with its levels (the values its StartGame takes).</summary>
        static void Game(View_Entertaiment screen, string name, string title, Component game, params int[] levels)
        {
            var element = Node(screen.transform, name, typeof(EntertaimentElement)).GetComponent<EntertaimentElement>();
            element.title = title;
            element.description = title;
            element.enterteimentObject = game.gameObject;
            for (int i = 0; i < levels.Length; i++)
                element.levels.Add(new EntertaimentLevel { description = LevelNames[i], value = levels[i] });
        }

        static Button Button(Transform parent, string name, UnityEngine.Events.UnityAction onClick)
        {
            var button = Node(parent, name, typeof(Image), typeof(Button)).GetComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }
    }
}
