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
            typeof(DemoLocalTimer), typeof(SerialDeadline), typeof(VersionNotification), typeof(UniversalElements),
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
            (typeof(PuzzleGame), false), (typeof(NinjaGame), false), (typeof(RegisterSerial), false), (typeof(UserForm), false),
            (typeof(Painter), false), (typeof(PictogramComposer), false), (typeof(PictogramCrop), false),
            (typeof(GridToPDF), false), (typeof(GridContainerSettings), false), (typeof(GCScrollHelper), false),
            (typeof(VirtualMouse), true), (typeof(CyrorixDemo), false), (typeof(PercentageLoader), false),
            (typeof(DownloadUploadStatus), false), (typeof(ImportLAN), false), (typeof(ResourceDetail), false),
            (typeof(View_Presentation), false), (typeof(P_MessageDisplay), false), (typeof(View_AACMAP), false),
        };

        /// <summary>The screens' titles as the inspector sets them.</summary>
        static readonly (Type type, string title)[] ViewTitles =
        {
            (typeof(View_Menu), "Menu"), (typeof(View_Main), "Układanie zdań"), (typeof(View_Book), "Książka symboli"),
            (typeof(View_Communicate), "Tablice komunikacyjne"), (typeof(View_TaskManager), "Plan dnia"),
            (typeof(View_Passport), "Paszport"), (typeof(View_Resources), "Zasoby"), (typeof(View_Entertaiment), "Rozrywka"),
            (typeof(View_Settings), "Ustawienia"), (typeof(Tutorial), "Pomoc"), (typeof(View_PickElements), "Wybór symboli"),
            (typeof(View_EditElement), "Edycja symbolu"), (typeof(View_Statistics), "Statystyki"),
            (typeof(View_SendMessage), "Wiadomość"), (typeof(View_PlacePicker), "Wybór miejsca"),
            (typeof(CandyGame), "Cukierki"), (typeof(PuzzleGame), "Puzzle"),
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
            foreach (var button in canvas.GetComponentsInChildren<View>(true).SelectMany(v => v.GetComponentsInChildren<Button>(true)))
                if (button.GetComponentInParent<GridContainer>(true) == null) button.tag = "selectableButton";   // the screens' own buttons, scanned in switch mode (grids add their cells)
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
            var data = One<Data>();
            data.serverURL = "http://" + data.wwwURL;   // the app's back end, as the inspector sets it
            var imageUtility = One<ImageUtility>();
            imageUtility.imageSizesPaths = new[] { "50", "150", "400", "700", "1000" };   // ImageUtility.ImageSize, the folders of Images/
            imageUtility.normal = new Material(Shader.Find("UI/Default"));   // the materials of the colour modes (picsColors)
            imageUtility.bnw = new Material(Shader.Find("UI/BlackAndWhite"));
            imageUtility.bnww = new Material(Shader.Find("UI/BlackAndWhiteOutline"));

            var universal = One<UniversalElements>();
            universal.pcsPCinfo = Node(universal.transform, "pcsPCinfo");
            universal.modulesParent = Node(canvas, "modulesParent").transform;

            var statics = One<StaticElements>();
            statics.mainCanvas = canvas.GetComponent<Canvas>();
            statics.canvasContainer = canvas;
            statics.deleteCover = Inactive(canvas, "deleteCover");
            statics.loader = Inactive(canvas, "loader");   // the "please wait" bar: the running text, the step under it
            Child<Text>(statics.loader.transform, "text");
            Child<Text>(statics.loader.transform, "operation");
            var mouse = One<VirtualMouse>();   // the pointer moves over the whole screen (no workspace); its pictures take no raycast
            mouse.canvas = statics.mainCanvas;
            SceneWiring.Unset.Add("VirtualMouse.workspace");
            mouse.fillImage0 = Child<Image>(mouse.transform, "fillImage0");
            mouse.fillImage1 = Child<Image>(mouse.transform, "fillImage1");
            mouse.fillImage0.raycastTarget = mouse.fillImage1.raycastTarget = false;

            // the screens with a grid of elements (other GridContainers get ContainerElement cells)
            var main = One<View_Main>();
            main.container = Grid(main.transform, "container", Cell("View_MainElement", typeof(View_MainElement)));
            var help = Node(main.transform, "helpContainer", typeof(AdditionalContMW)).GetComponent<AdditionalContMW>();
            main.helpContainer = help;
            help.mainContainer = main.container.GetComponent<RectTransform>();
            help.additionalContainerParent = Inactive(main.transform, "additionalContainerParent");
            help.additionalContainer = Grid(help.additionalContainerParent.transform, "additionalContainer", null);
            var cascade = Child<ContainerCascade>(main.transform, "cascadeContainers");   // copies its inactive templates
            main.cascadeContainers = cascade;
            cascade.prefabContainer = Grid(cascade.transform, "prefabContainer", null, typeof(ScrollRectNested)).gameObject;
            cascade.prefabContainer.SetActive(false);
            cascade.prefabButton = Inactive(cascade.transform, "prefabButton", typeof(Image), typeof(Button));
            Child<Text>(cascade.prefabButton.transform, "Text");
            One<View_Book>().container = Grid(One<View_Book>().transform, "container", Cell("BookElement", typeof(BookElement)));
            One<View_Book>().containerPlaceholder = Inactive(One<View_Book>().transform, "containerPlaceholder");   // the empty category's note
            One<View_Book>().placeholderText = Child<Text>(One<View_Book>().containerPlaceholder.transform, "placeholderText");
            One<View_Communicate>().container = Grid(One<View_Communicate>().transform, "container",
                Cell("PCommand", typeof(PCommand), typeof(LayoutElement)));
            One<View_PickElements>().container = Grid(One<View_PickElements>().transform, "container", Cell("PickElement", typeof(PickElement)));
            var picker = One<View_PickElements>();   // the category switch template: a button with its label as first child
            picker.switchButtonPrefab = Inactive(picker.transform, "switchButtonPrefab", typeof(Image), typeof(Button));
            Child<Text>(picker.switchButtonPrefab.transform, "Text");

            // the resources screen: its sub-screens; the local and cloud lists scroll under an InstancesCtrl
            var messanger = One<MessangerService>();   // its button shows only when a poll finds new messages
            messanger.newMessageButton = Inactive(messanger.transform, "newMessageButton", typeof(Image), typeof(Button));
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
            // the shape tools' previews on the sheet (a drawn shape is copied next to them until accepted), hidden until used
            Func<Transform, string, RectTransform> part = (parent, name) => Child<Image>(parent, name).rectTransform;
            painter.line = Child<PainterLine>(painter.sheet.transform, "line");
            painter.line.obj = Node(painter.line.transform, "obj").GetComponent<RectTransform>();
            painter.line.node1 = part(painter.line.obj, "node1");
            painter.line.node2 = part(painter.line.obj, "node2");
            painter.line.inter = part(painter.line.obj, "inter");
            painter.rect = Child<PainterRect>(painter.sheet.transform, "rect");
            painter.rect.rect = Node(painter.rect.transform, "rect").GetComponent<RectTransform>();
            foreach (var side in new[] { "lineR", "lineL", "lineU", "lineB", "lineRO", "lineLO" })
                typeof(PainterRect).GetField(side).SetValue(painter.rect, part(painter.rect.rect, side));
            painter.circle = Child<PainterCircle>(painter.sheet.transform, "circle");
            painter.circle.circle = part(painter.circle.transform, "circle");
            foreach (var shape in new PainterShape[] { painter.line, painter.rect, painter.circle })
            {
                shape.painter = painter;   // serialized, though hidden in the inspector
                shape.gameObject.SetActive(false);
            }
            // the sheet's EventTrigger: a touch starts the tool and paints, a drag paints on, the release ends the stroke
            painter.sheet.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            Trigger(painter.sheet, UnityEngine.EventSystems.EventTriggerType.PointerDown, () => { painter.painterSheet.EnableTools(); painter.painterSheet.OnMouseDown(); });
            Trigger(painter.sheet, UnityEngine.EventSystems.EventTriggerType.Drag, painter.painterSheet.OnMouseDrag);
            Trigger(painter.sheet, UnityEngine.EventSystems.EventTriggerType.PointerUp, painter.painterSheet.OnMouseUp);
            painter.btns = new Image[Enum.GetValues(typeof(Painter.Tool)).Length];   // the tool buttons -> SetTool(tool)
            for (int i = 0; i < painter.btns.Length; i++)
            {
                int tool = i;
                painter.btns[i] = Button(painter.root.transform, ((Painter.Tool)i).ToString(), () => painter.SetTool(tool)).image;
            }
            painter.choosenToolColor = new Color(1f, 0.8f, 0.3f);
            // the sheet's lower-left and upper-right corner marks (CalcCorners maps screen points to the picture by them)
            painter.ShLB = Node(painter.sheet.transform, "ShLB").GetComponent<RectTransform>();
            painter.ShRU = Node(painter.sheet.transform, "ShRU").GetComponent<RectTransform>();
            painter.ShLB.anchorMin = painter.ShLB.anchorMax = Vector2.zero;
            painter.ShRU.anchorMin = painter.ShRU.anchorMax = Vector2.one;
            painter.ShLB.anchoredPosition = painter.ShRU.anchoredPosition = Vector2.zero;
            Child<PainterToolSizeSlider>(painter.root.transform, "brushSize").painter = painter;   // the brush size list (a tap opens it)
            painter.colorButtonImg = Child<Image>(painter.transform, "colorButtonImg");   // shows the drawing colour, black at first
            painter.colorButtonImg.color = Color.black;
            painter.layerAcceptBtn = Inactive(painter.root.transform, "layerAcceptBtn");
            painter.layerCancelBtn = Inactive(painter.root.transform, "layerCancelBtn");
            Node(painter.layerAcceptBtn.transform, "animation", typeof(Animation));
            Node(painter.layerCancelBtn.transform, "animation", typeof(Animation));

            // the PDF export: a sample page of up to 10 rows (under a vertical layout) of 10 cells, its sliders
            var pdf = One<GridToPDF>();
            var pageArea = Node(pdf.transform, "pageArea").GetComponent<RectTransform>();
            pageArea.sizeDelta = new Vector2(800, 800);
            pdf.samplePage = Node(pageArea, "samplePage", typeof(AspectRatioFitter)).GetComponent<RectTransform>();
            pdf.aspect = pdf.samplePage.GetComponent<AspectRatioFitter>();
            pdf.aspect.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            var pdfRows = Node(pdf.samplePage, "rows", typeof(VerticalLayoutGroup)).transform;
            var pdfCells = new List<GameObject>();
            for (int r = 0; r < 10; r++)
            {
                pdf.rowsGo.Add(Node(pdfRows, "row" + r));
                for (int c = 0; c < 10; c++) pdfCells.Add(Node(pdf.rowsGo[r].transform, "cell" + c, typeof(Image)));
            }
            pdf.cells = pdfCells.ToArray();
            pdf.selected = new Color(1f, 0.8f, 0.3f);
            pdf.unselected = Color.white;
            pdf.colsSlider = Child<Slider>(pdf.transform, "colsSlider");
            pdf.rowsSlider = Child<Slider>(pdf.transform, "rowsSlider");
            foreach (var slider in new[] { pdf.colsSlider, pdf.rowsSlider }) { slider.minValue = 1; slider.maxValue = 10; slider.wholeNumbers = true; }
            pdf.colsSlider.value = pdf.cols;   // the panel's values
            pdf.rowsSlider.value = pdf.rows;
            pdf.colsSlider.onValueChanged.AddListener(v => pdf.SetColsFromSlider());
            pdf.rowsSlider.onValueChanged.AddListener(v => pdf.SetRowsFromSlider());

            foreach (var view in new View[] { One<View_Main>(), One<View_Book>(), One<View_Communicate>() }) view.editable = true;
            // each of these screens has its own edit bar (the selection count), shown in edit mode
            One<View_Main>().editMenu = EditMenu(One<View_Main>().transform);
            One<View_Book>().editMenu = EditMenu(One<View_Book>().transform);
            OnClick(Node(One<View_Book>().editMenu.transform, "AdditionalFunctionsForSelected"), One<View_Book>(), "AdditionalFunctionsForSelected");   // its quick tools: renaming the one selected
            var boards = One<View_Communicate>();
            boards.editMenu = EditMenu(boards.transform);
            OnClick(Node(boards.editMenu.transform, "SelectAll"), boards, "SelectAll");
            foreach (var rt in new[] { boards.transform, boards.container.transform, boards.container.content.parent })
                Stretch((RectTransform)rt);   // the board fills the screen, its grid the board: the cells get a size and place
            Button(boards.transform, "SwitchLeft", () => boards.SwitchView(false));   // the arrows beside the board's title
            Button(boards.transform, "SwitchRight", () => boards.SwitchView(true));

            // the grid settings dialog: its sliders (with handle and fill), style buttons, link, sorting and accept
            var gridSettings = One<GridContainerSettings>();
            gridSettings.colsSlider = Child<Slider>(gridSettings.transform, "colsSlider");
            gridSettings.rowsSlider = Child<Slider>(gridSettings.transform, "rowsSlider");
            gridSettings.scrollStyleImg = Child<Image>(gridSettings.transform, "scrollStyleImg");
            gridSettings.pagesStyleImg = Child<Image>(gridSettings.transform, "pagesStyleImg");
            gridSettings.scrollbarStyleImg = Child<Image>(gridSettings.transform, "scrollbarStyleImg");
            foreach (var slider in new[] { gridSettings.colsSlider, gridSettings.rowsSlider })
            {
                slider.handleRect = Node(slider.transform, "handle").GetComponent<RectTransform>();
                slider.fillRect = Node(slider.transform, "fill").GetComponent<RectTransform>();
                slider.minValue = 1; slider.maxValue = 12; slider.wholeNumbers = true;
            }
            gridSettings.colsSlider.onValueChanged.AddListener(v => gridSettings.OnColsChange());
            gridSettings.rowsSlider.onValueChanged.AddListener(v => gridSettings.OnRowsChange());
            gridSettings.selected = new Color(1f, 0.8f, 0.3f);
            gridSettings.unselected = Color.white;
            foreach (var (img, style) in new[] { (gridSettings.scrollStyleImg, 3), (gridSettings.pagesStyleImg, 4), (gridSettings.scrollbarStyleImg, 5) })
                img.gameObject.AddComponent<Button>().onClick.AddListener(() => gridSettings.ChooseStyle(style));

            var editElement = One<View_EditElement>();
            editElement.editorGO = Inactive(editElement.transform, "editorGO");
            editElement.editor = Child<EditData>(editElement.editorGO.transform, "editor");
            // its word panels: noun/person (a button per grammatical person 1..9), verb (a form per person), adjective
            // (3 forms), as SentenceController reads them
            var words = editElement.editor;
            words.typeText = Child<Text>(words.transform, "typeText");
            string[] wordPanels = { "nounPanel", "verbPanel", "adjectivePanel" };
            for (int i = 0; i < 3; i++) words.pictogramTypeViews[i] = Inactive(words.transform, wordPanels[i]);
            words.nouns = Enumerable.Range(1, 9).Select(n => Button(words.pictogramTypeViews[0].transform, "noun" + n, () => words.ChangeNoun(n))).ToArray();
            words.verbs = Enumerable.Range(1, 9).Select(n => Child<InputField>(words.pictogramTypeViews[1].transform, "verb" + n)).ToArray();
            words.adjectives = Enumerable.Range(1, 3).Select(n => Child<InputField>(words.pictogramTypeViews[2].transform, "adjective" + n)).ToArray();

            var tasks = One<View_TaskManager>();
            tasks.categoriesButton = new Button[3];
            for (int i = 0; i < 3; i++)
            {
                int id = i;
                tasks.categoriesButton[i] = Button(tasks.transform, "category" + i, () => tasks.ChangeCategory(id));
            }
            // the lists in scroll views; the editor (hidden until a template is edited) with its day buttons, Sunday first
            tasks.tasksManager = Child<TasksManager>(tasks.transform, "tasksManager");
            tasks.tasksManager.container = ScrollView(tasks.tasksManager.transform, "scroll", null, null, typeof(VerticalLayoutGroup));
            tasks.templatesManager = Child<TemplatesManager>(tasks.transform, "templatesManager");
            tasks.templatesManager.container = ScrollView(tasks.templatesManager.transform, "scroll", null, null, typeof(VerticalLayoutGroup));
            var taskEditor = Inactive(tasks.transform, "editor", typeof(TaskEditor)).GetComponent<TaskEditor>();
            tasks.editor = taskEditor;
            taskEditor.days = new Button[7];
            for (int i = 0; i < 7; i++)
            {
                int day = i;
                taskEditor.days[i] = Button(taskEditor.transform, "day" + i, () => taskEditor.SetDay(day));
            }

            var leftMenu = One<View_LeftMenu>();
            leftMenu.newVersionButton = Inactive(leftMenu.transform, "newVersionButton");
            leftMenu.wideMenu = Inactive(leftMenu.transform, "wideMenu");
            foreach (var (type, title) in ViewTitles)   // each screen's title, icon and help page (the side menu shows them)
            {
                var view = (View)StandIn.RootObjects().SelectMany(r => r.GetComponentsInChildren(type, true)).First();
                view.viewTitle = title;
                view.viewIcon = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
                view.tutorialLink = "https://www.help.example/" + type.Name.ToLowerInvariant();
            }
            var transfer = One<DownloadUploadStatus>();   // the transfer indicator's two pictures
            transfer.downloadSprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
            transfer.uploadSprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));

            // the word-type colours (Fitzgerald key) in the order of ColorsController's simpleNames/extendedNames
            var wordColors = One<ColorsController>();
            Color yellow = new Color(1f, 0.9f, 0.3f), green = new Color(0.5f, 0.85f, 0.4f), blue = new Color(0.45f, 0.7f, 1f),
                orange = new Color(1f, 0.65f, 0.3f), pink = new Color(1f, 0.6f, 0.8f), white = Color.white, grey = new Color(0.8f, 0.8f, 0.8f);
            wordColors.simpleColors = new[] { yellow, green, blue, orange, pink, white };
            wordColors.extendedColors = new[] { blue, green, yellow, orange, white, pink, new Color(0.7f, 0.5f, 0.9f), new Color(0.75f, 0.6f, 0.45f), grey, grey, white };
            wordColors.selectedButton = new Color(1f, 0.8f, 0.3f);   // the chosen button of a group (BtnsGroup), the others plain
            wordColors.unselectedButton = Color.white;

            var audio = One<AudioController>();   // the click sound (keys, dialogs' buttons) when the setting asks for it
            audio.click = Child<AudioSource>(audio.transform, "click");
            audio.click.clip = AudioClip.Create("click", 4410, 1, 44100, false);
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
            var coloring = One<ColoringGame>();
            coloring.categories = new List<int> { 3, 4, 5, 6, 7 };
            // the picture (its colour areas' masks are laid over it in its frame), and the palette: one group of
            // three buttons per level, SelectColor(i) numbered through the groups; the decoys offered beside them
            coloring.image = Child<Image>(Node(coloring.transform, "picture").transform, "image");
            coloring.image.rectTransform.anchorMin = Vector2.zero;
            coloring.image.rectTransform.anchorMax = Vector2.one;
            coloring.image.rectTransform.sizeDelta = Vector2.zero;
            coloring.image.preserveAspect = true;
            var colors = Node(coloring.transform, "palette").transform;
            for (int g = 0, i = 0; g < 3; g++)
            {
                var group = Node(colors, "colors" + g);
                var buttons = new ColoringGameImages();
                for (int b = 0; b < 3; b++, i++)
                {
                    var button = Node(group.transform, "color" + i, typeof(Image), typeof(Button));
                    int index = i;
                    button.GetComponent<Button>().onClick.AddListener(() => coloring.SelectColor(index));
                    buttons.images.Add(button.GetComponent<Image>());
                }
                coloring.colorsUsableParents.Add(group);
                coloring.colorsUsable.Add(buttons);
            }
            coloring.otherColors = new List<Color32> { new Color32(230, 30, 30, 255), new Color32(30, 160, 40, 255),
                new Color32(40, 70, 220, 255), new Color32(250, 220, 30, 255), new Color32(250, 140, 0, 255),
                new Color32(150, 60, 200, 255), new Color32(120, 70, 30, 255), new Color32(250, 120, 190, 255) };
            // the puzzle: the board (its Image shows the whole picture at the end) with the places' grid, the pieces'
            // table (dropping a piece there sends it back) and the plain background the picture is laid on
            var puzzleGame = One<PuzzleGame>();
            var puzzles = Child<PuzzleManager>(puzzleGame.transform, "puzzle");
            puzzles.enabled = false;   // its clock runs only while a game is on
            puzzleGame.puzzle = puzzles;
            var places = Node(Node(puzzles.transform, "board", typeof(Image)).transform, "placeContainer", typeof(GridLayoutGroup));
            puzzles.placeContainer = places.transform;
            puzzles.group = places.GetComponent<GridLayoutGroup>();
            var table = Node(puzzles.transform, "puzzlesContainer", typeof(Image), typeof(DropCollector), typeof(UnityEngine.EventSystems.EventTrigger));
            puzzles.puzzlesContainer = table.transform;
            Trigger(table, UnityEngine.EventSystems.EventTriggerType.Drop, table.GetComponent<DropCollector>().OnDrop);
            puzzleGame.background = new Texture2D(700, 700);
            puzzleGame.background.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 700 * 700).ToArray());
            puzzleGame.background.Apply();
            Game(games, "Candy", "Cukierki", candy, 5, 6, 7);
            Game(games, "Coloring", "Kolorowanie", coloring, 1, 2, 3);
            Game(games, "Puzzle", "Puzzle", One<PuzzleGame>(), 2, 3, 4);
            // the slashing game: its score and a slashable pictogram (a trigger circle; two halves whose bodies rest
            // until slashed); the sword pointer, a small trigger circle, follows the pointer. Nothing in the code turns
            // them on: the games screen's button does, as wired in the inspector, and the game's Back turns them off.
            var ninja = One<NinjaGame>();
            ninja.pointsText = Child<Text>(ninja.transform, "points");
            ninja.pointsText.text = "Wynik: 0";
            var drop = Node(ninja.transform, "drop", typeof(SlashableHalfs), typeof(CircleCollider2D));
            ((RectTransform)drop.transform).anchoredPosition = new Vector2(0f, 300f);
            drop.GetComponent<CircleCollider2D>().radius = 100f;
            drop.GetComponent<SlashableHalfs>().images = new[] { Child<Image>(drop.transform, "half0"), Child<Image>(drop.transform, "half1") };
            foreach (var half in drop.GetComponent<SlashableHalfs>().images) half.gameObject.AddComponent<Rigidbody2D>().simulated = false;
            var sword = One<SwordPointer>();
            sword.gameObject.AddComponent<CircleCollider2D>().radius = 10f;
            Button(games.transform, "Ninja", () => { ninja.gameObject.SetActive(true); sword.gameObject.SetActive(true); });
            Button(ninja.transform, "Back", () => { ninja.gameObject.SetActive(false); sword.gameObject.SetActive(false); });
            // the 2D scene's main camera: orthographic, one world unit per screen pixel, so the pointer's world point
            // (SwordPointer, DragHandler) is where the canvas draws
            var camera = StandIn.RootObjects().First(r => r.name == "Main Camera").GetComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = Screen.height / 2f;
            camera.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -10f);
        }

        /// <summary>Inspector events between objects that SceneWiring made: notifications, the virtual mouse's bounds.</summary>
        static void WireEvents()
        {
            var push = One<OneSignalManager>();
            var chat = One<ChatController>();
            var mine = One<Resources_Mine>();
            Receiver(push, "Message", chat.NotificationReceived, chat.NotificationOpened);
            chat.composer.sentenceImage.gameObject.AddComponent<AspectRatioFitter>();   // the composer sets the sentence picture's aspect ratio on it
            Receiver(push, "SharedResource", mine.NotificationReceivedSharedRes, mine.NotificationOpenedSharedRes);
            Receiver(push, "NewFriend", mine.NotificationReceivedNewFriend, mine.NotificationOpenedNewFriend);
            Listen(mine.searchIF.gameObject, mine, "OnSearchChange", InspectorCall.UIEvent.EndEdit);   // my resources' search field
            Button(mine.transform, "displayTypeButton", () => mine.ChangeDisplayType());   // its list/grid switch

            var main = One<View_Main>();   // the read buttons of the sentence bar
            OnClick(main.readBtnBig.gameObject, main.sentenceBar, "Read");
            OnClick(main.readBtnSmall.gameObject, main.sentenceBar, "Read");
            // the sentence panel's share area (a drop target for sentence cards; a tap shares the sentence as a picture)
            // and the buttons that save a picture of the sentence or of the board
            var share = Node(main.sentencePanel, "share", typeof(ShareSentence)).GetComponent<ShareSentence>();
            share.shiftID = 3;
            share.GetComponent<RectTransform>().anchoredPosition = new Vector2(600, 0);   // beside the sentence, off the cards
            share.content = main.sentenceBar.GetComponent<RectTransform>();
            OnClick(share.gameObject, share, "Share");
            Button(main.sentencePanel, "saveSentenceImage", () => main.TakeScreenshotSentence(main.sentenceBar.GetComponent<RectTransform>()));
            Button(main.transform, "saveBoardImage", () => main.TakseScreenshot(main.container.GetComponent<RectTransform>()));
            // the cards' row: the container is the object its grid layout lays out
            UnityEngine.Object.DestroyImmediate(main.sentenceBar.gLayoutGroup.gameObject);
            main.sentenceBar.gLayoutGroup = main.sentenceBar.container.gameObject.AddComponent<GridLayoutGroup>();
            // the suggestion strip sits in the sentence's row, after the last card
            main.sentenceBar.suggestionsContainer.transform.SetParent(main.sentenceBar.container, false);
            One<SuggestionsController>().container = main.sentenceBar.suggestionsContainer.transform;
            // the sentence's delete button (a tap removes the last card, holding it clears all) and its trash (a drop area)
            var delete = Node(main.sentencePanel, "deleteButton", typeof(Image), typeof(SentenceDeleteButton), typeof(UnityEngine.EventSystems.EventTrigger));
            var sentenceDelete = delete.GetComponent<SentenceDeleteButton>();
            Trigger(delete, UnityEngine.EventSystems.EventTriggerType.PointerDown, sentenceDelete.Down);
            Trigger(delete, UnityEngine.EventSystems.EventTriggerType.PointerUp, sentenceDelete.Up);
            Trigger(delete, UnityEngine.EventSystems.EventTriggerType.PointerClick, sentenceDelete.Click);
            var trash = Node(main.sentencePanel, "trash", typeof(Image), typeof(SentencePictogramDrop)).GetComponent<RectTransform>();
            trash.GetComponent<SentencePictogramDrop>().shiftID = 3;
            trash.anchoredPosition = new Vector2(-600, 0);   // beside the sentence, off the cards

            // the search fields: typing refreshes the grid (View_Book's list reads the text; the picker re-initializes)
            var book = One<View_Book>();
            book.searchInput.onValueChanged.AddListener(s => book.container.Refresh());
            var pick = One<View_PickElements>();
            pick.searchInput.onValueChanged.AddListener(s => pick.RefreshButton());

            One<Tutorial>().tutorials = new List<TutorialUnit> {   // the help clips (files in StreamingAssets)
                new TutorialUnit { name = "Układanie zdań", file = "Tutorials/sentences.mp4" },
                new TutorialUnit { name = "Książka symboli", file = "Tutorials/book.mp4" } };
            var help = One<Tutorial_PopUp>();   // the help pop-up's two layouts (centred and left picture)
            Func<string, LayoutSet> layout = n => { var top = Inactive(help.transform, n);
                return new LayoutSet { top = top, title = Child<Text>(top.transform, "title"), text = Child<Text>(top.transform, "text"), img = Child<Image>(top.transform, "img") }; };
            help.centerImage = layout("centerImage");
            help.leftImage = layout("leftImage");
            var battery = Node(One<View_LeftMenu>().transform, "Battery", typeof(BatteryManager)).GetComponent<BatteryManager>();   // level pictures, low to high
            battery.batteryImg = Child<Image>(battery.transform, "batteryImg");
            battery.text = Child<Text>(battery.transform, "text");
            battery.sprites = Enumerable.Range(0, 5).Select(i => Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f))).ToArray();
            var opener = Node(One<View_Settings>().transform, "AccessibilitySettings", typeof(Button), typeof(AndroidSettings));   // the voices' "more in Android settings" button
            opener.GetComponent<Button>().onClick.AddListener(opener.GetComponent<AndroidSettings>().OpenAccessibilitySettings);
            var presentation = One<View_Presentation>();   // the presentation's picture, fitted to the screen's width
            presentation.img.sprite = Sprite.Create(new Texture2D(400, 300), new Rect(0, 0, 400, 300), new Vector2(0.5f, 0.5f));
            presentation.number = 1;
            var display = One<P_MessageDisplay>();   // the sentence's cards, full screen in one row
            display.parentContainer.gameObject.AddComponent<GridLayoutGroup>();
            Stretch((RectTransform)display.transform);
            Stretch((RectTransform)display.parentContainer);

            var mouse = One<VirtualMouse>();
            var scrolls = One<GCScrollHelper>();
            mouse.OnBoundUp.AddListener(scrolls.OnBoundUp);
            mouse.OnBoundDown.AddListener(scrolls.OnBoundDown);
            mouse.OnBoundLeft.AddListener(scrolls.OnBoundLeft);
            mouse.OnBoundRight.AddListener(scrolls.OnBoundRight);
        }

        /// <summary>An EventTrigger entry wired in the inspector: the event calls action.</summary>
        static void Trigger(GameObject go, UnityEngine.EventSystems.EventTriggerType id, UnityEngine.Events.UnityAction action)
        {
            var entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = id };
            entry.callback.AddListener(e => action());
            go.GetComponent<UnityEngine.EventSystems.EventTrigger>().triggers.Add(entry);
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
        static GridContainer Grid(Transform parent, string name, GameObject elementPrefab, Type scrollType = null)
        {
            var grid = Node(parent, name, typeof(GridContainer)).GetComponent<GridContainer>();
            var scroll = (ScrollRect)Node(grid.transform, "Scroll", scrollType ?? typeof(ScrollRect), typeof(Image), typeof(RectMask2D))
                .GetComponent(scrollType ?? typeof(ScrollRect));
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

        static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
        }

        static PictogramEditMenu EditMenu(Transform view)
        {
            var bar = Inactive(view, "editMenu", typeof(PictogramEditMenu)).GetComponent<PictogramEditMenu>();
            bar.title = Child<Text>(bar.transform, "title");
            return bar;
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
