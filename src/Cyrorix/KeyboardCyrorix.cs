/*
 * Drives an on-screen keyboard panel that edits a Unity InputField and learns typed words so it
 * can offer completions. Create instantiates the prefab and wires up the callbacks. Start then
 * builds a layout through ReInitialization, which clears the keyboard, adds keys and hands the
 * scan list to UpdateKeys. Each key press reaches Incoming, which edits the text at caretPos,
 * switches layouts or finishes; every text edit is followed by SetCaret, which pushes the caret to
 * the field and refreshes the suggestion buttons through CurrentWord. Learned words live in
 * learnedWords, which Awake loads from a file and Apply and Cancel write back before destroying
 * the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Cyrorix
{
    public class KeyboardCyrorix : MonoBehaviour
    {
        /// <summary>
        /// Receives the objects that switch scanning may select; UpdateKeys does nothing while this
        /// is null.
        /// </summary>
        UnityAction<List<GameObject>> Updatekeyslist;

        public PELVIREX.Keyboard keyboard;
        public Sprite remove;
        public Sprite enter;

        /// <summary>
        /// Gets the final text from Apply; Cancel never calls it.
        /// </summary>
        UnityAction<string> callback;
        /// <summary>
        /// When set, it replaces the default Abc layout at Start; it receives the cleared keyboard
        /// and must add every key itself.
        /// </summary>
        UnityAction<PELVIREX.Keyboard> initialization;

        public InputField input;
        /// <summary>
        /// Index in input.text where the next insertion happens; SetCaret copies it to the field
        /// and SetCaretFromInput reads it back.
        /// </summary>
        int caretPos = 0;
        /// <summary>
        /// Selection focus and anchor; equal values mean no selection. Either may be the larger,
        /// which is why RemoveSelection orders them.
        /// </summary>
        int selectEnd = 0;
        int selectStart = 0;

        string configFolder;
        string file;

        /// <summary>
        /// Learned words in insertion order, oldest first; suggestions are listed in this order,
        /// and AddToList trims from the front.
        /// </summary>
        List<string> learnedWords = new List<string>();
        /// <summary>
        /// Characters that end a word for CurrentWord and TryAddToListAll. The switch in Incoming
        /// learns on its own fixed set of key strings, so editing this array does not change which
        /// keys trigger learning.
        /// </summary>
        public char[] separators = new char[5] { '.', ',', '!', '?', ' ' };

        /// <summary>
        /// Suggestion buttons and their labels, paired by index: su[i] is shown on bt[i], so su
        /// needs at least as many entries as bt.
        /// </summary>
        public Button[] bt;
        public Text[] su;

        public Color color;

        /// <summary>
        /// These two objects always come first and second in the scan list that UpdateKeys builds.
        /// </summary>
        public GameObject CloseGo;
        public GameObject ReadGo;

        public UnityEvent ClickAnyEvent;

        /// <summary>
        /// Builds a panel from the KeyboardT resource under parent and returns its GameObject. For
        /// an active prefab, Awake runs inside Instantiate, so the word file is already loaded.
        /// Start runs later, so it sees the initialization callback set here. initvalue must not be
        /// null, because its Length puts the caret at the end of the text; "abc" gives caretPos 3.
        /// </summary>
        public static GameObject Create(UnityAction<string> Callback, Transform parent, string initvalue = "",
            UnityAction OnInit = null,
            UnityAction<List<GameObject>> UpdateKeysList = null,
            UnityAction ClickAnyBtn = null,
            UnityAction<PELVIREX.Keyboard> Initialization = null,
            UnityAction<string> ClickKeyAction=null,
            bool defaultClickActionEnabled = false)
        {
            GameObject go = Instantiate(Resources.Load("KeyboardT") as GameObject, parent);
            KeyboardCyrorix panel = go.GetComponent<KeyboardCyrorix>();

            panel.initialization = Initialization;
            panel.callback = Callback;
            panel.Updatekeyslist = UpdateKeysList;
            // OnInit is stored on the keyboard component, not on this panel.
            panel.keyboard.OnInit = OnInit;
            panel.input.text = initvalue;
            panel.caretPos = initvalue.Length;
            panel.SetCaret();

            if(ClickAnyBtn!=null)
            {
                panel.ClickAnyEvent.AddListener(ClickAnyBtn);
            }

            // There are three listener cases. A custom action alone replaces Incoming, so shift,
            // layout switching, remove and enter are not handled here. With
            // defaultClickActionEnabled, Incoming edits the text first and the custom action runs
            // after it. Without a custom action, Incoming handles every key.
            if (ClickKeyAction!=null)
            {
                if (defaultClickActionEnabled)
                {
                    panel.keyboard.SetListener((string str) => 
                    {
                        panel.Incoming(str);
                        ClickKeyAction.Invoke(str);
                    });
                }
                else panel.keyboard.SetListener(ClickKeyAction);
            }
            else panel.keyboard.SetListener(panel.Incoming);

            return go;
        }

        /// <summary>
        /// Creates the Config folder under persistentDataPath if needed and loads the learned-word
        /// list when its file exists; the path is kept in file for Save.
        /// </summary>
        void Awake()
        {
            input.readOnly = false;
            configFolder = System.IO.Path.Combine(Application.persistentDataPath, "Config");
            if (!System.IO.Directory.Exists(configFolder))
                System.IO.Directory.CreateDirectory(configFolder);

            // If no file exists, learnedWords stays the empty list created with the field.
            file = System.IO.Path.Combine(configFolder, "keyboard_ditionary");
            if (System.IO.File.Exists(file))
            {
                object loaded = PELVIREX.IO.LoadFromFile(file);
                learnedWords = loaded as List<string>;
            }
        }

        /// <summary>
        /// Appends without a duplicate check, so callers go through TryAddToList(string). Past
        /// 100000 entries the oldest 1000 are dropped at once, so a list that reaches 100001
        /// shrinks to 99001.
        /// </summary>
        void AddToList(string word)
        {
            learnedWords.Add(word);
            if (learnedWords.Count > 100000)
                learnedWords.RemoveRange(0, 1000);
        }
        /// <summary>
        /// Writes the whole list to the path set in Awake; Apply and Cancel both call it before
        /// destroying the panel.
        /// </summary>
        void Save()
        {
            PELVIREX.IO.SaveToFile(file, learnedWords);
        }

        /// <summary>
        /// Chooses the custom initialization from Create or the Abc layout; both go through
        /// ReInitialization, so the old keys are cleared first and the scan list is refreshed
        /// afterwards.
        /// </summary>
        void StartInitialization()
        {
            if (initialization != null)
            {
                ReInitialization(()=> { initialization.Invoke(keyboard); });
            }
            else ReInitialization(Abc);
        }

        /// <summary>
        /// Order matters: keys are cleared before the builder adds a layout, and UpdateKeys runs
        /// last so scanning gets the new key objects rather than the previous ones.
        /// </summary>
        void ReInitialization(UnityAction action)
        {
            keyboard.Clear();
            action.Invoke();
            UpdateKeys();
        }

        void Start()
        {
            StartInitialization();
            
        }

        /// <summary>
        /// The scan list is ordered close, read, the suggestion buttons that currently hold a word,
        /// then every key from the keyboard; keys.Count + 5 is only the initial capacity.
        /// </summary>
        void UpdateKeys()
        {
            if (Updatekeyslist != null)
            {
                List<GameObject> keys = keyboard.GetKeys();
                List<GameObject> scanKeys = new List<GameObject>(keys.Count + 5);
                scanKeys.Add(CloseGo);
                scanKeys.Add(ReadGo);
                foreach (Button item in bt)
                {
                    if(item.interactable)
                        scanKeys.Add(item.gameObject);
                }
                scanKeys.AddRange(keys);
                Updatekeyslist.Invoke(scanKeys);
            }
        }

        /// <summary>
        /// Default lowercase letter layout in four rows. Key strings such as shift, alt, ?123,
        /// remove and enter are the same strings Incoming switches on, and remove and enter also
        /// get sprites.
        /// </summary>
        void Abc()
        {
            keyboard.NewLine();         
                keyboard.NewKey("q");
                keyboard.NewKey("w");
                keyboard.NewKey("e");
                keyboard.NewKey("r");
                keyboard.NewKey("t");
                keyboard.NewKey("y");
                keyboard.NewKey("u");
                keyboard.NewKey("i");
                keyboard.NewKey("o");
                keyboard.NewKey("p");
                keyboard.NewLine(); 
                keyboard.NewKey("a");
                keyboard.NewKey("s");
                keyboard.NewKey("d");
                keyboard.NewKey("f");
                keyboard.NewKey("g");
                keyboard.NewKey("h");
                keyboard.NewKey("j");
                keyboard.NewKey("k");
                keyboard.NewKey("l");
                keyboard.NewLine();
                keyboard.NewKey("shift");
                keyboard.NewKey("z");
                keyboard.NewKey("x");
                keyboard.NewKey("c");
                keyboard.NewKey("v");
                keyboard.NewKey("b");
                keyboard.NewKey("n");
                keyboard.NewKey("m");
                keyboard.NewKey("remove", 1f, remove, false);
                keyboard.NewLine(); 
                keyboard.NewKey("?123");
                keyboard.NewKey("alt");
                keyboard.NewKey(",");
                keyboard.NewKey(" ", 4f);
                keyboard.NewKey(".");
                keyboard.NewKey("enter", 1f, enter, color, false);

        }

        /// <summary>
        /// Alternate layout with diacritic letters in place of the Latin rows; the shift and bottom
        /// rows match Abc, so alt, shift and ?123 stay reachable.
        /// </summary>
        void Abc_alt()
        {
                keyboard.NewLine();
                keyboard.NewKey("ę");
                keyboard.NewKey("ó");
                keyboard.NewLine();
                keyboard.NewKey("ą");
                keyboard.NewKey("ś");
                keyboard.NewKey("ł");
                keyboard.NewLine();
                keyboard.NewKey("shift");
                keyboard.NewKey("ż");
                keyboard.NewKey("ź");
                keyboard.NewKey("ć");
                keyboard.NewKey("ń");
                keyboard.NewKey("remove", 1f, remove, false);
                keyboard.NewLine();
                keyboard.NewKey("?123");
                keyboard.NewKey("alt");
                keyboard.NewKey(",");
                keyboard.NewKey(" ", 4f);
                keyboard.NewKey(".");
                keyboard.NewKey("enter", 1f, enter, color, false);
        }

        /// <summary>
        /// Uppercase version of Abc. It calls UpdateKeys itself, and ReInitialization calls it
        /// again after this returns.
        /// </summary>
        void Abc_cap()
        {
                keyboard.NewLine();
                keyboard.NewKey("Q");
                keyboard.NewKey("W");
                keyboard.NewKey("E");
                keyboard.NewKey("R");
                keyboard.NewKey("T");
                keyboard.NewKey("Y");
                keyboard.NewKey("U");
                keyboard.NewKey("I");
                keyboard.NewKey("O");
                keyboard.NewKey("P");
                keyboard.NewLine();
                keyboard.NewKey("A");
                keyboard.NewKey("S");
                keyboard.NewKey("D");
                keyboard.NewKey("F");
                keyboard.NewKey("G");
                keyboard.NewKey("H");
                keyboard.NewKey("J");
                keyboard.NewKey("K");
                keyboard.NewKey("L");
                keyboard.NewLine();
                keyboard.NewKey("shift");
                keyboard.NewKey("Z");
                keyboard.NewKey("X");
                keyboard.NewKey("C");
                keyboard.NewKey("V");
                keyboard.NewKey("B");
                keyboard.NewKey("N");
                keyboard.NewKey("M");
                keyboard.NewKey("remove", 1f, remove, false);
                keyboard.NewLine();
                keyboard.NewKey("?123");
                keyboard.NewKey("alt");
                keyboard.NewKey(",");
                keyboard.NewKey(" ", 4f);
                keyboard.NewKey(".");
                keyboard.NewKey("enter", 1f, enter, color, false);
            UpdateKeys();
        }

        /// <summary>
        /// Uppercase version of Abc_alt, which also calls UpdateKeys itself.
        /// </summary>
        void Abc_alt_cap()
        {
                keyboard.NewLine();
                keyboard.NewKey("Ę");
                keyboard.NewKey("Ó");
                keyboard.NewLine();
                keyboard.NewKey("Ą");
                keyboard.NewKey("Ś");
                keyboard.NewKey("Ł");
                keyboard.NewLine();
                keyboard.NewKey("shift");
                keyboard.NewKey("Ż");
                keyboard.NewKey("Ź");
                keyboard.NewKey("Ć");
                keyboard.NewKey("Ń");
                keyboard.NewKey("remove", 1f, remove, false);
                keyboard.NewLine();
                keyboard.NewKey("?123");
                keyboard.NewKey("alt");
                keyboard.NewKey(",");
                keyboard.NewKey(" ", 4f);
                keyboard.NewKey(".");
                keyboard.NewKey("enter", 1f, enter, color, false);
            UpdateKeys();
        }
        

        /// <summary>
        /// Digits and symbols. ABC takes the place of ?123, and ChooseABC then returns to whichever
        /// letter layout the shift and alt flags select. The ! and ? keys here learn words just as
        /// . and , do.
        /// </summary>
        void Numeric()
        {
            keyboard.NewLine();
            keyboard.NewKey("1");
            keyboard.NewKey("2");
            keyboard.NewKey("3");
            keyboard.NewKey("4");
            keyboard.NewKey("5");
            keyboard.NewKey("6");
            keyboard.NewKey("7");
            keyboard.NewKey("8");
            keyboard.NewKey("9");
            keyboard.NewKey("0");
            keyboard.NewLine();
            keyboard.NewKey("@");
            keyboard.NewKey("#");
            keyboard.NewKey("$");
            keyboard.NewKey("_");
            keyboard.NewKey("&");
            keyboard.NewKey("-");
            keyboard.NewKey("+");
            keyboard.NewKey("(");
            keyboard.NewKey(")");
            keyboard.NewKey("/");
            keyboard.NewLine();
            keyboard.NewKey("*");
            keyboard.NewKey("\"");
            keyboard.NewKey("'");
            keyboard.NewKey(":");
            keyboard.NewKey(";");
            keyboard.NewKey("!");
            keyboard.NewKey("?");
            keyboard.NewKey("remove", 1f, remove, false);
            keyboard.NewLine();
            keyboard.NewKey("ABC");
            keyboard.NewKey("alt");
            keyboard.NewKey(",");
            keyboard.NewKey(" ", 4f);
            keyboard.NewKey(".");
            keyboard.NewKey("enter", 1f, enter, color, false);
        }

        /// <summary>
        /// Routes one key string: command keys change the layout, edit the text or finish, and any
        /// other string is typed at the caret. After a separator is typed, TryAddToList(-2) learns
        /// the word that just ended. Typing a space into "cat" with caretPos 3 gives "cat " and
        /// caretPos 4, so the search starts at 4 - 2 = 2, the t, expands back to 0 and learns
        /// "cat".
        /// </summary>
        void Incoming(string value)
        {
            if (value != null)
            {
                switch (value)
                {
                    case "ABC":
                        ChooseABC();
                        break;
                    case "?123":
                        ReInitialization(Numeric);
                        break;
                    // alt and shift are latches: each press flips its flag and nothing else clears
                    // it, so uppercase stays on across letters until shift is pressed again.
                    case "alt":                        
                        isAltOn = !isAltOn;
                        ChooseABC();
                        break;
                    // Backspace: deletes the selection or the character before the caret, then
                    // SetCaret writes the new caret back to the field.
                    case "remove":
                        if (!String.IsNullOrEmpty(input.text) && input.text.Length > 0)
                        {
                            RemoveString();
                        }
                        SetCaret();
                        break;
                    case "shift":
                        isShiftOn = !isShiftOn;
                        ChooseABC();
                        break;
                    case "enter":
                        Apply();
                        break;
                    case ".":
                        InsertString(value);
                        TryAddToList(-2);
                        SetCaret();
                        break;
                    case ",":
                        InsertString(value);
                        TryAddToList(-2);
                        SetCaret();
                        break;
                    case "!":
                        InsertString(value);
                        TryAddToList(-2);
                        SetCaret();
                        break;
                    case "?":
                        InsertString(value);
                        TryAddToList(-2);
                        SetCaret();
                        break;

                    case " ":
                        InsertString(value);
                        TryAddToList(-2);
                        SetCaret();
                        break;

                    // InsertString must be followed by SetCaret, since only SetCaret collapses the
                    // saved selection; otherwise the next insert would remove that span again.
                    default:
                        InsertString(value);
                        SetCaret();
                        break;
                }
            }
            else
            {
                InsertString(value);
                SetCaret();
            }
        }

        /// <summary>
        /// Both public entry points pull caret and selection from the InputField, so the next key
        /// lands where the user placed the caret in the field.
        /// </summary>
        public void ClickField()
        {
            SetCaretFromInput();
        }

        public void SaveCaretPosition()
        {
            SetCaretFromInput();
        }

        /// <summary>
        /// Pushes caretPos to the field and collapses the selection onto it. ClearMatches runs
        /// first because SearchForWord leaves the buttons untouched when no word surrounds the
        /// caret. While the field is inactive nothing is written and the saved selection stays as
        /// it was.
        /// </summary>
        public void SetCaret()
        {
            ClearMatches();
            if (input.IsActive())
            {
                input.caretPosition = caretPos;
                selectEnd = caretPos;
                selectStart = caretPos;
            }
            SearchForWord();
        }
        /// <summary>
        /// Reverse of SetCaret: copies the field's caret, focus and anchor into the saved values
        /// that InsertString and RemoveString use next.
        /// </summary>
        public void SetCaretFromInput()
        {
            ClearMatches();
            if (input.IsActive())
            {
                caretPos = input.caretPosition;
                selectEnd = input.selectionFocusPosition;
                selectStart = input.selectionAnchorPosition;
            }
            SearchForWord();
        }

        /// <summary>
        /// Replaces any selection, then inserts value at caretPos and moves the caret past it. For
        /// "hello" with anchor 1 and focus 3, typing "a" makes RemoveSelection leave "hlo" with
        /// caretPos 1, and the insert gives "halo" with caretPos 2.
        /// </summary>
        void InsertString(string value)
        {
            if (selectStart != selectEnd)
            {
                RemoveSelection();
            }
            input.text = input.text.Substring(0, caretPos) + value + input.text.Substring(caretPos);
            caretPos += value.Length;
        }
        /// <summary>
        /// With no selection, removes the character before the caret, so nothing changes at
        /// caretPos 0; otherwise removes the selected span.
        /// </summary>
        void RemoveString()
        {
            if (selectStart == selectEnd)
            {
                if (caretPos <= 0)
                {
                    caretPos = 0;
                    return;
                }
                else
                {
                    caretPos--;
                    input.text = input.text.Remove(caretPos, 1);
                }
            }
            else
            {
                RemoveSelection();
            }
        }

        /// <summary>
        /// The anchor may lie after the focus when the selection was made backwards, so the two are
        /// ordered first, and the caret ends at the lower bound. selectStart and selectEnd are not
        /// reset here; the caller's SetCaret does that.
        /// </summary>
        void RemoveSelection()
        {
            int _start;
            int _end;
            if (selectStart > selectEnd)
            {
                _start = selectEnd;
                _end = selectStart;
            }
            else
            {
                _end = selectEnd;
                _start = selectStart;
            }
            caretPos = _start;
            int count = _end - _start;
            input.text = input.text.Remove(caretPos, count);
        }

        /// <summary>
        /// Learns the word at the caret, saves, hands the text to callback and destroys the panel.
        /// </summary>
        public void Apply()
        {
            TryAddToList(0);
            Save();
            if (callback != null)
                callback(input.text);
            Destroy(gameObject);
        }

        /// <summary>
        /// Closes without calling callback and without learning the word at the caret, but still
        /// saves the words learned at earlier separators.
        /// </summary>
        public void Cancel()
        {
            Save();
            Destroy(gameObject);
        }

        public void Read()
        {
            SpeakerController.Read(input.text, true);
        }

        /// <summary>
        /// Learns the word CurrentWord finds with the caret shifted by endSub, then blanks the
        /// suggestion labels; the buttons stay interactable until the next ClearMatches or
        /// SearchForWord.
        /// </summary>
        void TryAddToList(int endSub = 0)
        {
            CurrentWord((int start, int end) =>
            {
                if (start < 0)
                    start = 0;
                if (end < 0)
                    end = 0;
                // start and end are both inclusive indexes, hence the + 1: start 0 and end 2 take
                // three characters.
                string word = input.text.Substring(start, end - start + 1);

                TryAddToList(word);
                for (int i = 0; i < bt.Length; i++)
                {
                    su[i].text = string.Empty;
                }
            }, endSub);
        }

        /// <summary>
        /// Skips empty strings, single characters and words already in the list; Contains scans the
        /// list linearly.
        /// </summary>
        void TryAddToList(string word)
        {
            if (word.Length > 1 && !learnedWords.Contains(word))
            {
                AddToList(word);                
            }
        }

        /// <summary>
        /// Splits the text on the same separators and learns each piece; empty pieces from adjacent
        /// separators fail the length check.
        /// </summary>
        void TryAddToListAll()
        {
            string[] words = input.text.Split(separators);
            foreach (var item in words)
            {
                TryAddToList(item);
            }
        }

        /// <summary>
        /// Offers learned words that start with the word at the caret and differ from it.
        /// StartsWith is case-sensitive, so "He" does not bring up "hello". Matches fill the
        /// buttons in list order, oldest first; matches beyond bt.Length are not shown, and buttons
        /// without a match are disabled.
        /// </summary>
        public void SearchForWord()
        {
            CurrentWord((int start, int end) =>
            {
                string word = input.text.Substring(start, end - start + 1);
                List<string> matchs = learnedWords.FindAll(x => x.StartsWith(word) && x != word);
                bool change = false;
                for (int i = 0; i < bt.Length; i++)
                {
                    if (i > matchs.Count - 1)
                    {
                        change = change || bt[i].interactable;
                        su[i].text = string.Empty;
                        bt[i].interactable = false;                        
                    }
                    else
                    {
                        change = change || !bt[i].interactable;
                        su[i].text = matchs[i];
                        bt[i].interactable = true;
                    }
                }
                // Switch scanning takes the suggestion buttons that have a word, so it is given
                // the keys again when that set changed.
                if (change)
                    UpdateKeys();
            }, 0);
        }

        void ClearMatches()
        {
            bool change = false;
            for (int i = 0; i < bt.Length; i++)
            {
                change = change || bt[i].interactable;
                su[i].text = string.Empty;
                bt[i].interactable = false;
            }
            // Scanning must not keep suggestion buttons that no longer have a word.
            if (change)
                UpdateKeys();
        }

        /// <summary>
        /// Replaces the whole word around the caret with the label of suggestion id and puts the
        /// caret after it. For "he" with caretPos 2 and label "hello", start is 0 and end is 1,
        /// giving text "hello" and caretPos 5; SetCaret then searches again, and the exact word is
        /// excluded.
        /// </summary>
        public void SetWord(int id)
        {
            CurrentWord((int start, int end) =>
            {
                if (start >= 0)
                {
                    input.text = input.text.Substring(0, start)+ su[id].text + input.text.Substring(end+1);
                    caretPos = start + su[id].text.Length;
                    SetCaret();
                }
            },0);
        }

        /// <summary>
        /// Finds the word touching index caretPos + endSub, clamped into the text, and passes its
        /// inclusive bounds to action. From that index, end moves right to the last non-separator
        /// and start moves left to the first; on a separator, end steps one left and start one
        /// right instead. action runs only for words of two or more characters. For "he " with
        /// caretPos 3, the index clamps to 2, a space, giving start 3 and end 1, so nothing follows
        /// a separator.
        /// </summary>
        void CurrentWord(UnityAction<int, int> action, int endSub=0)
        {
            if (input.text.Length > 1)
            {
                int end = caretPos + endSub;
                end = Mathf.Clamp(end, 0, input.text.Length - 1);
                int start = end;

                if (CheckSeparation(input.text[end]))
                {
                    end--;
                }
                else for (; end < input.text.Length - 1; end++)
                    {
                        if (CheckSeparation(input.text[end + 1])) break;
                    }

                if (CheckSeparation(input.text[start]))
                {
                    start++;
                }
                else for (; start > 0; start--)
                    {
                        if (CheckSeparation(input.text[start - 1])) break;
                    }

                if (end - start > 0)
                {
                    action(start, end);
                }
            }
        }

        bool CheckSeparation(char c)
        {
            for (int i = 0; i < separators.Length; i++)
            {
                if (c == separators[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Latched modifier flags; they survive a switch to Numeric, so ABC returns to the same
        /// letter layout.
        /// </summary>
        bool isShiftOn = false;
        bool isAltOn = false;
        /// <summary>
        /// Picks one of the four letter layouts from shift and alt and rebuilds the keys with it.
        /// </summary>
        void ChooseABC()
        {
            if (isShiftOn)
            {
                if(isAltOn)
                    ReInitialization(Abc_alt_cap);
                else
                    ReInitialization(Abc_cap);
            }
            else
            {
                if (isAltOn)
                    ReInitialization(Abc_alt);
                else
                    ReInitialization(Abc);
            }
            
        }

        /// <summary>
        /// Raises ClickAnyEvent, which includes the ClickAnyBtn listener added in Create.
        /// </summary>
        public void ClickAny()
        {
            ClickAnyEvent.Invoke();
        }
    }
}
