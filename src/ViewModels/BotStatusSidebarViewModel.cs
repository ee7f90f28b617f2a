/*
 * Keeps a bot-status sidebar in step with a shared MapModel. It listens to the model's
 * PropertyChanged events and re-raises change notifications for its computed lists and counts,
 * which are rebuilt from BotDataCollection on every read. Filter toggles narrow the visible bot
 * list, and the error-type and bot-id checklists feed heatmap generation. Clicking a status row
 * drives selection through messenger events and the model's selected tiles. Both checklists are
 * filled in the background but changed only inside Dispatcher.UIThread.Post callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using PRIVINEX.Data;
using PRIVINEX.Entity;
using PRIVINEX.Models;
using PRIVINEX.Services;
using Serilog;

namespace PRIVINEX.ViewModels
{
    public partial class BotStatusSidebarViewModel : ViewModelBase
    {
        private readonly ILogger _logger = Log.ForContext<BotStatusSidebarViewModel>();
        //These properties are bound to the GUI, and update it when they change
        [ObservableProperty, NotifyPropertyChangedFor(nameof(FilteredBotData))]
        private bool _showCharging = true;
        /// <summary>
        /// Each display toggle flags FilteredBotData as changed, so the bound list re-runs its
        /// filter whenever a toggle flips.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(FilteredBotData))]
        private bool _showAlerts = false;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(FilteredBotData))]
        private bool _showIdle = true;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(FilteredBotData))]
        private bool _showActive = true;

        /// <summary>Current rendered width of the overlay.</summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowFilterInline))]
        private double _sidebarWidth = 280;

        /// <summary>Current rendered height of the overlay.</summary>
        [ObservableProperty]
        private double _sidebarHeight = 800;
        [ObservableProperty]
        private bool _isFilterMenuOpen = false;
        /// <summary>Whether the Summary row is expanded. Default expanded.</summary>
        [ObservableProperty]
        private bool _showSummary = true;

        [ObservableProperty]
        private int _selectedTabIndex = 0;

        /// <summary>
        /// The start defaults to midnight today and the end to the current moment, but
        /// GenerateHeatmapAsync trims both to whole days, so the default range covers all of today.
        /// </summary>
        [ObservableProperty]
        private DateTime? _heatmapStartDate = DateTime.Today;

        [ObservableProperty]
        private DateTime? _heatmapEndDate = DateTime.Now;

        [ObservableProperty]
        private bool _isHeatmapLoading;

        // Checklist state
        public ObservableCollection<ErrorTypeCheckItem> ErrorTypeItems { get; } = new();
        /// <summary>
        /// Rebuilt by RefreshBotIdItems each time bot data changes; items whose ids survive a
        /// rebuild keep their IsSelected state.
        /// </summary>
        public ObservableCollection<BotIdCheckItem> BotIdItems { get; } = new();
        [ObservableProperty]
        private bool _isBotPickerOpen;
        [ObservableProperty]
        private bool _isErrorPickerOpen;

        /// <summary>
        /// Only error messages with these ids reach ErrorTypeItems; LoadErrorTypesAsync drops every
        /// other id.
        /// </summary>
        private static readonly HashSet<int> _allowedErrorIds = new() { 12, 29, 99, 199, 299 };

        public MapModel MapModel { get; }
        public BotTile SelectedBotTile => MapModel.SelectedBotTile;
        public ObservableCollection<GridTile> GridTiles => MapModel.GridTiles;

        /// <summary>
        /// Lazy query: each enumeration walks the model's collection again, skipping null entries
        /// and ids of 0 or less and sorting by ascending RobotId. It yields nothing when MapModel
        /// or its collection is null.
        /// </summary>
        public IEnumerable<BotData> BotData =>
            MapModel?.BotDataCollection?
                .Where(bot => bot != null && bot.RobotId > 0)
                .OrderBy(bot => bot.RobotId) ?? Enumerable.Empty<BotData>();

        /// True when the sidebar is wide enough to show the filter toggle cards inline.
        /// Threshold at 340px.
        public bool ShowFilterInline => SidebarWidth >= 340;

        /// <summary>
        /// With ShowAlerts off, an errored bot always passes, and the other toggles add bots by
        /// state. Idle does not check IsCharging, so a charging bot with no task and lifter down
        /// still passes when ShowIdle is on. With ShowAlerts on, the other toggles are ignored.
        /// Example: ShowIdle off, and a bot with TaskId 0, IsLifterUp 0, no error and not charging
        /// is hidden.
        /// </summary>
        public IEnumerable<BotData> FilteredBotData => BotData.Where(bot =>
        {
            if (!ShowAlerts)
            {
                bool hasError = bot.ErrorCode > 0;
                bool isCharging = ShowCharging && bot.IsCharging;
                bool isActive = ShowActive && (!bot.IsCharging && (bot.TaskId > 0 || bot.IsLifterUp > 0));
                bool isIdle = ShowIdle && bot.TaskId <= 0 && bot.IsLifterUp == 0;
                return hasError || isCharging || isActive || isIdle;
            }
            // Alert mode keeps only positive codes other than 30 and 299.
            return bot.ErrorCode > 0 && bot.ErrorCode != 30 && bot.ErrorCode != 299;
        });

        /// <summary>
        /// Uses the same rule as alert mode in FilteredBotData and supplies the rows that follow
        /// the summary cards in SidebarItems.
        /// </summary>
        public IEnumerable<BotData> ErroredBotData => BotData.Where(bot =>
            bot.ErrorCode > 0 && bot.ErrorCode != 299 && bot.ErrorCode != 30
        );

        /// <summary>
        /// Static, so every instance shares the same four bitmaps. They are typed nullable, and a
        /// null icon is passed to its card as is.
        /// </summary>
        private static readonly Bitmap? _idleIcon = ImageHelper.LoadImage("avares://DalviRix/Assets/WelletraRobotIdle.png");
        private static readonly Bitmap? _chargingIcon = ImageHelper.LoadImage("avares://DalviRix/Assets/WelletraRobotCharging.png");
        private static readonly Bitmap? _lifterUpIcon = ImageHelper.LoadImage("avares://DalviRix/Assets/WelletraRobotLifterUp.png");
        private static readonly Bitmap? _warningIcon = ImageHelper.LoadImage("avares://DalviRix/Assets/WelletraRobotWarning.png");

        /// <summary>
        /// Each read builds new cards around the four icon bitmaps, loaded once. The five summary
        /// cards come first, then one row per errored bot.
        /// </summary>
        public IEnumerable<object> SidebarItems => new List<object>
        {
            new SummaryCard
            {
                Icon = null, // This card only shows text
                Label = TotalCount
            },
            new SummaryCard
            {
                Icon = _idleIcon,
                Label = IdleCount
            },
            new SummaryCard
            {
                Icon = _chargingIcon,
                Label = ChargingCount
            },
            new SummaryCard
            {
                Icon = _lifterUpIcon,
                Label = ActiveCount
            },
            new SummaryCard
            {
                Icon = _warningIcon,
                Label = ErredCount
            }
        }.Concat(ErroredBotData);
        /// <summary>
        /// All five labels re-count BotData when read; OnMapModelPropertyChanged raises them
        /// whenever BotDataCollection changes.
        /// </summary>
        public string TotalCount => $"Total: {BotData.Count()}";
        public string ChargingCount => $"Charging: {BotData.Count(bot => bot.IsCharging)}";
        /// <summary>
        /// Active and Idle both exclude bots with a positive error code, and Active also excludes
        /// charging bots. Charging counts every charging bot regardless of error.
        /// </summary>
        public string ActiveCount => $"Active: {BotData.Count(bot => bot.ErrorCode <= 0 && !bot.IsCharging && (bot.TaskId > 0 || bot.IsLifterUp > 0))}";
        public string IdleCount => $"Idle: {BotData.Count(bot => bot.ErrorCode <= 0 && bot.TaskId <= 0 && bot.IsLifterUp == 0)}";
        /// <summary>
        /// Counts every positive code, including 30 and 299.
        /// </summary>
        public string ErredCount => $"Erred: {BotData.Count(bot => bot.ErrorCode > 0)}";
        /// <summary>
        /// An empty selection reads as "All", matching GenerateHeatmapAsync, which passes null (no
        /// filter) for an empty list.
        /// </summary>
        public string ErrorTypeSummary
        {
            get
            {
                var count = ErrorTypeItems.Count(e => e.IsSelected);
                return count == 0 ? "All error types" : $"{count} type(s) selected";
            }
        }

        public string BotIdSummary
        {
            get
            {
                var count = BotIdItems.Count(b => b.IsSelected);
                return count == 0 ? "All bots" : $"{count} bot(s) selected";
            }
        }
        /// <summary>
        /// The checklist load is started and its task discarded, so the constructor returns before
        /// ErrorTypeItems is filled.
        /// </summary>
        public BotStatusSidebarViewModel(MapModel mapModel, IAccessLevelService accessLevelService)
            : base(accessLevelService)
        {
            MapModel = mapModel;
            MapModel.PropertyChanged += OnMapModelPropertyChanged;
            _ = LoadErrorTypesAsync();
        }

        /// <summary>
        /// Generates the date-range heatmap drawn on the map via
        /// <see cref="MapModel.GenerateBotErrorHeatmapAsync"/>. Always reads the
        /// current checklist selections (empty list = no filter / all hits).
        /// </summary>
        public async Task GenerateHeatmapAsync()
        {
            // Re-entrancy guard: a second call while a generation is running returns at once. The
            // finally block clears the flag even when the model call throws, and the exception
            // still reaches the caller.
            if (IsHeatmapLoading) return;
            IsHeatmapLoading = true;
            try
            {
                // The selections are copied into lists before the await, so checklist edits made
                // while generating do not change this request.
                var errorCodes = ErrorTypeItems.Where(e => e.IsSelected).Select(e => e.Code).ToList();
                var botIds = BotIdItems.Where(b => b.IsSelected).Select(b => b.Id).ToList();

                // ConfigureAwait(true) resumes on the captured context, so when called from the UI
                // thread the finally block resets IsHeatmapLoading there. Example: an end day
                // picked at 14:30 becomes that day at 23:59:59.
                await MapModel.GenerateBotErrorHeatmapAsync(
                    startDate: HeatmapStartDate?.Date,
                    endDate: HeatmapEndDate?.Date.Add(new TimeSpan(23, 59, 59)), // inclusive of the chosen end day
                    errorCodes: errorCodes.Count > 0 ? errorCodes : null,
                    botIds: botIds.Count > 0 ? botIds : null).ConfigureAwait(true);
            }
            finally
            {
                IsHeatmapLoading = false;
            }
        }

        /// <summary>Discards the current heatmap.</summary>
        public void ClearHeatmap()
        {
            MapModel.ClearBotErrorHeatmap();
        }

        public void SelectAllBots()
        {
            // Nothing here watches item IsSelected changes, so the summary must be raised by hand
            // after bulk changes.
            foreach (var b in BotIdItems) b.IsSelected = true;
            OnPropertyChanged(nameof(BotIdSummary));
        }

        public void ClearBotSelection()
        {
            foreach (var b in BotIdItems) b.IsSelected = false;
            OnPropertyChanged(nameof(BotIdSummary));
        }

        /// <summary>
        /// Ticking a box raises nothing on this class, so the summary text is refreshed when the
        /// picker closes.
        /// </summary>
        partial void OnIsBotPickerOpenChanged(bool value)
        {
            if (!value) OnPropertyChanged(nameof(BotIdSummary));
        }

        partial void OnIsErrorPickerOpenChanged(bool value)
        {
            if (!value) OnPropertyChanged(nameof(ErrorTypeSummary));
        }

        /// <summary>
        /// New ids are appended in ascending order after the kept ones, so the list is not fully
        /// sorted. Example: existing 1, 2, 5 and new 2, 3, 5 give 2, 5, 3.
        /// </summary>
        private void RefreshBotIdItems()
        {
            var newIds = new HashSet<int>(BotData.Select(b => b.RobotId));

            // ObservableCollection is bound to the view, so it is changed only inside this
            // UI-thread callback.
            Dispatcher.UIThread.Post(() =>
            {
                var existingIds = new HashSet<int>(BotIdItems.Select(b => b.Id));

                foreach (var id in newIds.Except(existingIds).OrderBy(x => x))
                    BotIdItems.Add(new BotIdCheckItem(id));

                // ToList snapshots the stale items so the collection is not changed while it is
                // being enumerated.
                foreach (var stale in BotIdItems.Where(b => !newIds.Contains(b.Id)).ToList())
                    BotIdItems.Remove(stale);

                OnPropertyChanged(nameof(BotIdSummary));
            });
        }

        private async Task LoadErrorTypesAsync()
        {
            // ConfigureAwait(false) lets the continuation run off the UI thread, which is why the
            // collection is filled inside a Post.
            var msgs = await DataHandler.Instance.FetchErrorMessagesAsync().ConfigureAwait(false);
            var items = msgs
                .Where(e => _allowedErrorIds.Contains(e.ErrMsgID))
                .OrderBy(e => e.ErrMsgID)
                .Select(e => new ErrorTypeCheckItem($"[{e.ErrMsgID}] {e.ErrorMsg}", e.ErrMsgID))
                .ToList();
            Dispatcher.UIThread.Post(() =>
            {
                // Clear drops any earlier list before adding the items, so the checklist holds
                // only the items from this load.
                ErrorTypeItems.Clear();
                foreach (var item in items)
                    ErrorTypeItems.Add(item);
                OnPropertyChanged(nameof(ErrorTypeSummary));
            });
        }

        /// <summary>
        /// Returns true at the first positive error code, including codes hidden from
        /// ErroredBotData. An empty BotData returns false.
        /// </summary>
        public bool HasBotError()
        {
            foreach (var bot in BotData)
            {
                if (bot.ErrorCode > 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Property names are matched as literal strings, so renaming a MapModel property would
        /// silently stop these notifications.
        /// </summary>
        private void OnMapModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BotDataCollection")
            {
                OnPropertyChanged(nameof(BotData));
                OnPropertyChanged(nameof(FilteredBotData));
                OnPropertyChanged(nameof(ErroredBotData));
                OnPropertyChanged(nameof(SidebarItems));
                OnPropertyChanged(nameof(ChargingCount));
                OnPropertyChanged(nameof(ActiveCount));
                OnPropertyChanged(nameof(IdleCount));
                OnPropertyChanged(nameof(ErredCount));
                OnPropertyChanged(nameof(TotalCount));
                // The checklist is rebuilt after the counts are raised, and the rebuild itself
                // runs later on the UI thread.
                RefreshBotIdItems();
            }
            if (e.PropertyName == "SelectedBotTile")
            {
                OnPropertyChanged(nameof(SelectedBotTile));
            }
            if (e.PropertyName == "SelectedTile")
            {
                OnPropertyChanged(nameof(GridTiles));
            }
            if (e.PropertyName == "Data")
            {
                OnPropertyChanged(nameof(GridTiles));
            }
        }
        /// <summary>
        /// A click on the bot that is already selected clears every selection and stops there. Any
        /// other click clears, selects the bot, and then selects its pod when PodId is positive.
        /// Only NullReferenceException is caught and logged; other exceptions propagate.
        /// </summary>
        public void HandleBotStatusClick(BotData? clickedStatus)
        {
            if (clickedStatus == null)
            {
                _logger.Warning("Bot data Is Null on status click");
                return;
            }

            try
            {
                if (MapModel.SelectedBotTile.IsSelected && MapModel.SelectedBotTile.Data?.RobotId == clickedStatus.RobotId)
                {
                    Messenger.Send(new DeselectAllEvent());
                    return;
                }

                Messenger.Send(new DeselectAllEvent());
                ProcessBotSelection(clickedStatus.RobotId);

                if (clickedStatus.PodId > 0)
                {
                    ProcessPodSelection(clickedStatus.PodId);
                }
            }
            catch (NullReferenceException ex)
            {
                _logger.Error(ex, "Null Reference in Bot Status Click");
            }
        }

        /// <summary>
        /// The SelectionEvent is sent with the lookup result before the check, while the model's
        /// selection changes only when a tile is found.
        /// </summary>
        private void ProcessBotSelection(int botId)
        {
            var botTile = MapModel.GetBotTilebyId(botId);
            Messenger.Send(new SelectionEvent(botTile));

            if (botTile is { } validTile)
            {
                MapModel.SelectedBotTile = validTile;
                MapModel.SelectedBotTile.SetSelected();
                MapModel.UpdateSelectedBotDestination(validTile);
            }

        }

        /// <summary>
        /// The pod event and model update both happen only when a tile is found for the id.
        /// </summary>
        private void ProcessPodSelection(int podId)
        {
            var podTile = MapModel.GetPodTilebyId(podId);
            if (podTile is { } validTile)
            {
                Messenger.Send(new SelectionEvent(podTile));
                MapModel.SelectedPodTile = validTile;
                MapModel.SelectedPodTile.SetSelected();
            }
        }
    }
}
