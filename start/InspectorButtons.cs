/*
 * Attaches click handlers to the app's components using a fixed table of (component type, place,
 * method name) rows. WireButtons walks every MonoBehaviour under a root and tests it against every
 * row. For each match, Holder turns the row's place into the GameObject that should carry the
 * button, and OnClick gives that object a Button and an Image, passes it to SceneWiring.Graphic
 * and adds an InspectorCall that records the matched component and the method name. Holder reads
 * the component's public fields, so those fields must already be filled when WireButtons runs; an
 * empty field makes a row fall through to a child lookup or a new node. Because rows are matched
 * with IsInstanceOfType, a subclass of a listed type also gets that type's rows. A type listed
 * several times gets one InspectorCall per row.
 */
using System;
using System.Linq;
using PELVIREX;
using PELVIREX.UI;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>The buttons wired in the inspector to a component's public method, in the scene and in prefabs.</summary>
    public static partial class Scenes
    {
        /// <summary>
        /// (component type, where the Button is, method): where = "" for the component's own object, the name of a
        /// field of the component for the object it references, otherwise the name of a new child.
        /// </summary>
        static readonly (Type type, string at, string method)[] InspectorButtons =
        {
            (typeof(Information), "Accept", "AcceptAction"), (typeof(Information), "Read", "ReadMessage"),
            (typeof(PopUpYesNo), "Yes", "AcceptAction"), (typeof(PopUpYesNo), "No", "BackAction"), (typeof(PopUpYesNo), "Read", "ReadMessage"),
            (typeof(PopUpText), "Accept", "AcceptAction"), (typeof(PopUpText), "Back", "BackAction"),
            (typeof(YesNoImage), "Yes", "AcceptAction"), (typeof(YesNoImage), "No", "BackAction"), (typeof(YesNoImage), "Read", "ReadMessage"),
            (typeof(ListController), "addButton", "AddButton"), (typeof(ListController), "searchButton", "SearchButton"),
            (typeof(ListController), "Close", "Disable"),
            (typeof(TimePicker), "Accept", "Disable"),
            (typeof(PopUpMicrophone), "recordGO", "Record"), (typeof(PopUpMicrophone), "stopGO", "Stop"), (typeof(PopUpMicrophone), "playGO", "Play"),
            (typeof(TimePickerUnitPrefab), "Up", "Up"), (typeof(TimePickerUnitPrefab), "Down", "Down"),
            (typeof(TemplatesManager), "addTaskElement", "AddTask"), (typeof(TemplateElement), "Delete", "DeleteElement"),
            (typeof(TemplateElement), "Accept", "AcceptElement"), (typeof(TemplateElement), "AddPictograms", "AddElement"),
            (typeof(TemplateElement), "Edit", "Edit"), (typeof(TaskEditor), "EditStartDate", "EditStartDate"),
            (typeof(TaskEditor), "EditEndDate", "EditEndDate"), (typeof(TaskEditor), "Save", "Save"),
            (typeof(Cyrorix.KeyboardCyrorix), "Apply", "Apply"), (typeof(Cyrorix.KeyboardCyrorix), "Cancel", "Cancel"),
            (typeof(Cyrorix.KeyboardCyrorix), "Read", "Read"),
            (typeof(EntertaimentLvlBtn), "btn", "OnClick"), (typeof(EntertaimentElement), "", "OnClick"),
            (typeof(NumButton), "", "Click"), (typeof(Key), "", "Click"), (typeof(HierarchyContainerRow), "button", "Action"),
            (typeof(CandyElement), "", "OnClick"), (typeof(ListVerticalTextElement), "", "OnClick"),
            (typeof(ListVerticalTextElement), "deleteButton", "Delete"), (typeof(ListVerticalTextElement), "moveUpButton", "Up"),
            (typeof(ListVerticalTextElement), "moveDownButton", "Down"), (typeof(ListVerticalTextElement), "editButton", "Edit"),
            (typeof(ListVerticalImage), "", "OnClick"), (typeof(ListVerticalImage), "deleteButton", "Delete"),
            (typeof(RegisterSerial), "Accept", "Accept"), (typeof(UserForm), "Accept", "Accept"), (typeof(UserForm), "closeButton", "Close"),
            (typeof(View_Login), "loginBtn", "LoginButton"), (typeof(MessangerService), "newMessageButton", "NewMessageAction"),
            (typeof(View_LeftMenu), "editIcon", "EditButton"), (typeof(View_LeftMenu), "menuIcon", "EnableWideMenu"),
            (typeof(View_LeftMenu), "changeViewBtn", "ChangeViewLayoyut"), (typeof(View_LeftMenu), "infoIcon", "InfoButton"),
            (typeof(View_LeftMenu), "newVersionButton", "NewVersionButton"), (typeof(View_LeftMenu), "GoHome", "GoHome"),
            (typeof(View_Menu), "SentenceMaker", "SentenceMaker"), (typeof(View_Menu), "ShowBook", "ShowBook"),
            (typeof(View_Menu), "Communicator", "Communicator"), (typeof(View_Menu), "ShowTasks", "ShowTasks"),
            (typeof(View_Menu), "GoToPassport", "GoToPassport"), (typeof(View_Menu), "GoToResources", "GoToResources"),
            (typeof(View_Menu), "GoToEnterteinment", "GoToEnterteinment"), (typeof(View_Menu), "GoToSettings", "GoToSettings"),
            (typeof(View_Menu), "keyboardButton", "ShowKeyboard"), (typeof(View_Menu), "Help", "Help"), (typeof(View_Menu), "Exit", "Exit"),
            (typeof(View_Entertaiment), "CloseInfo", "CloseInfo"), (typeof(View_Settings), "Accept", "Accept"), (typeof(View_Settings), "Decline", "Decline"),
            (typeof(ColoringGame), "image", "Click"), (typeof(ColoringGame), "NextLevel", "NextLevel"),
            (typeof(ColoringGame), "CloseQuestion", "CloseQuestion"), (typeof(CandyGame), "Back", "ConfirmBack"),
            (typeof(View_Book), "addNew", "GoToNewPictogram"), (typeof(View_Book), "editButton", "EditSelected"),
            (typeof(View_Book), "deleteButton", "DeleteSelected"), (typeof(View_Book), "moveButton", "MoveSelected"),
            (typeof(View_Book), "categoryButton", "ShowCategories"), (typeof(View_Book), "allButton", "ShowAll"),
            (typeof(View_Book), "SelectAll", "SelectAll"), (typeof(View_Book), "Back", "Back"),
            (typeof(View_Communicate), "addNewSentenceButton", "AddNew"), (typeof(View_Communicate), "editButton", "EditSelected"),
            (typeof(View_Communicate), "deleteButton", "DeleteSelected"), (typeof(View_Communicate), "moveButton", "ReplaceSelected"),
            (typeof(View_Communicate), "SwitchView", "SwitchView"), (typeof(View_Communicate), "AddNewTable", "AddNewTable"),
            (typeof(View_Communicate), "ReadStory", "ReadStory"), (typeof(View_Communicate), "Back", "Back"),
            (typeof(View_Communicate), "AddLanguageSamples", "AddLanguageSamples"),
            (typeof(View_Main), "addButton", "AddNewReference"), (typeof(View_Main), "referenceOrderButton", "ReferencesReplace"),
            (typeof(View_Main), "referenceMoveButton", "ReferencesMove"), (typeof(View_Main), "referenceDeleteButton", "ReferencesDelete"),
            (typeof(View_Main), "ChooseViewCategory", "ChooseViewCategory"), (typeof(View_Main), "Back", "Back"),
            (typeof(View_PickElements), "fromGalleryButton", "AddFromGallery"), (typeof(View_PickElements), "fromCameraButton", "AddFromCamera"),
            (typeof(View_PickElements), "editButton", "Edit"), (typeof(View_PickElements), "deleteButton", "Delete"),
            (typeof(View_PickElements), "showSelectedBtton", "ShowSelected"), (typeof(View_PickElements), "Complete", "Complete"),
            (typeof(View_PickElements), "Decline", "Decline"),
            (typeof(View_NewPictogramType), "AddMyPictogram", "AddMyPictogram"), (typeof(View_NewPictogramType), "AddFromGallery", "AddFromGallery"),
            (typeof(View_NewPictogramType), "AddFromCamera", "AddFromCamera"), (typeof(View_NewPictogramType), "AddFromPC", "AddFromPC"),
            (typeof(View_NewPictogramType), "Duplicate", "Duplicate"), (typeof(View_NewPictogramType), "Close", "InvokeAndDisable"),
            (typeof(View_EditElement), "GetFromGallery", "GetFromGallery"), (typeof(View_EditElement), "GetFromCamera", "GetFromCamera"),
            (typeof(View_EditElement), "EnableEditor", "EnableEditor"), (typeof(View_EditElement), "EditDuplicate", "EditDuplicate"),
            (typeof(View_EditElement), "ShowParents", "ShowParents"), (typeof(View_EditElement), "ShowChildrens", "ShowChildrens"),
            (typeof(View_EditElement), "AddSynonym", "AddSynonym"), (typeof(View_EditElement), "AddConjugation", "AddConjugation"),
            (typeof(View_EditElement), "AddSugestions", "AddSugestions"), (typeof(View_EditElement), "Close", "Disable"),
            (typeof(View_EditElement), "Close", "EnableDisableCallback"),
            (typeof(EditData), "ChangePictogramType", "ChangePictogramType"), (typeof(EditData), "SaveVerbs", "SaveVerbs"),
            (typeof(EditData), "SaveAdjectives", "SaveAdjectives"),
            (typeof(PictogramComposer), "Accept", "Accept"), (typeof(PictogramComposer), "Cancel", "Cancel"),
            (typeof(PictogramComposer), "RenderCurrent", "RenderCurrent"), (typeof(PictogramComposer), "PainterEditorBtn", "EditImageInPainter"),
            (typeof(PictogramComposer), "GetImageFromCamera", "GetImageFromCamera"), (typeof(PictogramComposer), "GetImageFromGallery", "GetImageFromGallery"),
            (typeof(PictogramComposer), "GetImageFromPictograms", "GetImageFromPictograms"), (typeof(PictogramComposer), "GetImageFromPainter", "GetImageFromPainter"),
            (typeof(ImageLayerListElement), "upBtn", "UpAction"), (typeof(ImageLayerListElement), "downBtn", "DownAction"),
            (typeof(ImageLayerListElement), "Delete", "Delete"),
            (typeof(Painter), "Accept", "Accept"), (typeof(Painter), "Cancel", "Cancel"), (typeof(Painter), "Undo", "Undo"),
            (typeof(Painter), "Redo", "Redo"), (typeof(Painter), "ColorChange", "ColorChange"), (typeof(Painter), "ClearWorkspace", "ClearWorkspace"),
            (typeof(Painter), "layerAcceptBtn", "LayerAccept"), (typeof(Painter), "layerCancelBtn", "LayerCancel"),
            (typeof(Painter), "GetImageFromCamera", "GetImageFromCamera"), (typeof(Painter), "GetImageFromGallery", "GetImageFromGallery"),
            (typeof(PictogramCrop), "Accept", "Accept"),
            (typeof(PainterToolSizeSlider), "", "OnClick"),
            (typeof(ColorPicker), "Done", "Done"),
            (typeof(GridToPDF), "generateBtn", "Generate"), (typeof(GridToPDF), "openBtn", "OpenPDF"),
            (typeof(GridToPDF), "horBtnImg", "SetHorizontal"), (typeof(GridToPDF), "verBtnImg", "SetVertical"), (typeof(GridToPDF), "Close", "Close"),
            (typeof(CatBtn), "", "Click"), (typeof(DropdownSet), "OpenList", "OpenList"),
            (typeof(SentenceController), "RemoveLast", "RemoveLast"), (typeof(SentenceController), "Clear", "Clear"),
            (typeof(GridContainer), "prev", "Prev"), (typeof(GridContainer), "next", "Next"), (typeof(GridContainer), "backBtn", "ChangeBack"),
            (typeof(GridContainer), "backBtnAsElement", "ChangeBack"), (typeof(GridContainer), "settingsButton", "SettingsOpen"),
            (typeof(GridContainerSettings), "connectedImg", "ConnectOrNot"), (typeof(GridContainerSettings), "sortingPanel", "ChangeSortingOrder"),
            (typeof(GridContainerSettings), "Accept", "Accept"),
            (typeof(View_PlacePicker), "acceptButton", "Complete"), (typeof(View_PlacePicker), "Decline", "Decline"),
            (typeof(View_Main), "button_Search", "button_Search"), (typeof(View_Main), "SentenceMaker", "SentenceMaker"),
            (typeof(SentenceController), "AddToFavourites", "AddToFavourites"),
            (typeof(AdditionalContMW), "OpenClose", "OpenClose"), (typeof(ContainerCascade), "OpenClose", "OpenClose"),
            (typeof(View_OneElement), "AddToExpression", "AddToExpression"), (typeof(View_OneElement), "Close", "Disable"),
            (typeof(View_Main), "MoveLeft", "MoveLeft"), (typeof(View_Main), "MoveRight", "MoveRight"), (typeof(View_Main), "SelectAll", "SelectAllReferences"),
            (typeof(MailComposer), "sendButton", "Accept"), (typeof(MailComposer), "plus_client", "AddContact"),
            (typeof(MailComposer), "plus_resource", "AddResource"), (typeof(MailComposer), "edit_sentence", "EditSentence"),
            (typeof(View_Passport), "AddLikeElement", "AddLikeElement"), (typeof(View_Passport), "AddNotLikeElement", "AddNotLikeElement"),
            (typeof(View_Passport), "ChangeName", "ChangeName"), (typeof(View_Passport), "AddAvatar", "AddAvatar"),
            (typeof(View_Passport), "ReadTitle", "ReadTitle"), (typeof(View_Passport), "ReadTopBar", "ReadTopBar"),
            (typeof(View_Passport), "ReadBottomBar", "ReadBottomBar"), (typeof(View_Passport), "ReadInputField", "ReadInputField"),
        };

        /// <summary>Adds the inspector buttons of the components under root (after SceneWiring filled the fields).</summary>
        static void WireButtons(GameObject root)
        {
            // The true argument includes components on inactive objects, so hidden dialogs and
            // panels are wired as well as visible ones. Each component is compared with every row,
            // and one component can match several rows. For example, a ListVerticalTextElement
            // gets five InspectorCalls: one on its own object for OnClick, and one on each object
            // that deleteButton, moveUpButton, moveDownButton and editButton resolve to. Running
            // this twice on the same root adds every InspectorCall a second time, because OnClick
            // never checks for an existing one.
            foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true).ToList())
                foreach (var (type, at, method) in InspectorButtons)
                    if (type.IsInstanceOfType(c))
                        OnClick(Holder(c, at), c, method);
        }

        /// <summary>The inspector wiring Button.onClick -> target.method() (adds the Button when the object has none).</summary>
        static void OnClick(GameObject holder, Component target, string method)
        {
            // The Button is added only when missing. So a holder named by two rows, such as
            // View_EditElement's Close (Disable and EnableDisableCallback), keeps a single Button.
            // A holder that already carries a Button from the scene or prefab keeps that one.
            if (holder.GetComponent<Button>() == null) holder.AddComponent<Button>();
            // An Image is a Graphic, and Unity's GraphicRaycaster delivers pointer clicks only to
            // objects with a Graphic. A bare new child made by Node therefore needs one before its
            // Button can be pressed.
            if (holder.GetComponent<Image>() == null) holder.AddComponent<Image>();
            SceneWiring.Graphic(holder);
            // A new InspectorCall is added on every call, never reused. The View_EditElement Close
            // holder above ends up with two, one per method name.
            var call = holder.AddComponent<InspectorCall>();
            // The target is the matched component, not the holder. For (ListController,
            // "addButton", "AddButton"), the Button sits on the object that the addButton field
            // points to, while the call goes to the ListController itself.
            call.target = target;
            call.method = method;
        }

        /// <summary>
        /// Resolves a row's place in a fixed order: an empty place means the component's own
        /// object; then a public field holding a GameObject or a Component; then a direct child
        /// with that name; and otherwise Node under the component's transform. Only the first match
        /// is used. For example, a field that is present but null does not stop the lookup: it
        /// falls through to the child search.
        /// </summary>
        static GameObject Holder(Component c, string at)
        {
            // An empty place is used for components that are themselves the clickable element,
            // such as NumButton, Key, CandyElement or CatBtn.
            if (at == "") return c.gameObject;
            // Type.GetField(string) without binding flags finds only public fields, and the name
            // must match case-sensitively. A private field with the right name is therefore not
            // seen, and the row falls through to the child lookup.
            var field = c.GetType().GetField(at);
            // An unassigned field gives null. A field whose type is not a UnityEngine.Object (a
            // string, say) also gives null from the as cast. Both fall through to the child
            // search.
            var value = field == null ? null : field.GetValue(c) as UnityEngine.Object;
            // A field typed as GameObject is used directly, so the Button lands on exactly the
            // referenced object, wherever it sits in the hierarchy.
            if (value is GameObject) return (GameObject)value;
            // A field holding a component, for example a Button in deleteButton, resolves to that
            // component's object. OnClick then finds the existing Button there and adds only the
            // Image (if missing) and the InspectorCall.
            if (value is Component) return ((Component)value).gameObject;
            // Transform.Find looks only at direct children by name (a '/' would make it a path). A
            // grandchild with the same name is not found, and the row falls through to Node
            // instead.
            var child = c.transform.Find(at);
            // When no child has the name, Node is called with the component's transform and the
            // place. The table's note says this makes a new child with that name, in which case a
            // later row naming the same place finds that child through Find rather than creating
            // another.
            return child != null ? child.gameObject : Node(c.transform, at);
        }
    }
}
