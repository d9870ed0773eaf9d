// Stand-in for the game's HUD, messages, chat, map, menu and the other screens that take the
// player's attention.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_crosshair;
    public GameObject m_crosshairBow;
    public GameObject m_pieceHealthRoot;
    public Text m_hoverName;
    public BuildUi m_buildUi = new BuildUi();

    /// <summary>
    /// The name of what the crosshair rests on.
    /// </summary>
    public string m_hoverTarget = string.Empty;

    void Awake()
    {
        instance = this;
        m_crosshair = new GameObject("Crosshair");
        m_crosshairBow = new GameObject("CrosshairBow");
        m_pieceHealthRoot = new GameObject("PieceHealth");
        m_hoverName = new GameObject("HoverName").AddComponent<Text>();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        UpdateCrosshair();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateCrosshair()
    {
        m_crosshair.SetActive(true);
        m_crosshairBow.SetActive(true);
        m_pieceHealthRoot.SetActive(true);
        m_hoverName.text = m_hoverTarget;
    }

    public class BuildUi
    {
        public bool SearchFieldFocused;
    }
}

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;

    public readonly Queue<string> m_unlockMessages = new Queue<string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void QueueUnlockMsg(Sprite icon, string topic, string description)
    {
        string text = Localization.instance?.Localize(topic + ": " + description) ?? description;
        m_unlockMessages.Enqueue(text);
        System.Console.WriteLine($"[Message:Game] {text}");
    }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;

    bool m_focused;

    public bool HasFocus()
    {
        return m_focused;
    }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        if (ZInput.GetButtonDown("Chat"))
        {
            m_focused = !m_focused;
        }
    }
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;

    public MapMode m_mode = MapMode.Small;

    /// <summary>
    /// True while a map pin's name is being typed.
    /// </summary>
    public bool m_nameInput;

    public enum MapMode
    {
        None,
        Small,
        Large
    }

    public static bool IsOpen()
    {
        return instance != null && instance.m_mode == MapMode.Large;
    }

    public static bool InTextInput()
    {
        return IsOpen() && instance.m_nameInput;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMapMode(MapMode mode)
    {
        m_mode = mode;
    }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        if (ZInput.GetButtonDown("Map"))
        {
            SetMapMode(m_mode == MapMode.Large ? MapMode.Small : MapMode.Large);
        }
    }
}

public class Menu : MonoBehaviour
{
    static Menu instance;

    bool m_visible;

    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        if (ZInput.GetButtonDown("Menu"))
        {
            m_visible = !m_visible;
        }
    }
}

/// <summary>
/// Exists only while the settings screen is open.
/// </summary>
public class Settings : MonoBehaviour
{
    public static Settings instance;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}

// Each of these screens is visible while an active one exists.
public class UnifiedPopup : MonoBehaviour
{
    public static bool IsVisible()
    {
        return Screens.AnyOpen<UnifiedPopup>();
    }
}

public class Feedback : MonoBehaviour
{
    public static bool IsVisible()
    {
        return Screens.AnyOpen<Feedback>();
    }
}

public class ConnectPanel : MonoBehaviour
{
    public static bool IsVisible()
    {
        return Screens.AnyOpen<ConnectPanel>();
    }
}

public class TextInput : MonoBehaviour
{
    public static bool IsVisible()
    {
        return Screens.AnyOpen<TextInput>();
    }
}

public class Console : MonoBehaviour
{
    public static bool IsVisible()
    {
        return Screens.AnyOpen<Console>();
    }
}

static class Screens
{
    public static bool AnyOpen<T>() where T : Behaviour
    {
        return Resources.FindObjectsOfTypeAll<T>().Any(screen => screen.isActiveAndEnabled);
    }
}
