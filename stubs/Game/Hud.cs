// Stand-in for the game's HUD, messages, chat, map, menu and the other screens that take the
// player's attention.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Hud : Singleton<Hud>
{
    public GameObject m_crosshair;
    public GameObject m_crosshairBow;
    public GameObject m_pieceHealthRoot;
    public Text m_hoverName;
    public BuildUi m_buildUi = new BuildUi();

    /// <summary>
    /// The name of what the crosshair rests on.
    /// </summary>
    public string m_hoverTarget = string.Empty;

    protected override void Awake()
    {
        base.Awake();
        m_crosshair = new GameObject("Crosshair");
        m_crosshairBow = new GameObject("CrosshairBow");
        m_pieceHealthRoot = new GameObject("PieceHealth");
        m_hoverName = new GameObject("HoverName").AddComponent<Text>();
    }

    void Update()
    {
        UpdateCrosshair();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateCrosshair()
    {
        // Here every part is shown on every frame and the hover text is m_hoverTarget; the game's
        // method shows the bow crosshair and piece health only when they apply, and takes the
        // hover text from what the player looks at.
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

public class MessageHud : Singleton<MessageHud>
{
    public readonly Queue<string> m_unlockMessages = new Queue<string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void QueueUnlockMsg(Sprite icon, string topic, string description)
    {
        // The icon is ignored here and the text also goes to standard output; the game's method
        // keeps the icon with the message to show it on screen.
        string text = Localization.instance?.Localize(topic + ": " + description) ?? description;
        m_unlockMessages.Enqueue(text);
        System.Console.WriteLine($"[Message:Game] {text}");
    }
}

public class Chat : Singleton<Chat>
{
    bool m_focused;

    public bool HasFocus()
    {
        return m_focused;
    }

    void Update()
    {
        if (ZInput.GetButtonDown("Chat"))
        {
            m_focused = !m_focused;
        }
    }
}

public class Minimap : Singleton<Minimap>
{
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

    void Update()
    {
        if (ZInput.GetButtonDown("Map"))
        {
            SetMapMode(m_mode == MapMode.Large ? MapMode.Small : MapMode.Large);
        }
    }
}

public class Menu : Singleton<Menu>
{
    bool m_visible;

    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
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
public class Settings : Singleton<Settings>
{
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

/// <summary>
/// The game's screens and managers keep their one live instance in a static field.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    public static T instance;

    protected virtual void Awake()
    {
        instance = (T)this;
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}

static class Screens
{
    public static bool AnyOpen<T>() where T : Behaviour
    {
        return Resources.FindObjectsOfTypeAll<T>().Any(screen => screen.isActiveAndEnabled);
    }
}
