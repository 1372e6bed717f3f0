// Stand-in for the game's own types that the mod, the start and the tests use: one peer that owns all it places.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Keeps its values apart by type, so one key can hold a string and an int; a bool is kept as an int.
public class ZDO
{
    readonly Dictionary<(string, Type), object> values = new();

    public void Set<T>(string name, T value) => values[(name, typeof(T))] = value;
    public void Set(string name, bool value) => Set(name, value ? 1 : 0);
    T Get<T>(string name, T defaultValue) => values.TryGetValue((name, typeof(T)), out var v) ? (T)v : defaultValue;
    public string GetString(string name, string defaultValue) => Get(name, defaultValue);
    public int GetInt(string name, int defaultValue) => Get(name, defaultValue);
    public long GetLong(string name, long defaultValue) => Get(name, defaultValue);
    public bool GetBool(string name, bool defaultValue) => GetInt(name, defaultValue ? 1 : 0) != 0;
}

public class ZNetView : MonoBehaviour
{
    const long PeerId = 1;
    public ZDO m_zdo;
    Dictionary<string, Action<long>> rpcs;

    void Awake()
    {
        m_zdo = new ZDO();
        rpcs = new();
    }

    public bool IsValid() => m_zdo != null;
    /// <summary>
    /// Always true here, unlike the game's ZNetView, which asks its ZDO whether the local peer owns
    /// it.
    /// </summary>
    public bool IsOwner() => true;
    public void Register(string name, Action<long> handler) => rpcs[name] = handler;
    /// <summary>
    /// Ignores the parameters and calls the local handler at once with peer 1, unlike the game,
    /// which routes the call over the network.
    /// </summary>
    public void InvokeRPC(string method, params object[] parameters) => rpcs[method](PeerId);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();
    public Dictionary<int, GameObject> m_namedPrefabs = new();

    public void Awake()
    {
        instance = this;
        foreach (var prefab in m_prefabs) m_namedPrefabs.Add(prefab.name.GetStableHashCode(), prefab);
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.GetValueOrDefault(name.GetStableHashCode());
    public void Destroy(GameObject go) => UnityEngine.Object.Destroy(go);
}

public static class StringExtensions
{
    public static int GetStableHashCode(this string str)
    {
        int hash = 17;
        foreach (char c in str) hash = hash * 31 + c;
        return hash;
    }
}

public class EnvMan
{
    public static EnvMan instance = new();
    public double m_totalSeconds;
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

// Keeps the last request; the host, as the player pressing Enter, passes the typed text to m_receiver.SetText.
public class TextInput
{
    public static TextInput instance = new();
    public TextReceiver m_receiver;
    public string m_topic;

    public void RequestText(TextReceiver receiver, string topic, int charLimit)
    {
        m_receiver = receiver;
        m_topic = topic;
    }
}

public class Localization
{
    public static Localization instance = new();
    readonly Dictionary<string, string> words = new();

    void AddWord(string key, string value) => words[key] = value;
    public string Localize(string text) => text.StartsWith('$') && words.TryGetValue(text[1..], out var word) ? word : text;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();

        public class SharedData { public PieceTable m_buildPieces; }
    }
}

public class PieceTable { public List<GameObject> m_pieces = new(); }

public class Container : MonoBehaviour
{
    public string m_name;
    public Inventory m_inventory;

    void Awake() => m_inventory = new Inventory();

    public bool Interact() => true;
}

public class Inventory
{
    public readonly List<(GameObject prefab, int amount)> m_items = new();

    public void RemoveAll() => m_items.Clear();
    public void AddItem(GameObject prefab, int amount) => m_items.Add((prefab, amount));
}

public class Piece : MonoBehaviour { public string m_name; }

public class Player
{
    public static bool m_debugMode;

    public bool PlacePiece(Piece piece)
    {
        UnityEngine.Object.Instantiate(piece.gameObject);
        return true;
    }
}

public class Terminal
{
    public InputField m_input = new();
    public readonly List<string> m_output = new();

    public void AddString(string text) => m_output.Add(text);
    public void InputText() => AddString(m_input.text);
}
