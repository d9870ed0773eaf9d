/*
 * Draws an IMGUI discovery journal for the local player. It has a draggable HUD launcher that
 * shows the unread count, and a draggable window with four category tabs, All/Unread filters, a
 * name search, a sort toggle, a collapsible recent list and a UI-scale settings page. Update turns
 * hotkeys into open, close and move-mode changes. OnGUI rebuilds the whole layout on each event
 * from the screen size, a manual scale and preferred positions clamped to the screen. Entries and
 * read state come from DiscoveryManager, and read marks go to the player through
 * DiscoveryPersistence. Launcher and window positions and the manual scale live in a BepInEx
 * config file, and the cursor state from before opening is captured and restored on close.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using DiscoveryJournal.Core;
using DiscoveryJournal.Models;

namespace DiscoveryJournal.UI
{
    /// <summary>
    /// Static members expose focus and pointer decisions to other code; everything else is
    /// per-instance state driven by Unity's Update, LateUpdate and OnGUI callbacks.
    /// </summary>
    internal sealed class DiscoveryHud : MonoBehaviour
    {
        /// <summary>
        /// Built at runtime from the loaded BepInEx assembly's version, so the About page reports
        /// whichever framework build is actually running.
        /// </summary>
        static readonly string ModFramework =
            $"BepInEx v{typeof(BaseUnityPlugin).Assembly.GetName().Version}";

        /// <summary>
        /// Unread keeps only entries whose IsRead is false; All applies no read-state filter.
        /// </summary>
        private enum DiscoveryFilter { All, Unread }

        /// <summary>
        /// Default keeps DiscoveryManager's own order; Ascending and Descending sort by localized
        /// name. The sort button cycles Default, Ascending, Descending, then back to Default.
        /// </summary>
        private enum DiscoverySortMode { Default, Ascending, Descending }

        /// <summary>
        /// Layout values here are reference pixels at scale 1 and are passed through Scale where
        /// drawn; the recent-list height, for example, is 430 - (170 + 28 + 3) - 5 = 224 before
        /// scaling.
        /// </summary>
        const float ContentLeftInset = 25f;
        const float ContentRightInset = 25f;
        const float ContentHeaderY = 170f;
        const float ContentHeaderHeight = 28f;
        const float ContentListY = 205f;
        const float ContentBottomInset = 25f;
        const float ContentControlGap = 5f;
        const float SortButtonWidth = 120f;
        const float RecentListGap = 3f;
        const float RecentListBottomInset = 5f;

        /// <summary>
        /// When true the recent list takes the place of the category list, and its header button
        /// widens over the space the sort button uses.
        /// </summary>
        private bool _isRecentlyDiscoveredExpanded = false;
        /// <summary>
        /// Kept apart from _scrollPosition so the recent list and the category list each keep their
        /// own offset.
        /// </summary>
        Vector2 _recentScrollPosition = Vector2.zero;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points at that object;
        /// IsSearchFocused reports false when none is set.
        /// </summary>
        private static DiscoveryHud _instance;

        const float LauncherWidth = 190f;
        const float LauncherHeight = 32f;

        /// <summary>
        /// Default launcher spot used when no saved position exists: 128 px from the left and 18 px
        /// above the bottom edge.
        /// </summary>
        const float DefaultHudLeftOffset = 128f;
        const float DefaultHudBottomOffset = 18f;
        /// <summary>
        /// Mouse travel, in reference pixels, before a press on the launcher counts as a drag
        /// rather than a click.
        /// </summary>
        const float LauncherDragThreshold = 5f;
        const int LauncherCornerRadius = 5;
        const int LauncherBorderThickness = 1;

        const float WindowWidth = 620f;
        const float WindowHeight = 430f;
        const float RowHeight = 56f;

        const string JournalTitle = "DISCOVERY JOURNAL";

        const string ModDisplayName = "Discovery Journal";

        const string ModVersion = "1.1.0";
        const string ModAuthor = "JalleFen";

        GUIStyle _searchFieldStyle;
        /// <summary>
        /// Reference resolution for the automatic scale: each screen axis is divided by its value
        /// and the smaller ratio is used.
        /// </summary>
        const float ReferenceScreenWidth = 1920f;

        const float ReferenceScreenHeight = 1080f;

        /// <summary>
        /// Bounds for the automatic resolution scale. MinimumUiScale also bounds the manual
        /// multiplier from below, while the manual upper limit is 1.5 in the config and slider
        /// code.
        /// </summary>
        const float MinimumUiScale = 0.75f;

        const float MaximumUiScale = 2f;

        GUIStyle _launcherStyle;
        GUIStyle _newBadgeStyle;
        GUIStyle _windowTitleStyle;
        GUIStyle _sectionStyle;
        GUIStyle _categoryHeaderStyle;
        GUIStyle _entryNameStyle;
        GUIStyle _entryTypeStyle;
        GUIStyle _selectedTabStyle;
        GUIStyle _normalButtonStyle;
        GUIStyle _scrollbarStyle;
        GUIStyle _scrollbarThumbStyle;
        GUIStyle _horizontalSliderStyle;
        GUIStyle _horizontalSliderThumbStyle;
        GUIStyle _launcherMoveHintStyle;
        GUIStyle _rightAlignedEntryTypeStyle;
        GUIStyle _aboutTitleStyle;
        GUIStyle _aboutNameStyle;
        GUIStyle _aboutDetailsStyle;
        Texture2D _launcherNormalTexture;
        Texture2D _launcherHoverTexture;
        Texture2D _launcherPressedTexture;
        Texture2D _journalBackgroundTexture;
        Texture2D _buttonNormalTexture;
        Texture2D _buttonHoverTexture;
        Texture2D _buttonPressedTexture;
        Texture2D _buttonSelectedTexture;
        Texture2D _entryNormalTexture;
        Texture2D _entryUnreadTexture;
        Texture2D _entryHoverTexture;
        Texture2D _entryUnreadHoverTexture;
        Texture2D _newBadgeTexture;
        Texture2D _scrollbarTrackTexture;
        Texture2D _scrollbarThumbTexture;
        Texture2D _scrollbarThumbHoverTexture;
        Texture2D _sliderTrackTexture;
        Texture2D _sliderThumbTexture;
        Texture2D _sliderThumbHoverTexture;
        Texture2D _sliderThumbPressedTexture;
        Texture2D _separatorTexture;
        Texture2D _settingsPanelTexture;
        Texture2D _launcherMoveHintTexture;
        /// <summary>
        /// Entries start null and are created by InitializeConfiguration; savers re-run it if the
        /// file is still missing and null-check each entry anyway.
        /// </summary>
        ConfigFile _uiConfig;
        ConfigEntry<float> _launcherXConfig;
        ConfigEntry<float> _launcherYConfig;
        ConfigEntry<float> _uiScaleConfig;
        ConfigEntry<float> _windowXConfig;
        ConfigEntry<float> _windowYConfig;
        /// <summary>
        /// Plain J toggles the window; Update checks Shift separately so Shift+J can toggle move
        /// mode instead.
        /// </summary>
        readonly KeyboardShortcut _journalShortcut =
            new KeyboardShortcut(KeyCode.J);

        /// <summary>
        /// Cursor lock and visibility from before the journal opened, meaningful only while
        /// _cursorStateCaptured is true.
        /// </summary>
        CursorLockMode _cursorLockBeforeJournal;
        bool _cursorVisibleBeforeJournal;
        bool _cursorStateCaptured;
        bool _hudButtonPressed = false;
        Rect _launcherRect;
        /// <summary>
        /// Position the user chose, kept apart from _launcherRect so clamping on a smaller screen
        /// does not overwrite it; the rect is rebuilt from it on every draw.
        /// </summary>
        Vector2 _preferredLauncherPosition;
        bool _launcherPositionInitialized;
        /// <summary>
        /// _launcherMouseDown means a left press began on the launcher, _isLauncherDragging that it
        /// passed the drag threshold, and _launcherDragMoved that the launcher actually moved
        /// during this press.
        /// </summary>
        bool _launcherMouseDown;
        bool _isLauncherDragging;
        bool _launcherDragMoved;
        Vector2 _launcherDragOffset;
        Vector2 _launcherDragStartMouse;
        bool _launcherMoveMode;
        /// <summary>
        /// IMGUI hot control id the journal's own controls took, so it can be released if the
        /// journal is hidden mid-interaction without taking a capture that belongs to other UI.
        /// </summary>
        int _journalHotControl;
        bool _windowOpen = false;
        bool _uiSettingsOpen = false;
        Rect _windowRect;
        /// <summary>
        /// Same role as _preferredLauncherPosition for the window: restored into _windowRect each
        /// draw, then clamped.
        /// </summary>
        Vector2 _preferredWindowPosition;
        bool _windowPositionInitialized;
        bool _isDragging = false;
        Vector2 _dragOffset;
        DiscoveryType _selectedType = DiscoveryType.Material;
        DiscoveryFilter _selectedFilter = DiscoveryFilter.All;
        DiscoverySortMode _selectedSortMode = DiscoverySortMode.Default;
        Vector2 _scrollPosition = Vector2.zero;
        string _searchText = string.Empty;

        /// <summary>
        /// True from OpenJournalWindow until ReleaseJournalFocus, marking that input should go to
        /// the journal rather than to gameplay.
        /// </summary>
        internal static bool BlocksGameplayInput { get; private set; }

        internal static bool IsSearchFocused =>
            _instance != null && _instance._isSearching;

        /// <summary>
        /// The journal owns focus only while it blocks input, a local player exists and no game
        /// menu, map, popup or text field is active.
        /// </summary>
        internal static bool OwnsUiFocus =>
            BlocksGameplayInput && Player.m_localPlayer != null &&
            !IsHigherPriorityUiActive();

        /// <summary>
        /// _uiScale follows the resolution and _manualUiScale the user's slider; Scale multiplies
        /// both.
        /// </summary>
        float _uiScale = 1f;
        float _manualUiScale = 1f;
        /// <summary>
        /// Start at -1 so the first UpdateResponsiveScale call always computes a scale.
        /// </summary>
        int _lastScreenWidth = -1;
        int _lastScreenHeight = -1;
        bool _isSearching;

        /// <summary>
        /// Creates or loads the UI config file and binds every entry. The -1 defaults mark a
        /// position as never saved, and readers treat any negative coordinate as missing. The
        /// stored scale is clamped into 0.75..1.5, so a hand-edited value of 3 loads as 1.5.
        /// </summary>
        void InitializeConfiguration()
        {
            var path = Path.Combine(
                Paths.ConfigPath,
                "com.JalleFen.discoveryjournal.ui.cfg");

            _uiConfig = new ConfigFile(
                path,
                true);

            _launcherXConfig = _uiConfig.Bind(
                "HUD",
                "LauncherX",
                -1f,
                "Horizontal position of the Discovery Journal launcher in pixels.");

            _launcherYConfig = _uiConfig.Bind(
                "HUD",
                "LauncherY",
                -1f,
                "Vertical position of the Discovery Journal launcher in pixels.");

            _uiScaleConfig = _uiConfig.Bind(
                "UI",
                "Scale",
                1f,
                "Manual Discovery Journal UI scale multiplier. Range: 0.75 - 1.50.");

            _manualUiScale = Mathf.Clamp(
                _uiScaleConfig.Value,
                MinimumUiScale,
                1.5f);

            _windowXConfig = _uiConfig.Bind(
                "Journal Window",
                "PositionX",
                -1f,
                "Horizontal position of the Discovery Journal window.");

            _windowYConfig = _uiConfig.Bind(
                "Journal Window",
                "PositionY",
                -1f,
                "Vertical position of the Discovery Journal window.");
        }

        /// <summary>
        /// Runs once, lazily from UpdateLauncherRect. With no saved coordinates the launcher goes
        /// to the bottom-left; at 1080 px screen height that is x 128, y 1080 - 18 - 32 = 1030.
        /// Negative values are floored to zero for the preferred position, and the rect is then
        /// clamped to the current screen.
        /// </summary>
        void EnsureLauncherPosition()
        {
            if (_launcherPositionInitialized)
            {
                return;
            }

            if (_uiConfig == null)
            {
                InitializeConfiguration();
            }

            var savedX = _launcherXConfig != null
                ? _launcherXConfig.Value
                : -1f;

            var savedY = _launcherYConfig != null
                ? _launcherYConfig.Value
                : -1f;

            // One negative axis discards both, so a half-saved position falls back entirely to the
            // default.
            if (savedX < 0f || savedY < 0f)
            {
                savedX = DefaultHudLeftOffset;
                savedY = Screen.height - DefaultHudBottomOffset - LauncherHeight;
            }

            _launcherRect = new Rect(
                savedX,
                savedY,
                LauncherWidth,
                LauncherHeight);

            _preferredLauncherPosition = new Vector2(
                Mathf.Max(0f, _launcherRect.x),
                Mathf.Max(0f, _launcherRect.y));

            _launcherPositionInitialized = true;
            ClampLauncherToScreen();
        }
        /// <summary>
        /// Keeps the whole launcher on screen; a 1920 px wide screen and a 190 px launcher limit x
        /// to 0..1730. If the launcher is wider than the screen the maximum becomes 0 and it is
        /// pinned to the edge.
        /// </summary>
        void ClampLauncherToScreen()
        {
            if (!_launcherPositionInitialized)
            {
                return;
            }

            float maxX = Mathf.Max(0f, Screen.width - _launcherRect.width);
            float maxY = Mathf.Max(0f, Screen.height - _launcherRect.height);

            _launcherRect.x = Mathf.Clamp(_launcherRect.x, 0f, maxX);
            _launcherRect.y = Mathf.Clamp(_launcherRect.y, 0f, maxY);
        }

        /// <summary>
        /// Writes the preferred position, not the clamped rect, and saves the file at once. It does
        /// nothing before the position was first set, so the zero vector held before then is never
        /// stored.
        /// </summary>
        void SaveLauncherPosition()
        {
            if (!_launcherPositionInitialized)
            {
                return;
            }

            if (_uiConfig == null)
            {
                InitializeConfiguration();
            }

            if (_launcherXConfig != null)
            {
                _launcherXConfig.Value = _preferredLauncherPosition.x;
            }

            if (_launcherYConfig != null)
            {
                _launcherYConfig.Value = _preferredLauncherPosition.y;
            }

            _uiConfig?.Save();
        }

        /// <summary>
        /// Mirrors SaveLauncherPosition for the window: the preferred position is written, and
        /// nothing happens before the window was first placed.
        /// </summary>
        void SaveWindowPosition()
        {
            if (!_windowPositionInitialized)
            {
                return;
            }

            if (_uiConfig == null)
            {
                InitializeConfiguration();
            }

            if (_windowXConfig != null)
            {
                _windowXConfig.Value = _preferredWindowPosition.x;
            }

            if (_windowYConfig != null)
            {
                _windowYConfig.Value = _preferredWindowPosition.y;
            }

            _uiConfig?.Save();
        }
        /// <summary>
        /// Draws the recent-discoveries header and, when expanded, a scrolling list of
        /// DiscoveryManager.GetRecentEntries in the order returned. Collapsed, the button is 125
        /// reference px narrower (570 - 125 = 445), leaving room for the sort button
        /// DrawSelectedEntries puts at x 475.
        /// </summary>
        void DrawRecentlyDiscoveredPanel(float windowX, float windowY)
        {
            var recentEntries = DiscoveryManager.GetRecentEntries();

            float fullWidth = Scale(570f);

            float buttonWidth = _isRecentlyDiscoveredExpanded
                ? fullWidth
                : fullWidth - Scale(125f);

            if (GUI.Button(
                new Rect(
                    windowX + Scale(ContentLeftInset),
                    windowY + Scale(ContentHeaderY),
                    buttonWidth,
                    Scale(ContentHeaderHeight)),
                $"Recently Discovered ({recentEntries.Count})",
                _normalButtonStyle))
            {
                _isRecentlyDiscoveredExpanded =
                    !_isRecentlyDiscoveredExpanded;
            }

            if (_isRecentlyDiscoveredExpanded)
            {
                // The list fills the window below the header, 224 reference px tall before
                // scaling.
                float listTopY = ContentHeaderY + ContentHeaderHeight + RecentListGap;

                float availableHeight = WindowHeight - listTopY - RecentListBottomInset;

                Rect recentViewportRect =
                    new Rect(
                        windowX + Scale(ContentLeftInset),
                        windowY + Scale(listTopY),
                        fullWidth,
                        Scale(availableHeight));

                float entryHeight = Scale(RowHeight);

                // Content is never shorter than the viewport; with 6 entries at 56 px the content
                // is 336 px against a 224 px viewport and scrolls.
                float recentContentHeight =
                    Mathf.Max(
                        recentViewportRect.height,
                        recentEntries.Count * entryHeight);

                // 20 px are left free on the right for the themed scrollbar drawn after
                // EndScrollView.
                Rect recentContentRect =
                    new Rect(
                        0f,
                        0f,
                        recentViewportRect.width - Scale(20f),
                        recentContentHeight);

                // The thumb style is shared with the category list, so its height must be set for
                // this viewport just before this scrollbar is drawn.
                UpdateScrollbarThumbHeight(
                    recentViewportRect.height,
                    recentContentRect.height);

                // GUIStyle.none for both bars hides IMGUI's built-in scrollbars;
                // DrawVerticalScrollbar supplies the themed one.
                _recentScrollPosition =
                    GUI.BeginScrollView(
                        recentViewportRect,
                        _recentScrollPosition,
                        recentContentRect,
                        false,
                        false,
                        GUIStyle.none,
                        GUIStyle.none);

                // EndScrollView is in finally so the GUI clip stack stays balanced even if drawing
                // a row throws.
                try
                {
                    float recentRowY = 0f;

                    foreach (var entry in recentEntries)
                    {
                        DrawEntryRow(
                            entry,
                            recentRowY,
                            recentContentRect.width);

                        recentRowY += entryHeight;
                    }
                }
                finally
                {
                    GUI.EndScrollView();
                }

                // Drawn outside the scroll view, in window coordinates; the slider result is
                // written back through ref and read by the next frame's BeginScrollView.
                DrawVerticalScrollbar(
                    recentViewportRect,
                    recentContentRect.height,
                    ref _recentScrollPosition);
            }
        }

        /// <summary>
        /// Labels each tab with its total entry count. Switching marks every entry of the tab being
        /// left as read before changing _selectedType, so entries count as seen once the player
        /// moves away; clicking the active tab does nothing.
        /// </summary>
        void DrawTab(Rect rect, string label, DiscoveryType type)
        {
            var text = $"{label} ({CountEntries(type)})";

            var style = _selectedType == type
                ? _selectedTabStyle
                : _normalButtonStyle;

            if (GUI.Button(rect, text, style))
            {
                if (_selectedType == type)
                {
                    return;
                }

                MarkSelectedTabRead();
                _selectedType = type;
                // The scroll resets because the old offset may lie past the end of the new tab's
                // list.
                _scrollPosition = Vector2.zero;

                Plugin.Log?.LogInfo(
                    $"Discovery Journal tab: {type}");
            }
        }

        /// <summary>
        /// Same pattern as DrawTab without read marking: picking the active filter is a no-op, any
        /// other resets the scroll.
        /// </summary>
        void DrawFilter(Rect rect, string label, DiscoveryFilter filter)
        {
            var style = _selectedFilter == filter
                ? _selectedTabStyle
                : _normalButtonStyle;

            if (GUI.Button(rect, label, style))
            {
                if (_selectedFilter == filter)
                {
                    return;
                }

                _selectedFilter = filter;
                _scrollPosition = Vector2.zero;

                Plugin.Log?.LogInfo(
                    $"Discovery Journal filter: {filter}");
            }
        }

        /// <summary>
        /// Draws the sort toggle and the filtered list for the selected tab. CountVisibleEntries
        /// first sizes the content and chooses the empty message, then a copy of
        /// DiscoveryManager.Entries, optionally sorted, is walked with the same type, unread and
        /// search checks; the two must stay in step or the content height will not match the rows
        /// drawn.
        /// </summary>
        void DrawSelectedEntries(float windowX, float windowY)
        {
            var emptyMessage =
                _selectedFilter == DiscoveryFilter.Unread
                ? "No unread discoveries in this category."
                : "No discoveries in this category.";

            var visibleCount = CountVisibleEntries(_selectedType);

            var width = Scale(WindowWidth);
            var height = Scale(WindowHeight);
            var entryHeight = Scale(RowHeight);

            // The sort button sits at reference x 475, just right of the narrowed recent header
            // (25 + 445 plus a 5 px gap).
            if (GUI.Button(
                new Rect(
                    windowX + Scale(475f),
                    windowY + Scale(ContentHeaderY),
                    Scale(SortButtonWidth),
                    Scale(ContentHeaderHeight)),
                text: $"Sort: {_selectedSortMode}",
                _normalButtonStyle))
            {
                if(_selectedSortMode == DiscoverySortMode.Default)
                {
                    _selectedSortMode = DiscoverySortMode.Ascending;
                }
                else if(_selectedSortMode == DiscoverySortMode.Ascending)
                {
                    _selectedSortMode = DiscoverySortMode.Descending;
                }
                else
                {
                    _selectedSortMode = DiscoverySortMode.Default;
                }
                _scrollPosition = Vector2.zero;
            }

            // Viewport is 570 x 200 reference px: the window width less 25 px on each side, and
            // from y 205 down to 25 px above the bottom.
            var scrollRect = new Rect(
                windowX + Scale(ContentLeftInset),
                windowY + Scale(ContentListY),
                width - Scale(50f),
                height - Scale(230f));

            if (visibleCount == 0)
            {
                // The search text only replaces the message under the All filter; an empty Unread
                // view keeps the unread message even while searching.
                if (_selectedFilter == DiscoveryFilter.All &&
                    !string.IsNullOrEmpty(_searchText))
                {
                    emptyMessage = "No search results found.";
                }

                GUI.Label(
                    new Rect(
                        scrollRect.x + Scale(10f),
                        scrollRect.y + Scale(10f),
                        scrollRect.width - Scale(20f),
                        Scale(40f)),
                    emptyMessage,
                    _sectionStyle);

                return;
            }

            // Rows start 5 px down, so 10 px of padding is added; 3 matches need max(200 - 5, 3 *
            // 56 + 10) = max(195, 178) = 195 px and do not scroll.
            var contentHeight = Mathf.Max(
                scrollRect.height - Scale(5f),
                (visibleCount * entryHeight) + Scale(10f));

            var contentRect = new Rect(
                0f,
                0f,
                scrollRect.width - Scale(20f),
                contentHeight);

            UpdateScrollbarThumbHeight(
                scrollRect.height,
                contentRect.height);

            _scrollPosition = GUI.BeginScrollView(
                scrollRect,
                _scrollPosition,
                contentRect,
                false,
                false,
                GUIStyle.none,
                GUIStyle.none);

            try
            {
                float rowY = Scale(5f);
                // A copy is sorted so DiscoveryManager's own order, which Default mode shows, is
                // left untouched.
                var sortedEntries = new List<DiscoveryEntry>(DiscoveryManager.Entries);
                if (_selectedSortMode == DiscoverySortMode.Ascending)
                {
                    // string.Compare on localized names uses the current culture; Descending swaps
                    // the arguments instead of reversing the sorted list.
                    sortedEntries.Sort((a, b) =>
                    {
                        return string.Compare(GetLocalizedName(a.LocalizationKey), GetLocalizedName(b.LocalizationKey));
                    });
                }
                else if (_selectedSortMode == DiscoverySortMode.Descending)
                {
                    sortedEntries.Sort((a, b) =>
                    {
                        return string.Compare(GetLocalizedName(b.LocalizationKey), GetLocalizedName(a.LocalizationKey));
                    });
                }
                foreach(var entry in sortedEntries)
                {
                    if(entry.Type != _selectedType)
                    {
                        continue;
                    }
                    if(_selectedFilter == DiscoveryFilter.Unread && entry.IsRead)
                    {
                        continue;
                    }
                    // Empty search shows everything; otherwise a case-insensitive substring of the
                    // localized name must match, so "ST" matches "Stone".
                    if(String.IsNullOrEmpty(_searchText) || 
                        GetLocalizedName(entry.LocalizationKey).IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        DrawEntryRow(
                            entry,
                            rowY,
                            contentRect.width);

                        rowY += entryHeight;
                    }
                }
            }
            finally
            {
                GUI.EndScrollView();
            }

            DrawVerticalScrollbar(
                scrollRect,
                contentRect.height,
                ref _scrollPosition);
        }

        /// <summary>
        /// Replaces the hidden built-in scrollbar with a themed vertical slider along the
        /// viewport's right edge, ranging from 0 to content minus viewport; a 200 px viewport over
        /// 570 px content gives 0..370. When everything fits the offset is forced to 0 and nothing
        /// is drawn, so a list that shrank is not left scrolled away.
        /// </summary>
        void DrawVerticalScrollbar(
            Rect viewportRect,
            float contentHeight,
            ref Vector2 scrollPosition)
        {
            if (contentHeight <= viewportRect.height)
            {
                scrollPosition.y = 0f;
                return;
            }

            var scrollbarRect = new Rect(
                viewportRect.xMax - _scrollbarStyle.fixedWidth,
                viewportRect.y,
                _scrollbarStyle.fixedWidth,
                viewportRect.height);

            float maxScroll =
                Mathf.Max(0f, contentHeight - viewportRect.height);

            scrollPosition.y =
                GUI.VerticalSlider(
                    scrollbarRect,
                    scrollPosition.y,
                    0f,
                    maxScroll,
                    _scrollbarStyle,
                    _scrollbarThumbStyle);
        }

        /// <summary>
        /// Draws one row inside an open scroll view, so y and the event's mouse position are in
        /// scroll-content coordinates. The row is inset 5 px on each side and is 4 px shorter than
        /// RowHeight to leave a gap between rows.
        /// </summary>
        void DrawEntryRow(DiscoveryEntry entry, float y, float width)
        {
            var height = Scale(RowHeight);
            var rowRect = new Rect(
                Scale(5f),
                y,
                width - Scale(10f),
                height - Scale(4f));

            var currentEvent = Event.current;
            Texture2D backgroundTexture;

            // The background comes from read state and hover, giving four possible textures.
            if (currentEvent != null
                && rowRect.Contains(currentEvent.mousePosition))
            {
                backgroundTexture = entry.IsRead
                    ? _entryHoverTexture
                    : _entryUnreadHoverTexture;
            }
            else
            {
                backgroundTexture = entry.IsRead
                    ? _entryNormalTexture
                    : _entryUnreadTexture;
            }

            GUI.DrawTexture(
                rowRect,
                backgroundTexture,
                ScaleMode.StretchToFill,
                true);

            DrawSprite(
                new Rect(
                    rowRect.x + Scale(7f),
                    rowRect.y + Scale(6f),
                    Scale(40f),
                    Scale(40f)),
                entry.Icon);

            var localizedName =
                GetLocalizedName(entry.LocalizationKey);

            // Unread rows reserve 78 px on the right for the NEW badge, which spans width - 65 to
            // width - 10; read rows keep only a 12 px margin.
            float textRightReserve = entry.IsRead
                ? Scale(12f)
                : Scale(78f);

            GUI.Label(
                new Rect(
                    rowRect.x + Scale(58f),
                    rowRect.y + Scale(4f),
                    rowRect.width - Scale(58f) - textRightReserve,
                    Scale(26f)),
                localizedName,
                _entryNameStyle);

            GUI.Label(
                new Rect(
                    rowRect.x + Scale(58f),
                    rowRect.y + Scale(27f),
                    rowRect.width - Scale(70f),
                    Scale(20f)),
                GetTypeDisplayName(entry.Type),
                _entryTypeStyle);

            if(!entry.IsRead)
            {
                var badgeRect = new Rect(
                            rowRect.x
                            + rowRect.width
                            - Scale(65f),
                            rowRect.y + Scale(15f),
                            Scale(55f),
                            Scale(22f));

                GUI.DrawTexture(
                    badgeRect,
                    _newBadgeTexture,
                    ScaleMode.StretchToFill,
                    true);

                GUI.Label(
                badgeRect,
                "NEW",
                _newBadgeStyle);
            }
        }

        /// <summary>
        /// Marks every entry of the current tab read, and saves to the player only when
        /// MarkTypeRead reports at least one change, so switching tabs over already-read entries
        /// writes nothing. Without a local player the marks stay in memory only.
        /// </summary>
        void MarkSelectedTabRead()
        {
            var changedCount =
                DiscoveryManager.MarkTypeRead(_selectedType);

            if (changedCount <= 0)
            {
                return;
            }

            if (Player.m_localPlayer != null)
            {
                DiscoveryPersistence.SaveToPlayer(
                    Player.m_localPlayer);
            }
        }

        /// <summary>
        /// Counts what DrawSelectedEntries will draw for a tab under the current filter and search
        /// text.
        /// </summary>
        int CountVisibleEntries(DiscoveryType type)
        {
            var count = 0;

            foreach (var entry in DiscoveryManager.Entries)
            {
                if (_selectedFilter == DiscoveryFilter.Unread
                    && entry.IsRead)
                {
                    continue;
                }
                var localizedName = GetLocalizedName(entry.LocalizationKey);
                if(String.IsNullOrEmpty(_searchText) || localizedName.IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    if (type == entry.Type)
                    {
                        count += 1;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Feeds the Unread filter label; it ignores the search text, so the label can differ from
        /// the rows shown.
        /// </summary>
        static int CountUnreadEntries(DiscoveryType type)
        {
            var count = 0;

            foreach (var entry in DiscoveryManager.Entries)
            {
                if (entry.Type == type && !entry.IsRead)
                {
                    count += 1;
                }
            }

            return count;
        }

        /// <summary>
        /// Total per type for the tab and All labels, ignoring both filter and search.
        /// </summary>
        static int CountEntries(DiscoveryType type)
        {
            var count = 0;

            foreach (var entry in DiscoveryManager.Entries)
            {
                if (entry.Type == type)
                {
                    count += 1;
                }
            }

            return count;
        }

        /// <summary>
        /// Falls back to the raw key when no localization instance exists yet or the result is
        /// blank, so rows never show an empty name.
        /// </summary>
        static string GetLocalizedName(string localizationKey)
        {
            if (Localization.instance == null)
            {
                return localizationKey;
            }

            var localized = Localization.instance.Localize(
                localizationKey);

            if (string.IsNullOrWhiteSpace(localized))
            {
                return localizationKey;
            }

            return localized;
        }

        /// <summary>
        /// Plural labels shown under each entry's name; values not listed fall back to the enum
        /// name.
        /// </summary>
        static string GetTypeDisplayName(DiscoveryType type)
        {
            switch (type)
            {
                case DiscoveryType.Recipe:
                    return "Recipes";

                case DiscoveryType.BuildPiece:
                    return "Build Pieces";

                case DiscoveryType.Item:
                    return "Items";

                case DiscoveryType.Material:
                    return "Materials";

                default:
                    return type.ToString();
            }
        }

        /// <summary>
        /// Draws only the sprite's own region of its texture, which matters when sprites share an
        /// atlas. The pixel rect becomes 0..1 UVs: a 64 px sprite at (256, 512) in a 1024 px
        /// texture maps to (0.25, 0.5, 0.0625, 0.0625). A null sprite or texture draws nothing.
        /// </summary>
        static void DrawSprite(Rect rect, Sprite sprite)
        {
            if (sprite == null || sprite.texture == null)
            {
                return;
            }

            var source = sprite.textureRect;
            var texture = sprite.texture;

            var uv = new Rect(
                source.x / texture.width,
                source.y / texture.height,
                source.width / texture.width,
                source.height / texture.height);

            GUI.DrawTextureWithTexCoords(
                rect,
                texture,
                uv,
                true);
        }

        /// <summary>
        /// Loads the config before anything reads it and publishes this instance for the static
        /// accessors.
        /// </summary>
        void Awake()
        {
            InitializeConfiguration();
            _instance = this;
        }

        /// <summary>
        /// Handles hotkeys each frame. Without a local player all journal state is dropped; hotkeys
        /// are ignored while another UI or any text field, including the journal's own search box,
        /// has focus.
        /// </summary>
        void Update()
        {
            if (Player.m_localPlayer == null)
            {
                ReleaseJournalFocus();
                return;
            }

            if (!CanProcessJournalHotkeys())
            {
                return;
            }

            var shiftHeld =
                Input.GetKey(KeyCode.LeftShift) ||
                Input.GetKey(KeyCode.RightShift);

            // Shift+J is checked first and returns, so the same press never also toggles the
            // window.
            if (Input.GetKeyDown(KeyCode.J) && shiftHeld)
            {
                ToggleLauncherMoveMode();
                return;
            }

            if (_journalShortcut.IsDown() && !shiftHeld)
            {
                ToggleJournalWindow();
            }

            // Keeps the cursor unlocked and visible every frame while the journal owns focus.
            if (OwnsUiFocus)
            {
                ApplyJournalCursor();
            }
        }

        /// <summary>
        /// Applies the cursor again after all Update calls of the frame, overriding any change
        /// other scripts made to it during Update.
        /// </summary>
        void LateUpdate()
        {
            if (OwnsUiFocus)
            {
                ApplyJournalCursor();
            }
        }

        /// <summary>
        /// Persists both positions, logging any failure; focus is released in finally so gameplay
        /// input and the cursor are handed back even if saving throws.
        /// </summary>
        void OnDisable()
        {
            try
            {
                SaveLauncherPosition();
                SaveWindowPosition();
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogError(
                    $"Failed to save journal UI state during disable: {ex}");
            }
            finally
            {
                ReleaseJournalFocus();
            }
        }

        /// <summary>
        /// Same as OnDisable, plus clearing the static instance and destroying the textures built
        /// at runtime.
        /// </summary>
        void OnDestroy()
        {
            try
            {
                SaveLauncherPosition();
                SaveWindowPosition();
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogError(
                    $"Failed to save journal UI state during destruction: {ex}");
            }
            finally
            {
                // Only clears the static reference while it still names this object, so a newer
                // instance that replaced it stays registered.
                if (_instance == this)
                {
                    _instance = null;
                }

                ReleaseJournalFocus();
                DestroyGeneratedTextures();
            }
        }

        /// <summary>
        /// Runs for each IMGUI event. It hides the journal when a higher-priority UI is up,
        /// refreshes scale, styles and font sizes, draws the launcher and window, then records
        /// whether the journal's controls took the mouse.
        /// </summary>
        void OnGUI()
        {
            if (Player.m_localPlayer == null ||
                IsHigherPriorityUiActive())
            {
                // Releases any mouse capture the journal holds so a half-finished drag does not
                // carry on under a menu.
                CancelJournalPointerInteraction();
                return;
            }

            // A hot control still recorded after the window closed belongs to a control no longer
            // drawn, so it is released.
            if (!_windowOpen && _journalHotControl != 0)
            {
                CancelJournalPointerInteraction();
            }

            UpdateResponsiveScale();
            // EnsureStyles must run inside OnGUI because GUI.skin is only readable there; font
            // sizes follow it because they write into those styles.
            EnsureStyles();
            UpdateResponsiveFontSizes();

            // Comparing the hot control before and after drawing shows whether a journal control
            // captured the mouse during this event: zero afterwards means nobody holds it, and a
            // new non-zero id is the journal's.
            int hotControlBeforeLauncher = GUIUtility.hotControl;
            DrawLauncher();

            if (_windowOpen)
            {
                DrawJournalWindow();
            }

            int hotControlAfterJournal = GUIUtility.hotControl;

            if (hotControlAfterJournal == 0)
            {
                _journalHotControl = 0;
                return;
            }

            if (hotControlAfterJournal != hotControlBeforeLauncher)
            {
                _journalHotControl = hotControlAfterJournal;
            }
        }

        private void ToggleJournalWindow()
        {
            if (_windowOpen)
            {
                CloseJournalWindow();
                return;
            }

            OpenJournalWindow();
        }

        /// <summary>
        /// True when one of the game's text fields has focus: chat, the console, the text input
        /// dialog, the minimap's text input or the build menu's search field.
        /// </summary>
        static bool IsAnyTextInputActive()
        {
            if ((Chat.instance != null && Chat.instance.HasFocus())
                || Console.IsVisible()
                || TextInput.IsVisible()
                || Minimap.InTextInput())
            {
                return true;
            }

            var hud = Hud.instance;

            return hud != null
                && hud.m_buildUi != null
                && hud.m_buildUi.SearchFieldFocused;
        }
        /// <summary>
        /// Any of these open means the journal hides and ignores hotkeys; a non-null
        /// Settings.instance is taken as the settings screen being shown.
        /// </summary>
        static bool IsHigherPriorityUiActive()
        {
            return Minimap.IsOpen()
                || Menu.IsVisible()
                || Settings.instance != null
                || UnifiedPopup.IsVisible()
                || Feedback.IsVisible()
                || ConnectPanel.IsVisible()
                || IsAnyTextInputActive();
        }

        /// <summary>
        /// Also requires the journal's search box to be unfocused, so typing J into it does not
        /// close the window.
        /// </summary>
        static bool CanProcessJournalHotkeys()
        {
            return Player.m_localPlayer != null
                && !IsHigherPriorityUiActive()
                && !IsSearchFocused;
        }

        /// <summary>
        /// Captures the cursor state before changing it so closing can restore it, sets
        /// BlocksGameplayInput, and clears any window drag or launcher press left over.
        /// </summary>
        void OpenJournalWindow()
        {
            if (_windowOpen)
            {
                return;
            }

            CaptureCursorState();

            _windowOpen = true;
            BlocksGameplayInput = true;
            _isDragging = false;
            ResetLauncherMouseState();

            ApplyJournalCursor();

            Plugin.Log?.LogInfo("Discovery Journal window: OPENED");
        }

        /// <summary>
        /// When already closed it still calls ReleaseJournalFocus to clear stray state. Otherwise
        /// it marks the current tab read, ends move mode by clamping and saving the launcher, and
        /// saves the window position; any exception is logged and focus is still released in
        /// finally.
        /// </summary>
        void CloseJournalWindow()
        {
            if (!_windowOpen)
            {
                ReleaseJournalFocus();
                return;
            }

            try
            {
                MarkSelectedTabRead();

                if (_launcherMoveMode)
                {
                    _launcherMoveMode = false;
                    ClampLauncherToScreen();
                    SaveLauncherPosition();
                }

                SaveWindowPosition();
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogError(
                    $"Failed to persist journal state while closing: {ex}");
            }
            finally
            {
                ReleaseJournalFocus();
            }

            Plugin.Log?.LogInfo("Discovery Journal window: CLOSED");
        }

        /// <summary>
        /// Resets every interaction flag. The cursor is restored only when gameplay gets it back;
        /// if the player is gone or another UI is showing, the captured state is dropped so that
        /// UI's cursor is left alone, and the next open captures afresh.
        /// </summary>
        void ReleaseJournalFocus()
        {
            BlocksGameplayInput = false;
            _windowOpen = false;
            _uiSettingsOpen = false;
            _launcherMoveMode = false;
            _isDragging = false;
            _isSearching = false;
            ResetLauncherMouseState();

            if (Player.m_localPlayer == null ||
                IsHigherPriorityUiActive())
            {
                _cursorStateCaptured = false;
                return;
            }
            RestoreCursorState();
        }
        /// <summary>
        /// Leaving move mode also closes the window that entering it opened.
        /// </summary>
        void ToggleLauncherMoveMode()
        {
            if (_launcherMoveMode)
            {
                ExitLauncherMoveMode();
                CloseJournalWindow();
                return;
            }

            EnterLauncherMoveMode();
        }

        /// <summary>
        /// Opens the window if needed, since the launcher is drawn over an open window only in move
        /// mode and the open window supplies the free cursor used for dragging.
        /// </summary>
        void EnterLauncherMoveMode()
        {
            if (!_windowOpen)
            {
                OpenJournalWindow();
            }

            _launcherMoveMode = true;
            ResetLauncherMouseState();

            Plugin.Log?.LogInfo(
                "Discovery Journal launcher move mode: ON");
        }

        /// <summary>
        /// Saves the final launcher position; a save failure is logged but move mode is still left.
        /// </summary>
        void ExitLauncherMoveMode()
        {
            if (!_launcherMoveMode)
            {
                return;
            }

            _launcherMoveMode = false;
            ResetLauncherMouseState();

            try
            {
                ClampLauncherToScreen();
                SaveLauncherPosition();
            }
            catch (System.Exception ex)
            {
                Plugin.Log?.LogError(
                    $"Failed to save launcher position while leaving move mode: {ex}");
            }

            Plugin.Log?.LogInfo(
                "Discovery Journal launcher move mode: OFF");
        }

        void ResetLauncherMouseState()
        {
            _hudButtonPressed = false;
            _launcherMouseDown = false;
            _isLauncherDragging = false;
            _launcherDragMoved = false;
        }

        /// <summary>
        /// Drops all pointer state. hotControl is cleared only if it is still the id the journal
        /// captured, so another IMGUI user's capture is untouched.
        /// </summary>
        void CancelJournalPointerInteraction()
        {
            _isDragging = false;
            ResetLauncherMouseState();

            if (_journalHotControl != 0
                && GUIUtility.hotControl == _journalHotControl)
            {
                GUIUtility.hotControl = 0;
            }

            _journalHotControl = 0;
        }

        /// <summary>
        /// The first capture is kept until RestoreCursorState runs, so opening again does not
        /// record the journal's own unlocked cursor as the state to return to.
        /// </summary>
        void CaptureCursorState()
        {
            if (_cursorStateCaptured)
            {
                return;
            }

            _cursorLockBeforeJournal = Cursor.lockState;
            _cursorVisibleBeforeJournal = Cursor.visible;
            _cursorStateCaptured = true;
        }

        /// <summary>
        /// Static because it only sets global cursor state; it is called from Update and LateUpdate
        /// while focus is owned.
        /// </summary>
        static void ApplyJournalCursor()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>
        /// Restores once and clears the capture, so a second call does nothing.
        /// </summary>
        void RestoreCursorState()
        {
            if (!_cursorStateCaptured)
            {
                return;
            }

            Cursor.lockState = _cursorLockBeforeJournal;
            Cursor.visible = _cursorVisibleBeforeJournal;
            _cursorStateCaptured = false;
        }

        /// <summary>
        /// Draws the HUD button and handles its mouse input by hand instead of GUI.Button, so one
        /// press can become either a click or a drag. It is hidden while the window is open unless
        /// move mode is on. A release within the drag threshold toggles the window; beyond it the
        /// launcher follows the mouse and is saved on release. In move mode clicks do nothing.
        /// </summary>
        void DrawLauncher()
        {
            if (_windowOpen && !_launcherMoveMode)
            {
                ResetLauncherMouseState();
                return;
            }

            UpdateLauncherRect();

            var unreadCount = DiscoveryManager.UnreadCount;
            var text = _launcherMoveMode
                ? "MOVE DISCOVERIES"
                : unreadCount > 0
                    ? $"NEW DISCOVERIES +{unreadCount}"
                    : "DISCOVERIES";

            var currentEvent = Event.current;

            bool mouseOver = currentEvent != null
                && _launcherRect.Contains(currentEvent.mousePosition);

            // Read once so every check in this event agrees on cursor visibility.
            bool cursorVisible = Cursor.visible;

            // With a hidden cursor any press in progress is cancelled so the button cannot stay
            // stuck pressed.
            if (!cursorVisible)
            {
                ResetLauncherMouseState();
            }

            if (currentEvent != null
                && currentEvent.type == EventType.MouseDown
                && currentEvent.button == 0
                && mouseOver
                && cursorVisible)
            {
                _hudButtonPressed = true;
                _launcherMouseDown = true;
                _isLauncherDragging = false;
                _launcherDragMoved = false;
                _launcherDragStartMouse = currentEvent.mousePosition;
                // The offset from the launcher's corner to the grab point keeps that point under
                // the mouse while dragging.
                _launcherDragOffset =
                    currentEvent.mousePosition
                    - new Vector2(_launcherRect.x, _launcherRect.y);

                currentEvent.Use();
            }

            if (currentEvent != null
                && currentEvent.type == EventType.MouseDrag
                && currentEvent.button == 0
                && _launcherMouseDown
                && cursorVisible)
            {
                float mouseDistance =
                    Vector2.Distance(
                        _launcherDragStartMouse,
                        currentEvent.mousePosition);

                // At scale 1 a 3 px movement stays a click; reaching 5 px starts the drag, after
                // which every further movement moves the launcher.
                if (!_isLauncherDragging
                    && mouseDistance >= Scale(LauncherDragThreshold))
                {
                    _isLauncherDragging = true;
                }

                if (_isLauncherDragging)
                {
                    _launcherRect.x =
                        currentEvent.mousePosition.x - _launcherDragOffset.x;

                    _launcherRect.y =
                        currentEvent.mousePosition.y - _launcherDragOffset.y;

                    ClampLauncherToScreen();

                    // The clamped position becomes the preferred one, so a launcher dragged into a
                    // corner stays there.
                    _preferredLauncherPosition =
                        _launcherRect.position;

                    _launcherDragMoved = true;
                    _hudButtonPressed = false;

                    currentEvent.Use();
                }
            }

            // Release is not gated on cursor visibility, so a press that began always ends.
            if (currentEvent != null
                && currentEvent.type == EventType.MouseUp
                && currentEvent.button == 0
                && _launcherMouseDown)
            {
                bool wasDragging =
                    _isLauncherDragging
                    || _launcherDragMoved;

                // A click toggles only when the release lands on the launcher and move mode is
                // off.
                bool shouldToggle =
                    !wasDragging
                    && mouseOver
                    && !_launcherMoveMode;

                ResetLauncherMouseState();

                if (wasDragging)
                {
                    ClampLauncherToScreen();
                    SaveLauncherPosition();
                }
                else if (shouldToggle)
                {
                    ToggleJournalWindow();
                }

                currentEvent.Use();
            }

            var drawRect = _launcherRect;

            // Pressed look: shifted 1 px right and 2 px down and shrunk by 2 px, only while the
            // pointer stays on the button and no drag is active.
            if (_hudButtonPressed
                && mouseOver
                && !_isLauncherDragging)
            {
                drawRect.x += Scale(1f);
                drawRect.y += Scale(2f);
                drawRect.width -= Scale(2f);
                drawRect.height -= Scale(2f);
            }

            Texture2D backgroundTexture;

            if (_launcherMoveMode)
            {
                backgroundTexture = _launcherHoverTexture;
            }
            else if (_hudButtonPressed && mouseOver)
            {
                backgroundTexture = _launcherPressedTexture;
            }
            else if (mouseOver && cursorVisible)
            {
                backgroundTexture = _launcherHoverTexture;
            }
            else
            {
                backgroundTexture = _launcherNormalTexture;
            }

            GUI.DrawTexture(
                drawRect,
                backgroundTexture,
                ScaleMode.StretchToFill,
                true);

            // contentColor is global GUI state, so it is saved here and restored after the label.
            var originalColor = GUI.contentColor;

            // Amber text marks unread discoveries or move mode; a lighter amber shows hover.
            GUI.contentColor =
                unreadCount > 0 || _launcherMoveMode
                    ? new Color(1f, 0.76f, 0.28f, 1f)
                    : mouseOver && cursorVisible
                        ? new Color(1f, 0.84f, 0.48f, 1f)
                        : new Color(0.92f, 0.88f, 0.80f, 1f);

            GUI.Label(
                drawRect,
                text,
                _launcherStyle);

            GUI.contentColor = originalColor;

            if (_launcherMoveMode)
            {
                DrawLauncherMoveHint();
            }
        }

        /// <summary>
        /// Rebuilds the launcher rect from the scaled size and the preferred position, then clamps
        /// it; the preferred position itself is left unchanged.
        /// </summary>
        void UpdateLauncherRect()
        {
            EnsureLauncherPosition();

            _launcherRect.width = Scale(LauncherWidth);
            _launcherRect.height = Scale(LauncherHeight);
            _launcherRect.position = _preferredLauncherPosition;

            ClampLauncherToScreen();
        }

        /// <summary>
        /// Tells other code whether a pointer event at a screen position belongs to the journal.
        /// While focus is owned everything is claimed. Otherwise only the visible launcher claims
        /// it: the point is flipped from bottom-left screen space to IMGUI's top-left space (at
        /// 1080 px height, y 30 becomes 1050) and hit-tested, and claiming also continues while a
        /// launcher press is in progress.
        /// </summary>
        internal static bool ShouldBlockVanillaUiPointer(Vector2 screenPosition)
        {
            if (OwnsUiFocus)
            {
                return true;
            }

            var instance = _instance;
            if (instance == null
                || !instance.isActiveAndEnabled
                || instance._windowOpen
                || Player.m_localPlayer == null
                || IsHigherPriorityUiActive()
                || !Cursor.visible)
            {
                return false;
            }

            // Refreshed here because this may be called outside OnGUI, possibly after a resolution
            // change OnGUI has not yet handled.
            instance.UpdateResponsiveScale();
            instance.UpdateLauncherRect();

            var point = new Vector2(
                screenPosition.x,
                Screen.height - screenPosition.y);

            return instance._launcherMouseDown
                || instance._launcherRect.Contains(point);
        }

        /// <summary>
        /// Centered horizontally, 18 scaled px from the top, with 14 px of padding on each side of
        /// the measured text.
        /// </summary>
        void DrawLauncherMoveHint()
        {
            var textSize = _launcherMoveHintStyle.CalcSize(
                new GUIContent("Drag with LMB  |  Shift + J: finish"));

            var rect = new Rect(
                (Screen.width - textSize.x - Scale(28f)) / 2f,
                Scale(DefaultHudBottomOffset),
                textSize.x + Scale(28f),
                Scale(30f));

            GUI.DrawTexture(
                rect,
                _launcherMoveHintTexture,
                ScaleMode.StretchToFill,
                true);

            GUI.Label(
                rect,
                "Drag with LMB  |  Shift + J: finish",
                _launcherMoveHintStyle);
        }
        /// <summary>
        /// Recomputes only when the resolution changes. The smaller axis ratio keeps the window
        /// inside the screen: 2560x1440 gives 1.33, 3840x1080 gives 1.0, and 1280x720 gives 0.67,
        /// clamped up to 0.75.
        /// </summary>
        void UpdateResponsiveScale()
        {
            if (_lastScreenWidth == Screen.width
                && _lastScreenHeight == Screen.height)
            {
                return;
            }

            _lastScreenWidth = Screen.width;
            _lastScreenHeight = Screen.height;

            float widthRatio =
                Screen.width / ReferenceScreenWidth;

            float heightRatio =
                Screen.height / ReferenceScreenHeight;

            _uiScale =
                Mathf.Clamp(Mathf.Min(widthRatio, heightRatio), MinimumUiScale, MaximumUiScale);

            Plugin.Log?.LogInfo(
                $"UI SCALE | {Screen.width}x{Screen.height} | " +
                $"Scale: {_uiScale:0.00}");
        }

        /// <summary>
        /// Turns a reference value into screen pixels; at an automatic 1.33 and a manual 1.25, the
        /// 620 px window width becomes about 1033 px.
        /// </summary>
        float Scale(float value)
        {
            return value * _uiScale * _manualUiScale;
        }

        /// <summary>
        /// Called on every OnGUI event so font and control sizes follow both scale factors,
        /// including a slider change made on an earlier event.
        /// </summary>
        void UpdateResponsiveFontSizes()
        {
            _launcherStyle.fontSize =
                Mathf.RoundToInt(Scale(14f));

            _windowTitleStyle.fontSize =
                Mathf.RoundToInt(Scale(24f));

            _sectionStyle.fontSize =
                Mathf.RoundToInt(Scale(16f));

            _categoryHeaderStyle.fontSize =
                Mathf.RoundToInt(Scale(16f));

            _entryNameStyle.fontSize =
                Mathf.RoundToInt(Scale(16f));

            _entryTypeStyle.fontSize =
                Mathf.RoundToInt(Scale(13f));

            _rightAlignedEntryTypeStyle.fontSize =
                Mathf.RoundToInt(Scale(13f));

            _launcherMoveHintStyle.fontSize =
                Mathf.RoundToInt(Scale(13f));

            _newBadgeStyle.fontSize =
                Mathf.RoundToInt(Scale(13f));

            _selectedTabStyle.fontSize =
                Mathf.RoundToInt(Scale(12f));

            _normalButtonStyle.fontSize =
                Mathf.RoundToInt(Scale(12f));

            // The inset is at least 1 px so the scrollbar border stays visible when scaled below
            // 1.
            int borderInset =
                Mathf.Max(1, Mathf.RoundToInt(Scale(1f)));

            _scrollbarStyle.fixedWidth =
                Scale(14f);

            _scrollbarStyle.padding.left = borderInset;
            _scrollbarStyle.padding.right = borderInset;
            _scrollbarStyle.padding.top = borderInset;
            _scrollbarStyle.padding.bottom = borderInset;

            // The thumb fills the track minus the inset on both sides: 14 - 2 = 12 px at scale 1,
            // the same width as the thumb texture.
            _scrollbarThumbStyle.fixedWidth =
                Mathf.Max(1f, _scrollbarStyle.fixedWidth - (borderInset * 2f));

            // This height is replaced by UpdateScrollbarThumbHeight before each scrollbar is
            // drawn.
            _scrollbarThumbStyle.fixedHeight =
                Scale(24f);

            _horizontalSliderStyle.fixedHeight =
                Scale(22f);

            _horizontalSliderThumbStyle.fixedWidth =
                Scale(18f);

            _horizontalSliderThumbStyle.fixedHeight =
                Scale(22f);
        }
        /// <summary>
        /// Sizes the thumb in proportion to the visible share of the content, between 24 scaled px
        /// and the full track. At scale 1 a 200 px viewport over 570 px content gives a 198 px
        /// track and a 198 * 0.35 = 69 px thumb; over 5000 px content the 8 px result is raised to
        /// 24.
        /// </summary>
        void UpdateScrollbarThumbHeight(
            float viewportHeight,
            float contentHeight)
        {
            float trackInset = Scale(1f);

            float trackHeight =
                Mathf.Max(
                    trackInset,
                    viewportHeight - (trackInset * 2f));

            float visibleRatio =
                contentHeight > 0f
                ? Mathf.Clamp01(viewportHeight / contentHeight)
                : 1f;

            _scrollbarThumbStyle.fixedHeight =
                Mathf.Clamp(
                    trackHeight * visibleRatio,
                    Scale(24f),
                    trackHeight);
        }

        /// <summary>
        /// _launcherStyle is the marker that all styles and textures exist, so they are built only
        /// once. Textures come first because the button, scrollbar and slider styles use them as
        /// backgrounds.
        /// </summary>
        void EnsureStyles()
        {
            if (_launcherStyle != null)
            {
                return;
            }
            CreateTextures();
            CreateTextStyles();
            CreateButtonStyles();
            CreateScrollbarStyles();
            CreateSliderStyles();
        }

        /// <summary>
        /// Every texture is made at its reference size and stretched when drawn, so corners and
        /// borders scale with the layout.
        /// </summary>
        void CreateTextures()
        {
            _scrollbarTrackTexture =
                CreateRoundedButtonTexture(
                    14,
                    120,
                    radius: 5,
                    borderThickness: 1,
                    fillColor: new Color(0.045f, 0.035f, 0.025f, 0.95f),
                    borderColor: new Color(0.22f, 0.15f, 0.08f, 1f));

            _scrollbarThumbTexture =
                CreateRoundedButtonTexture(
                    12,
                    48,
                    radius: 5,
                    borderThickness: 1,
                    fillColor: new Color(0.28f, 0.18f, 0.07f, 1f),
                    borderColor: new Color(0.72f, 0.46f, 0.16f, 1f));

            _scrollbarThumbHoverTexture =
                CreateRoundedButtonTexture(
                    12,
                    48,
                    radius: 5,
                    borderThickness: 1,
                    fillColor: new Color(0.38f, 0.24f, 0.08f, 1f),
                    borderColor: new Color(0.95f, 0.64f, 0.24f, 1f));

            _sliderTrackTexture =
                CreateRoundedButtonTexture(
                    320,
                    8,
                    radius: 4,
                    borderThickness: 1,
                    fillColor: new Color(0.045f, 0.035f, 0.025f, 0.98f),
                    borderColor: new Color(0.42f, 0.28f, 0.12f, 1f));

            _sliderThumbTexture =
                CreateRoundedButtonTexture(
                    18,
                    22,
                    radius: 5,
                    borderThickness: 1,
                    fillColor: new Color(0.22f, 0.14f, 0.055f, 1f),
                    borderColor: new Color(0.78f, 0.5f, 0.18f, 1f));

            _sliderThumbHoverTexture =
                CreateRoundedButtonTexture(
                    18,
                    22,
                    radius: 5,
                    borderThickness: 1,
                    fillColor: new Color(0.34f, 0.21f, 0.07f, 1f),
                    borderColor: new Color(0.95f, 0.64f, 0.24f, 1f));

            _sliderThumbPressedTexture =
                CreateRoundedButtonTexture(
                    18,
                    22,
                    radius: 5,
                    borderThickness: 1,
                    fillColor: new Color(0.16f, 0.095f, 0.035f, 1f),
                    borderColor: new Color(1f, 0.74f, 0.3f, 1f));

            _settingsPanelTexture =
                CreateRoundedButtonTexture(
                    540,
                    260,
                    radius: 6,
                    borderThickness: 1,
                    fillColor: new Color(0.065f, 0.05f, 0.035f, 0.96f),
                    borderColor: new Color(0.34f, 0.23f, 0.11f, 1f));

            _launcherMoveHintTexture =
                CreateRoundedButtonTexture(
                    360,
                    30,
                    radius: 5,
                    borderThickness: 1,
                    fillColor: new Color(0.075f, 0.055f, 0.035f, 0.94f),
                    borderColor: new Color(0.62f, 0.4f, 0.15f, 1f));

            _separatorTexture =
                CreateRoundedButtonTexture(
                    580,
                    4,
                    radius: 2,
                    borderThickness: 1,
                    fillColor: new Color(0.16f, 0.1f, 0.045f, 0.95f),
                    borderColor: new Color(0.55f, 0.34f, 0.12f, 1f));

            _entryNormalTexture =
                CreateRoundedButtonTexture(
                    540,
                    52,
                    radius: 5,
                    borderThickness: 1,
                    fillColor: new Color(0.055f, 0.045f, 0.035f, 0.94f),
                    borderColor: new Color(0.25f, 0.18f, 0.1f, 1f));

            _entryUnreadTexture =
                CreateRoundedButtonTexture(
                    540,
                    52,
                    radius: 5,
                    borderThickness: 1,
                    fillColor: new Color(0.1f, 0.07f, 0.035f, 0.97f),
                    borderColor: new Color(0.72f, 0.46f, 0.16f, 1f));

            _entryHoverTexture =
                CreateRoundedButtonTexture(
                    540,
                    52,
                    radius: 5,
                    borderThickness: 1,
                    fillColor: new Color(0.13f, 0.085f, 0.04f, 0.98f),
                    borderColor: new Color(0.82f, 0.52f, 0.18f, 1f));

            _entryUnreadHoverTexture =
                CreateRoundedButtonTexture(
                    540,
                    52,
                    radius: 5,
                    borderThickness: 1,
                    fillColor: new Color(0.16f, 0.095f, 0.035f, 0.99f),
                    borderColor: new Color(0.98f, 0.66f, 0.24f, 1f));

            _newBadgeTexture =
                CreateRoundedButtonTexture(
                    64,
                    24,
                    radius: 4,
                    borderThickness: 1,
                    fillColor: new Color(0.18f, 0.10f, 0.03f, 0.98f),
                    borderColor: new Color(0.95f, 0.64f, 0.24f, 1f));

            _buttonNormalTexture =
                CreateRoundedButtonTexture(
                    160,
                    36,
                    radius: 4,
                    borderThickness: 1,
                    fillColor: new Color(0.12f, 0.09f, 0.06f, 0.98f),
                    borderColor: new Color(0.38f, 0.27f, 0.15f, 1f));

            _buttonHoverTexture =
                CreateRoundedButtonTexture(
                    160,
                    36,
                    radius: 4,
                    borderThickness: 1,
                    fillColor: new Color(0.20f, 0.14f, 0.08f, 0.98f),
                    borderColor: new Color(0.72f, 0.48f, 0.20f, 1f));

            _buttonPressedTexture =
                CreateRoundedButtonTexture(
                    160,
                    36,
                    radius: 4,
                    borderThickness: 1,
                    fillColor: new Color(0.08f, 0.055f, 0.035f, 1f),
                    borderColor: new Color(0.86f, 0.58f, 0.22f, 1f));

            _buttonSelectedTexture =
                CreateRoundedButtonTexture(
                    160,
                    36,
                    radius: 4,
                    borderThickness: 1,
                    fillColor: new Color(0.24f, 0.16f, 0.07f, 0.98f),
                    borderColor: new Color(0.95f, 0.64f, 0.24f, 1f));

            _journalBackgroundTexture =
                CreateRoundedButtonTexture(
                    620,
                    430,
                    radius: 8,
                    borderThickness: 2,
                    fillColor: new Color(0.075f, 0.06f, 0.045f, 0.97f),
                    borderColor: new Color(0.42f, 0.30f, 0.16f, 1f));

            _launcherNormalTexture =
                CreateRoundedButtonTexture(
                    190,
                    32,
                    radius: LauncherCornerRadius,
                    borderThickness: LauncherBorderThickness,
                    fillColor: new Color(0.075f, 0.055f, 0.035f, 0.92f),
                    borderColor: new Color(0.42f, 0.30f, 0.16f, 1f));

            _launcherHoverTexture =
                CreateRoundedButtonTexture(
                    190,
                    32,
                    radius: LauncherCornerRadius,
                    borderThickness: LauncherBorderThickness,
                    fillColor: new Color(0.16f, 0.10f, 0.045f, 0.97f),
                    borderColor: new Color(0.85f, 0.54f, 0.18f, 1f));

            _launcherPressedTexture =
                CreateRoundedButtonTexture(
                    190,
                    32,
                    radius: LauncherCornerRadius,
                    borderThickness: LauncherBorderThickness,
                    fillColor: new Color(0.09f, 0.055f, 0.025f, 0.99f),
                    borderColor: new Color(0.95f, 0.64f, 0.24f, 1f));
        }

        /// <summary>
        /// The font sizes here are starting values; UpdateResponsiveFontSizes replaces them on
        /// every OnGUI event.
        /// </summary>
        void CreateTextStyles()
        {
            _launcherStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 14,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter
            };
            _launcherStyle.normal.textColor = Color.white;

            _newBadgeStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 17,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter
            };
            _newBadgeStyle.normal.textColor =
                new Color(1f, 0.76f, 0.28f, 1f);

            _windowTitleStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 24,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter
            };
            _windowTitleStyle.normal.textColor =
                new Color(0.95f, 0.64f, 0.24f, 1f);

            _sectionStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 16
            };
            _sectionStyle.normal.textColor = Color.white;

            _categoryHeaderStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 16,
                fontStyle = FontStyle.Bold
            };
            _categoryHeaderStyle.normal.textColor =
                new Color(0.92f, 0.72f, 0.38f, 1f);

            _entryNameStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 16,
                fontStyle = FontStyle.Bold
            };
            _entryNameStyle.normal.textColor = Color.white;

            _entryTypeStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 13
            };
            _entryTypeStyle.normal.textColor =
                new Color(0.72f, 0.67f, 0.58f, 1f);

            // A copy of the entry type style, right-aligned for the slider's maximum label.
            _rightAlignedEntryTypeStyle = new GUIStyle(_entryTypeStyle)
            {
                alignment = TextAnchor.UpperRight
            };

            _launcherMoveHintStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 13,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter
            };

            _launcherMoveHintStyle.normal.textColor =
                new Color(0.94f, 0.87f, 0.74f, 1f);

            // Its font size is set on each draw in DrawJournalWindow.
            _searchFieldStyle = new GUIStyle(GUI.skin.textField)
            {
                alignment = TextAnchor.MiddleLeft
            };
        }

        void CreateButtonStyles()
        {
            // Selected tabs use the same texture for normal, hover and focus, so only a press
            // changes their look.
            _selectedTabStyle = new GUIStyle(GUI.skin.button)
            {
                fontStyle = FontStyle.Bold
            };
            _selectedTabStyle.normal.background = _buttonSelectedTexture;
            _selectedTabStyle.hover.background = _buttonSelectedTexture;
            _selectedTabStyle.active.background = _buttonPressedTexture;
            _selectedTabStyle.focused.background = _buttonSelectedTexture;

            _selectedTabStyle.normal.textColor =
                new Color(1f, 0.72f, 0.30f, 1f);

            _selectedTabStyle.hover.textColor =
                new Color(1f, 0.82f, 0.42f, 1f);

            _selectedTabStyle.active.textColor =
                new Color(1f, 0.82f, 0.42f, 1f);

            _selectedTabStyle.focused.textColor =
                new Color(1f, 0.72f, 0.30f, 1f);

            _normalButtonStyle = new GUIStyle(GUI.skin.button);
            _normalButtonStyle.normal.background = _buttonNormalTexture;
            _normalButtonStyle.hover.background = _buttonHoverTexture;
            _normalButtonStyle.active.background = _buttonPressedTexture;
            _normalButtonStyle.focused.background = _buttonNormalTexture;

            _normalButtonStyle.normal.textColor =
                new Color(0.88f, 0.84f, 0.76f, 1f);

            _normalButtonStyle.hover.textColor =
                new Color(1f, 0.76f, 0.32f, 1f);

            _normalButtonStyle.active.textColor =
                new Color(1f, 0.82f, 0.42f, 1f);

            _normalButtonStyle.focused.textColor =
                new Color(0.88f, 0.84f, 0.76f, 1f);
        }

        void CreateScrollbarStyles()
        {
            // Border (1, 1, 5, 5) marks the edges that are not stretched when the background is
            // drawn, keeping the rounded ends intact while the track stretches to any height.
            _scrollbarStyle = new GUIStyle(GUI.skin.verticalScrollbar)
            {
                name = "verticalScrollbar",
                border = new RectOffset(1, 1, 5, 5),
                margin = new RectOffset(),
                padding = new RectOffset(),
                overflow = new RectOffset(),
                fixedHeight = 0f
            };

            _scrollbarStyle.normal.background = _scrollbarTrackTexture;
            _scrollbarStyle.hover.background = _scrollbarTrackTexture;
            _scrollbarStyle.active.background = _scrollbarTrackTexture;
            _scrollbarStyle.focused.background = _scrollbarTrackTexture;

            _scrollbarThumbStyle = new GUIStyle(GUI.skin.verticalScrollbarThumb)
            {
                name = "verticalScrollbarThumb",
                border = new RectOffset(1, 1, 5, 5),
                margin = new RectOffset(),
                padding = new RectOffset(),
                overflow = new RectOffset()
            };

            _scrollbarThumbStyle.normal.background = _scrollbarThumbTexture;
            _scrollbarThumbStyle.hover.background = _scrollbarThumbHoverTexture;
            _scrollbarThumbStyle.active.background = _scrollbarThumbHoverTexture;
            _scrollbarThumbStyle.focused.background = _scrollbarThumbTexture;
        }

        void CreateSliderStyles()
        {
            // No background: the slider track is drawn separately in DrawUiScaleSettings, so this
            // style only shapes the control.
            _horizontalSliderStyle = new GUIStyle
            {
                name = "horizontalSlider",
                border = new RectOffset(),
                margin = new RectOffset(),
                padding = new RectOffset(),
                overflow = new RectOffset()
            };

            _horizontalSliderThumbStyle =
                new GUIStyle(GUI.skin.horizontalSliderThumb)
                {
                    name = "horizontalSliderThumb",
                    border = new RectOffset(1, 1, 5, 5),
                    margin = new RectOffset(),
                    padding = new RectOffset(),
                    overflow = new RectOffset()
                };

            _horizontalSliderThumbStyle.normal.background = _sliderThumbTexture;
            _horizontalSliderThumbStyle.hover.background = _sliderThumbHoverTexture;
            _horizontalSliderThumbStyle.active.background = _sliderThumbPressedTexture;
            _horizontalSliderThumbStyle.focused.background = _sliderThumbTexture;
        }

        /// <summary>
        /// Textures created in code are native Unity objects that are not freed by garbage
        /// collection, so each one is destroyed explicitly.
        /// </summary>
        void DestroyGeneratedTextures()
        {
            DestroyTexture(ref _launcherNormalTexture);
            DestroyTexture(ref _launcherHoverTexture);
            DestroyTexture(ref _launcherPressedTexture);

            DestroyTexture(ref _journalBackgroundTexture);

            DestroyTexture(ref _buttonNormalTexture);
            DestroyTexture(ref _buttonHoverTexture);
            DestroyTexture(ref _buttonPressedTexture);
            DestroyTexture(ref _buttonSelectedTexture);

            DestroyTexture(ref _entryNormalTexture);
            DestroyTexture(ref _entryUnreadTexture);
            DestroyTexture(ref _entryHoverTexture);
            DestroyTexture(ref _entryUnreadHoverTexture);
            DestroyTexture(ref _newBadgeTexture);

            DestroyTexture(ref _scrollbarTrackTexture);
            DestroyTexture(ref _scrollbarThumbTexture);
            DestroyTexture(ref _scrollbarThumbHoverTexture);

            DestroyTexture(ref _sliderTrackTexture);
            DestroyTexture(ref _sliderThumbTexture);
            DestroyTexture(ref _sliderThumbHoverTexture);
            DestroyTexture(ref _sliderThumbPressedTexture);

            DestroyTexture(ref _separatorTexture);

            DestroyTexture(ref _settingsPanelTexture);
            DestroyTexture(ref _launcherMoveHintTexture);
        }

        /// <summary>
        /// Nulls the field after destroying it, so calling this again on the same field does
        /// nothing.
        /// </summary>
        static void DestroyTexture(ref Texture2D texture)
        {
            if (texture == null)
            {
                return;
            }

            Destroy(texture);
            texture = null;
        }

        /// <summary>
        /// Rasterizes a rounded rectangle by sampling each pixel's center against two shapes: the
        /// full rect, and the rect inset by borderThickness with its radius reduced by the same
        /// amount. Inside both gives fill, inside only the outer gives border, and outside gives
        /// transparent. For a 14 px texture with radius 5, pixel (0, 0) samples (0.5, 0.5), which
        /// is 4.5 px from the corner center on each axis; 40.5 exceeds 25, so it stays transparent.
        /// </summary>
        static Texture2D CreateRoundedButtonTexture(
            int width,
            int height,
            int radius,
            int borderThickness,
            Color fillColor,
            Color borderColor)
        {
            var texture = new Texture2D(
                width,
                height,
                TextureFormat.RGBA32,
                false);

            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;

            var pixels = new Color[width * height];
            var transparent = new Color(0f, 0f, 0f, 0f);

            for (var y = 0; y < height; y += 1)
            {
                for (var x = 0; x < width; x += 1)
                {
                    var px = x + 0.5f;
                    var py = y + 0.5f;

                    var outerInside = IsInsideRoundedRect(
                        px,
                        py,
                        width,
                        height,
                        radius);

                    Color color = transparent;

                    if (outerInside)
                    {
                        var innerInside = IsInsideRoundedRect(
                            px - borderThickness,
                            py - borderThickness,
                            width - (borderThickness * 2f),
                            height - (borderThickness * 2f),
                            Mathf.Max(0f, radius - borderThickness));

                        color = innerInside
                            ? fillColor
                            : borderColor;
                    }

                    // Row-major from the bottom row; the shape is symmetric, so orientation does
                    // not matter.
                    pixels[(y * width) + x] = color;
                }
            }

            texture.SetPixels(pixels);
            // No mipmaps, and makeNoLongerReadable drops the CPU copy of the pixels once they are
            // uploaded.
            texture.Apply(false, true);

            return texture;
        }

        /// <summary>
        /// Points outside the bounds, or in a zero-sized rect, are outside. The radius is capped at
        /// half the shorter side, so a 4 px tall separator gets at most radius 2. Points in the
        /// central horizontal or vertical band are inside; corner points are tested against a
        /// circle centered radius in from both edges.
        /// </summary>
        static bool IsInsideRoundedRect(
            float x,
            float y,
            float width,
            float height,
            float radius)
        {
            if (width <= 0f || height <= 0f)
            {
                return false;
            }

            if (x < 0f
                || y < 0f
                || x >= width
                || y >= height)
            {
                return false;
            }

            radius = Mathf.Clamp(radius, 0f, Mathf.Min(width, height) * 0.5f);

            if (radius <= 0f)
            {
                return true;
            }

            if (x >= radius
                && x < width - radius)
            {
                return true;
            }

            if (y >= radius
                && y < height - radius)
            {
                return true;
            }

            var centerX = x < radius
                ? radius
                : width - radius;

            var centerY = y < radius
                ? radius
                : height - radius;

            var dx = x - centerX;
            var dy = y - centerY;

            return (dx * dx) + (dy * dy) <= radius * radius;
        }

        /// <summary>
        /// Builds its styles lazily from ones made in EnsureStyles and copies their current font
        /// sizes on every draw, so the About text follows the scale. Labels stack downward through
        /// the shared y.
        /// </summary>
        void DrawAboutSection(float x, float y, float width)
        {
            if (_aboutTitleStyle == null)
            {
                _aboutTitleStyle = CreateAboutLabelStyle(_categoryHeaderStyle);
                _aboutNameStyle = CreateAboutLabelStyle(_sectionStyle);
                _aboutDetailsStyle = CreateAboutLabelStyle(_entryTypeStyle);
            }

            _aboutTitleStyle.fontSize = _categoryHeaderStyle.fontSize;
            _aboutNameStyle.fontSize = _sectionStyle.fontSize;
            _aboutDetailsStyle.fontSize = _entryTypeStyle.fontSize;

            DrawAboutLabel("ABOUT", _aboutTitleStyle, x, ref y, width, 24f);
            DrawAboutLabel(ModDisplayName, _aboutNameStyle, x, ref y, width, 22f);
            DrawAboutLabel($"Version {ModVersion}", _aboutDetailsStyle, x, ref y, width, 18f);
            DrawAboutLabel($"Author: {ModAuthor}", _aboutDetailsStyle, x, ref y, width, 18f);
            DrawAboutLabel("Framework: " + ModFramework, _aboutDetailsStyle, x, ref y, width, 18f);
        }

        /// <summary>
        /// Strips padding, margins and offsets so the text starts exactly at the given x.
        /// </summary>
        static GUIStyle CreateAboutLabelStyle(GUIStyle source)
        {
            return new GUIStyle(source)
            {
                padding = new RectOffset(),
                margin = new RectOffset(),
                contentOffset = Vector2.zero,
                fixedWidth = 0f,
                fixedHeight = 0f,
                wordWrap = false,
                clipping = TextClipping.Clip
            };
        }

        /// <summary>
        /// The row height is the larger of the scaled minimum and the height the style needs for
        /// this text at this width, rounded up; y then moves down by that plus 2 scaled px.
        /// </summary>
        void DrawAboutLabel(string text, GUIStyle style, float x, ref float y, float width, float minimumHeight)
        {
            var content = new GUIContent(text);
            var height = Mathf.Ceil(Mathf.Max(Scale(minimumHeight), style.CalcHeight(content, width)));

            GUI.Label(
                new Rect(x, y, width, height),
                content,
                style);

            y += height + Scale(2f);
        }
        /// <summary>
        /// Draws the window for one event: position, drag, background, title and buttons, then
        /// either the settings page or the tabs, filters, search, recent panel and entry list.
        /// </summary>
        void DrawJournalWindow()
        {
            float width = Scale(WindowWidth);
            float height = Scale(WindowHeight);

            // First draw only: the saved position is used if both coordinates are non-negative,
            // otherwise the window is centered, which at 1920x1080 and scale 1 is ((1920 - 620) /
            // 2, (1080 - 430) / 2) = (650, 325).
            if (!_windowPositionInitialized)
            {
                var savedX = _windowXConfig != null
                    ? _windowXConfig.Value
                    : -1f;

                var savedY = _windowYConfig != null
                    ? _windowYConfig.Value
                    : -1f;

                if (savedX >= 0 && savedY >= 0)
                {
                    _windowRect = new Rect(savedX, savedY, width, height);
                }
                else
                {
                    _windowRect = new Rect(
                        (Screen.width - width) / 2f,
                        (Screen.height - height) / 2f,
                        width,
                        height);
                }

                _preferredWindowPosition = new Vector2(
                    Mathf.Max(0f, _windowRect.x),
                    Mathf.Max(0f, _windowRect.y));

                _windowPositionInitialized = true;
                ClampWindowToScreen();
            }

            _windowRect.width = width;
            _windowRect.height = height;
            _windowRect.position = _preferredWindowPosition;

            ClampWindowToScreen();
            // The drag is handled before x and y are read, so a move made in this event shows at
            // once.
            HandleWindowDrag();

            var x = _windowRect.x;
            var y = _windowRect.y;

            GUI.DrawTexture(
                _windowRect,
                _journalBackgroundTexture,
                ScaleMode.StretchToFill,
                true);

            GUI.Label(
                new Rect(
                    x + Scale(20f),
                    y + Scale(15f),
                    width - Scale(80f),
                    Scale(40f)),
                JournalTitle,
                _windowTitleStyle);

            var closeRect = new Rect(
                x + width - Scale(50f),
                y + Scale(12f),
                Scale(35f),
                Scale(30f));

            var settingsRect = new Rect(
                x + width - Scale(92f),
                y + Scale(12f),
                Scale(35f),
                Scale(30f));

            if (GUI.Button(settingsRect, "UI", _normalButtonStyle))
            {
                _uiSettingsOpen = !_uiSettingsOpen;
            }

            if (GUI.Button(closeRect, "X", _normalButtonStyle))
            {
                CloseJournalWindow();
                // Returns right away because CloseJournalWindow has already reset the state the
                // rest of the method would draw.
                return;
            }

            if (_uiSettingsOpen)
            {
                DrawUiScaleSettings(x, y, width);
                // The settings page replaces the whole content area, so the tabs and lists are not
                // drawn.
                return;
            }

            var tabY = y + Scale(70f);
            var tabSpacing = Scale(5f);
            // Four tabs share the width less 20 px margins and three 5 px gaps: (620 - 40 - 15) /
            // 4 = 141.25 reference px each.
            var tabWidth = (width - Scale(40f) - (tabSpacing * 3f)) / 4f;

            var tabX = x + Scale(20f);

            DrawTab(
                new Rect(tabX, tabY, tabWidth, Scale(32f)),
                "Recipes",
                DiscoveryType.Recipe);

            tabX += tabWidth + tabSpacing;

            DrawTab(
                new Rect(tabX, tabY, tabWidth, Scale(32f)),
                "Build Pieces",
                DiscoveryType.BuildPiece);

            tabX += tabWidth + tabSpacing;

            DrawTab(
                new Rect(tabX, tabY, tabWidth, Scale(32f)),
                "Items",
                DiscoveryType.Item);

            tabX += tabWidth + tabSpacing;

            DrawTab(
                new Rect(tabX, tabY, tabWidth, Scale(32f)),
                "Materials",
                DiscoveryType.Material);

            GUI.DrawTexture(
                new Rect(
                    x + Scale(20f),
                    y + Scale(120f),
                    width - Scale(40f),
                    Scale(3f)),
                _separatorTexture,
                ScaleMode.StretchToFill,
                true);

            // Filter controls

            var filterY = y + Scale(132f);

            DrawFilter(
                new Rect(
                    x + Scale(20f),
                    filterY,
                    Scale(100f),
                    Scale(28f)),
                $"All ({CountEntries(_selectedType)})",
                DiscoveryFilter.All);

            DrawFilter(
                new Rect(
                    x + Scale(125f),
                    filterY,
                    Scale(120f),
                    Scale(28f)),
                $"Unread ({CountUnreadEntries(_selectedType)})",
                DiscoveryFilter.Unread);

            // The control name lets GetNameOfFocusedControl detect focus below; _isSearching then
            // suspends the hotkeys so typed letters stay in the field.
            GUI.SetNextControlName("journalsearch");
            _searchFieldStyle.fontSize = Mathf.RoundToInt(Scale(14f));
            _searchText = GUI.TextField(
                new Rect(
                    x + Scale(250f),
                    filterY,
                    Scale(285f),
                    Scale(28f)),
                _searchText,
                _searchFieldStyle);

            if (GUI.Button(
                new Rect(
                    x + Scale(540f),
                    filterY,
                    Scale(60f),
                    Scale(28f)),
                text: "Clear",
                _normalButtonStyle))
            {
                // Clearing the search also returns the list to its top.
                _scrollPosition = Vector2.zero;
                _searchText = string.Empty;
            }

            _isSearching = GUI.GetNameOfFocusedControl() == "journalsearch";

            // The recent panel is drawn first; while it is expanded the category list and its sort
            // button are skipped and the recent list fills their space.
            DrawRecentlyDiscoveredPanel(x, y);

            // Discovery entries

            if (!_isRecentlyDiscoveredExpanded)
            {
                DrawSelectedEntries(x, y);
            }
        }

        /// <summary>
        /// Draws the scale slider, reset button and About block. The slider value snaps to 0.05
        /// steps: 1.137 * 20 = 22.74 rounds to 23, giving 1.15. A new value is applied and written
        /// to the config entry only when it differs from the current one, and it takes effect on
        /// the next Scale call.
        /// </summary>
        void DrawUiScaleSettings(
            float windowX,
            float windowY,
            float scaledWindowWidth)
        {
            GUI.DrawTexture(
                new Rect(
                    windowX + Scale(20f),
                    windowY + Scale(70f),
                    scaledWindowWidth - Scale(40f),
                    Scale(345f)),
                _settingsPanelTexture,
                ScaleMode.StretchToFill,
                true);

            GUI.Label(
                new Rect(
                    windowX + Scale(30f),
                    windowY + Scale(85f),
                    scaledWindowWidth - Scale(60f),
                    Scale(30f)),
                "UI SCALE",
                _categoryHeaderStyle);

            GUI.Label(
                new Rect(
                    windowX + Scale(30f),
                    windowY + Scale(108f),
                    scaledWindowWidth - Scale(60f),
                    Scale(24f)),
                "Adjust the size of the Discovery Journal interface.",
                _entryTypeStyle);

            GUI.Label(
                new Rect(
                    windowX + Scale(30f),
                    windowY + Scale(125f),
                    scaledWindowWidth - Scale(60f),
                    Scale(30f)),
                $"{_manualUiScale:0.00}x",
                _sectionStyle);

            var sliderRect = new Rect(
                windowX + Scale(30f),
                windowY + Scale(170f),
                scaledWindowWidth - Scale(60f),
                Scale(22f));

            // The track is an 8 px bar centered within the 22 px slider height.
            float trackHeight = Scale(8f);
            GUI.DrawTexture(
                new Rect(
                    sliderRect.x,
                    sliderRect.y + ((sliderRect.height - trackHeight) * 0.5f),
                    sliderRect.width,
                    trackHeight),
                _sliderTrackTexture,
                ScaleMode.StretchToFill,
                true);

            var newManualUiScale = GUI.HorizontalSlider(
                sliderRect,
                _manualUiScale,
                MinimumUiScale,
                1.5f,
                _horizontalSliderStyle,
                _horizontalSliderThumbStyle);

            newManualUiScale =
                Mathf.Round(newManualUiScale * 20f) / 20f;

            GUI.Label(
                new Rect(
                    windowX + Scale(30f),
                    windowY + Scale(198f),
                    Scale(80f),
                    Scale(25f)),
                "0.75x",
                _entryTypeStyle);

            GUI.Label(
                new Rect(
                    windowX + scaledWindowWidth - Scale(110f),
                    windowY + Scale(198f),
                    Scale(80f),
                    Scale(25f)),
                "1.50x",
                _rightAlignedEntryTypeStyle);

            if (GUI.Button(
                new Rect(
                    windowX + Scale(30f),
                    windowY + Scale(245f),
                    Scale(120f),
                    Scale(32f)),
                "RESET",
                _normalButtonStyle))
            {
                // Reset overrides the slider's result for this event.
                newManualUiScale = 1f;
            }

            GUI.DrawTexture(
                new Rect(
                    windowX + Scale(30f),
                    windowY + Scale(282f),
                    scaledWindowWidth - Scale(60f),
                    Scale(2f)),
                _separatorTexture,
                ScaleMode.StretchToFill,
                true);

            DrawAboutSection(
                windowX + Scale(30f),
                windowY + Scale(292f),
                scaledWindowWidth - Scale(60f));

            if (!Mathf.Approximately(newManualUiScale, _manualUiScale))
            {
                _manualUiScale = newManualUiScale;

                if (_uiScaleConfig != null)
                {
                    _uiScaleConfig.Value = _manualUiScale;
                }
            }
        }

        /// <summary>
        /// Only the top 55 scaled px start a drag, minus 105 px on the right that hold the UI and X
        /// buttons. The grab offset keeps the pointer at the same spot on the window; each move
        /// clamps and updates the preferred position, and the release saves it.
        /// </summary>
        void HandleWindowDrag()
        {
            var currentEvent = Event.current;

            if (currentEvent == null)
            {
                return;
            }

            var headerRect = new Rect(
                _windowRect.x,
                _windowRect.y,
                _windowRect.width - Scale(105f),
                Scale(55f));

            if (currentEvent.type == EventType.MouseDown &&
                currentEvent.button == 0 &&
                headerRect.Contains(currentEvent.mousePosition))
            {
                _isDragging = true;

                _dragOffset = currentEvent.mousePosition -
                    new Vector2(_windowRect.x, _windowRect.y);

                currentEvent.Use();
            }

            if (currentEvent.type == EventType.MouseDrag &&
                currentEvent.button == 0 &&
                _isDragging)
            {
                _windowRect.x =
                    currentEvent.mousePosition.x
                    - _dragOffset.x;

                _windowRect.y =
                    currentEvent.mousePosition.y
                    - _dragOffset.y;

                ClampWindowToScreen();
                _preferredWindowPosition = _windowRect.position;
                currentEvent.Use();
            }

            if (currentEvent.type == EventType.MouseUp &&
                currentEvent.button == 0 &&
                _isDragging)
            {
                _isDragging = false;
                ClampWindowToScreen();
                SaveWindowPosition();
                currentEvent.Use();
            }
        }

        /// <summary>
        /// Uses the scaled window size directly; a window larger than the screen is pinned at 0 on
        /// that axis.
        /// </summary>
        void ClampWindowToScreen()
        {
            float maxX = Mathf.Max(
                0f,
                Screen.width - Scale(WindowWidth));

            float maxY = Mathf.Max(
                0f,
                Screen.height - Scale(WindowHeight));

            _windowRect.x = Mathf.Clamp(
                _windowRect.x,
                0f,
                maxX);

            _windowRect.y = Mathf.Clamp(
                _windowRect.y,
                0f,
                maxY);
        }
    }
}
