/*
 * Harmony patches that tie the game to the journal HUD. While DiscoveryHud reports that it owns
 * focus or blocks gameplay, prefixes skip inventory, camera, crosshair and standard UI control
 * methods, and other patches force player input, scroll wheel and chat button results off.
 * Player.Load and Player.Save hooks load and store the local player's journal, and a postfix on
 * the unlock message queue records recognised unlocks in DiscoveryManager. A prefix that returns
 * false skips the original method, which is how most of the blocking works.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DiscoveryJournal.Models;
using DiscoveryJournal.UI;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DiscoveryJournal.Patches
{
    [HarmonyPatch]
    internal static class InventoryInputPatch
    {
        private static readonly string[] InputMethodNames =
        {
            "OnSelectedItem",
            "OnReleasedItem",
            "OnRightClickItem",
            "OnTakeAll",
            "OnStackAll",
            "OnDropOutside",
            "OnSelectedRecipe",
            "OnCraftPressed",
            "OnCraftCancelPressed",
            "OnCraftPointerDown",
            "OnRepairPressed",
            "OnSplitOk",
            "UpdateGamepad",
            "UpdateSplitDialog"
        };

        /// <summary>
        /// Names are resolved at patch time; any the game does not define is logged and left
        /// unpatched, so the rest still apply.
        /// </summary>
        private static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (string methodName in InputMethodNames)
            {
                MethodInfo method = AccessTools.Method(typeof(InventoryGui), methodName);
                if (method == null)
                {
                    Plugin.Log?.LogWarning($"Inventory input patch: {nameof(InventoryGui)}.{methodName} was not found.");
                    continue;
                }

                yield return method;
            }
        }

        /// <summary>
        /// Skips every listed InventoryGui method while the journal owns focus, so clicks, crafting
        /// and gamepad updates do not reach the inventory behind it.
        /// </summary>
        [HarmonyPrefix]
        private static bool Prefix()
        {
            return !DiscoveryHud.OwnsUiFocus;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "UpdateItemDrag")]
    internal static class InventoryItemDragPatch
    {
        /// <summary>
        /// Built once when the class initialises; stays null when SetupDragItem is missing or
        /// cannot be bound, and then only the pointer-exit call and the skip below take effect.
        /// </summary>
        private static readonly Action<InventoryGui, ItemDrop.ItemData, Inventory, int> SetupDragItem =
            CreateSetupDragItemDelegate();

        [HarmonyPrefix]
        private static bool Prefix(InventoryGui __instance)
        {
            if (!DiscoveryHud.OwnsUiFocus)
            {
                return true;
            }

            // Explicitly clear the vanilla drag state instead of only skipping the update.
            SetupDragItem?.Invoke(__instance, null, null, 1);
            // Also calls OnCraftPointerExit before skipping the original drag update.
            __instance.OnCraftPointerExit();
            return false;
        }

        private static Action<InventoryGui, ItemDrop.ItemData, Inventory, int> CreateSetupDragItemDelegate()
        {
            MethodInfo method = AccessTools.Method(
                typeof(InventoryGui),
                "SetupDragItem",
                new[] { typeof(ItemDrop.ItemData), typeof(Inventory), typeof(int) });

            if (method == null)
            {
                Plugin.Log?.LogWarning($"Inventory drag patch: {nameof(InventoryGui)}.SetupDragItem was not found.");
                return null;
            }

            try
            {
                // An open delegate that takes the InventoryGui instance as its first argument, so
                // one delegate serves any instance.
                return AccessTools.MethodDelegate<Action<InventoryGui, ItemDrop.ItemData, Inventory, int>>(method);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning($"Inventory drag patch initialization failed: {ex.Message}");
                return null;
            }
        }
    }

    [HarmonyPatch(typeof(Minimap), nameof(Minimap.SetMapMode), new[] { typeof(Minimap.MapMode) })]
    internal static class MinimapSetMapModePatch
    {
        // Only Large requests are refused; other modes, and any request while the search field is
        // unfocused, reach the original.
        [HarmonyPrefix]
        private static bool Prefix(Minimap.MapMode mode)
        {
            // Ignore Large-map requests while the Journal search field is focused.
            return !(DiscoveryHud.IsSearchFocused && mode == Minimap.MapMode.Large);
        }
    }

    [HarmonyPatch]
    internal static class PlayerPersistencePatch
    {
        /// <summary>
        /// Postfix, so vanilla Load has already filled m_customData; Load calls on other players
        /// are ignored.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.Load))]
        [HarmonyPostfix]
        private static void PlayerLoadPostfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer)
            {
                return;
            }

            Core.DiscoveryPersistence.LoadFromPlayer(__instance);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Save))]
        [HarmonyPrefix]
        private static void PlayerSavePrefix(Player __instance)
        {
            if (__instance != Player.m_localPlayer)
            {
                return;
            }

            // The vanilla save method persists this dictionary, so add the final state just
            // before it writes the character file.
            Core.DiscoveryPersistence.SaveToPlayer(__instance);
        }
    }

    [HarmonyPatch(typeof(Player), "TakeInput")]
    internal static class PlayerTakeInputPatch
    {
        /// <summary>
        /// Postfix: the original still runs, but its result is forced to false while gameplay input
        /// is blocked.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(ref bool __result)
        {
            if (DiscoveryHud.BlocksGameplayInput)
            {
                __result = false;
            }
        }
    }

    [HarmonyPatch(typeof(PlayerController), "TakeInput", new[] { typeof(bool) })]
    internal static class PlayerControllerTakeInputPatch
    {
        // Unlike the Player patch, this prefix skips the original entirely and supplies false as
        // its result.
        [HarmonyPrefix]
        private static bool Prefix(ref bool __result)
        {
            if (!DiscoveryHud.BlocksGameplayInput)
            {
                return true;
            }

            // Stop only the player's movement/combat controls.
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
    internal static class GameCameraMouseCapturePatch
    {
        /// <summary>
        /// Skipping the original stops it from locking the cursor again each time it runs while the
        /// journal is open.
        /// </summary>
        [HarmonyPrefix]
        private static bool Prefix()
        {
            if (!DiscoveryHud.OwnsUiFocus)
            {
                return true;
            }

            // Keep the OS/Unity cursor released while our UI is open.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            return false;
        }
    }

    [HarmonyPatch]
    internal static class MouseScrollWheelPatch
    {
        /// <summary>
        /// ZInput is found by name and its parameterless overload chosen, so the patch binds only
        /// to that signature.
        /// </summary>
        private static MethodBase TargetMethod()
        {
            Type inputType = AccessTools.TypeByName("ZInput");
            return AccessTools.Method(inputType, "GetMouseScrollWheel", Type.EmptyTypes);
        }

        [HarmonyPostfix]
        private static void Postfix(ref float __result)
        {
            // Swallow scroll input while the Journal owns the UI focus.
            if (DiscoveryHud.OwnsUiFocus)
            {
                __result = 0f;
            }
        }
    }

    [HarmonyPatch(typeof(Hud), "UpdateCrosshair")]
    internal static class HudCrosshairPatch
    {
        /// <summary>
        /// Hud members are read by reflection once; any that is absent stays null, and the
        /// null-conditional calls in Prefix skip that step.
        /// </summary>
        private static readonly FieldInfo CrosshairField = AccessTools.Field(typeof(Hud), "m_crosshair");
        private static readonly FieldInfo CrosshairBowField = AccessTools.Field(typeof(Hud), "m_crosshairBow");
        private static readonly FieldInfo PieceHealthRootField = AccessTools.Field(typeof(Hud), "m_pieceHealthRoot");
        private static readonly FieldInfo HoverNameField = AccessTools.Field(typeof(Hud), "m_hoverName");
        /// <summary>
        /// The text property is looked up on the declared type of m_hoverName and stays null if
        /// that type has none.
        /// </summary>
        private static readonly PropertyInfo HoverNameTextProperty = HoverNameField != null
            ? AccessTools.Property(HoverNameField.FieldType, "text")
            : null;

        [HarmonyPrefix]
        private static bool Prefix(Hud __instance)
        {
            if (!DiscoveryHud.OwnsUiFocus)
            {
                return true;
            }

            // Hide the crosshair, piece health and hover text while the Journal owns the UI focus.
            SetInactive(CrosshairField?.GetValue(__instance));
            SetInactive(CrosshairBowField?.GetValue(__instance));
            SetInactive(PieceHealthRootField?.GetValue(__instance));

            object hoverName = HoverNameField?.GetValue(__instance);
            if (hoverName != null)
            {
                HoverNameTextProperty?.SetValue(hoverName, string.Empty);
            }

            // With the original skipped, vanilla does not show these elements again on this call.
            return false;
        }

        /// <summary>
        /// Accepts a component, whose GameObject is hidden, or a GameObject; any other value,
        /// including null, is ignored.
        /// </summary>
        private static void SetInactive(object value)
        {
            if (value is Component component)
            {
                component.gameObject.SetActive(false);
            }
            else if (value is GameObject gameObject)
            {
                gameObject.SetActive(false);
            }
        }
    }

    [HarmonyPatch(
        typeof(MessageHud),
        nameof(MessageHud.QueueUnlockMsg),
        new[] { typeof(Sprite), typeof(string), typeof(string) })]
    internal static class UnlockMessagePatch
    {
        // Maps the unlock topic to a journal type: trophies count as items, dishes and pieces as
        // build pieces, and unrecognised topics are ignored. The description becomes the
        // localization key, so Add rejects it when blank or already recorded.
        [HarmonyPostfix]
        private static void Postfix(Sprite icon, string topic, string description)
        {
            DiscoveryType type;

            if (topic == "$msg_newmaterial")
            {
                type = DiscoveryType.Material;
            }
            else if (topic == "$msg_newitem" || topic == "$msg_newtrophy")
            {
                type = DiscoveryType.Item;
            }
            else if (topic == "$msg_newrecipe")
            {
                type = DiscoveryType.Recipe;
            }
            else if (topic == "$msg_newdish" || topic == "$msg_newpiece")
            {
                type = DiscoveryType.BuildPiece;
            }
            else
            {
                return;
            }

            Core.DiscoveryManager.Add(type, description, icon);
        }
    }

    [HarmonyPatch(typeof(EventSystem), nameof(EventSystem.RaycastAll))]
    internal static class VanillaUiRaycastPatch
    {
        /// <summary>
        /// __0 and __1 are Harmony's positional names for the pointer data and the result list.
        /// </summary>
        [HarmonyPrefix]
        private static bool Prefix(PointerEventData __0, List<RaycastResult> __1)
        {
            // Vanilla UI behind the Journal must not receive hover or click events.
            if (!DiscoveryHud.ShouldBlockVanillaUiPointer(__0.position))
            {
                return true;
            }

            // Clear any results and skip the raycast.
            __1?.Clear();
            return false;
        }
    }

    [HarmonyPatch]
    internal static class VanillaUiControlInputPatch
    {
        /// <summary>
        /// Each lookup that fails is logged by FindMethod and filtered out here, so the remaining
        /// methods are still patched.
        /// </summary>
        private static IEnumerable<MethodBase> TargetMethods()
        {
            MethodInfo[] targets =
            {
                FindMethod(typeof(ScrollRect), nameof(ScrollRect.OnDrag), typeof(PointerEventData)),
                FindMethod(typeof(ScrollRect), nameof(ScrollRect.OnScroll), typeof(PointerEventData)),
                FindMethod(typeof(Scrollbar), "UpdateDrag", typeof(PointerEventData)),
                FindMethod(typeof(Scrollbar), "UpdateDrag", typeof(RectTransform), typeof(Vector2), typeof(Camera)),
                FindMethod(typeof(Slider), "UpdateDrag", typeof(PointerEventData), typeof(Camera)),
                FindMethod(typeof(Scrollbar), nameof(Scrollbar.OnMove), typeof(AxisEventData)),
                FindMethod(typeof(Slider), nameof(Slider.OnMove), typeof(AxisEventData)),
                FindMethod(typeof(Button), nameof(Button.OnSubmit), typeof(BaseEventData)),
                FindMethod(typeof(Toggle), nameof(Toggle.OnSubmit), typeof(BaseEventData)),
            };

            foreach (MethodInfo target in targets)
            {
                if (target != null)
                {
                    yield return target;
                }
            }
        }

        private static MethodInfo FindMethod(Type type, string methodName, params Type[] parameterTypes)
        {
            MethodInfo method = AccessTools.Method(type, methodName, parameterTypes);
            if (method == null)
            {
                Plugin.Log?.LogWarning($"Vanilla UI input patch: {type.FullName}.{methodName} was not found.");
            }

            return method;
        }

        /// <summary>
        /// While the journal owns focus, every call to these Unity UI methods is skipped, whichever
        /// control it belongs to.
        /// </summary>
        [HarmonyPrefix]
        private static bool Prefix()
        {
            return !DiscoveryHud.OwnsUiFocus;
        }
    }

    [HarmonyPatch]
    internal static class ZInputChatButtonPatch
    {
        /// <summary>
        /// Targets the single-string overload of ZInput.GetButtonDown.
        /// </summary>
        private static MethodBase TargetMethod()
        {
            Type inputType = AccessTools.TypeByName("ZInput");
            return AccessTools.Method(inputType, "GetButtonDown", new[] { typeof(string) });
        }

        [HarmonyPostfix]
        private static void Postfix(ref bool __result, string name)
        {
            if (name == "Chat" || name == "JoyChat")
            {
                if (DiscoveryHud.OwnsUiFocus)
                {
                    __result = false;
                }
            }
        }
    }
}
