/*
 * Holds one CampProject in memory and lets the user place tents, site items and people on a
 * zoomable canvas, allocate people to tents by drag and drop, and save, reload and export the
 * plan. Each editing action changes the model first, then calls MarkDirty to record an undo
 * snapshot and RefreshUI to rebuild every canvas and side-panel element from the model. No element
 * is updated piecemeal. Undo and redo keep whole-project JSON snapshots on two capped stacks, and
 * lastProjectSnapshot holds the state after the most recently recorded change. Drags carry IDs in
 * custom data formats that the drop handlers turn into moves of tents, site items or whole person
 * groups. Recent file paths are kept as JSON in the user's application data folder.
 */
using CampTentPlanner.Helpers;
using CampTentPlanner.Models;
using CampTentPlanner.Services;
using CampTentPlanner.Views;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CampTentPlanner
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Custom drag-and-drop format names. The drag source and every DragOver and Drop handler
        /// must use the same strings to recognise a payload. Tent drags carry a comma-separated
        /// list of tent IDs under TentDataFormat.
        /// </summary>
        private const string PersonDataFormat = "CampTentPlanner.PersonId";
        private const string TentDataFormat = "CampTentPlanner.TentId";
        private const string SiteItemDataFormat = "CampTentPlanner.SiteItemId";
        /// <summary>
        /// Default tent grid used by GetDefaultTentPosition: three columns 280 apart and rows 310
        /// apart, starting at (24, 18).
        /// </summary>
        private const double TentPitchHorizontalSpacing = 280.0;
        /// <summary>
        /// The Legacy constants describe a second grid: start (80, 80), five columns, 240 by 420
        /// pitch. TentsMatchLegacyDefaultLayout compares tents against it before
        /// CompactLegacyDefaultTentLayout moves them onto the default grid.
        /// </summary>
        private const double LegacyTentPitchHorizontalSpacing = 240.0;
        private const double TentPitchVerticalSpacing = 310.0;
        private const double DefaultTentStartX = 24.0;
        private const double DefaultTentStartY = 18.0;
        private const int DefaultTentColumns = 3;
        private const int LegacyDefaultTentColumns = 5;
        private const double LegacyTentPitchVerticalSpacing = 420.0;
        /// <summary>
        /// Occupant cards sit below their tent in rows of OccupantColumns, with OccupantGap between
        /// cards across and down.
        /// </summary>
        private const double OccupantGap = 10.0;
        /// <summary>
        /// When the canvas has to scroll, CanvasContentPadding is added beyond the furthest
        /// content. ScrollbarTolerance lets content overhang the viewport by up to one unit before
        /// a scroll bar is turned on.
        /// </summary>
        private const double CanvasContentPadding = 24.0;
        private const double ScrollbarTolerance = 1.0;
        private const int OccupantColumns = 2;
        /// <summary>
        /// Dropped positions are rounded to multiples of this value while snapToGridEnabled is set.
        /// </summary>
        private const double GridSnapSize = 20.0;
        private const int MaxRecentFiles = 5;
        private const int MaxUndoStates = 50;
        /// <summary>
        /// The slider value is rounded and clamped to 0..4 before it indexes this array, so index 2
        /// gives a 1.0 scale.
        /// </summary>
        private static readonly double[] ZoomLevels = [0.75, 0.90, 1.0, 1.15, 1.30];
        private readonly FileService fileService = new();
        private readonly ValidationService validationService = new();
        private readonly PdfExportService pdfExportService = new();
        /// <summary>
        /// The single model that every handler edits in place. NewProject, OpenProjectFile and
        /// RestoreProjectSnapshot replace it wholesale.
        /// </summary>
        private CampProject project = new();
        private string? currentFilePath;
        /// <summary>
        /// Set by MarkDirty and by snapshot restores. Cleared by a new project, an open, or a
        /// successful save. It drives the title asterisk and the save prompts.
        /// </summary>
        private bool isDirty;
        private bool snapToGridEnabled = true;
        /// <summary>
        /// IDs of tents chosen with Ctrl+click. RefreshUI drops IDs whose tent is gone and draws a
        /// blue border on the rest.
        /// </summary>
        private readonly HashSet<string> selectedTentIds = [];
        /// <summary>
        /// Map model IDs to the elements built for them in the last RefreshUI. Both maps are
        /// cleared and refilled on every refresh.
        /// </summary>
        private readonly Dictionary<string, FrameworkElement> tentUiElements = [];
        private readonly Dictionary<string, FrameworkElement> personUiElements = [];
        /// <summary>
        /// Element under the left-button press. It is set on mouse down and cleared on release,
        /// after a drag completes, or when a move arrives without the button held.
        /// </summary>
        private FrameworkElement? dragSourceElement;
        /// <summary>
        /// Press point relative to the pressed element. It is copied into dragOffset when a drag
        /// starts, so drops keep the grab point under the cursor.
        /// </summary>
        private Point dragStartPoint;
        private Point dragOffset;
        /// <summary>
        /// Dashed preview rectangle shown during a drag; null while no preview is on the canvas.
        /// </summary>
        private Rectangle? dragPreviewRect;
        private readonly List<string> recentFiles = [];
        /// <summary>
        /// Both stacks hold serialized projects with the newest on top, and each is capped at
        /// MaxUndoStates.
        /// </summary>
        private readonly Stack<string> undoStack = new();
        private readonly Stack<string> redoStack = new();
        /// <summary>
        /// While true, TrackUndoState records nothing and RefreshUI leaves lastProjectSnapshot
        /// alone, so restoring a snapshot does not create an undo entry of its own.
        /// </summary>
        private bool suppressUndoTracking;
        /// <summary>
        /// Serialized state as of the last recorded change, save or load. TrackUndoState pushes it
        /// onto the undo stack the next time the project differs from it.
        /// </summary>
        private string lastProjectSnapshot = "";
        private static readonly string AppVersion = GetApplicationVersion();
        /// <summary>
        /// The same options object writes and reads snapshots, so camelCase names and
        /// enum-as-string conversion match on the round trip. Null properties are left out of the
        /// JSON.
        /// </summary>
        private static readonly JsonSerializerOptions SnapshotJsonOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DictionaryKeyPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// Order matters. Recent files are read before the Open Recent menu is built, and
        /// NewProject runs last because its RefreshUI needs the canvas, panels and labels created
        /// by InitializeComponent.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            AdjustWindowSizeToScreen();
            LoadRecentFiles();
            InitializeMenuIcons();
            UpdateRecentFilesMenu();
            NewProject();
        }

        private static string GetApplicationVersion()
        {
            var assembly = typeof(MainWindow).Assembly;
            return assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? assembly.GetName().Version?.ToString(3)
                ?? "1.0.0";
        }

        /// <summary>
        /// Maximizes the window when the work area is narrower than 1240 or shorter than 820 units;
        /// otherwise the window state is left as it is.
        /// </summary>
        private void AdjustWindowSizeToScreen()
        {
            var workArea = SystemParameters.WorkArea;

            const double minWidthToMaximize = 1240;
            const double minHeightToMaximize = 820;

            if (workArea.Width < minWidthToMaximize || workArea.Height < minHeightToMaximize)
            {
                WindowState = WindowState.Maximized;
            }
        }

        // ---------------- initialisation ----------------

        private void InitializeMenuIcons()
        {
            // Segoe MDL2 Assets icon codepoints are shown inside a Viewbox-wrapped TextBlock.
            SetMenuIcon("MenuItem_NewItem", "\uE8A5", Brushes.ForestGreen);
            SetMenuIcon("MenuItem_OpenItem", "\uED25", Brushes.SteelBlue);
            SetMenuIcon("MenuItem_SaveItem", "\uE74E", Brushes.SeaGreen);
            SetMenuIcon("MenuItem_SaveAsItem", "\uE792", Brushes.DimGray);
            SetMenuIcon("MenuItem_ExportPDFItem", "\uE8A5", Brushes.DarkSlateGray);
            SetMenuIcon("MenuItem_ExportLayoutPDFItem", "\uE80F", Brushes.SteelBlue);
            SetMenuIcon("MenuItem_ExportTentTagsItem", "\uE8EC", null);
            SetMenuIcon("MenuItem_ExitItem", "\uE711", Brushes.Firebrick);
            SetMenuIcon("MenuItem_AddTentItem", "\uE710", Brushes.ForestGreen);
            SetMenuIcon("MenuItem_AddPersonItem", "\uE77B", Brushes.RoyalBlue);
            SetMenuIcon("MenuItem_MakeTableItem", "\uE8A5", Brushes.DarkSlateGray);
        }

        /// <summary>
        /// Finds the menu item by its XAML name and does nothing when no element has that name or
        /// it is not a MenuItem. The glyph is drawn as text in a 16 by 16 box, in black when no
        /// colour is given.
        /// </summary>
        private void SetMenuIcon(string name, string icon, Brush? colour = null)
        {
            if (FindName(name) is MenuItem menu)
            {
                menu.Icon = new Viewbox
                {
                    Width = 16,
                    Height = 16,
                    Stretch = Stretch.Uniform,
                    Child = new TextBlock
                    {
                        Text = icon,
                        FontFamily = new FontFamily("Segoe MDL2 Assets"),
                        FontSize = 16,
                        Width = 16,
                        Height = 16,
                        TextAlignment = TextAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Foreground = colour ?? Brushes.Black
                    }
                };
            }
        }

        // ---------------- project & graphics ----------------

        private void NewProject()
        {
            // A new project starts with no selection and empty undo and redo history.
            selectedTentIds.Clear();
            undoStack.Clear();
            redoStack.Clear();

            // Every collection starts empty, so later code can enumerate and add to them straight
            // away. The camp date defaults to one week from now.
            project = new CampProject
            {
                Name = "My Camp",
                CampDate = DateTime.Now.AddDays(7),
                Tents = [],
                People = [],
                FriendLinks = [],
                FriendGroups = [],
                Allocations = [],
                SiteItems = [],
                FoeLinks = []
            };

            currentFilePath = null;
            isDirty = false;
            // The baseline is taken before RefreshUI, so the first recorded change is compared
            // against the blank project.
            lastProjectSnapshot = CaptureProjectSnapshot();
            RefreshUI();
        }

        /// <summary>
        /// Rebuilds the whole display from the model. The first steps also adjust the model:
        /// orphaned tent assignments are cleared, stale selections dropped, a tent set matching the
        /// legacy grid is compacted, and allocated people are reseated under their tents. The
        /// canvas is sized only after that, because sizing reads person positions. Elements are
        /// recreated in a fixed order (tents, then site items, then allocated people), so people
        /// are drawn above tents and site items.
        /// </summary>
        private void RefreshUI()
        {
            RemoveInvalidTentAssignments();
            selectedTentIds.RemoveWhere(id => !project.Tents.Any(t => t.Id == id));
            CompactLegacyDefaultTentLayout();
            ArrangeAllAllocatedPeopleByTent();
            ResizeCanvasToContent();

            // Clearing Children also removes a drag preview rectangle if one is showing.
            // RemoveDragPreview copes with this by checking Contains.
            MainCanvas.Children.Clear();
            UnallocatedPanel.Children.Clear();
            tentUiElements.Clear();
            personUiElements.Clear();

            // Warnings that name a tent flag that tent's card, and the full list feeds the
            // warnings panel.
            var warnings = validationService.ValidateAllocation(project);
            var tentIdsWithWarnings = warnings
                .Where(w => !string.IsNullOrWhiteSpace(w.AffectedTentId))
                .Select(w => w.AffectedTentId!)
                .ToHashSet();

            var friendLabelsByPersonId = validationService.GetFriendGroupLabels(project);

            // Tents are built in name order, which also sets their drawing order where cards
            // overlap.
            foreach (var tent in project.Tents.OrderBy(t => t.Name))
            {
                var occupants = project.People
                    .Where(p => p.TentId == tent.Id)
                    .OrderBy(p => p.Name)
                    .ToList();

                // The third argument tells GraphicsHelper whether any warning names this tent.
                var tentElement = GraphicsHelper.CreateTentDisplayItem(tent, occupants, tentIdsWithWarnings.Contains(tent.Id));
                // The selection overlay ignores hit testing so clicks still reach the card
                // underneath. It is only added when the card is a Panel.
                if (selectedTentIds.Contains(tent.Id))
                {
                    var selectionBorder = new Border
                    {
                        Width = GraphicsHelper.TentCardWidth,
                        Height = GraphicsHelper.TentCardHeight,
                        BorderBrush = new SolidColorBrush(Color.FromRgb(66, 165, 245)),
                        BorderThickness = new Thickness(3),
                        CornerRadius = new CornerRadius(11),
                        IsHitTestVisible = false
                    };

                    if (tentElement is Panel tentPanel)
                    {
                        tentPanel.Children.Add(selectionBorder);
                    }
                }
                // Tent cards are both drag sources and drop targets. Dropping a person on one
                // allocates that person's group, and dropping a tent or site item on it moves that
                // item.
                AttachDragHandlers(tentElement, new DragPayload(tent.Id, DraggableType.Tent));

                tentElement.AllowDrop = true;
                tentElement.Drop += TentUI_Drop;
                tentElement.DragOver += DropTarget_DragOver;

                // The menu actions act on this captured Tent instance, which is current because
                // menus are rebuilt on every refresh.
                tentElement.ContextMenu = CreateTentContextMenu(tent);

                if (!string.IsNullOrWhiteSpace(tent.Notes))
                {
                    tentElement.ToolTip = tent.Notes;
                }

                Canvas.SetLeft(tentElement, tent.X);
                Canvas.SetTop(tentElement, tent.Y);

                MainCanvas.Children.Add(tentElement);
                tentUiElements[tent.Id] = tentElement;
            }

            foreach (var item in project.SiteItems.OrderBy(s => s.Name))
            {
                var siteItemElement = GraphicsHelper.CreateSiteItemDisplayItem(item);
                AttachDragHandlers(siteItemElement, new DragPayload(item.Id, DraggableType.SiteItem));

                siteItemElement.AllowDrop = true;
                siteItemElement.Drop += SiteItemUI_Drop;
                siteItemElement.DragOver += DropTarget_DragOver;

                siteItemElement.ContextMenu = CreateSiteItemContextMenu(item);

                Canvas.SetLeft(siteItemElement, item.X);
                Canvas.SetTop(siteItemElement, item.Y);

                MainCanvas.Children.Add(siteItemElement);
            }

            // Allocated people go on the canvas at the seats ArrangeAllAllocatedPeopleByTent just
            // assigned. Unallocated people go in the side panel instead.
            foreach (var person in project.People.Where(p => p.TentId is not null).OrderBy(p => p.Name))
            {
                AddPersonToCanvas(person, friendLabelsByPersonId);
            }

            foreach (var person in project.People.Where(p => p.TentId is null).OrderBy(p => p.Name))
            {
                AddPersonToUnallocatedPanel(person, friendLabelsByPersonId);
            }

            // The unallocated area collapses to zero height when everyone has a tent. A NaN height
            // restores automatic sizing when someone is unallocated.
            if (project.People.Count(p => p.TentId is null) == 0)
            {
                UnallocatedBorder.Height = 0;
                UnallocatedBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                UnallocatedBorder.Height = double.NaN;
                UnallocatedBorder.Visibility = Visibility.Visible;
            }

            UpdateWarningsPanel(warnings);
            UpdateStats();
            UpdateUndoRedoMenu();
            // During a snapshot restore the baseline is set before this refresh, so it is not
            // overwritten here.
            if (!suppressUndoTracking)
            {
                lastProjectSnapshot = CaptureProjectSnapshot();
            }
            UpdateTitle();
        }

        /// <summary>
        /// A site item or tent dropped onto a site item card is moved to the drop point on the
        /// canvas, as if it had been dropped on empty ground.
        /// </summary>
        private void SiteItemUI_Drop(object sender, DragEventArgs e)
        {
            try
            {
                var dropPoint = e.GetPosition(MainCanvas);
                if (e.Data.GetDataPresent(SiteItemDataFormat))
                {
                    var siteItemId = (string)e.Data.GetData(SiteItemDataFormat)!;
                    MoveSiteItem(siteItemId, dropPoint);
                }
                else if (e.Data.GetDataPresent(TentDataFormat))
                {
                    var tentIds = (string)e.Data.GetData(TentDataFormat)!;
                    MoveTent(tentIds, dropPoint);
                }
            }
            catch (Exception ex)
            {
                ShowMessage($"The drop could not be completed: {ex.Message}", "Drop Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                // The preview is removed whether or not the move succeeded.
                RemoveDragPreview();
            }
            e.Handled = true;
        }

        private void AddPersonToCanvas(Person person, IReadOnlyDictionary<string, string> friendLabels)
        {
            var personElement = CreatePersonUi(person, friendLabels);

            Canvas.SetLeft(personElement, person.X);
            Canvas.SetTop(personElement, person.Y);

            MainCanvas.Children.Add(personElement);
        }

        /// <summary>
        /// People in the side panel flow in layout order, so their X and Y are not used.
        /// </summary>
        private void AddPersonToUnallocatedPanel(Person person, IReadOnlyDictionary<string, string> friendLabels)
        {
            var personElement = CreatePersonUi(person, friendLabels);
            personElement.Margin = new Thickness(4);
            UnallocatedPanel.Children.Add(personElement);
        }

        /// <summary>
        /// Shared by both placements. It adds the friend-group label when ValidationService
        /// returned one, wires drag and drop, and records the element in personUiElements. People
        /// are drop targets too: dropping someone onto a person sends them to that person's tent.
        /// </summary>
        private FrameworkElement CreatePersonUi(Person person, IReadOnlyDictionary<string, string> friendLabels)
        {
            // TryGetValue leaves friendLabel null when the person has no label.
            friendLabels.TryGetValue(person.Id, out var friendLabel);

            var personElement = GraphicsHelper.CreatePersonDisplayItem(person, friendLabel);
            AttachDragHandlers(personElement, new DragPayload(person.Id, DraggableType.Person));
            personElement.AllowDrop = true;
            personElement.Drop += PersonUI_Drop;
            personElement.DragOver += DropTarget_DragOver;

            personElement.ContextMenu = CreatePersonContextMenu(person);

            if (!string.IsNullOrWhiteSpace(person.Notes))
            {
                personElement.ToolTip = person.Notes;
            }

            personUiElements[person.Id] = personElement;
            return personElement;
        }

        /// <summary>
        /// With no warnings, a single placeholder entry is shown so the panel is never blank.
        /// </summary>
        private void UpdateWarningsPanel(List<ValidationWarning> warnings)
        {
            WarningsPanel.ItemsSource = warnings.Count == 0
                ? [new ValidationWarning { Message = "No issues detected" }]
                : warnings;
        }

        /// <summary>
        /// The unallocated count is total minus allocated. The camp date is shown as
        /// day/month/year.
        /// </summary>
        private void UpdateStats()
        {
            var totalPeople = project.People.Count;
            var allocatedPeople = project.People.Count(p => p.TentId is not null);
            var unallocatedPeople = totalPeople - allocatedPeople;

            StatsLabel.Text =
                $"Total people: {totalPeople}\n" +
                $"Allocated: {allocatedPeople}\n" +
                $"Unallocated: {unallocatedPeople}\n" +
                $"Tents: {project.Tents.Count}\n" +
                $"Friend links: {project.FriendLinks.Count}";

            VersionLabel.Text = "Version " + AppVersion;
            CampNameLabel.Text = "Camp: " + project.Name;
            CampDateLabel.Text = $"Date: {project.CampDate:dd/MM/yyyy}";
        }

        /// <summary>
        /// The title shows "Untitled" until a file path exists, then the file name without its
        /// extension, plus a trailing asterisk while changes are unsaved.
        /// </summary>
        private void UpdateTitle()
        {
            var name = currentFilePath is null ? "Untitled" : System.IO.Path.GetFileNameWithoutExtension(currentFilePath);
            Title = $"Camp Tent Planner v{AppVersion} - {name}{(isDirty ? "*" : "")}";
        }

        /// <summary>
        /// Call this after each model change and before RefreshUI, so the undo snapshot is taken
        /// from the edited model. The title is updated at once.
        /// </summary>
        private void MarkDirty()
        {
            TrackUndoState();
            isDirty = true;
            UpdateTitle();
        }

        /// <summary>
        /// Snapshots are compared as plain strings, so a difference in any serialized property
        /// counts as a change.
        /// </summary>
        private string CaptureProjectSnapshot()
        {
            return JsonSerializer.Serialize(project, SnapshotJsonOptions);
        }

        /// <summary>
        /// Pushes and then trims, so the stack holds at most MaxUndoStates entries when this
        /// returns.
        /// </summary>
        private void PushUndoSnapshot(string snapshot)
        {
            undoStack.Push(snapshot);
            while (undoStack.Count > MaxUndoStates)
            {
                TrimOldestUndoSnapshot();
            }
        }

        private void PushRedoSnapshot(string snapshot)
        {
            redoStack.Push(snapshot);
            while (redoStack.Count > MaxUndoStates)
            {
                TrimOldestRedoSnapshot();
            }
        }

        /// <summary>
        /// A Stack enumerates from the top, so Take keeps the newest MaxUndoStates snapshots.
        /// Reversing them and pushing again rebuilds the stack in the same order without the oldest
        /// ones. With a cap of 50 and 51 entries, only the bottom entry is lost.
        /// </summary>
        private void TrimOldestUndoSnapshot()
        {
            if (undoStack.Count <= MaxUndoStates)
            {
                return;
            }

            var oldestFirst = undoStack.Take(MaxUndoStates).Reverse().ToArray();
            undoStack.Clear();
            foreach (var snapshot in oldestFirst)
            {
                undoStack.Push(snapshot);
            }
        }

        /// <summary>
        /// Same trimming as for undo, applied to the redo stack.
        /// </summary>
        private void TrimOldestRedoSnapshot()
        {
            if (redoStack.Count <= MaxUndoStates)
            {
                return;
            }

            var oldestFirst = redoStack.Take(MaxUndoStates).Reverse().ToArray();
            redoStack.Clear();
            foreach (var snapshot in oldestFirst)
            {
                redoStack.Push(snapshot);
            }
        }

        /// <summary>
        /// Records an undo step only when the project really changed since the baseline. The first
        /// call with an empty baseline just stores the baseline. On a real change, the old baseline
        /// is pushed, redo history is discarded because a new line of edits has begun, and the
        /// baseline moves to the current state.
        /// </summary>
        private void TrackUndoState()
        {
            if (suppressUndoTracking)
            {
                return;
            }

            var currentSnapshot = CaptureProjectSnapshot();
            if (string.IsNullOrEmpty(lastProjectSnapshot))
            {
                lastProjectSnapshot = currentSnapshot;
                return;
            }

            if (currentSnapshot == lastProjectSnapshot)
            {
                return;
            }

            PushUndoSnapshot(lastProjectSnapshot);
            redoStack.Clear();
            lastProjectSnapshot = currentSnapshot;
            UpdateUndoRedoMenu();
        }

        /// <summary>
        /// Deserializes first, and returns without touching the current project when the snapshot
        /// cannot be read or gives null. Otherwise the model is replaced, the selection cleared and
        /// the project marked dirty, because the restored state may differ from the saved file.
        /// </summary>
        private void RestoreProjectSnapshot(string snapshot)
        {
            CampProject? restoredProject;

            try
            {
                restoredProject = JsonSerializer.Deserialize<CampProject>(snapshot, SnapshotJsonOptions);
            }
            catch (Exception ex)
            {
                ShowMessage($"The previous state could not be restored: {ex.Message}", "Undo / Redo", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (restoredProject is null)
            {
                return;
            }

            // Tracking is suppressed during the refresh, so compaction or reseating inside
            // RefreshUI does not push a new undo entry. The finally block always switches tracking
            // back on.
            suppressUndoTracking = true;
            try
            {
                project = restoredProject;
                selectedTentIds.Clear();
                lastProjectSnapshot = CaptureProjectSnapshot();
                isDirty = true;
                RefreshUI();
            }
            finally
            {
                suppressUndoTracking = false;
            }
        }

        /// <summary>
        /// The current state goes onto redo before the older one is restored, so redo can return
        /// here.
        /// </summary>
        private void UndoLastChange()
        {
            if (undoStack.Count == 0)
            {
                return;
            }

            PushRedoSnapshot(CaptureProjectSnapshot());
            RestoreProjectSnapshot(undoStack.Pop());
        }

        /// <summary>
        /// The mirror of undo: the current state goes onto the undo stack so the redone change can
        /// be undone again.
        /// </summary>
        private void RedoLastChange()
        {
            if (redoStack.Count == 0)
            {
                return;
            }

            PushUndoSnapshot(CaptureProjectSnapshot());
            RestoreProjectSnapshot(redoStack.Pop());
        }

        /// <summary>
        /// The null checks let this run even when a menu item is not available.
        /// </summary>
        private void UpdateUndoRedoMenu()
        {
            if (MenuItem_UndoItem is not null)
            {
                MenuItem_UndoItem.IsEnabled = undoStack.Count > 0;
            }

            if (MenuItem_RedoItem is not null)
            {
                MenuItem_RedoItem.IsEnabled = redoStack.Count > 0;
            }
        }

        /// <summary>
        /// Every message box is owned by this window, so it stays in front of the window and blocks
        /// it while open.
        /// </summary>
        private MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(this, message, caption, button, image);
        }

        /// <summary>
        /// Creates the folder under the user's roaming application data on every call, so callers
        /// can write into it at once.
        /// </summary>
        private static string GetSettingsDirectory()
        {
            var dir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "CampTentPlanner");
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string GetRecentFilesPath()
        {
            return System.IO.Path.Combine(GetSettingsDirectory(), "recent-files.json");
        }

        /// <summary>
        /// Skips blank entries, trims spaces, removes duplicates that differ only in case, and
        /// keeps at most MaxRecentFiles. Any read or parse failure leaves the list empty instead of
        /// stopping startup.
        /// </summary>
        private void LoadRecentFiles()
        {
            try
            {
                var path = GetRecentFilesPath();
                if (!File.Exists(path))
                {
                    return;
                }

                var json = File.ReadAllText(path);
                var paths = JsonSerializer.Deserialize<List<string>>(json) ?? [];
                recentFiles.Clear();
                recentFiles.AddRange(paths
                    .Where(p => !string.IsNullOrWhiteSpace(p))
                    .Select(p => p.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Take(MaxRecentFiles));
            }
            catch
            {
                recentFiles.Clear();
            }
        }

        /// <summary>
        /// Moves the path to the front, dropping any earlier copy whatever its case, cuts the list
        /// to MaxRecentFiles, then saves and rebuilds the menu. Example: with five entries, a new
        /// path becomes first and the old fifth entry is dropped.
        /// </summary>
        private void AddRecentFile(string? filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            recentFiles.RemoveAll(p => string.Equals(p, filePath, StringComparison.OrdinalIgnoreCase));
            recentFiles.Insert(0, filePath);

            if (recentFiles.Count > MaxRecentFiles)
            {
                recentFiles.RemoveRange(MaxRecentFiles, recentFiles.Count - MaxRecentFiles);
            }

            SaveRecentFiles();
            UpdateRecentFilesMenu();
        }

        /// <summary>
        /// Used when a recent entry points to a file that no longer exists.
        /// </summary>
        private void RemoveRecentFile(string filePath)
        {
            recentFiles.RemoveAll(p => string.Equals(p, filePath, StringComparison.OrdinalIgnoreCase));
            SaveRecentFiles();
            UpdateRecentFilesMenu();
        }

        private void SaveRecentFiles()
        {
            try
            {
                var path = GetRecentFilesPath();
                var json = JsonSerializer.Serialize(recentFiles, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(path, json);
            }
            catch
            {
                // Recent files are a convenience feature. Ignore save failures.
            }
        }

        /// <summary>
        /// Rebuilds the submenu each time. An empty list gives a disabled placeholder. Otherwise
        /// there is one item per path, showing the file name with the full path as tooltip,
        /// followed by a command that clears the list.
        /// </summary>
        private void UpdateRecentFilesMenu()
        {
            MenuItem_OpenRecent.Items.Clear();

            if (recentFiles.Count == 0)
            {
                MenuItem_OpenRecent.IsEnabled = false;
                MenuItem_OpenRecent.Items.Add(new MenuItem
                {
                    Header = "No recent camp files",
                    IsEnabled = false
                });
                return;
            }

            MenuItem_OpenRecent.IsEnabled = true;

            foreach (var filePath in recentFiles)
            {
                var item = new MenuItem
                {
                    Header = System.IO.Path.GetFileNameWithoutExtension(filePath),
                    ToolTip = filePath,
                    Tag = filePath
                };
                // Each click handler captures its own path, so each item opens the file it shows.
                item.Click += (_, _) => OpenRecentFile(filePath);
                MenuItem_OpenRecent.Items.Add(item);
            }

            MenuItem_OpenRecent.Items.Add(new Separator());
            MenuItem_OpenRecent.Items.Add(CreateContextMenuItem("Clear Recent Files", (_, _) =>
            {
                recentFiles.Clear();
                SaveRecentFiles();
                UpdateRecentFilesMenu();
            }));
        }

        /// <summary>
        /// Sets TentId to null for anyone pointing at a tent that is not in the project, so layout
        /// and validation only see assignments to existing tents.
        /// </summary>
        private void RemoveInvalidTentAssignments()
        {
            var tentIds = project.Tents.Select(t => t.Id).ToHashSet();
            foreach (var p in project.People)
            {
                if (p.TentId is not null && !tentIds.Contains(p.TentId))
                {
                    p.TentId = null;
                }
            }
        }

        /// <summary>
        /// Makes the canvas fill the visible area when content fits, and grow to content plus
        /// padding when it does not, deciding each axis separately. Content extents are multiplied
        /// by zoom because the viewer measures zoomed units, and the final size is divided by zoom
        /// because the LayoutTransform scales the canvas. Example at zoom 1.0 with 1000 units
        /// available and content reaching 1200: a horizontal bar is needed and the width becomes
        /// 1224.
        /// </summary>
        private void ResizeCanvasToContent()
        {
            var availableWidth = GetAvailableScrollViewerSize(CanvasScrollViewer.ActualWidth, CanvasScrollViewer.ViewportWidth);
            var availableHeight = GetAvailableScrollViewerSize(CanvasScrollViewer.ActualHeight, CanvasScrollViewer.ViewportHeight);
            // The scroll bars are decided in zoomed units; the canvas's own size is set unzoomed.
            var zoom = ZoomLevels[Math.Clamp((int)Math.Round(ZoomSlider.Value), 0, ZoomLevels.Length - 1)];
            var contentRight = GetPlanningContentRight() * zoom;
            var contentBottom = GetPlanningContentBottom() * zoom;
            var needsHorizontalScrollBar = false;
            var needsVerticalScrollBar = false;

            // Scroll bars make the viewport smaller. Re-check until the scroll bar choice is stable.
            for (var pass = 0; pass < 3; pass++)
            {
                // A vertical bar narrows the space and a horizontal bar shortens it, so showing
                // one can make the other necessary. At most three passes are made, and the loop
                // stops once a pass repeats the previous choice.
                var usableWidth = Math.Max(1, availableWidth - (needsVerticalScrollBar ? SystemParameters.VerticalScrollBarWidth : 0));
                var usableHeight = Math.Max(1, availableHeight - (needsHorizontalScrollBar ? SystemParameters.HorizontalScrollBarHeight : 0));

                var wouldNeedHorizontalScrollBar = contentRight > usableWidth + ScrollbarTolerance;
                var wouldNeedVerticalScrollBar = contentBottom > usableHeight + ScrollbarTolerance;

                if (wouldNeedHorizontalScrollBar == needsHorizontalScrollBar && wouldNeedVerticalScrollBar == needsVerticalScrollBar)
                {
                    break;
                }

                needsHorizontalScrollBar = wouldNeedHorizontalScrollBar;
                needsVerticalScrollBar = wouldNeedVerticalScrollBar;
            }

            var canvasViewportWidth = Math.Max(1, availableWidth - (needsVerticalScrollBar ? SystemParameters.VerticalScrollBarWidth : 0));
            var canvasViewportHeight = Math.Max(1, availableHeight - (needsHorizontalScrollBar ? SystemParameters.HorizontalScrollBarHeight : 0));

            // Disabled turns scrolling off on an axis where the content fits.
            CanvasScrollViewer.HorizontalScrollBarVisibility = needsHorizontalScrollBar ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            CanvasScrollViewer.VerticalScrollBarVisibility = needsVerticalScrollBar ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;

            MainCanvas.Width = Math.Ceiling(needsHorizontalScrollBar ? contentRight + CanvasContentPadding : canvasViewportWidth) / zoom;
            MainCanvas.Height = Math.Ceiling(needsVerticalScrollBar ? contentBottom + CanvasContentPadding : canvasViewportHeight) / zoom;
        }

        /// <summary>
        /// Uses the actual size once layout has produced a real one, then the viewport size, then
        /// 1. Callers therefore never divide by zero or size from NaN or infinity.
        /// </summary>
        private static double GetAvailableScrollViewerSize(double actualSize, double viewportSize)
        {
            if (actualSize > 1 && !double.IsNaN(actualSize) && !double.IsInfinity(actualSize))
            {
                return actualSize;
            }

            if (viewportSize > 1 && !double.IsNaN(viewportSize) && !double.IsInfinity(viewportSize))
            {
                return viewportSize;
            }

            return 1;
        }

        /// <summary>
        /// Rightmost edge over tents, allocated people and site items. Unallocated people live in
        /// the side panel and are ignored. DefaultIfEmpty with the null check gives 0 for an empty
        /// collection instead of making Max throw.
        /// </summary>
        private double GetPlanningContentRight()
        {
            var tentContentRight = project.Tents.DefaultIfEmpty().Max(t => t is null ? 0 : t.X + GraphicsHelper.GetTentCardWidth(t));
            var personContentRight = project.People.Where(p => p.TentId is not null).DefaultIfEmpty().Max(p => p is null ? 0 : p.X + GraphicsHelper.PersonCardWidth);
            var siteItemContentRight = project.SiteItems.DefaultIfEmpty().Max(s => s is null ? 0 : s.X + GraphicsHelper.GetSiteItemCardWidth(s));
            return Math.Max(Math.Max(tentContentRight, personContentRight), siteItemContentRight);
        }

        /// <summary>
        /// Same calculation as GetPlanningContentRight, for the bottom edge.
        /// </summary>
        private double GetPlanningContentBottom()
        {
            var tentContentBottom = project.Tents.DefaultIfEmpty().Max(t => t is null ? 0 : t.Y + GraphicsHelper.GetTentCardHeight(t));
            var personContentBottom = project.People.Where(p => p.TentId is not null).DefaultIfEmpty().Max(p => p is null ? 0 : p.Y + GraphicsHelper.PersonCardHeight);
            var siteItemContentBottom = project.SiteItems.DefaultIfEmpty().Max(s => s is null ? 0 : s.Y + GraphicsHelper.GetSiteItemCardHeight(s));
            return Math.Max(Math.Max(tentContentBottom, personContentBottom), siteItemContentBottom);
        }

        /// <summary>
        /// Runs on every refresh. With more than three tents that all sit on the legacy grid, each
        /// tent is moved to the default grid slot for its list index. Example: tent 6 sits at (320,
        /// 500) on the legacy grid and moves to (24, 638).
        /// </summary>
        private void CompactLegacyDefaultTentLayout()
        {
            if (project.Tents.Count <= 3 || !TentsMatchLegacyDefaultLayout())
            {
                return;
            }

            for (var i = 0; i < project.Tents.Count; i++)
            {
                var position = GetDefaultTentPosition(i);
                project.Tents[i].X = position.X;
                project.Tents[i].Y = position.Y;
            }

            // The project is only marked dirty here if it was clean.
            if (!isDirty)
            {
                MarkDirty();
            }
        }

        /// <summary>
        /// True only when every tent, checked by list index, is within 0.1 of its legacy slot. A
        /// single moved tent keeps the current layout.
        /// </summary>
        private bool TentsMatchLegacyDefaultLayout()
        {
            for (var i = 0; i < project.Tents.Count; i++)
            {
                var legacyX = 80 + ((i % LegacyDefaultTentColumns) * LegacyTentPitchHorizontalSpacing);
                var legacyY = 80 + ((i / LegacyDefaultTentColumns) * LegacyTentPitchVerticalSpacing);
                if (!NearlyEqual(project.Tents[i].X, legacyX) || !NearlyEqual(project.Tents[i].Y, legacyY))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The tolerance absorbs small floating-point differences in stored positions.
        /// </summary>
        private static bool NearlyEqual(double left, double right)
        {
            return Math.Abs(left - right) < 0.1;
        }

        /// <summary>
        /// Computes the seat for occupant number slot under the tent. Each row holds up to
        /// OccupantColumns cards and is centred under the card on its own width. Example with three
        /// people: slots 0 and 1 fill row 0, and slot 2 starts row 1 with slotsInRow 1, so that
        /// single card is centred. X is clamped at 0 so a row wider than a tent near the left edge
        /// does not go negative.
        /// </summary>
        private static Rect BuildOccupantSlot(Tent tent, int slot, int peopleCount)
        {
            var row = slot / OccupantColumns;
            var column = slot % OccupantColumns;
            var slotsInRow = Math.Min(OccupantColumns, Math.Max(0, peopleCount - row * OccupantColumns));
            // A slot index beyond peopleCount would give zero cards in its row, so a full row
            // width is assumed instead.
            if (slotsInRow == 0)
            {
                slotsInRow = OccupantColumns;
            }

            var rowWidth = slotsInRow * GraphicsHelper.PersonCardWidth + (slotsInRow - 1) * OccupantGap;
            var firstColumnLeft = tent.X + (GraphicsHelper.GetTentCardWidth(tent) - rowWidth) / 2;
            var x = Math.Max(0, firstColumnLeft + column * (GraphicsHelper.PersonCardWidth + OccupantGap));

            var tentBottom = tent.Y + GraphicsHelper.GetTentCardHeight(tent);
            var y = tentBottom + OccupantGap + row * (GraphicsHelper.PersonCardHeight + OccupantGap);
            return new Rect(x, y, GraphicsHelper.PersonCardWidth, GraphicsHelper.PersonCardHeight);
        }

        /// <summary>
        /// Example: index 4 is column 1, row 1, which gives (24 + 280, 18 + 310) = (304, 328).
        /// </summary>
        private static Point GetDefaultTentPosition(int index)
        {
            return new Point(
                DefaultTentStartX + ((index % DefaultTentColumns) * TentPitchHorizontalSpacing),
                DefaultTentStartY + ((index / DefaultTentColumns) * TentPitchVerticalSpacing));
        }

        /// <summary>
        /// A change in viewer size can change whether scroll bars are needed, so the canvas is
        /// resized to match.
        /// </summary>
        private void CanvasScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeCanvasToContent();
        }

        /// <summary>
        /// Reseats each tent's occupants in name order. Tents with no occupants are skipped.
        /// </summary>
        private void ArrangeAllAllocatedPeopleByTent()
        {
            foreach (var tent in project.Tents)
            {
                var peopleInTent = project.People
                    .Where(p => p.TentId == tent.Id)
                    .OrderBy(p => p.Name)
                    .ToList();

                if (peopleInTent.Count == 0)
                {
                    continue;
                }

                PlacePeopleInTent(peopleInTent, tent);
            }
        }

        // ---------------- context menus ----------------

        private ContextMenu CreateTentContextMenu(Tent tent)
        {
            // Each command acts on the Tent captured when the menu was built in the last refresh.
            var menu = new ContextMenu();
            menu.Items.Add(CreateContextMenuItem("Rename / Change Type", (_, _) => EditTent(tent)));
            menu.Items.Add(CreateContextMenuItem("Duplicate Tent", (_, _) => DuplicateTent(tent)));
            menu.Items.Add(CreateContextMenuItem("Delete Tent", (_, _) => DeleteTent(tent)));
            return menu;
        }

        private ContextMenu CreatePersonContextMenu(Person person)
        {
            var menu = new ContextMenu();
            menu.Items.Add(CreateContextMenuItem("Edit Person", (_, _) => EditPerson(person)));
            menu.Items.Add(CreateContextMenuItem("Delete Person", (_, _) => DeletePerson(person)));
            menu.Items.Add(CreateContextMenuItem("Move to Unallocated", (_, _) => MoveGroupToUnallocated(person.Id)));
            return menu;
        }

        private ContextMenu CreateSiteItemContextMenu(SiteItem item)
        {
            var menu = new ContextMenu();
            menu.Items.Add(CreateContextMenuItem("Rename / Change Type", (_, _) => EditSiteItem(item)));
            menu.Items.Add(CreateContextMenuItem("Delete Site Item", (_, _) => DeleteSiteItem(item)));
            return menu;
        }

        /// <summary>
        /// Also used for the Clear Recent Files entry.
        /// </summary>
        private static MenuItem CreateContextMenuItem(string text, RoutedEventHandler handler)
        {
            var item = new MenuItem { Header = text };
            item.Click += handler;
            return item;
        }

        // ---------------- dragging ----------------

        private void AttachDragHandlers(FrameworkElement element, DragPayload payload)
        {
            // Every mouse, drag and drop handler learns what an element stands for from the
            // DragPayload stored in Tag.
            element.Tag = payload;
            element.Cursor = Cursors.Hand;
            element.MouseLeftButtonDown += Draggable_MouseLeftButtonDown;
            element.MouseMove += Draggable_MouseMove;
            element.MouseLeftButtonUp += Draggable_MouseLeftButtonUp;
        }

        /// <summary>
        /// Releasing the button over the element ends a pending drag, so a later mouse move does
        /// not start one.
        /// </summary>
        private void Draggable_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dragSourceElement = null;
            RemoveDragPreview();
        }

        /// <summary>
        /// A release anywhere in the window resets drag state before the child handlers run.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
            {
                dragSourceElement = null;
                RemoveDragPreview();
            }

            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// Handles a press in priority order. A Ctrl+single click on a tent toggles its selection.
        /// A double click opens the editor for the clicked tent, person or site item. Any other
        /// left press records the element and point as a possible drag start.
        /// </summary>
        private void Draggable_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left || sender is not FrameworkElement element)
            {
                dragSourceElement = null;
                return;
            }

            if (element.Tag is DragPayload { Type: DraggableType.Tent } tentPayload
                && e.ClickCount == 1
                && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                ToggleTentSelection(tentPayload.Id);
                e.Handled = true;
                return;
            }

            // If the double-clicked item is not in the project, the press falls through and is
            // treated as a possible drag start.
            if (e.ClickCount == 2
                && element.Tag is DragPayload payload)
            {
                if (payload.Type == DraggableType.Tent)
                {
                    var tent = project.Tents.FirstOrDefault(t => t.Id == payload.Id);
                    if (tent is not null)
                    {
                        EditTent(tent);
                        e.Handled = true;
                        return;
                    }
                }
                else if (payload.Type == DraggableType.Person)
                {
                    var person = project.People.FirstOrDefault(p => p.Id == payload.Id);
                    if (person is not null)
                    {
                        EditPerson(person);
                        e.Handled = true;
                        return;
                    }
                }
                else if (payload.Type == DraggableType.SiteItem)
                {
                    var item = project.SiteItems.FirstOrDefault(s => s.Id == payload.Id);
                    if (item is not null)
                    {
                        EditSiteItem(item);
                        e.Handled = true;
                        return;
                    }
                }
            }

            dragSourceElement = element;
            dragStartPoint = e.GetPosition(element);
            e.Handled = true;
        }

        /// <summary>
        /// HashSet.Add returns false when the ID is already present, and the ID is then removed, so
        /// one call toggles. IDs of unknown tents are ignored.
        /// </summary>
        private void ToggleTentSelection(string tentId)
        {
            if (!project.Tents.Any(t => t.Id == tentId))
            {
                return;
            }

            if (!selectedTentIds.Add(tentId))
            {
                selectedTentIds.Remove(tentId);
            }

            RefreshUI();
        }

        /// <summary>
        /// A drag starts once the pointer has moved at least the system drag distance from the
        /// press point on either axis. If the button is no longer held, or no pressed element
        /// carries a payload, the pending drag is dropped. DoDragDrop blocks until the drop
        /// completes, and drag state and preview are then cleared in the finally block.
        /// </summary>
        private void Draggable_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || dragSourceElement?.Tag is not DragPayload payload)
            {
                dragSourceElement = null;
                return;
            }

            var currentPosition = e.GetPosition(dragSourceElement);
            if (Math.Abs(currentPosition.X - dragStartPoint.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(currentPosition.Y - dragStartPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            if (payload.Type == DraggableType.Tent)
            {
                dragOffset = dragStartPoint;
            }
            else if (payload.Type == DraggableType.SiteItem)
            {
                dragOffset = dragStartPoint;
            }
            else
            {
                dragOffset = dragStartPoint;
            }

            var data = new DataObject();
            if (payload.Type == DraggableType.Tent)
            {
                // Dragging a tent that belongs to a multi-tent selection carries every selected
                // ID, with the dragged tent first, because MoveTent and the preview use the first
                // ID as the reference.
                var tentIdsInDrag = selectedTentIds.Contains(payload.Id) && selectedTentIds.Count > 1
                    ? new[] { payload.Id }.Concat(selectedTentIds.Where(id => id != payload.Id))
                    : new[] { payload.Id };
                data.SetData(TentDataFormat, string.Join(",", tentIdsInDrag));
            }
            else if (payload.Type == DraggableType.Person)
            {
                data.SetData(PersonDataFormat, payload.Id);
            }
            else if (payload.Type == DraggableType.SiteItem)
            {
                data.SetData(SiteItemDataFormat, payload.Id);
            }

            try
            {
                DragDrop.DoDragDrop(dragSourceElement, data, DragDropEffects.Move);
            }
            catch (Exception ex)
            {
                ShowMessage($"The drag action could not be started: {ex.Message}", "Drag Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                dragSourceElement = null;
                RemoveDragPreview();
            }
        }

        /// <summary>
        /// Any of the three known formats is accepted as a move and updates the preview. Anything
        /// else is refused.
        /// </summary>
        private void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(PersonDataFormat)
                || e.Data.GetDataPresent(TentDataFormat)
                || e.Data.GetDataPresent(SiteItemDataFormat)
                    ? DragDropEffects.Move
                    : DragDropEffects.None;

            if (e.Effects == DragDropEffects.Move)
            {
                var dropPoint = e.GetPosition(MainCanvas);
                ShowDragPreview(e.Data, dropPoint, dragOffset);
            }
            e.Handled = true;
        }

        private void MainCanvas_DragLeave(object sender, DragEventArgs e)
        {
            RemoveDragPreview();
        }

        /// <summary>
        /// Entering the canvas gets the same effect and preview as hovering over it.
        /// </summary>
        private void MainCanvas_DragEnter(object sender, DragEventArgs e)
        {
            DropTarget_DragOver(sender, e);
        }

        /// <summary>
        /// Places the preview where the drop would land: the drop point minus the grab offset,
        /// snapped to the grid when enabled, then clamped so the whole card stays on the canvas.
        /// Tent drags size the preview from the first tent ID only. Unknown IDs fall back to the
        /// default card sizes.
        /// </summary>
        private void ShowDragPreview(IDataObject data, Point dropPoint, Point offset)
        {
            double previewWidth;
            double previewHeight;
            double snappedX;
            double snappedY;

            if (data.GetDataPresent(TentDataFormat))
            {
                snappedX = dropPoint.X - offset.X;
                snappedY = dropPoint.Y - offset.Y;
                var tent = project.Tents.FirstOrDefault(t => t.Id == ((string)data.GetData(TentDataFormat)!).Split(',')[0]);
                previewWidth = tent is null ? GraphicsHelper.TentCardWidth : GraphicsHelper.GetTentCardWidth(tent);
                previewHeight = tent is null ? GraphicsHelper.TentCardHeight : GraphicsHelper.GetTentCardHeight(tent);
            }
            else if (data.GetDataPresent(SiteItemDataFormat))
            {
                snappedX = dropPoint.X - offset.X;
                snappedY = dropPoint.Y - offset.Y;
                var siteItem = project.SiteItems.FirstOrDefault(s => s.Id == ((string)data.GetData(SiteItemDataFormat)!));
                previewWidth = siteItem is null ? GraphicsHelper.SiteItemCardWidth : GraphicsHelper.GetSiteItemCardWidth(siteItem);
                previewHeight = siteItem is null ? GraphicsHelper.SiteItemCardHeight : GraphicsHelper.GetSiteItemCardHeight(siteItem);
            }
            else if (data.GetDataPresent(PersonDataFormat))
            {
                snappedX = dropPoint.X - offset.X;
                snappedY = dropPoint.Y - offset.Y;
                previewWidth = GraphicsHelper.PersonCardWidth;
                previewHeight = GraphicsHelper.PersonCardHeight;
            }
            else
            {
                return;
            }

            if (snapToGridEnabled)
            {
                snappedX = SnapToGrid(snappedX);
                snappedY = SnapToGrid(snappedY);
            }

            snappedX = Math.Max(0, Math.Min(snappedX, MainCanvas.Width - previewWidth));
            snappedY = Math.Max(0, Math.Min(snappedY, MainCanvas.Height - previewHeight));

            UpdateDragPreview(snappedX, snappedY, previewWidth, previewHeight);
        }

        /// <summary>
        /// The rectangle is created and added with the given size on the first call. Later calls
        /// only move it.
        /// </summary>
        private void UpdateDragPreview(double x, double y, double width, double height)
        {
            if (dragPreviewRect is null)
            {
                dragPreviewRect = new Rectangle
                {
                    Width = width,
                    Height = height,
                    Stroke = Brushes.Black,
                    StrokeThickness = 1.5,
                    StrokeDashArray = [5, 5],
                    Fill = Brushes.Transparent,
                    IsHitTestVisible = false
                };
                MainCanvas.Children.Add(dragPreviewRect);
            }

            Canvas.SetLeft(dragPreviewRect, x);
            Canvas.SetTop(dragPreviewRect, y);
        }

        /// <summary>
        /// The Contains check covers a rectangle that RefreshUI has already cleared from the
        /// canvas. The field is reset in either case, so the next drag creates a fresh rectangle.
        /// </summary>
        private void RemoveDragPreview()
        {
            if (dragPreviewRect is not null && MainCanvas.Children.Contains(dragPreviewRect))
            {
                MainCanvas.Children.Remove(dragPreviewRect);
            }
            dragPreviewRect = null;
        }

        /// <summary>
        /// On a tent card, tents and site items are moved to the drop point. A dropped person is
        /// allocated, with their group, to the tent that received the drop.
        /// </summary>
        private void TentUI_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(TentDataFormat))
                {
                    var tentIds = (string)e.Data.GetData(TentDataFormat)!;
                    MoveTent(tentIds, e.GetPosition(MainCanvas));
                }
                else if (e.Data.GetDataPresent(SiteItemDataFormat))
                {
                    var siteItemId = (string)e.Data.GetData(SiteItemDataFormat)!;
                    MoveSiteItem(siteItemId, e.GetPosition(MainCanvas));
                }
                else if (e.Data.GetDataPresent(PersonDataFormat)
                    && sender is FrameworkElement element
                    && element.Tag is DragPayload { Type: DraggableType.Tent } payload)
                {
                    MoveGroupToTent((string)e.Data.GetData(PersonDataFormat)!, payload.Id);
                }
            }
            catch (Exception ex)
            {
                ShowMessage($"The drop could not be completed: {ex.Message}", "Drop Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                RemoveDragPreview();
            }
            e.Handled = true;
        }

        /// <summary>
        /// On open canvas, tents and site items move to the drop point. A person goes to the tent
        /// under the point, counting its occupant area, or back to unallocated when no tent is
        /// there.
        /// </summary>
        private void Canvas_Drop(object sender, DragEventArgs e)
        {
            try
            {
                var dropPoint = e.GetPosition(MainCanvas);

                if (e.Data.GetDataPresent(TentDataFormat))
                {
                    var tentIds = (string)e.Data.GetData(TentDataFormat)!;
                    MoveTent(tentIds, dropPoint);
                }
                else if (e.Data.GetDataPresent(SiteItemDataFormat))
                {
                    var siteItemId = (string)e.Data.GetData(SiteItemDataFormat)!;
                    MoveSiteItem(siteItemId, dropPoint);
                }
                else if (e.Data.GetDataPresent(PersonDataFormat))
                {
                    var targetTent = FindAllocationTargetAt(dropPoint);
                    if (targetTent is not null)
                    {
                        MoveGroupToTent((string)e.Data.GetData(PersonDataFormat)!, targetTent.Id);
                    }
                    else
                    {
                        MoveGroupToUnallocated((string)e.Data.GetData(PersonDataFormat)!);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage($"The drop could not be completed: {ex.Message}", "Drop Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                RemoveDragPreview();
            }
            e.Handled = true;
        }

        /// <summary>
        /// On a person card, a site item is moved. A person joins the target person's tent, or
        /// becomes unallocated when the target has no tent.
        /// </summary>
        private void PersonUI_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(SiteItemDataFormat))
                {
                    var siteItemId = (string)e.Data.GetData(SiteItemDataFormat)!;
                    MoveSiteItem(siteItemId, e.GetPosition(MainCanvas));
                    return;
                }

                if (!(e.Data.GetDataPresent(PersonDataFormat)
                    && sender is FrameworkElement element
                    && element.Tag is DragPayload { Type: DraggableType.Person } payload))
                {
                    return;
                }

                var targetPerson = project.People.FirstOrDefault(p => p.Id == payload.Id);
                var dragPersonId = (string)e.Data.GetData(PersonDataFormat)!;

                if (targetPerson?.TentId is null)
                {
                    MoveGroupToUnallocated(dragPersonId);
                }
                else
                {
                    MoveGroupToTent(dragPersonId, targetPerson.TentId);
                }
            }
            catch (Exception ex)
            {
                ShowMessage($"The drop could not be completed: {ex.Message}", "Drop Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                RemoveDragPreview();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Dropping a person on the unallocated panel removes their whole group from any tent.
        /// </summary>
        private void UnallocatedPanel_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(PersonDataFormat))
                {
                    MoveGroupToUnallocated((string)e.Data.GetData(PersonDataFormat)!);
                }
            }
            catch (Exception ex)
            {
                ShowMessage($"The drop could not be completed: {ex.Message}", "Drop Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                RemoveDragPreview();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only a click on the bare canvas, not on a child element, clears the tent selection and
        /// redraws.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragSourceElement = null;
            if (e.OriginalSource == MainCanvas)
            {
                selectedTentIds.Clear();
                RefreshUI();
            }
        }

        /// <summary>
        /// When cards overlap, the tent later in the project list wins.
        /// </summary>
        private Tent? FindTentAt(Point point)
        {
            return project.Tents.LastOrDefault(t =>
                point.X >= t.X && point.X <= t.X + GraphicsHelper.GetTentCardWidth(t)
                && point.Y >= t.Y && point.Y <= t.Y + GraphicsHelper.GetTentCardHeight(t));
        }

        /// <summary>
        /// Tent cards and their two-wide occupant grid are both treated as the same allocation target.
        /// </summary>
        private Tent? FindAllocationTargetAt(Point point)
        {
            var tent = FindTentAt(point);
            if (tent is not null)
            {
                return tent;
            }

            var targetPerson = project.People
                .Where(p => p.TentId is not null)
                .LastOrDefault(p => point.X >= p.X && point.X <= p.X + GraphicsHelper.PersonCardWidth && point.Y >= p.Y && point.Y <= p.Y + GraphicsHelper.PersonCardHeight);

            if (targetPerson?.TentId is null)
            {
                return null;
            }

            return project.Tents.FirstOrDefault(t => t.Id == targetPerson.TentId);
        }

        /// <summary>
        /// The first tent lands at the drop point minus the grab offset, snapped when enabled, and
        /// the other tents keep their positions relative to it. The shared delta is then adjusted
        /// so the selection's bounding box stays inside the canvas, and each tent is clamped again
        /// on its own. Example: if the selection's left edge would land at -40, deltaX grows by 40
        /// so that edge sits at 0.
        /// </summary>
        private void MoveTent(string tentIds, Point dropPoint)
        {
            // IDs are trimmed and blanks dropped. The first remaining ID is the primary tent.
            var ids = tentIds.Split(',').Select(id => id.Trim()).Where(id => !string.IsNullOrEmpty(id)).ToList();
            if (!ids.Any())
            {
                return;
            }

            var primary = project.Tents.FirstOrDefault(t => t.Id == ids[0]);
            if (primary is null)
            {
                return;
            }

            // IDs that no longer match a tent are skipped.
            var tentsBeingMoved = ids
                .Select(id => project.Tents.FirstOrDefault(t => t.Id == id))
                .OfType<Tent>()
                .ToList();

            var newX = dropPoint.X - dragOffset.X;
            var newY = dropPoint.Y - dragOffset.Y;

            if (snapToGridEnabled)
            {
                newX = SnapToGrid(newX);
                newY = SnapToGrid(newY);
            }

            // Calculate delta relative to the primary tent being dragged
            var deltaX = newX - primary.X;
            var deltaY = newY - primary.Y;

            // Clamp so the entire bounding region of the selection stays on canvas
            var minLeft = tentsBeingMoved.Min(t => t.X + deltaX);
            var minTop = tentsBeingMoved.Min(t => t.Y + deltaY);
            var maxRight = tentsBeingMoved.Max(t => t.X + deltaX + GraphicsHelper.GetTentCardWidth(t));
            var maxBottom = tentsBeingMoved.Max(t => t.Y + deltaY + GraphicsHelper.GetTentCardHeight(t));

            if (minLeft < 0)
            {
                deltaX -= minLeft;
            }

            if (minTop < 0)
            {
                deltaY -= minTop;
            }

            if (maxRight > MainCanvas.Width)
            {
                deltaX -= (maxRight - MainCanvas.Width);
            }

            if (maxBottom > MainCanvas.Height)
            {
                deltaY -= (maxBottom - MainCanvas.Height);
            }

            foreach (var tent in tentsBeingMoved)
            {
                tent.X = Math.Max(0, Math.Min(tent.X + deltaX, MainCanvas.Width - GraphicsHelper.GetTentCardWidth(tent)));
                tent.Y = Math.Max(0, Math.Min(tent.Y + deltaY, MainCanvas.Height - GraphicsHelper.GetTentCardHeight(tent)));
            }

            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Puts the item's top-left at the drop point minus the grab offset, snapped when enabled
        /// and clamped to the canvas. Unknown IDs are ignored.
        /// </summary>
        private void MoveSiteItem(string siteItemId, Point dropPoint)
        {
            var siteItem = project.SiteItems.FirstOrDefault(s => s.Id == siteItemId);
            if (siteItem is null)
            {
                return;
            }

            var newX = dropPoint.X - dragOffset.X;
            var newY = dropPoint.Y - dragOffset.Y;

            if (snapToGridEnabled)
            {
                newX = SnapToGrid(newX);
                newY = SnapToGrid(newY);
            }

            siteItem.X = Math.Max(0, Math.Min(newX, MainCanvas.Width - GraphicsHelper.GetSiteItemCardWidth(siteItem)));
            siteItem.Y = Math.Max(0, Math.Min(newY, MainCanvas.Height - GraphicsHelper.GetSiteItemCardHeight(siteItem)));

            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Rounds to the nearest multiple of GridSnapSize: 37 becomes 40 and 29 becomes 20.
        /// Math.Round rounds an exact midpoint to even, so 50 (2.5 steps) becomes 40.
        /// </summary>
        private double SnapToGrid(double value)
        {
            return Math.Round(value / GridSnapSize) * GridSnapSize;
        }

        /// <summary>
        /// The null check skips the handler when it fires before the named elements are connected.
        /// Example: a value of 3.4 rounds to index 3 and applies a 1.15 scale. The canvas is then
        /// resized because the visible area in canvas units has changed.
        /// </summary>
        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (MainCanvas is null || ZoomLevelLabel is null)
            {
                return;
            }

            var zoomIndex = Math.Clamp((int)Math.Round(e.NewValue), 0, ZoomLevels.Length - 1);
            var zoom = ZoomLevels[zoomIndex];
            MainCanvas.LayoutTransform = new ScaleTransform(zoom, zoom);
            ZoomLevelLabel.Text = $"{zoom:P0}";
            ResizeCanvasToContent();
        }

        /// <summary>
        /// Picks the largest zoom level at which all content plus padding fits the viewer, with a
        /// small tolerance, but never zooms in past 1.0. Example: a fit of 0.95 selects 0.90, a fit
        /// of 1.4 selects 1.0, and anything below 0.75 stays at the smallest level. The choice is
        /// applied by setting the slider value.
        /// </summary>
        private void FitCanvasToScreen()
        {
            var contentWidth = Math.Max(1, GetPlanningContentRight() + CanvasContentPadding);
            var contentHeight = Math.Max(1, GetPlanningContentBottom() + CanvasContentPadding);
            var availableWidth = GetAvailableScrollViewerSize(CanvasScrollViewer.ActualWidth, CanvasScrollViewer.ViewportWidth);
            var availableHeight = GetAvailableScrollViewerSize(CanvasScrollViewer.ActualHeight, CanvasScrollViewer.ViewportHeight);
            var fitZoom = Math.Min(availableWidth / contentWidth, availableHeight / contentHeight);
            var newZoomIndex = 0;

            for (var i = 0; i < ZoomLevels.Length; i++)
            {
                if (ZoomLevels[i] <= fitZoom + 0.001)
                {
                    newZoomIndex = i;
                }
            }

            if (fitZoom >= 1.0)
            {
                newZoomIndex = Array.IndexOf(ZoomLevels, 1.0);
            }

            ZoomSlider.Value = Math.Clamp(newZoomIndex, 0, ZoomLevels.Length - 1);
        }

        /// <summary>
        /// Allocates the whole group returned for the person, and does nothing if the tent no
        /// longer exists. Seats are recomputed in RefreshUI.
        /// </summary>
        private void MoveGroupToTent(string personId, string tentId)
        {
            if (!project.Tents.Any(t => t.Id == tentId))
            {
                return;
            }

            var group = GetPersonGroup(personId);
            foreach (var member in group)
            {
                member.TentId = tentId;
            }

            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Assigns seats in list order.
        /// </summary>
        private static void PlacePeopleInTent(IReadOnlyList<Person> people, Tent tent)
        {
            for (var i = 0; i < people.Count; i++)
            {
                var slot = BuildOccupantSlot(tent, i, people.Count);
                people[i].X = slot.X;
                people[i].Y = slot.Y;
            }
        }

        /// <summary>
        /// Clears the tent and resets the canvas position of everyone in the person's group.
        /// </summary>
        private void MoveGroupToUnallocated(string personId)
        {
            var group = GetPersonGroup(personId);
            foreach (var member in group)
            {
                member.TentId = null;
                member.X = 0;
                member.Y = 0;
            }

            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Takes the IDs from ValidationService.GetFriendGroupMembers and returns the matching
        /// people in name order. IDs with no matching person are ignored.
        /// </summary>
        private List<Person> GetPersonGroup(string personId)
        {
            var groupIds = validationService.GetFriendGroupMembers(personId, project).ToHashSet();
            return project.People.Where(p => groupIds.Contains(p.Id)).OrderBy(p => p.Name).ToList();
        }

        // ---------------- menu handlers ----------------

        private void MenuItem_New(object sender, RoutedEventArgs e)
        {
            // Cancelling the save prompt, or the Save As dialog it may open, aborts the new
            // project.
            if (!ConfirmSaveIfNeeded())
            {
                return;
            }

            NewProject();
        }

        private void MenuItem_Open(object sender, RoutedEventArgs e)
        {
            if (!ConfirmSaveIfNeeded())
            {
                return;
            }

            var dialog = new OpenFileDialog
            {
                Title = "Open Camp File",
                Filter = "Camp Files (*.camp)|*.camp|JSON Files (*.json)|*.json",
                InitialDirectory = fileService.GetDefaultSaveDir()
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // Load errors are shown instead of thrown. The current project stays as it was,
            // because OpenProjectFile replaces it only after LoadProject returns.
            try
            {
                OpenProjectFile(dialog.FileName);
            }
            catch (Exception ex)
            {
                ShowMessage($"Error opening file: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenRecentFile(string filePath)
        {
            if (!ConfirmSaveIfNeeded())
            {
                return;
            }

            // A missing file is removed from the recent list instead of raising a load error.
            if (!File.Exists(filePath))
            {
                ShowMessage("That recent camp file no longer exists. It has been removed from the recent files list.", "Open Recent", MessageBoxButton.OK, MessageBoxImage.Information);
                RemoveRecentFile(filePath);
                return;
            }

            try
            {
                OpenProjectFile(filePath);
            }
            catch (Exception ex)
            {
                ShowMessage($"Error opening recent file: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Starts a clean history for the loaded project: not dirty, empty undo and redo stacks,
        /// and a new baseline. The file then moves to the front of the recent list.
        /// </summary>
        private void OpenProjectFile(string filePath)
        {
            project = fileService.LoadProject(filePath);
            currentFilePath = filePath;
            isDirty = false;
            undoStack.Clear();
            redoStack.Clear();
            lastProjectSnapshot = CaptureProjectSnapshot();
            AddRecentFile(filePath);
            RefreshUI();
        }

        private void MenuItem_Save(object sender, RoutedEventArgs e)
        {
            SaveProject();
        }

        private void MenuItem_SaveAs(object sender, RoutedEventArgs e)
        {
            SaveProjectAs();
        }

        private void MenuItem_ExportPDF(object sender, RoutedEventArgs e)
        {
            ExportPdf();
        }

        private void MenuItem_ExportTentTags(object sender, RoutedEventArgs e)
        {
            ExportTentTags();
        }

        private void MenuItem_ExportLayoutPDF(object sender, RoutedEventArgs e)
        {
            ExportLayoutPdf();
        }

        private void MenuItem_Exit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MenuItem_EditCamp(object sender, RoutedEventArgs e)
        {
            EditCampDetails();
        }

        private void MenuItem_Undo(object sender, RoutedEventArgs e)
        {
            UndoLastChange();
        }

        private void MenuItem_Redo(object sender, RoutedEventArgs e)
        {
            RedoLastChange();
        }

        private void MenuItem_AddTent(object sender, RoutedEventArgs e)
        {
            AddTent();
        }

        private void MenuItem_AddPerson(object sender, RoutedEventArgs e)
        {
            AddPerson();
        }

        private void MenuItem_AddFriendLink(object sender, RoutedEventArgs e)
        {
            AddFriendLink();
        }

        private void MenuItem_RemoveFriendLink(object sender, RoutedEventArgs e)
        {
            RemoveFriendLink();
        }

        private void MenuItem_MakeTable(object sender, RoutedEventArgs e)
        {
            MakeTable();
        }

        /// <summary>
        /// Picks the tent from a name-sorted list dialog and returns quietly when cancelled.
        /// </summary>
        private void MenuItem_EditTent(object sender, RoutedEventArgs e)
        {
            var tent = ChooseItem("Edit Tent", project.Tents.OrderBy(t => t.Name), t => t.Name);
            if (tent is not null)
            {
                EditTent(tent);
            }
        }

        private void MenuItem_DuplicateTent(object sender, RoutedEventArgs e)
        {
            var tent = ChooseItem("Duplicate Tent", project.Tents.OrderBy(t => t.Name), t => t.Name);
            if (tent is not null)
            {
                DuplicateTent(tent);
            }
        }

        private void MenuItem_DeleteTent(object sender, RoutedEventArgs e)
        {
            var tent = ChooseItem("Delete Tent", project.Tents.OrderBy(t => t.Name), t => t.Name);
            if (tent is not null)
            {
                DeleteTent(tent);
            }
        }

        private void MenuItem_EditPerson(object sender, RoutedEventArgs e)
        {
            var person = ChooseItem("Edit Person", project.People.OrderBy(p => p.Name), p => p.Name);
            if (person is not null)
            {
                EditPerson(person);
            }
        }

        private void MenuItem_DeletePerson(object sender, RoutedEventArgs e)
        {
            var person = ChooseItem("Delete Person", project.People.OrderBy(p => p.Name), p => p.Name);
            if (person is not null)
            {
                DeletePerson(person);
            }
        }

        private void Button_AddTent(object sender, RoutedEventArgs e)
        {
            AddTent();
        }

        private void Button_AddPerson(object sender, RoutedEventArgs e)
        {
            AddPerson();
        }

        private void Button_AddFriendLink(object sender, RoutedEventArgs e)
        {
            AddFriendLink();
        }

        private void Button_MakeTable(object sender, RoutedEventArgs e)
        {
            MakeTable();
        }

        private void Button_EditCamp(object sender, RoutedEventArgs e)
        {
            EditCampDetails();
        }

        private void Button_ExportTentTags(object sender, RoutedEventArgs e)
        {
            ExportTentTags();
        }

        private void Button_FitToScreen(object sender, RoutedEventArgs e)
        {
            FitCanvasToScreen();
        }

        /// <summary>
        /// A new tent goes into the next default grid slot by current tent count. Example: with
        /// four tents, the fifth takes index 4 at (304, 328).
        /// </summary>
        private void AddTent()
        {
            var dialog = new AddTentDialog { Owner = this };
            if (dialog.ShowDialog() != true || dialog.NewTent is null)
            {
                return;
            }

            var position = GetDefaultTentPosition(project.Tents.Count);
            dialog.NewTent.X = position.X;
            dialog.NewTent.Y = position.Y;
            project.Tents.Add(dialog.NewTent);
            MarkDirty();
            RefreshUI();
        }

        private void AddPerson()
        {
            var dialog = new AddPersonDialog { Owner = this };
            if (dialog.ShowDialog() != true || dialog.NewPerson is null)
            {
                return;
            }

            project.People.Add(dialog.NewPerson);
            MarkDirty();
            RefreshUI();
        }

        private void EditCampDetails()
        {
            var dialog = new CampDetailsDialog(project.Name, project.CampDate) { Owner = this };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            project.Name = dialog.CampName;
            project.CampDate = dialog.CampDate;
            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Dialog values are applied only on OK. The type is set through SetTentType.
        /// </summary>
        private void EditTent(Tent tent)
        {
            var dialog = new AddTentDialog(tent) { Owner = this };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            tent.Name = dialog.TentName;
            tent.SetTentType(dialog.SelectedTentType);
            tent.Notes = dialog.TentNotes;
            tent.SizeScale = dialog.SelectedSizeScale;
            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// After confirmation, occupants become unallocated, and the tent is removed from the
        /// project and from the selection.
        /// </summary>
        private void DeleteTent(Tent tent)
        {
            var result = ShowMessage($"Delete tent '{tent.Name}'? People in this tent will move to Unallocated Campers.", "Delete Tent", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            foreach (var person in project.People.Where(p => p.TentId == tent.Id))
            {
                person.TentId = null;
            }

            project.Tents.Remove(tent);
            selectedTentIds.Remove(tent.Id);
            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// The copy gets a unique name plus the original's type, colour, notes and scale, and sits
        /// 40 units right of and below it. Occupants are not copied. The copy becomes the only
        /// selected tent.
        /// </summary>
        private void DuplicateTent(Tent tent)
        {
            var duplicate = new Tent(GetUniqueTentName(tent.Name + " copy"), tent.TentType)
            {
                Colour = tent.Colour,
                Notes = tent.Notes,
                SizeScale = tent.SizeScale,
                X = Math.Max(0, tent.X + 40),
                Y = Math.Max(0, tent.Y + 40)
            };

            project.Tents.Add(duplicate);
            selectedTentIds.Clear();
            selectedTentIds.Add(duplicate.Id);
            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Comparison ignores case. The base name is returned if free; otherwise 2, 3 and so on are
        /// appended until a name is free. Example: with "Tent A copy" and "tent a copy 2" taken,
        /// the result is "Tent A copy 3".
        /// </summary>
        private string GetUniqueTentName(string baseName)
        {
            var existingNames = project.Tents.Select(t => t.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            if (!existingNames.Contains(baseName))
            {
                return baseName;
            }

            var suffix = 2;
            while (true)
            {
                var candidate = $"{baseName} {suffix}";
                if (!existingNames.Contains(candidate))
                {
                    return candidate;
                }

                suffix++;
            }
        }

        private void EditPerson(Person person)
        {
            var dialog = new AddPersonDialog(person) { Owner = this };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            person.Name = dialog.PersonName;
            person.Gender = dialog.SelectedGender;
            person.PersonType = dialog.SelectedPersonType;
            person.Notes = dialog.PersonNotes;
            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Also removes every friend and foe link that involves the person, and removes the ID from
        /// each friend group, so those lists keep no reference to the deleted person.
        /// </summary>
        private void DeletePerson(Person person)
        {
            var result = ShowMessage($"Delete person '{person.Name}'?", "Delete Person", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            project.People.Remove(person);
            project.FriendLinks.RemoveAll(link => link.PersonAId == person.Id || link.PersonBId == person.Id);
            project.FoeLinks.RemoveAll(link => link.PersonAId == person.Id || link.PersonBId == person.Id);
            project.FriendGroups.ForEach(group => group.PersonIds.Remove(person.Id));
            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Needs at least two people. The duplicate check ignores the order of the pair, so A–B and
        /// B–A count as the same link.
        /// </summary>
        private void AddFriendLink()
        {
            var people = project.People.OrderBy(p => p.Name).ToList();
            if (people.Count < 2)
            {
                ShowMessage("Add at least two people before creating a friend link.", "Friend Link", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var dialog = new SelectFriendDialog(people) { Owner = this };
            if (dialog.ShowDialog() != true || dialog.Person1 is null || dialog.Person2 is null)
            {
                return;
            }

            if (HasDirectFriendLink(dialog.Person1.Id, dialog.Person2.Id))
            {
                ShowMessage("Those two people already have a direct friend link.", "Friend Link", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            project.FriendLinks.Add(new FriendLink
            {
                PersonAId = dialog.Person1.Id,
                PersonBId = dialog.Person2.Id
            });

            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Links are listed by display name, and the exact FriendLink instance chosen is removed.
        /// </summary>
        private void RemoveFriendLink()
        {
            var links = project.FriendLinks
                .Select(link => new FriendLinkChoice(link, GetFriendLinkName(link)))
                .OrderBy(choice => choice.Name)
                .ToList();

            var choice = ChooseItem("Remove Friend Link", links, c => c.Name);
            if (choice is null)
            {
                return;
            }

            project.FriendLinks.Remove(choice.Link);
            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// After confirmation, clears the tent and position of every person. Does nothing if no one
        /// is allocated.
        /// </summary>
        private void ClearAllAllocations()
        {
            if (!project.People.Any(p => p.TentId is not null))
            {
                ShowMessage("There are no allocated people to clear.", "Clear Allocations", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var result = ShowMessage("Move all allocated people back to Unallocated Campers?", "Clear Allocations", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            foreach (var person in project.People)
            {
                person.TentId = null;
                person.X = 0;
                person.Y = 0;
            }

            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Reassigns grid slots in reading order: top to bottom, then left to right, with name as
        /// the tie-break. The selection is cleared.
        /// </summary>
        private void ArrangeTentsNeatly()
        {
            if (!project.Tents.Any())
            {
                ShowMessage("There are no tents to arrange.", "Arrange Tents", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var orderedTents = project.Tents.OrderBy(t => t.Y).ThenBy(t => t.X).ThenBy(t => t.Name).ToList();
            for (var i = 0; i < orderedTents.Count; i++)
            {
                var position = GetDefaultTentPosition(i);
                orderedTents[i].X = position.X;
                orderedTents[i].Y = position.Y;
            }

            selectedTentIds.Clear();
            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Builds a small fixed-size modal window in code. The OK button is both default and
        /// cancel, so Enter and Esc also close it.
        /// </summary>
        private void ShowAbout()
        {
            var txtAppName = new TextBlock
            {
                Text = "Camp Tent Planner",
                FontSize = 22,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.ForestGreen,
                Margin = new Thickness(0, 0, 0, 4)
            };

            var txtVersion = new TextBlock
            {
                Text = "Version " + AppVersion,
                FontSize = 13,
                Foreground = Brushes.DimGray,
                Margin = new Thickness(0, 0, 0, 14)
            };

            var txtDescription = new TextBlock
            {
                Text = "A Windows desktop app for planning Scout camp tent allocations.\n\nArrange tents, allocate campers, adults and young leaders, track friend and foe links, validate warnings, and export printable PDF plans.",
                TextWrapping = TextWrapping.Wrap,
                Width = 410,
                Margin = new Thickness(0, 0, 0, 18)
            };

            var btnOk = new Button
            {
                Content = "OK",
                Width = 92,
                Height = 32,
                HorizontalAlignment = HorizontalAlignment.Right,
                IsDefault = true,
                IsCancel = true
            };

            var stack = new StackPanel { Margin = new Thickness(22) };
            stack.Children.Add(txtAppName);
            stack.Children.Add(txtVersion);
            stack.Children.Add(txtDescription);
            stack.Children.Add(btnOk);

            var window = new Window
            {
                Title = "About Camp Tent Planner",
                Owner = this,
                Icon = Icon,
                Content = stack,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            btnOk.Click += (_, _) => window.Close();
            window.ShowDialog();
        }

        /// <summary>
        /// Validation is run again so the table reflects the current allocation.
        /// </summary>
        private void MakeTable()
        {
            var warnings = validationService.ValidateAllocation(project);
            var dialog = new TablePreviewWindow(project, warnings) { Owner = this };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Offers to save unsaved changes first. Cancelling that prompt or the file dialog stops
        /// the export.
        /// </summary>
        private void ExportPdf()
        {
            if (!ConfirmSaveBeforeExport())
            {
                return;
            }

            var dialog = new SaveFileDialog
            {
                Title = "Export to PDF",
                Filter = "PDF Files (*.pdf)|*.pdf",
                InitialDirectory = fileService.GetDefaultSaveDir(),
                FileName = TableTextService.GetDefaultPdfFileName(project)
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            try
            {
                var warnings = validationService.ValidateAllocation(project);
                pdfExportService.ExportToPdf(project, warnings, dialog.FileName);
                ShowMessage("PDF exported successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                OfferOpenContainingFolder(dialog.FileName);
            }
            catch (Exception ex)
            {
                ShowMessage($"Error exporting PDF: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The default file name is the table PDF name with "_Tags" appended.
        /// </summary>
        private void ExportTentTags()
        {
            if (!ConfirmSaveBeforeExport())
            {
                return;
            }

            var dialog = new SaveFileDialog
            {
                Title = "Export Tent Tags to PDF",
                Filter = "PDF Files (*.pdf)|*.pdf",
                InitialDirectory = fileService.GetDefaultSaveDir(),
                FileName = TableTextService.GetDefaultPdfFileName(project) + "_Tags"
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            try
            {
                pdfExportService.ExportTentTagsToPdf(project, dialog.FileName);
                ShowMessage("Tent tags exported successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                OfferOpenContainingFolder(dialog.FileName);
            }
            catch (Exception ex)
            {
                ShowMessage($"Error exporting tags: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// On success this offers to open the PDF itself, while the other exports offer its folder.
        /// </summary>
        private void ExportLayoutPdf()
        {
            if (!ConfirmSaveBeforeExport())
            {
                return;
            }

            var dialog = new SaveFileDialog
            {
                Title = "Export Layout to PDF",
                Filter = "PDF Files (*.pdf)|*.pdf",
                DefaultExt = ".pdf",
                AddExtension = true,
                InitialDirectory = fileService.GetDefaultSaveDir(),
                FileName = TableTextService.GetDefaultLayoutPdfFileName(project)
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            try
            {
                var warnings = validationService.ValidateAllocation(project);
                new LayoutPdfExportService().Export(project, warnings, dialog.FileName);
                OfferOpenExportedPdf(dialog.FileName);
            }
            catch (Exception ex)
            {
                ShowMessage($"Error exporting layout PDF: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Yes continues only if the save succeeds, No continues without saving, and any other
        /// answer stops the export.
        /// </summary>
        private bool ConfirmSaveBeforeExport()
        {
            if (!isDirty)
            {
                return true;
            }

            var result = ShowMessage("This plan has unsaved changes. Save the camp file before exporting?", "Save Before Export", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            return result switch
            {
                MessageBoxResult.Yes => SaveProject(),
                MessageBoxResult.No => true,
                _ => false
            };
        }

        /// <summary>
        /// Asks only when the file exists. The /select argument opens the folder with the file
        /// highlighted.
        /// </summary>
        private void OfferOpenContainingFolder(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return;
            }

            var open = ShowMessage("Open the folder containing the exported PDF?", "Open Export Folder", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (open != MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = $"/select,\"{filePath}\"",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                ShowMessage($"The folder could not be opened: {ex.Message}", "Open Folder", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The file is opened through the shell, so its default application is used.
        /// </summary>
        private void OfferOpenExportedPdf(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return;
            }

            var result = ShowMessage(
                $"Layout PDF exported successfully to:\n{filePath}\n\nOpen it now?",
                "Layout PDF Exported",
                MessageBoxButton.YesNo,
                MessageBoxImage.Information);

            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                ShowMessage($"The PDF could not be opened: {ex.Message}", "Open PDF", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Yes continues only if the save succeeds, No continues without saving, and Cancel or
        /// closing the prompt stops the caller.
        /// </summary>
        private bool ConfirmSaveIfNeeded()
        {
            if (!isDirty)
            {
                return true;
            }

            var result = ShowMessage("You have unsaved changes. Do you want to save them first?", "Unsaved Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            return result switch
            {
                MessageBoxResult.Yes => SaveProject(),
                MessageBoxResult.No => true,
                _ => false
            };
        }

        /// <summary>
        /// Saves to the current file when there is one; otherwise asks for a path.
        /// </summary>
        private bool SaveProject()
        {
            if (!string.IsNullOrWhiteSpace(currentFilePath))
            {
                return SaveProjectToPath(currentFilePath);
            }

            return SaveProjectAs();
        }

        /// <summary>
        /// Suggests the project name as the file name. Returns false when the dialog is cancelled
        /// or the write fails.
        /// </summary>
        private bool SaveProjectAs()
        {
            var dialog = new SaveFileDialog
            {
                Title = "Save Camp As",
                Filter = "Camp Files (*.camp)|*.camp|JSON Files (*.json)|*.json",
                InitialDirectory = fileService.GetDefaultSaveDir(),
                FileName = project.Name
            };

            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            var filePath = dialog.FileName;
            if (!SaveProjectToPath(filePath))
            {
                return false;
            }

            currentFilePath = filePath;
            UpdateTitle();
            return true;
        }

        /// <summary>
        /// After a successful write, the project is clean and the baseline moves to the saved
        /// state, while undo and redo history are kept. Errors are shown and reported as false so
        /// callers can stop.
        /// </summary>
        private bool SaveProjectToPath(string filePath)
        {
            try
            {
                fileService.SaveProject(project, filePath);
                currentFilePath = filePath;
                isDirty = false;
                lastProjectSnapshot = CaptureProjectSnapshot();
                UpdateUndoRedoMenu();
                UpdateTitle();
                AddRecentFile(filePath);
                return true;
            }
            catch (Exception ex)
            {
                ShowMessage($"Error saving file: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Shows a modal list labelled by displayNameSelector and returns the chosen item. It
        /// returns null on cancel, or, after a message, when there is nothing to choose. The first
        /// item starts selected.
        /// </summary>
        private T? ChooseItem<T>(string title, IEnumerable<T> items, Func<T, string> displayNameSelector) where T : class
        {
            var choices = items.Select(item => new SelectionChoice<T>(item, displayNameSelector(item))).ToList();
            if (!choices.Any())
            {
                ShowMessage("There are no matching items.", title, MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }

            // DisplayMemberPath binds to SelectionChoice.Name, so renaming that record property
            // would blank the list entries.
            var listBox = new ListBox
            {
                ItemsSource = choices,
                DisplayMemberPath = "Name",
                Margin = new Thickness(12),
                MinHeight = 180,
                MinWidth = 300
            };
            listBox.SelectedIndex = 0;

            var ok = new Button
            {
                Content = "OK",
                Width = 86,
                Height = 32,
                Margin = new Thickness(0, 0, 8, 0),
                IsDefault = true
            };

            var cancel = new Button
            {
                Content = "Cancel",
                Width = 86,
                Height = 32,
                IsCancel = true
            };

            var window = new Window
            {
                Title = title,
                Owner = this,
                Icon = Icon,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize
            };

            // OK closes with a true result only when an item is selected.
            ok.Click += (_, _) =>
            {
                if (listBox.SelectedItem is null)
                {
                    ShowMessage("Select an item first.", title, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                window.DialogResult = true;
                window.Close();
            };

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(12, 0, 12, 12)
            };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            var content = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            content.Children.Add(buttons);
            content.Children.Add(listBox);

            window.Content = content;

            // Only a true dialog result returns the selection. Cancel, Esc or closing the window
            // gives null.
            if (window.ShowDialog() == true && listBox.SelectedItem is SelectionChoice<T> selectedChoice)
            {
                return selectedChoice.Value;
            }

            return null;
        }

        /// <summary>
        /// Compares order-independent keys, so an existing link matches in either direction.
        /// </summary>
        private bool HasDirectFriendLink(string personAId, string personBId)
        {
            var wantedKey = BuildLinkKey(personAId, personBId);
            return project.FriendLinks.Any(link => BuildLinkKey(link.PersonAId, link.PersonBId) == wantedKey);
        }

        /// <summary>
        /// IDs without a person show as "Missing person" instead of failing.
        /// </summary>
        private string GetFriendLinkName(FriendLink link)
        {
            var personAName = project.People.FirstOrDefault(p => p.Id == link.PersonAId)?.Name ?? "Missing person";
            var personBName = project.People.FirstOrDefault(p => p.Id == link.PersonBId)?.Name ?? "Missing person";
            return $"{personAName} - {personBName}";
        }

        /// <summary>
        /// Orders the two IDs ordinally before joining, so ("b", "a") and ("a", "b") both give
        /// "a|b".
        /// </summary>
        private static string BuildLinkKey(string personAId, string personBId)
        {
            return string.CompareOrdinal(personAId, personBId) < 0 ? personAId + "|" + personBId : personBId + "|" + personAId;
        }

        /// <summary>
        /// Closing is cancelled when the user cancels the save prompt or the save fails.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!ConfirmSaveIfNeeded())
            {
                e.Cancel = true;
                return;
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Alt combinations arrive as Key.System with the real key in SystemKey, so that key is
        /// read first. Modifiers must match exactly: Ctrl+S saves, Ctrl+T or Alt+T adds a tent,
        /// Ctrl+P or Alt+C adds a person, Ctrl+Z undoes and Ctrl+Y redoes. Ctrl+Shift+Z matches
        /// none of these.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var modifiers = Keyboard.Modifiers;

            if (modifiers == ModifierKeys.Control && key == Key.S)
            {
                SaveProject();
                e.Handled = true;
                return;
            }

            if ((modifiers == ModifierKeys.Control || modifiers == ModifierKeys.Alt) && key == Key.T)
            {
                AddTent();
                e.Handled = true;
                return;
            }

            if ((modifiers == ModifierKeys.Control && key == Key.P)
                || (modifiers == ModifierKeys.Alt && key == Key.C))
            {
                AddPerson();
                e.Handled = true;
                return;
            }

            if (modifiers == ModifierKeys.Control && key == Key.Z)
            {
                UndoLastChange();
                e.Handled = true;
                return;
            }

            if (modifiers == ModifierKeys.Control && key == Key.Y)
            {
                RedoLastChange();
                e.Handled = true;
                return;
            }

            if (!e.Handled)
            {
                base.OnPreviewKeyDown(e);
            }
        }

        /// <summary>
        /// The flag is read by the drag preview and by both move methods, so a change applies to
        /// the next drag.
        /// </summary>
        private void SnapToGridCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            snapToGridEnabled = true;
        }

        private void SnapToGridCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            snapToGridEnabled = false;
        }

        private void MenuItem_BulkAddPeople(object sender, RoutedEventArgs e)
        {
            BulkAddPeople();
        }

        private void Button_BulkAddPeople(object sender, RoutedEventArgs e)
        {
            BulkAddPeople();
        }

        private void MenuItem_AddSiteItem(object sender, RoutedEventArgs e)
        {
            AddSiteItem();
        }

        private void Button_AddSiteItem(object sender, RoutedEventArgs e)
        {
            AddSiteItem();
        }

        private void MenuItem_AddFoeLink(object sender, RoutedEventArgs e)
        {
            AddFoeLink();
        }

        private void Button_AddFoeLink(object sender, RoutedEventArgs e)
        {
            AddFoeLink();
        }

        private void MenuItem_RemoveFoeLink(object sender, RoutedEventArgs e)
        {
            RemoveFoeLink();
        }

        private void MenuItem_ClearAllocations(object sender, RoutedEventArgs e)
        {
            ClearAllAllocations();
        }

        private void MenuItem_ArrangeTents(object sender, RoutedEventArgs e)
        {
            ArrangeTentsNeatly();
        }

        private void MenuItem_About(object sender, RoutedEventArgs e)
        {
            ShowAbout();
        }

        /// <summary>
        /// Adds every person the dialog returned and then calls MarkDirty once, so the whole batch
        /// is a single undo entry.
        /// </summary>
        private void BulkAddPeople()
        {
            var dialog = new BulkAddPeopleDialog { Owner = this };
            if (dialog.ShowDialog() != true || dialog.NewPeople is null || !dialog.NewPeople.Any())
            {
                return;
            }

            foreach (var person in dialog.NewPeople)
            {
                project.People.Add(person);
            }

            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Places the new item in the next site-item slot below the tent rows.
        /// </summary>
        private void AddSiteItem()
        {
            var dialog = new AddSiteItemDialog { Owner = this };
            if (dialog.ShowDialog() != true || dialog.NewSiteItem is null)
            {
                return;
            }

            var position = GetDefaultSiteItemPosition(project.SiteItems.Count);
            dialog.NewSiteItem.X = position.X;
            dialog.NewSiteItem.Y = position.Y;
            project.SiteItems.Add(dialog.NewSiteItem);
            MarkDirty();
            RefreshUI();
        }

        private void MenuItem_EditSiteItem(object sender, RoutedEventArgs e)
        {
            var item = ChooseItem("Edit Site Item", project.SiteItems.OrderBy(s => s.Name), s => s.Name);
            if (item is not null)
            {
                EditSiteItem(item);
            }
        }

        private void MenuItem_DeleteSiteItem(object sender, RoutedEventArgs e)
        {
            var item = ChooseItem("Delete Site Item", project.SiteItems.OrderBy(s => s.Name), s => s.Name);
            if (item is not null)
            {
                DeleteSiteItem(item);
            }
        }

        /// <summary>
        /// Name, type and scale are applied only on OK.
        /// </summary>
        private void EditSiteItem(SiteItem item)
        {
            var dialog = new AddSiteItemDialog(item) { Owner = this };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            item.Name = dialog.ItemName;
            item.SetItemType(dialog.SelectedItemType);
            item.SizeScale = dialog.SelectedSizeScale;
            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Works like friend links: needs two people and rejects a pair that already has a link in
        /// either order.
        /// </summary>
        private void AddFoeLink()
        {
            var people = project.People.OrderBy(p => p.Name).ToList();
            if (people.Count < 2)
            {
                ShowMessage("Add at least two people before creating a foe link.", "Foe Link", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var dialog = new SelectFoeDialog(people) { Owner = this };
            if (dialog.ShowDialog() != true || dialog.Person1 is null || dialog.Person2 is null)
            {
                return;
            }

            if (HasDirectFoeLink(dialog.Person1.Id, dialog.Person2.Id))
            {
                ShowMessage("Those two people already have a foe link.", "Foe Link", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            project.FoeLinks.Add(new FoeLink
            {
                PersonAId = dialog.Person1.Id,
                PersonBId = dialog.Person2.Id
            });

            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Removes the exact FoeLink instance chosen from the name-sorted list.
        /// </summary>
        private void RemoveFoeLink()
        {
            var links = project.FoeLinks
                .Select(link => new FoeLinkChoice(link, GetFoeLinkName(link)))
                .OrderBy(choice => choice.Name)
                .ToList();

            var choice = ChooseItem("Remove Foe Link", links, c => c.Name);
            if (choice is null)
            {
                return;
            }

            project.FoeLinks.Remove(choice.Link);
            MarkDirty();
            RefreshUI();
        }

        private bool HasDirectFoeLink(string personAId, string personBId)
        {
            var wantedKey = BuildLinkKey(personAId, personBId);
            return project.FoeLinks.Any(link => BuildLinkKey(link.PersonAId, link.PersonBId) == wantedKey);
        }

        private string GetFoeLinkName(FoeLink link)
        {
            var personAName = project.People.FirstOrDefault(p => p.Id == link.PersonAId)?.Name ?? "Missing person";
            var personBName = project.People.FirstOrDefault(p => p.Id == link.PersonBId)?.Name ?? "Missing person";
            return $"{personAName} ≠ {personBName}";
        }

        private void DeleteSiteItem(SiteItem item)
        {
            var result = ShowMessage($"Delete site item '{item.Name}'?", "Delete Site Item", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            project.SiteItems.Remove(item);
            MarkDirty();
            RefreshUI();
        }

        /// <summary>
        /// Site items use a three-column grid 112 wide and 110 tall that starts 50 units below the
        /// tent rows implied by the tent count. Example: with five tents, index 4 gives X = 24 +
        /// 112 = 136 and Y = 18 + 310 + 110 + 50 = 488.
        /// </summary>
        private Point GetDefaultSiteItemPosition(int index)
        {
            return new Point(
                DefaultTentStartX + ((index % DefaultTentColumns) * 112.0),
                DefaultTentStartY + ((project.Tents.Count / DefaultTentColumns) * TentPitchVerticalSpacing)
                    + ((index / DefaultTentColumns) * 110.0) + 50.0);
        }

        /// <summary>
        /// Stored in each draggable element's Tag to identify the model object it stands for.
        /// </summary>
        private sealed record DragPayload(string Id, DraggableType Type);

        /// <summary>
        /// Pairs a value with its display text for ChooseItem lists.
        /// </summary>
        private sealed record SelectionChoice<T>(T Value, string Name) where T : class;

        /// <summary>
        /// Pairs a link with its display name for the link-removal list.
        /// </summary>
        private sealed record FriendLinkChoice(FriendLink Link, string Name);

        private sealed record FoeLinkChoice(FoeLink Link, string Name);
    }
}
