/*
 * Runs a match-three board. Enable picks a random category's pictograms and loads their textures,
 * and once all have arrived Generate fills a square grid with random pictograms. A pair of clicks
 * swaps two adjacent cells through SwitchWithDelay, which keeps the swap only if CheckStructure
 * finds a line of at least rightAmount equal IDs along either axis. Found cells wait in deleteList
 * and are grouped by pictogram ID and scored by FindPattern, which may clear extra cells for
 * groups of four or more. When ActualizeDeleteList empties deleteList, Reorder drops cells toward
 * higher x, FillGaps refills the holes and the check repeats until no run remains. FindMoves then
 * looks for a swap that would make a run and stores it as a hint that Update tints after
 * gossipTime seconds without a new SetGossipTimer call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CandyGame : View, IEntertiment {
    [Header("General")]
    public int columns;
    public int rows;
    public GridLayoutGroup group;
    public Transform placeContainer;
    private static CandyGame instance;
    public GameObject place;
    public GameObject CandyElement;
    public bool isSwaping;
    public Image scoreState;
    /// <summary>
    /// Running score. FindPattern and the cross methods add 10 per cleared cell, and
    /// ActualizePointsText maps the total onto scoreState.
    /// </summary>
    int points;
    public Color cross3;
    public Color cross4;
    public Color cross5;
    public Color cross6andmore;
    public Color normalCross;

    /// <summary>
    /// Board cells keyed by (x, y), where x is Generate's row loop index and y its column loop
    /// index. Most lookups index the dictionary directly, so every key in range must exist.
    /// </summary>
    Dictionary<Vector2, CandyElement> elements = new Dictionary<Vector2, CandyElement>();
    /// <summary>
    /// Cells waiting to be cleared. While the list holds anything, Click ignores input, and
    /// ActualizeDeleteList removes entries until emptying the list starts Reorder.
    /// </summary>
    List<Vector2> deleteList = new List<Vector2>();
    /// <summary>
    /// Working copy of deleteList that DeleteValidator consumes one pictogram group at a time.
    /// </summary>
    List<Vector2> validateList = new List<Vector2>();
    List<Vector2> moving = new List<Vector2>();
    /// <summary>
    /// Orthogonal neighbour offsets used by FindMoves. Enable fills the list only when it is empty,
    /// so enabling again adds no duplicates.
    /// </summary>
    public List<Vector2> changes = new List<Vector2>();
    /// <summary>
    /// Holds the first selected cell of a swap. The second click clears it, so it never holds more
    /// than one entry.
    /// </summary>
    List<Vector2> clicks = new List<Vector2>();

    /// <summary>
    /// Pictogram IDs usable this round, capped at maxObjectsFromOneCategory. New cells draw from
    /// this list at random.
    /// </summary>
    List<int> pictograms = new List<int>();

    /// <summary>
    /// Cells of the hint found by FindMoves, tinted cyan by Update.
    /// </summary>
    List<Vector2> gossipMove = new List<Vector2>();

    /// <summary>
    /// Loaded textures keyed by pictogram ID. Generate starts once the count equals
    /// pictograms.Count, and Clear destroys and empties the dictionary.
    /// </summary>
    public Dictionary<int, Texture2D> textures = new Dictionary<int, Texture2D>();

    public int maxObjectsFromOneCategory = 5;
    /// <summary>
    /// Seconds since the last SetGossipTimer or Generate call, compared with gossipTime in Update.
    /// </summary>
    float gossipTimer;
    public float gossipTime = 5f;

    /// <summary>
    /// Remaining swaps. Enable resets this to 40, and each kept swap subtracts one.
    /// </summary>
    int moves = 10;

    /// <summary>
    /// Minimum run length that counts as a match in CheckStructure and FindMoves.
    /// </summary>
    public int rightAmount = 3;

    public Text pointsText;
    public Text movesText;
    public Text timeText;

    public int level = 4;

    /// <summary>
    /// Category IDs in Data.pictograms. Enable picks one at random each round, so the array must
    /// not be empty.
    /// </summary>
    public int[] categories;
    /// <summary>
    /// Called with the score by one choice of the out-of-moves dialog in SetGossipTimer.
    /// </summary>
    PELVIREX.ParamsMethod EndCallback;

    public static CandyGame Instance {
        get {
            if (instance == null) {
                // Looks the instance up lazily with Resources.FindObjectsOfTypeAll, which also
                // finds inactive objects. Indexing [0] throws if no CandyGame exists.
                instance = (CandyGame)Resources.FindObjectsOfTypeAll(typeof(CandyGame))[0];
            }
            return instance;
        }
    }
    /// <summary>
    /// Keeps the callback for SetGossipTimer and starts a square board of value × value cells.
    /// </summary>
    public void StartGame(int value, PELVIREX.ParamsMethod EndCallback) {
        this.EndCallback = EndCallback;
        SetLevelAndStart(value);
    }

    /// <summary>
    /// Counts time only while the component is enabled.
    /// </summary>
    private void Update () {
        gossipTimer += Time.deltaTime;

        // Once gossipTime has passed, the component disables itself so Update stops running, and
        // the stored hint cells are tinted cyan. SetGossipTimer or Generate turns it back on.
        if (gossipTimer > gossipTime) {
            gossipTimer = 0;
            enabled = false;
            if (gossipMove.Count > 0) {
                foreach (Vector2 vector in gossipMove) {
                    elements[vector].Sign(Color.cyan);
                } 
            }
        }
	}

    public void SetLevelAndStart(int lvl) {
        // Both axes get the same size; for example, 4 gives a 4 × 4 board.
        columns = rows = lvl;
        Enable();
    }

    public override void Enable () {
        base.Enable();
        if (changes.Count == 0) {
            changes.Add(new Vector2(1, 0));
            changes.Add(new Vector2(-1, 0));
            changes.Add(new Vector2(0, 1));
            changes.Add(new Vector2(0, -1));
        }
        // Clears last round's pictogram list. textures is left as it is, and Clear (through
        // Disable or Regenerate) is what empties it.
        pictograms.Clear();
        moving.Clear();

		// Picks one category index. Random.Range with ints excludes the upper bound, so rand is
		// always a valid index.
		int rand = UnityEngine.Random.Range (0, categories.Length);

        // Takes the children of that category that have an image and stops at
        // maxObjectsFromOneCategory. Children without an image are skipped.
        foreach (var t in Data.pictograms[categories[rand]].Children)
        {
            if (!string.IsNullOrEmpty(Data.pictograms[t].GetImage())
                && pictograms.Count < maxObjectsFromOneCategory)
            {
                pictograms.Add(t);
            }
        }


        foreach (var g in pictograms) {
            // Each texture arrives through GeneratingCallback with the pictogram ID as objID. The
            // board is built only after the last one arrives.
            ImageUtility.GetTextureSeparated(Data.pictograms[g], GeneratingCallback, ImageUtility.ImageSize._50, g);
        }

        scoreState.fillAmount = 0;

        points = 0;
        // Each round starts with 40 moves, whatever the field initializer says.
        moves = 40;
        ActualizeMovesText();
        ActualizePointsText();

        // Cells split the parent rect evenly; for example, a 400 × 300 parent on a 4 × 4 board
        // gives 100 × 75 cells.
        group.cellSize = new Vector2(placeContainer.parent.GetComponent<RectTransform>().rect.width / columns, placeContainer.parent.GetComponent<RectTransform>().rect.height / rows);
        group.constraintCount = rows;
    }

    /// <summary>
    /// A null byte array is skipped without being counted. If any request returns null, the count
    /// never matches and Generate is not started.
    /// </summary>
    void GeneratingCallback(byte[] bytes, object objID) {
        if (bytes != null) {
            // The 2 × 2 size is a placeholder size: LoadImage resizes the texture to the image's
            // dimensions.
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(bytes);
            textures.Add((int)objID, tex);
            if (textures.Count == pictograms.Count) {
                StartCoroutine(Generate());
            }
        }
    }

    /// <summary>
    /// Rebuilds the grid row by row with random pictograms, then checks it at the end of the frame.
    /// </summary>
    public IEnumerator Generate () {
        // Re-enables Update so the hint timer runs again.
        enabled = true;
        foreach (var el in elements.Values) {
            el.Clear();
        }
        elements.Clear();
        for (int i = 0; i < rows; i++) {
            for (int index = 0; index < columns; index++) {
                var go = Instantiate(place, placeContainer);         
                go.SetActive(true);
                go.transform.localScale = Vector3.one;
                var el = go.GetComponent<CandyElement>();
                // x is the row index and y the column index. The scans and Reorder depend on this
                // order.
                el.myVector = new Vector2(i, index);
                el.Initialize(GetPictogramWithTexture());
                elements.Add(new Vector2(i, index), el);
            }
        }
        yield return new WaitForEndOfFrame();
        // A random board may already hold runs. CheckStructure clears them, and the cascade
        // continues through ActualizeDeleteList. Only a board with no runs is searched for moves,
        // and a board with no possible move is rebuilt after the dialog is confirmed.
        if (!CheckStructure()) {
            if (!FindMoves()) {
                PELVIREX.UI.Dialogs.Information.Create("Informacja", "Brak ruchów!", () => {
                    StartCoroutine(Generate());
                }, PELVIREX.UI.Dialogs.Information.InfoType.Info);
            }
            else {
                SetGossipTimer();
            }
        }
    }
    /// <summary>
    /// Full restart. Clear destroys the textures and empties the board, so Enable reloads them from
    /// scratch.
    /// </summary>
    public void Regenerate() {
        Clear();
        Enable();
    }

    /// <summary>
    /// Needs a non-empty pictograms list: Random.Range(0, 0) returns 0, and indexing an empty list
    /// then throws.
    /// </summary>
    int GetPictogramWithTexture () {
        int rand = UnityEngine.Random.Range(0, pictograms.Count);
        return pictograms[rand];
    }

    /// <summary>
    /// Scans each x line along y, then each y line along x, tracking the current run of equal IDs
    /// in vList. A different ID restarts the run at the current cell, and vList is cleared between
    /// lines, so runs never wrap from one line to the next.
    /// </summary>
    public bool CheckStructure() {
        List<Vector2> vList = new List<Vector2>();

        for (int i = 0; i < rows; i++) {
            for (int j = 0; j < columns; j++) {
                if (elements.ContainsKey(new Vector2(i, j))) {
                    int iD = elements[new Vector2(i, j)].GetID();

                    if (vList.Count > 0) {
                        if (elements[vList[vList.Count - 1]].GetID() != iD) {
                            vList.Clear();
                            vList.Add(new Vector2(i, j));
                        }
                        else {
                            vList.Add(new Vector2(i, j));
                        }
                    }
                    else {
                        vList.Add(new Vector2(i, j));
                    }
                    
                    // With rightAmount 3 three equal neighbours in a line make a run.
                    if (vList.Count > rightAmount - 1) {
                        // Cells join as the run grows: with rightAmount 3, the first three join at
                        // the third cell and a fourth joins on the next step. The Contains check
                        // keeps cells found by both passes from being listed twice.
                        foreach (var v in vList) {
                            if (!deleteList.Contains(v)) {
                                deleteList.Add(v);
                            }
                        }
                    }
                }
            }
            vList.Clear();
        }
        // Second pass with the same rules and the axes swapped: i is y and j walks x.
        for (int i = 0; i < columns; i++) {
            for (int j = 0; j < rows; j++) {
                if (elements.ContainsKey(new Vector2(j, i))) {
                    int iD = elements[new Vector2(j, i)].GetID();

                    if (vList.Count > 0) {
                        if (elements[vList[vList.Count - 1]].GetID() != iD) {
                            vList.Clear();
                            vList.Add(new Vector2(j, i));
                        }
                        else {
                            vList.Add(new Vector2(j, i));
                        }
                    }
                    else {
                        vList.Add(new Vector2(j, i));
                    }

                    if (vList.Count > rightAmount - 1) {
                        foreach (var v in vList) {
                            if (!deleteList.Contains(v)) {
                                deleteList.Add(v);
                            }
                        }
                    }
                }
            }
            vList.Clear();
        }
        
        if (deleteList.Count > 0) {
            // DeleteValidator consumes validateList, so it gets a copy and deleteList stays intact
            // for ActualizeDeleteList.
            validateList = new List<Vector2>(deleteList);
            DeleteValidator();
        }
        // Refreshes the score after FindPattern and the cross methods have added points.
        ActualizePointsText();
        return deleteList.Count != 0;        
    }

    /// <summary>
    /// Scores one same-ID group and chooses extra clears by its shape. Coordinates are shifted so
    /// the smallest x and smallest y become 0; for example, (2,3), (2,4), (2,5) become (0,0),
    /// (0,1), (0,2). first keeps the board coordinates for Vanish and the cross methods.
    /// </summary>
    void FindPattern (List<Vector2> list) {
        var first = new List<Vector2>(list);

        int listCount = list.Count;

        float minX = list[0].x;
        float minY = list[0].y;
        foreach (var element in list) {
            if (element.x < minX) {
                minX = element.x;
            }
            if (element.y < minY) {
                minY = element.y;
            }
        }

        var vm = new Vector2(minX, 0);
        var hm = new Vector2(0, minY);

        for (int i = 0; i < list.Count; i++) {
            list[i] = new Vector2(list[i].x - vm.x, list[i].y - hm.y);
        }
        // Every grouped cell scores 10 before any extra clears, so a group of four adds 40.
        points += first.Count * 10;
        if (list.Count == 3) {
            foreach (var element in first) {
                elements[element].Vanish(10);
                elements[element].Sign(normalCross);
            }
            //Pion|
            if (list.Contains(new Vector2(0, 0)) && list.Contains(new Vector2(0, 1)) && list.Contains(new Vector2(0, 2))) {

            }  //Poziom
            else if (list.Contains(new Vector2(0, 0)) && list.Contains(new Vector2(1, 0)) && list.Contains(new Vector2(2, 0))) {

            }
        }
        else if (list.Count == 4) {
            foreach (var element in first) {
                elements[element].Vanish(10);
                elements[element].Sign(cross4);
            }
            // Four in a group also clears the whole row or column through one random member, but
            // only if it holds the same x as first[1].
            Get4Cross(first, 10);
            //Pion|
            if (list.Contains(new Vector2(0, 0)) && list.Contains(new Vector2(0, 1)) && list.Contains(new Vector2(0, 2)) && list.Contains(new Vector2(0, 3))) {

            }  //Poziom
            else if (list.Contains(new Vector2(0, 0)) && list.Contains(new Vector2(1, 0)) && list.Contains(new Vector2(2, 0)) && list.Contains(new Vector2(3, 0))) {

            }
        }
        else if (list.Count >= 5) {
            // All cells of a group of five or more get cross5, then the shifted shape decides the
            // extra clear. Each check uses Contains, so a larger group matches a shape whenever it
            // holds the listed cells.
            foreach (var element in first) {
                elements[element].Vanish(10);
                elements[element].Sign(cross5);
            }
            //Poziom ——
            if (list.Contains(new Vector2(0, 0)) && list.Contains(new Vector2(1, 0)) && list.Contains(new Vector2(2, 0)) && list.Contains(new Vector2(3, 0)) && list.Contains(new Vector2(4, 0))) {
                // A straight five clears every cell on the board that has the group's pictogram.
                Get5Cross(first);
            }
            //Pion|
            else if (list.Contains(new Vector2(0, 0)) && list.Contains(new Vector2(0, 1)) && list.Contains(new Vector2(0, 2)) && list.Contains(new Vector2(0, 3)) && list.Contains(new Vector2(0, 4))) {
                Get5Cross(first);
            }
            //Łapa 2
            else if (list.Contains(new Vector2(0, 0)) && list.Contains(new Vector2(0, 1)) && list.Contains(new Vector2(0, 2)) && list.Contains(new Vector2(1, 2)) && list.Contains(new Vector2(2, 2))) {
                // These L and T shapes fit in a 3 × 3 box at (minX, minY), so the whole box is
                // cleared and stays inside the board.
                Get5LCross(new Vector2(vm.x, hm.y));
            }
            //Łapa U
            else if (list.Contains(new Vector2(0, 0)) && list.Contains(new Vector2(0, 1)) && list.Contains(new Vector2(0, 2)) && list.Contains(new Vector2(1, 0)) && list.Contains(new Vector2(2, 0))) {
                Get5LCross(new Vector2(vm.x, hm.y));
            }
            //Łapa 4
            else if (list.Contains(new Vector2(2, 0)) && list.Contains(new Vector2(2, 1)) && list.Contains(new Vector2(2, 2)) && list.Contains(new Vector2(1, 2)) && list.Contains(new Vector2(0, 2))) {
                Get5LCross(new Vector2(vm.x, hm.y));
            }
            //Łapa C
            else if (list.Contains(new Vector2(2, 0)) && list.Contains(new Vector2(2, 1)) && list.Contains(new Vector2(2, 2)) && list.Contains(new Vector2(1, 0)) && list.Contains(new Vector2(0, 0))) {
                Get5LCross(new Vector2(vm.x, hm.y));
            }
            //Łapa T
            else if (list.Contains(new Vector2(0, 0)) && list.Contains(new Vector2(0, 1)) && list.Contains(new Vector2(0, 2)) && list.Contains(new Vector2(1, 1)) && list.Contains(new Vector2(2, 1))) {
                Get5LCross(new Vector2(vm.x, hm.y));
            }
            //Łapa T
            else if (list.Contains(new Vector2(2, 0)) && list.Contains(new Vector2(2, 1)) && list.Contains(new Vector2(2, 2)) && list.Contains(new Vector2(1, 1)) && list.Contains(new Vector2(0, 1))) {
                Get5LCross(new Vector2(vm.x, hm.y));
            }
            //Łapa 3
            else if (list.Contains(new Vector2(0, 0)) && list.Contains(new Vector2(1, 0)) && list.Contains(new Vector2(2, 0)) && list.Contains(new Vector2(1, 1)) && list.Contains(new Vector2(1, 2))) {
                Get5LCross(new Vector2(vm.x, hm.y));
            }
            //Łapa Л
            else if (list.Contains(new Vector2(0, 2)) && list.Contains(new Vector2(1, 2)) && list.Contains(new Vector2(2, 2)) && list.Contains(new Vector2(1, 1)) && list.Contains(new Vector2(1, 0))) {
                Get5LCross(new Vector2(vm.x, hm.y));
            }
            else {
                // Other shapes of five or more get only the base clear, retinted normalCross.
                foreach (var element in first) {
                    elements[element].Vanish(10);
                    elements[element].Sign(normalCross);
                }
            }
        }
    }

    /// <summary>
    /// GetSet takes the largest same-ID group from validateList and FindPattern handles it. Those
    /// cells then leave validateList, and the method recurses until none remain. Cells are grouped
    /// by ID alone, so two separate runs of the same pictogram form one group; for example, two
    /// rows of three are handled as a group of six.
    /// </summary>
    void DeleteValidator() {
        var matched = new List<Vector2>(GetSet(validateList));
        FindPattern(new List<Vector2>(matched));

        foreach (var cell in matched) {
            validateList.Remove(cell);
        }
        if (validateList.Count > 0) {
            DeleteValidator();
        }
    }

    /// <summary>
    /// Clears a full line through one randomly picked cell of the group. If the first two cells
    /// share x, the line is every y at that cell's x; otherwise it is every x at its y. Cells
    /// already being cleared are skipped, and each newly cleared cell adds points.
    /// </summary>
    void Get4Cross (List<Vector2> matched, int points) {
        int rand = UnityEngine.Random.Range(0, matched.Count);
        if (matched[0].x == matched[1].x) {
            for (int i = 0; i < columns; i++) {
                if (!elements[new Vector2(matched[rand].x, i)].duringClear) {
                    elements[new Vector2(matched[rand].x, i)].Vanish(points);
                    elements[new Vector2(matched[rand].x, i)].Sign(cross4);
                    this.points += points;
                }          
            }
        }
        else {
            for (int i = 0; i < rows; i++) {
                if (!elements[new Vector2(i, matched[rand].y)].duringClear) {
                    elements[new Vector2(i, matched[rand].y)].Vanish(points);
                    elements[new Vector2(i, matched[rand].y)].Sign(cross4);
                    this.points += points;
                } 
            }
        }
    }
    /// <summary>
    /// Clears every board cell that shares matched[0]'s ID and is not already being cleared,
    /// scoring 10 per cell on top of FindPattern's base score.
    /// </summary>
    void Get5Cross(List<Vector2> matched) {
        int cleared = 0;
        int groupID = elements[matched[0]].GetID();
        foreach (var v in elements.Values) {
            if (v.GetID() == groupID && !v.duringClear) {
                cleared += 1;
                v.Vanish(10);
                v.Sign(cross5);
            }
        }
        points += cleared * 10;
    }
    /// <summary>
    /// startVector is the group's (minX, minY). The 3 × 3 box from there is cleared cell by cell,
    /// skipping cells already being cleared, at 10 points each.
    /// </summary>
    void Get5LCross(Vector2 startVector) {
        int cleared = 0;
        for (var row = startVector.x; row < startVector.x + 3; row++) {
            for (var column = startVector.y; column < startVector.y + 3; column++) {
                if (!elements[new Vector2(row, column)].duringClear) {
                    elements[new Vector2(row, column)].Vanish(10);
                    elements[new Vector2(row, column)].Sign(cross5);
                    cleared += 1;
                }              
            }
        }
        points += cleared * 10;
    }

    void ActualizeMovesText () {
		movesText.text = "Ruchy: " + moves.ToString();
    }
    void ActualizePointsText () {
		pointsText.text = "Wynik: " + points.ToString();
        
        // The bar is full at 6000 points; for example, 1500 points gives 0.25, and higher scores
        // are clamped to 1.
        var fill = points / 6000f;
        if (fill > 1) {
            fill = 1;
        }
        scoreState.fillAmount = fill;
    }

    /// <summary>
    /// Tries swapping each cell with each orthogonal neighbour on a copy of the ID map, then
    /// rescans the copy for a run of rightAmount. The first swap that yields a run stores the hint
    /// in gossipMove and returns true. The method returns false only when no swap on the board
    /// makes a run. Work grows with the fourth power of the board side.
    /// </summary>
    public bool FindMoves () {
        foreach (var element in elements.Values) {
            // Removes any earlier hint tint.
            element.Sign(Color.white);
        }

        List<Vector2> findings = new List<Vector2>();
        
        List<Vector2> foundMoves = new List<Vector2>();

        Dictionary<Vector2, int> states = new Dictionary<Vector2, int>();
        foreach (var element in elements.Keys) {
            states.Add(element, elements[element].GetID());
        }

        for (int i = 0; i < rows; i++) {
            for (int j = 0; j < columns; j++) {
                foreach (var change in changes) {
                    var neighbour = new Vector2(i + change.x, j + change.y);

                    var newStates = new Dictionary<Vector2, int>(states);

                    // Neighbours outside the board are skipped.
                    if (newStates.ContainsKey(new Vector2(i + change.x, j + change.y))) {
                        var tempState = newStates[new Vector2(i, j)];
                        var nextState = newStates[neighbour];
                        newStates[new Vector2(i, j)] = nextState;
                        newStates[neighbour] = tempState;
                    }
                    else {
                        continue;
                    }
                    
                    // Row scan with the same run tracking as CheckStructure. The found check runs
                    // after each x line, so a run is reported before later lines are scanned.
                    for (int k = 0; k < rows; k++) {
                        for (int l = 0; l < columns; l++) {
                            int iD = newStates[new Vector2(k, l)];

                            if (findings.Count > 0) {
                                if (newStates[findings[findings.Count - 1]] != iD) {
                                    findings.Clear();
                                    findings.Add(new Vector2(k, l));
                                }
                                else {
                                    findings.Add(new Vector2(k, l));
                                }
                            }
                            else {
                                findings.Add(new Vector2(k, l));
                            }

                            if (findings.Count > rightAmount - 1) {
                                foreach (var f in findings) {
                                    if (!foundMoves.Contains(f)) {
                                        foundMoves.Add(f);
                                    }
                                }
                            }
                        }

                        // Adds the swapped pair to the hint. GetSet groups by the current board
                        // IDs, not the swapped ones, and keeps only the largest group.
                        if (foundMoves.Count > 0) {
                            if (!foundMoves.Contains(new Vector2(i, j))) {
                                foundMoves.Add(new Vector2(i, j));
                            }
                            if (!foundMoves.Contains(neighbour)) {
                                foundMoves.Add(neighbour);
                            }
                            gossipMove = new List<Vector2>(GetSet(foundMoves));
                            foundMoves.Clear();
                            return true;
                        }

                        // Keeps run state from carrying into the next line.
                        findings.Clear();
                    }
                    
                    // Column scan with the same logic: y is fixed and x walks.
                    for (int k = 0; k < columns; k++) {
                        for (int l = 0; l < rows; l++) {
                            int iD = newStates[new Vector2(l, k)];

                            if (findings.Count > 0) {
                                if (newStates[findings[findings.Count - 1]] != iD) {
                                    findings.Clear();
                                    findings.Add(new Vector2(l, k));
                                }
                                else {
                                    findings.Add(new Vector2(l, k));
                                }
                            }
                            else {
                                findings.Add(new Vector2(l, k));
                            }

                            if (findings.Count > rightAmount - 1) {
                                foreach (var f in findings) {
                                    if (!foundMoves.Contains(f)) {
                                        foundMoves.Add(f);
                                    }
                                }
                            }
                        }

                        if (foundMoves.Count > 0) {
                            if (!foundMoves.Contains(new Vector2(i, j))) {
                                foundMoves.Add(new Vector2(i, j));
                            }
                            if (!foundMoves.Contains(neighbour)) {
                                foundMoves.Add(neighbour);
                            }
                            gossipMove = new List<Vector2>(GetSet(foundMoves));
                            foundMoves.Clear();
                            return true;
                        }
                        findings.Clear();
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Groups cells by current pictogram ID and returns the largest group, so the list must not be
    /// empty. Ties go to the ID seen first, since OrderByDescending is stable; for example, three
    /// ID-7 cells followed by three ID-2 cells returns the ID-7 cells.
    /// </summary>
    List<Vector2> GetSet (List<Vector2> list) {
        var collection = new Dictionary<int, List<Vector2>>();

        foreach (var vector in list) {
            var state = elements[vector].GetID();
            if (collection.ContainsKey(state)) {
                collection[state].Add(vector);
            }
            else {
                collection.Add(state, new List<Vector2>());
                collection[state].Add(vector);
            }
        }
        return new List<Vector2>(collection.Values.OrderByDescending(o => o.Count).ToList()[0]);
    }

    /// <summary>
    /// Input is ignored while a clear is pending. The first click selects a cell. The second swaps
    /// only if it is exactly one step away orthogonally, since diagonal neighbours are about 1.41
    /// away. Either way both highlights and the selection are reset, so clicking the same cell
    /// again deselects it.
    /// </summary>
    public void Click(Vector2 v) {
        if (deleteList.Count == 0) {
            if (clicks.Count == 0) {
                elements[v].Sign(Color.gray);
                clicks.Add(v);
                return;
            }
            
            if (Vector2.Distance(clicks[0], v) == 1) {
                StartCoroutine(SwitchWithDelay(clicks[0], v));
            }
            elements[v].Sign(Color.white);
            elements[clicks[0]].Sign(Color.white);
            clicks.Clear();
        }
    }


    /// <summary>
    /// Swaps the two IDs across a frame boundary and keeps the swap only if it creates a run;
    /// otherwise the original IDs are restored.
    /// </summary>
    IEnumerator SwitchWithDelay(Vector2 v1, Vector2 v2) {
        var id1 = elements[v1].GetID();
        var id2 = elements[v2].GetID();
        elements[v1].Reset();
        elements[v2].Reset();
        yield return new WaitForEndOfFrame();
        elements[v1].Initialize(id2, false);
        elements[v2].Initialize(id1, false);

        if (!CheckStructure()) {
            elements[v1].Reset();
            elements[v2].Reset();
            yield return new WaitForEndOfFrame();
            elements[v1].Initialize(id1, true);
            elements[v2].Initialize(id2, true);
        }
        else {
            // SetGossipTimer runs before moves is decremented, so with one move left its end check
            // still sees 1. The end dialog comes from a later SetGossipTimer call, such as the one
            // after the refill settles.
            SetGossipTimer();
            moves--;
            ActualizeMovesText();
        }
        isSwaping = false;
    }

    public void ConfirmBack() {
        PELVIREX.UI.Dialogs.PopUpYesNo.Create("Czy przerwać rozgrywkę i powrócić do okna głównego?", null, () => {
            Disable();
            View_Menu.Instance.Enable();
        }, 0);
    }

    /// <summary>
    /// Called per cell. Once the last pending cell is removed, gravity and refill start; a list
    /// that is already empty at call time also triggers Reorder.
    /// </summary>
    public void ActualizeDeleteList(Vector2 v) {
        if (deleteList.Contains(v)) {
            deleteList.Remove(v);
        }

        if (deleteList.Count == 0) {
            Reorder();
        }
    }

    /// <summary>
    /// Moves cells toward higher x in each y line. Scanning x downward, each empty cell takes the
    /// nearest non-empty cell at a lower x, which is then reset. For example, x 0..3 holding A,
    /// empty, B, empty becomes empty, empty, A, B.
    /// </summary>
    public void Reorder() {
        var endColumn = columns - 1;
        for (int row = 0; row < rows; row++) {
            for (int column = endColumn; column >= 0; column--) {
                if (elements[new Vector2(column, row)].isEmpty) {
                    for (int _column = column; _column >= 0; _column--) {
                        if (!elements[new Vector2(_column, row)].isEmpty) {
                            var _state = elements[new Vector2(_column, row)].GetID();
                            elements[new Vector2(_column, row)].Reset();
                            elements[new Vector2(column, row)].Initialize(_state, false);
                            elements[new Vector2(column, row)].PlayAnimation();
                            break;
                        }
                    }
                }
            }
        }
        FillGaps();
    }

    /// <summary>
    /// Gives every empty cell a random pictogram. If any cell was filled, the board is checked
    /// again through PELVIREX.CommonManager.Coroutine with 0.5f. New runs repeat the clear cycle,
    /// and a board with no runs is searched for moves as in Generate.
    /// </summary>
    public void FillGaps() {
        bool isGap = false;
        int deletedAmount = 0;
        for (int column = 0; column < columns; column++) {
            for (int row = 0; row < rows; row++) {
                var el = elements[new Vector2(row, column)];
                if (el.isEmpty) {
                    deletedAmount++;
                    isGap = true;
                    el.Initialize(GetPictogramWithTexture(), false);
                    el.PlayAnimation();
                }
            }
        }
        if (isGap) {
            PELVIREX.CommonManager.Coroutine(() => {
                if (!CheckStructure()) {
                    if (!FindMoves()) {
                        PELVIREX.UI.Dialogs.Information.Create("Informacja", "Brak ruchów!", () => {
                            StartCoroutine(Generate());
                        }, PELVIREX.UI.Dialogs.Information.InfoType.Info);
                    }
                    else {
                        SetGossipTimer();
                    }
                }
            },0.5f);
        }
    }
    /// <summary>
    /// Restarts the hint countdown and ends the round when no moves remain. One dialog choice
    /// reports points through EndCallback and closes; the other restarts with Disable then Enable.
    /// </summary>
    void SetGossipTimer() {
        gossipTimer = 0f;
        enabled = true;
        if (moves < 1) {
			PELVIREX.UI.Dialogs.PopUpYesNo.Create("Wynik: " + points.ToString() + ". Koniec ruchów - czy rozpocząć nową rozgrywkę?", () => {
                EndCallback((float)points, true);
                Disable();
            }, () => {
                Disable();
                Enable();
            }, 0);
        }
    }
    /// <summary>
    /// Destroys the loaded textures and leaves both dictionaries empty.
    /// </summary>
    public void Clear () {
        foreach (CandyElement el in elements.Values) {
            el.Clear();
        }
        foreach (var text in textures.Values) {
            Destroy(text);
        }
        textures.Clear();
        elements.Clear();
    }
    /// <summary>
    /// Closing the view also releases the board and the textures.
    /// </summary>
    public override void Disable () {
        base.Disable();
        Clear();
    }
}
/// <summary>
/// Pairs a vector with an isSet flag, which starts false.
/// </summary>
public class Vector2Valid {
    public bool isSet;
    public Vector2 vector;
    public Vector2Valid(Vector2 vector) {
        this.vector = vector;
    }
}
