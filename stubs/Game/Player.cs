// Stand-in for the game's player and its input: the character's custom data kept in a character
// file, and the input gates that the plug-in patches. Methods that Harmony patches are kept from
// being inlined into their callers, where a patch would not reach them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();

    /// <summary>
    /// Stand-in only: what TakeInput answered this frame.
    /// </summary>
    public bool InputTaken { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(string characterFile)
    {
        File.WriteAllLines(characterFile, m_customData.Select(pair => Encode(pair.Key) + " " + Encode(pair.Value)));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(string characterFile)
    {
        m_customData.Clear();
        foreach (string[] pair in File.ReadAllLines(characterFile).Select(line => line.Split(' ')))
        {
            if (pair.Length == 2)
            {
                m_customData[Decode(pair[0])] = Decode(pair[1]);
            }
        }
    }

    void Update()
    {
        InputTaken = TakeInput();
    }

    void OnDestroy()
    {
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool TakeInput()
    {
        return !Menu.IsVisible() && !(Chat.instance != null && Chat.instance.HasFocus());
    }

    // Base64 keeps spaces and newlines inside keys and values from breaking the file's lines.
    static string Encode(string text)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    static string Decode(string text)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(text));
    }
}

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Stand-in only: what TakeInput answered this frame.
    /// </summary>
    public bool InputTaken { get; private set; }

    void Update()
    {
        InputTaken = TakeInput(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool TakeInput(bool look)
    {
        return Player.m_localPlayer != null && !Menu.IsVisible();
    }
}

public class GameCamera : MonoBehaviour
{
    public float m_distance = 4f;

    void Update()
    {
        UpdateMouseCapture();
        m_distance = Mathf.Clamp(m_distance - ZInput.GetMouseScrollWheel(), 1f, 10f);
    }

    /// <summary>
    /// In play the cursor is locked and hidden; the inventory, the menu and the large map free it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateMouseCapture()
    {
        bool free = InventoryGui.IsVisible() || Menu.IsVisible() || Minimap.IsOpen();
        Cursor.lockState = free ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = free;
    }
}

public static class ZInput
{
    static readonly Dictionary<string, KeyCode> Buttons = new Dictionary<string, KeyCode>
    {
        { "Chat", KeyCode.Return },
        { "Map", KeyCode.M },
        { "Inventory", KeyCode.Tab },
        { "Menu", KeyCode.Escape }
    };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonDown(string name)
    {
        return Buttons.TryGetValue(name, out KeyCode key) && Input.GetKeyDown(key);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float GetMouseScrollWheel()
    {
        return Input.mouseScrollDelta.y;
    }
}
