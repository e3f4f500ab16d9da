using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PELVIREX;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The games menu. A game's button (EntertaimentElement) opens its info panel: title,
/// description, one button per level and the game's local ranking. A level button starts the
/// game (IEntertiment on the element's enterteimentObject); the game reports back
/// (points[, more is better[, unit]]), the result goes into the ranking and the menu comes back.
/// Rankings are kept per game in persistentDataPath/Entertaiment/&lt;title&gt; as a JSON array of
/// {"nickName", "points", "unit"} (strings), best first, at most maxPositions.
/// </summary>
public class View_Entertaiment : View
{
    const int maxPositions = 10;

    public GameObject infoPanel;
    public Text infoTitle;
    public Text infoDescription;
    public Transform levelsParent;
    public GameObject levelButtonPrefab;
    public Color levelButtonColor = Color.white;
    public Transform rankingParent;
    public GameObject rankingPositionPrefab;

    EntertaimentElement current;
    List<GameObject> infoObjects = new List<GameObject>();

    private static View_Entertaiment instance;
    public static View_Entertaiment Instance
    {
        get
        {
            if (instance == null) instance = Resources.FindObjectsOfTypeAll(typeof(View_Entertaiment))[0] as View_Entertaiment;
            return instance;
        }
    }

    public override void Enable()
    {
        base.Enable();
        CloseInfo();
    }

    public static void OpenInfo(EntertaimentElement element)
    {
        Instance.OpenInfoSelf(element);
    }

    void OpenInfoSelf(EntertaimentElement element)
    {
        ClearInfo();
        current = element;
        infoTitle.text = element.title;
        infoDescription.text = element.description;

        foreach (EntertaimentLevel level in element.levels)
        {
            GameObject go = Instantiate(levelButtonPrefab, levelsParent);
            go.SetActive(true);
            go.GetComponent<EntertaimentLvlBtn>().Init(level.value, StartLevel, level.description, levelButtonColor);
            infoObjects.Add(go);
        }

        JSONObject ranking = LoadRanking(element.title);
        if (ranking.list != null && ranking.list.Count > 0)
        {
            for (int i = 0; i < ranking.list.Count; i++)
                AddPosition().Init(i, ranking.list[i]);
        }
        else
            AddPosition().Init("Brak wyników");

        infoPanel.SetActive(true);
    }

    EntertaimentPosition AddPosition()
    {
        GameObject go = Instantiate(rankingPositionPrefab, rankingParent);
        go.SetActive(true);
        infoObjects.Add(go);
        return go.GetComponent<EntertaimentPosition>();
    }

    public void CloseInfo()
    {
        ClearInfo();
        infoPanel.SetActive(false);
    }

    void ClearInfo()
    {
        foreach (GameObject go in infoObjects)
            Destroy(go);
        infoObjects.Clear();
    }

    /// <summary>
    /// Starts the open game at the level's value.
    /// </summary>
    void StartLevel(int value)
    {
        EntertaimentElement game = current;
        IEntertiment entertaiment = game.enterteimentObject.GetComponent<IEntertiment>();
        Disable();
        entertaiment.StartGame(value, (object[] results) => GameEnded(game, results));
    }

    /// <summary>
    /// results: points, whether more points are better (default yes), unit. A call with the
    /// points only (a cancelled game) records nothing.
    /// </summary>
    void GameEnded(EntertaimentElement game, object[] results)
    {
        if (results != null && results.Length >= 2)
        {
            float points = System.Convert.ToSingle(results[0]);
            bool moreIsBetter = results[1] is bool ? (bool)results[1] : true;
            string unit = results.Length > 2 && results[2] != null ? results[2].ToString() : "pkt";
            AddToRanking(game.title, points, moreIsBetter, unit);
        }
        Enable();
        OpenInfoSelf(game);
    }

    static string RankingPath(string title)
    {
        return Path.Combine(Path.Combine(Application.persistentDataPath, "Entertaiment"), title);
    }

    static JSONObject LoadRanking(string title)
    {
        string text = IO.ReadFromFile(RankingPath(title));
        return string.IsNullOrEmpty(text) ? new JSONObject() : new JSONObject(text);
    }

    static void AddToRanking(string title, float points, bool moreIsBetter, string unit)
    {
        JSONObject ranking = LoadRanking(title);
        List<JSONObject> positions = ranking.list != null ? new List<JSONObject>(ranking.list) : new List<JSONObject>();

        JSONObject position = new JSONObject();
        position.AddField("nickName", string.IsNullOrEmpty(UserConfig.USER_NAME) ? "Gracz" : UserConfig.USER_NAME);
        position.AddField("points", points.ToString(CultureInfo.InvariantCulture));
        position.AddField("unit", unit);
        positions.Add(position);

        positions = (moreIsBetter
            ? positions.OrderByDescending(p => ParsePoints(p))
            : positions.OrderBy(p => ParsePoints(p))).Take(maxPositions).ToList();

        JSONObject result = new JSONObject();
        foreach (JSONObject p in positions)
            result.Add(p);

        IO.SaveToFile(RankingPath(title), result.ToString());
    }

    static float ParsePoints(JSONObject position)
    {
        float value;
        float.TryParse(position["points"].str, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        return value;
    }
}
