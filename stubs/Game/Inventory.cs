// Stand-in for the game's items, pieces, item database and inventory screen. Each inventory input
// method does its small thing on a plain inventory. Methods that Harmony patches are kept from
// being inlined into their callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public float m_durability = 100f;

        public Sprite GetIcon()
        {
            // Here there is one icon; the game's item data keeps several icons and returns the one
            // for the item's variant.
            return m_shared.m_icon;
        }

        public class SharedData
        {
            public string m_name;
            public Sprite m_icon;
        }
    }
}

public class Piece : MonoBehaviour
{
    public string m_name;
    public Sprite m_icon;
}

public class ObjectDB : Singleton<ObjectDB>
{
    public List<GameObject> m_items = new List<GameObject>();
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();
}

public class InventoryGui : Singleton<InventoryGui>
{
    public Inventory m_playerInventory = new Inventory();
    public Inventory m_containerInventory = new Inventory();
    public ItemDrop.ItemData m_dragItem;
    public Inventory m_dragInventory;
    public int m_dragAmount;
    public Vector2 m_dragPosition;
    public string m_selectedRecipe;
    public bool m_crafting;
    public bool m_craftButtonHeld;
    public ItemDrop.ItemData m_splitItem;
    public int m_splitAmount;
    public Toggle m_toggle;
    public Slider m_slider;
    public Scrollbar m_scrollbar;
    public ScrollRect m_scrollRect;

    readonly List<GameObject> m_elements = new List<GameObject>();
    bool m_visible;

    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCraftPointerExit()
    {
        m_craftButtonHeld = false;
    }

    protected override void Awake()
    {
        base.Awake();

        // The screen's UI elements, in screen coordinates (y up) over the lower half: the player's
        // grid in its left half (a press on it picks up its first item, or puts down the one
        // being dragged), and a control of each kind beside it.
        AddElement<Button>("InventoryGrid", new Rect(0f, 0f, 960f, 540f)).onClick =
            () => OnSelectedItem(m_playerInventory.m_items.FirstOrDefault());
        m_toggle = AddElement<Toggle>("Toggle", new Rect(1000f, 460f, 200f, 40f));
        m_slider = AddElement<Slider>("Slider", new Rect(1000f, 400f, 400f, 30f));
        m_scrollbar = AddElement<Scrollbar>("Scrollbar", new Rect(1860f, 40f, 30f, 460f));
        m_scrollRect = AddElement<ScrollRect>("ScrollRect", new Rect(1000f, 40f, 800f, 320f));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        m_elements.ForEach(Destroy);
    }

    T AddElement<T>(string name, Rect area) where T : Component
    {
        GameObject element = new GameObject(name);
        element.AddComponent<RectTransform>().rect = area;
        element.SetActive(false);
        m_elements.Add(element);
        return element.AddComponent<T>();
    }

    void Update()
    {
        if (ZInput.GetButtonDown("Inventory"))
        {
            m_visible = !m_visible;
        }

        m_elements.ForEach(element => element.SetActive(m_visible));
        if (m_visible)
        {
            UpdateGamepad();
            UpdateSplitDialog();
            UpdateItemDrag();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnSelectedItem(ItemDrop.ItemData item)
    {
        if (m_dragItem != null)
        {
            SetupDragItem(null, null, 1);
        }
        else if (item != null)
        {
            SetupDragItem(item, m_playerInventory, item.m_stack);
        }
    }

    /// <summary>
    /// Releasing the dragged item on a stack of the same item merges the two.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnReleasedItem(ItemDrop.ItemData target)
    {
        if (m_dragItem != null && target != null && target != m_dragItem &&
            target.m_shared.m_name == m_dragItem.m_shared.m_name)
        {
            target.m_stack += m_dragAmount;
            m_dragInventory.m_items.Remove(m_dragItem);
        }

        SetupDragItem(null, null, 1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnRightClickItem(ItemDrop.ItemData item)
    {
        // Using an item takes one from its stack.
        if (item != null && --item.m_stack <= 0)
        {
            // Here the stack only shrinks; the game's right click has the local player use or
            // equip the item.
            m_playerInventory.m_items.Remove(item);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnTakeAll()
    {
        m_playerInventory.m_items.AddRange(m_containerInventory.m_items);
        m_containerInventory.m_items.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnStackAll()
    {
        // Moves each item the container already holds a stack of.
        foreach (ItemDrop.ItemData item in m_playerInventory.m_items.ToList())
        {
            if (m_containerInventory.m_items.Any(stack => stack.m_shared.m_name == item.m_shared.m_name))
            {
                m_playerInventory.m_items.Remove(item);
                m_containerInventory.m_items.Add(item);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnDropOutside()
    {
        m_dragInventory?.m_items.Remove(m_dragItem);
        SetupDragItem(null, null, 1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnSelectedRecipe(string recipe)
    {
        m_selectedRecipe = recipe;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnCraftPressed()
    {
        m_crafting = m_selectedRecipe != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnCraftCancelPressed()
    {
        m_crafting = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnCraftPointerDown()
    {
        m_craftButtonHeld = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnRepairPressed()
    {
        foreach (ItemDrop.ItemData item in m_playerInventory.m_items)
        {
            // Every item is mended here; the game's repair button mends one item per press, and
            // only an item the nearby crafting station can repair.
            item.m_durability = 100f;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnSplitOk()
    {
        if (m_splitItem == null)
        {
            return;
        }

        m_splitItem.m_stack -= m_splitAmount;
        m_playerInventory.m_items.Add(new ItemDrop.ItemData { m_shared = m_splitItem.m_shared, m_stack = m_splitAmount });
        m_splitItem = null;
    }

    /// <summary>
    /// The gamepad's select button presses on the first slot.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateGamepad()
    {
        if (Input.GetKeyDown(KeyCode.JoystickButton0))
        {
            OnSelectedItem(m_playerInventory.m_items.FirstOrDefault());
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateSplitDialog()
    {
        if (m_splitItem != null)
        {
            m_splitAmount = Math.Max(1, Math.Min(m_splitAmount, m_splitItem.m_stack - 1));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateItemDrag()
    {
        if (m_dragItem != null)
        {
            m_dragPosition = Input.mousePosition;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
    }
}
