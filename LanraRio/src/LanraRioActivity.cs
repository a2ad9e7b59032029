/*
 * Drives an Android tabbed screen with gauges, value banks, logs, a map, chat and user actions,
 * and acts as the view for a Controller that it builds with itself in OnCreate. Widget clicks and
 * dialog choices become C# events raised through null-checked delegates. The public Set/Show
 * methods post their work with RunOnUiThread, so they can be called from any thread. A bank, log
 * or user-action click stores its index, and the later dialog choice or activity result reuses
 * that index, so the click has to come first. The Google map is fetched lazily and can stay null
 * until its fragment is ready.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using CyraNor;
using Text = CyraNor.Properties.Resources;
using System.Collections.Generic;
using Android.Views.Animations;
using Android.Views;
using Java.IO;
using Android.Net;
using Android.Runtime;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Support.V4.App;
using Android.Support.V4.View;

namespace LanraRio
{
    /// <summary>
    /// ConfigurationChanges lists Orientation and KeyboardHidden, so rotating the device calls
    /// OnConfigurationChanged on this instance instead of recreating the activity, and the widgets,
    /// map and controller survive.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true, Theme = "@android:style/Theme.NoTitleBar",
              ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
    public class LanraRioActivity : FragmentActivity, ILanraRioActivity
    {
        /// <summary>
        /// Sentinel bank index that means the single large bank layout instead of one of the
        /// indexed banks; every bank method checks for it before building an indexed resource name.
        /// </summary>
        private const int OneAndOnlyBankIndex = -1;
        /// <summary>
        /// Number of indexed banks, 0 to 7. Each index needs bankLayoutN, bankLabelN and bankValueN
        /// ids in the layout, because those views are looked up by name.
        /// </summary>
        private const int BankLayoutsCount = 8;

        /// <summary>
        /// Static so that other activities can reach the controller through GetController. Each
        /// OnCreate replaces it with a controller bound to the newest activity instance.
        /// </summary>
        private static Controller controller;

        public static Controller GetController()
        {
            return controller;
        }

        #region ILanraRioActivity fields

        public event Action Started;
        public event Action Stopped;
        public event Action RecordLogButtonClicked;
        public event Action ProgramUpdateConfirmed;
        public event Action ProgramUpdatedAcknowledged;
        public event Action EcuPowerClicked;
        public event Action CloseButtonClicked;
        public event Action CloseConfirmed;
        public event Action<string, string> ChatSendButtonClicked;
        public event Action<CyraNor.Message> ChatMessageClicked;
        public event Action UserAccountNameClicked;
        public event Action<int, int> LogCommandSelected;
        public event Action<int> LogClicked;
        public event Action<int> DeleteLogConfirmed;
        public event Action<int, int> UserActionChildSelected;
        public event Action<int> UserActionClicked;
        public event Action TermometersLinearLayoutClicked;
        public event Action GaugesLinearLayoutClicked;
        public event Action ConnectionStatusTextsLinearLayoutClicked;
        public event Action<int> BankClicked;
        public event Action<int, int> BankCommandSelected;
        public event Action<int, int> BankValueTypeSelected;
        public event Action<int, float> BankValueAlarmViewSaveButtonClicked;
        public event Action<string> MapUserClicked;
        public event Action<string> MapUserChatClicked;
        public event Action SignInViewFinishedOk;
        public event Action MapTabSelected;

        #endregion
        #region Fields

        #region LanraRioActivity control fields

        private TabHost tabHost;

        private LinearLayout gaugesLayout;
        private LinearLayout valuesLayout;
        private LinearLayout logsLayout;
        private LinearLayout actionsLayout;
        private LinearLayout mapsLayout;
        private LinearLayout chatLayout;

        private LinearLayout currentLayout;

        private TermometerView tempEngine;
        private TermometerView tempExhaust;
        private TermometerView tempIntake;

        private GaugeView gaugePressure;
        private GaugeView gaugeRpm;
        private GaugeView gaugeThrottle;
        private GaugeView gaugeAfr;

        private TextView ecuPowerValue;
        private TextView vinValue;
        private TextView engineNumberValue;

        private ImageView recordLogButton;
        private ImageView logStartStopButtonRec;
        private ImageView engineCheck;

        private TextView userAccountTextView;

        private ProgressDialog progressDialog;

        /// <summary>
        /// Position of the last tapped log row. Log command, delete confirmation, AFR chart and log
        /// note screens all use it.
        /// </summary>
        private int selectedLogIndex;
        private ListView logsListView;

        /// <summary>
        /// Position of the last tapped user action. Child selections are reported against it.
        /// </summary>
        private int selectedUserActionIndex;
        private ListView userActionsListView;

        private LinearLayout termometersLinearLayout;
        private LinearLayout gaugesLinearLayout;
        private LinearLayout connectionStatusTextsLinearLayout;

        private Animation blinkAnimation;
        private Animation valueAnimation;

        /// <summary>
        /// Bank index of the last tapped bank, or OneAndOnlyBankIndex. Command, value-type and
        /// alarm results are paired with it.
        /// </summary>
        private int selectedBankIndex;
        private ChartView chartView;

        private GoogleMap map;
        private SupportMapFragment mapFragment;

        private Spinner chatRecipientsSpinner;
        private EditText chatMessageContentEditText;
        private ListView chatMessagesListView;
        private Button chatSendButton;

        /// <summary>
        /// Title of the last tapped map marker, which SetUserLocationOnMap sets to the user name.
        /// The user-info dialog's confirm button reports it.
        /// </summary>
        private string mapUsernameClicked;

        #endregion

        private NotificationManager notificationManager;

        #endregion

        #region LanraRioActivity events

        /// <summary>
        /// Builds the UI in dependency order. Layout fields must exist before their orientation is
        /// set, and the map fragment must be found or added before SetupMapIfNeeded reads from it.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.LanraRioLayout);

            InitializeLayouts();
            SetLayoutsOrientations();
            InitializeTabs();
            InitializeControls();
            InitializeMapFragment();
            // Until the fragment's map is ready, this can leave map null. OnPause and OnResume
            // then leave the marker handler alone.
            SetupMapIfNeeded();
            // The controller is built last, so every widget field is already assigned when it
            // receives this activity.
            controller = new Controller(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Each lifecycle notification is raised only if something has subscribed; an
            // unsubscribed event is null and is skipped.
            if (Started != null) Started();
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (Stopped != null) Stopped();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Unsubscribes in OnPause to pair with the subscription in OnResume. Without this,
            // each resume would add one more handler, and one marker tap would raise
            // MapUserClicked several times.
            if (map != null) map.MarkerClick -= MapOnMarkerClick;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // A map that was still null in OnCreate may be ready by now, so the lookup is retried
            // before subscribing.
            SetupMapIfNeeded();
            if (map != null) map.MarkerClick += MapOnMarkerClick;
        }

        /// <summary>
        /// P0 is the tapped marker. Its title holds the user name given in SetUserLocationOnMap,
        /// and it is stored so the later confirm in the user-info dialog can report the same user.
        /// </summary>
        private void MapOnMarkerClick(object sender, GoogleMap.MarkerClickEventArgs markerClickEventArgs)
        {
            var marker = markerClickEventArgs.P0;
            mapUsernameClicked = marker.Title;

            if (MapUserClicked != null)
            {
                MapUserClicked(mapUsernameClicked);
            }
        }

        /// <summary>
        /// Refreshes the map reference before toggling the built-in my-location button, because the
        /// map may not have been ready earlier.
        /// </summary>
        public void SetMapMyLocationButtonVisibility(bool visible)
        {
            RunOnUiThread(() =>
            {
                SetupMapIfNeeded();
                map.MyLocationEnabled = visible;
            });
        }
        #endregion

        #region Management

        /// <summary>
        /// Finds the tab content layouts and the clickable panels, and wires each one to its event.
        /// All eight indexed banks share one click handler, which works out the index from the
        /// clicked view's id.
        /// </summary>
        private void InitializeLayouts()
        {
            gaugesLayout = (LinearLayout)FindViewById(Resource.Id.gaugesLayout);
            valuesLayout = (LinearLayout)FindViewById(Resource.Id.valuesLayout);
            logsLayout = (LinearLayout)FindViewById(Resource.Id.logsLayout);
            mapsLayout = (LinearLayout)FindViewById(Resource.Id.mapLayout);
            chatLayout = (LinearLayout)FindViewById(Resource.Id.chatLayout);
            actionsLayout = (LinearLayout)FindViewById(Resource.Id.actionsLayout);

            termometersLinearLayout = (LinearLayout)FindViewById(Resource.Id.termosLinearLayout);
            termometersLinearLayout.Click += (a, b) =>
            {
                if (TermometersLinearLayoutClicked != null) TermometersLinearLayoutClicked();
            };

            gaugesLinearLayout = (LinearLayout)FindViewById(Resource.Id.gaugesLinearLayout);
            gaugesLinearLayout.Click += (a, b) =>
            {
                if (GaugesLinearLayoutClicked != null) GaugesLinearLayoutClicked();
            };

            connectionStatusTextsLinearLayout = (LinearLayout)FindViewById(Resource.Id.connectionStatusTextsLinearLayout);
            connectionStatusTextsLinearLayout.Click += (a, b) =>
            {
                if (ConnectionStatusTextsLinearLayoutClicked != null) ConnectionStatusTextsLinearLayoutClicked();
            };

            // Looks up bankLayout0 to bankLayout7 by resource name. A missing id gives no view, so
            // the layout must define all eight.
            for (var bankIndex = 0; bankIndex < BankLayoutsCount; bankIndex++)
            {
                GetBankLayout(bankIndex).Click += HandleValueBankLayoutClick;
            }

            GetOneAndOnlyValueBankLayout().Click += HandleOneAndOnlyValueBankLayoutClick;

            chartView = (ChartView)FindViewById(Resource.Id.chart);
        }

        /// <summary>
        /// Turns the clicked layout's id back into its bank index and stores it, so a later command
        /// or value-type choice can be paired with this bank.
        /// </summary>
        private void HandleValueBankLayoutClick(object sender, EventArgs e)
        {
            selectedBankIndex = GetBankIndexFromBankLayoutId(((LinearLayout)sender).Id);
            if (BankClicked != null) BankClicked(selectedBankIndex);
        }

        /// <summary>
        /// The single large bank has no number in its id, so the sentinel index is stored instead.
        /// </summary>
        private void HandleOneAndOnlyValueBankLayoutClick(object sender, EventArgs e)
        {
            selectedBankIndex = OneAndOnlyBankIndex;
            if (BankClicked != null) BankClicked(selectedBankIndex);
        }

        /// <summary>
        /// Stacks the thermometers, gauges and value banks vertically in portrait and side by side
        /// otherwise. It runs once at creation and again on each orientation change.
        /// </summary>
        private void SetLayoutsOrientations()
        {
            if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait)
            {
                termometersLinearLayout.Orientation = Orientation.Vertical;
                gaugesLinearLayout.Orientation = Orientation.Vertical;
                valuesLayout.Orientation = Orientation.Vertical;
            }
            else
            {
                termometersLinearLayout.Orientation = Orientation.Horizontal;
                gaugesLinearLayout.Orientation = Orientation.Horizontal;
                valuesLayout.Orientation = Orientation.Horizontal;
            }
        }

        private void InitializeTabs()
        {
            tabHost = (TabHost)FindViewById(Resource.Id.tabhost);
            // Setup must run before AddTab on a TabHost found with FindViewById; it wires the tab
            // widget and content frame.
            tabHost.Setup();

            var gaugesTabSpec = tabHost.NewTabSpec("gauges");
            gaugesTabSpec.SetIndicator("Gauges", Resources.GetDrawable(Resource.Drawable.instruments));
            gaugesTabSpec.SetContent(Resource.Id.gaugesLayout);
            tabHost.AddTab(gaugesTabSpec);

            var valuesTabSpec = tabHost.NewTabSpec("values");
            valuesTabSpec.SetIndicator("Values", Resources.GetDrawable(Resource.Drawable.instruments));
            valuesTabSpec.SetContent(Resource.Id.valuesLayout);
            tabHost.AddTab(valuesTabSpec);

            var logsTabSpec = tabHost.NewTabSpec("logs");
            logsTabSpec.SetIndicator("Logs", Resources.GetDrawable(Resource.Drawable.log));
            logsTabSpec.SetContent(Resource.Id.logsLayout);
            tabHost.AddTab(logsTabSpec);

            var mapTabSpec = tabHost.NewTabSpec("map");
            mapTabSpec.SetIndicator("Map", Resources.GetDrawable(Resource.Drawable.earth));
            mapTabSpec.SetContent(Resource.Id.mapLayout);
            tabHost.AddTab(mapTabSpec);

            var chatTabSpec = tabHost.NewTabSpec("chat");
            chatTabSpec.SetIndicator("Chat", Resources.GetDrawable(Resource.Drawable.chat));
            chatTabSpec.SetContent(Resource.Id.chatLayout);
            tabHost.AddTab(chatTabSpec);

            var actionsTabSpec = tabHost.NewTabSpec("actions");
            actionsTabSpec.SetIndicator("Actions", Resources.GetDrawable(Resource.Drawable.action));
            actionsTabSpec.SetContent(Resource.Id.actionsLayout);
            tabHost.AddTab(actionsTabSpec);

            // The tab index order follows the AddTab order: gauges, values, logs, map, chat,
            // actions. ShowTab casts LanraRioActivityTabType straight to this index, so that enum
            // has to list the tabs in the same order.
            tabHost.CurrentTab = 0;
            currentLayout = gaugesLayout;

            tabHost.TabChanged += HandleTabChanged;
        }

        /// <summary>
        /// The tag compared here must match the "map" tag given to NewTabSpec. No other tab raises
        /// an event.
        /// </summary>
        private void HandleTabChanged(object sender, TabHost.TabChangeEventArgs e)
        {
            if (tabHost.CurrentTabTag == "map")
            {
                if (MapTabSelected != null)
                {
                    MapTabSelected();
                }
            }
        }

        /// <summary>
        /// Finds the gauges, thermometers, labels, lists and chat widgets, and hooks each
        /// interactive one to its event. The notification manager is fetched here for
        /// PlaySoundNotification.
        /// </summary>
        private void InitializeControls()
        {
            notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);

            tempEngine = (TermometerView)FindViewById(Resource.Id.tempEngine);
            tempExhaust = (TermometerView)FindViewById(Resource.Id.tempExhaust);
            tempIntake = (TermometerView)FindViewById(Resource.Id.tempIntake);

            gaugePressure = (GaugeView)FindViewById(Resource.Id.gaugePressure);
            gaugeRpm = (GaugeView)FindViewById(Resource.Id.gaugeRpm);
            gaugeThrottle = (GaugeView)FindViewById(Resource.Id.gaugeThrottle);
            gaugeAfr = (GaugeView)FindViewById(Resource.Id.gaugeAfr);

            ecuPowerValue = (TextView)FindViewById(Resource.Id.ecuPower);
            ecuPowerValue.Click += (a, b) =>
            {
                if (EcuPowerClicked != null) EcuPowerClicked();
            };

            vinValue = (TextView)FindViewById(Resource.Id.vinValue);
            engineNumberValue = (TextView)FindViewById(Resource.Id.engineNumberValue);
            engineCheck = (ImageView)FindViewById(Resource.Id.engineCheck);
            recordLogButton = (ImageView)FindViewById(Resource.Id.recordLogButton);
            recordLogButton.Click += (a, b) =>
            {
                if (RecordLogButtonClicked != null) RecordLogButtonClicked();
            };
            logStartStopButtonRec = (ImageView)FindViewById(Resource.Id.logStartStopButtonRec);

            userAccountTextView = (TextView)FindViewById(Resource.Id.userAccount);
            userAccountTextView.Click += (a, b) =>
            {
                if (UserAccountNameClicked != null)
                {
                    UserAccountNameClicked();
                }
            };

            logsListView = (ListView)FindViewById(Resource.Id.logsListView);
            logsListView.ItemClick += HandleLogListItemClick;

            // The blink animation drives the record button, and the click animation drives the
            // highlighted bank layouts.
            blinkAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.blink_animation);
            valueAnimation = AnimationUtils.LoadAnimation(this, Resource.Animation.click_animation);

            userActionsListView = (ListView)FindViewById(Resource.Id.actionsListView);
            userActionsListView.ItemClick += HandleUserActionsListItemClick;

            var closeButton = (ImageView)FindViewById(Resource.Id.closeButton);
            closeButton.Click += HandleCloseApkClick;

            chatRecipientsSpinner = (Spinner)FindViewById(Resource.Id.chatRecipientsSpinner);
            chatMessageContentEditText = (EditText)FindViewById(Resource.Id.chatSendMessageEditText);
            chatMessagesListView = (ListView)FindViewById(Resource.Id.chatMessagesListView);
            chatMessagesListView.ItemClick += HandleChatMessageItemClick;
            chatSendButton = (Button)FindViewById(Resource.Id.chatSendMessageButton);
            chatSendButton.Click += (a, b) => FireChatSendButtonClicked();
        }

        /// <summary>
        /// Takes the same lock that UpdateChatMessages holds while swapping the adapter. The tapped
        /// position is then resolved against the adapter currently set on the list.
        /// </summary>
        private void HandleChatMessageItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            lock (this.chatMessagesListView)
            {
                if (ChatMessageClicked != null)
                {
                    ChatMessageClicked(((ChatMessagesAdapter)chatMessagesListView.Adapter).GetMessage(e.Position));
                }
            }
        }

        /// <summary>
        /// The user name comes from the spinner's selected recipient under the lock that
        /// UpdateChatRecipients and SetChatRecipient also take. The text is read as it is now;
        /// clearing the box is left to ClearChatMessageContent.
        /// </summary>
        private void FireChatSendButtonClicked()
        {
            if (ChatSendButtonClicked != null)
            {
                string username;
                lock (this.chatRecipientsSpinner)
                {
                    username = ((ChatRecipientsAdapter)chatRecipientsSpinner.Adapter).GetRecipient(chatRecipientsSpinner.SelectedItemPosition)
                                                                                     .UserName;
                }
                var textMessageContent = chatMessageContentEditText.Text;

                ChatSendButtonClicked(username, textMessageContent);
            }
        }

        private void InitializeMapFragment()
        {
            // Getting a reference to the existing map fragment.
            mapFragment = this.SupportFragmentManager.FindFragmentByTag("map") as SupportMapFragment;

            // Creating the maps fragment
            if (mapFragment == null)
            {
                // New map fragment options: satellite imagery with zoom buttons and no compass.
                var mapOptions = new GoogleMapOptions().InvokeMapType(GoogleMap.MapTypeSatellite)
                                                       .InvokeZoomControlsEnabled(true)
                                                       .InvokeCompassEnabled(false);

                var transaction = this.SupportFragmentManager.BeginTransaction();

                mapFragment = SupportMapFragment.NewInstance(mapOptions);

                // Adding under the tag "map" lets a later FindFragmentByTag find this fragment
                // again instead of adding a second one.
                transaction.Add(Resource.Id.maploaction, mapFragment, "map");
                transaction.Commit();
            }
        }

        /// <summary>
        /// Caches the fragment's map the first time it is not null. Later calls return at once, and
        /// callers that use map straight after this call still need the map to be ready.
        /// </summary>
        private void SetupMapIfNeeded()
        {
            if (map == null)
            {
                map = mapFragment.Map;
            }
        }

        #region GetBank stuff

        /// <summary>
        /// Bank view lookups build the id name from the index. For example, index 3 resolves
        /// bankLabel3, bankValue3 or bankLayout3 through GetIdentifier on every call.
        /// </summary>
        private TextView GetBankLabelTextView(int bankIndex)
        {
            return (TextView)FindViewById(Resources.GetIdentifier("bankLabel" + bankIndex, "id", PackageName));
        }

        private TextView GetBankValueTextView(int bankIndex)
        {
            return (TextView)FindViewById(Resources.GetIdentifier("bankValue" + bankIndex, "id", PackageName));
        }

        private LinearLayout GetBankLayout(int bankIndex)
        {
            return (LinearLayout)FindViewById(Resources.GetIdentifier("bankLayout" + bankIndex, "id", PackageName));
        }

        private LinearLayout GetOneAndOnlyValueBankLayout()
        {
            return (LinearLayout)FindViewById(Resource.Id.oneAndOnlyValueBankLayout);
        }

        private TextView GetOneAndOnlyBankLabelTextView()
        {
            return (TextView)FindViewById(Resource.Id.oneAndOnlyBankLabel);
        }

        private TextView GetOneAndOnlyBankValueTextView()
        {
            return (TextView)FindViewById(Resource.Id.oneAndOnlyBankValue);
        }
        #endregion

        public void ShowMessage(string message)
        {
            // Uses the application context, so the toast does not depend on this activity's
            // window.
            RunOnUiThread(() => Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show());
        }

        /// <summary>
        /// Starts device discovery on the default Bluetooth adapter from the UI thread. The devices
        /// found arrive through system broadcasts, not through this method.
        /// </summary>
        public void ScanBluetoothDevices()
        {
            RunOnUiThread(() => BluetoothAdapter.DefaultAdapter.StartDiscovery());
        }
        #endregion

        #region ILanraRioActivity members that interact with the UI

        /// <summary>
        /// Reports only the indexed banks. The single large bank is reached through the sentinel
        /// index.
        /// </summary>
        public int BanksCount
        {
            get { return BankLayoutsCount; }
        }

        /// <summary>
        /// Index -1 writes to the single large bank's value text; any other index writes to
        /// bankValueN.
        /// </summary>
        public void SetBankValue(int bankIndex, string valueFormatted)
        {
            RunOnUiThread(() =>
            {
                if (bankIndex == OneAndOnlyBankIndex)
                {
                    GetOneAndOnlyBankValueTextView().Text = valueFormatted;
                }
                else
                {
                    GetBankValueTextView(bankIndex).Text = valueFormatted;
                }
            });
        }

        /// <summary>
        /// Same routing as SetBankValue, but for the label text.
        /// </summary>
        public void SetBankLabel(int bankIndex, string label)
        {
            RunOnUiThread(() =>
            {
                if (bankIndex == OneAndOnlyBankIndex)
                {
                    GetOneAndOnlyBankLabelTextView().Text = label;
                }
                else
                {
                    GetBankLabelTextView(bankIndex).Text = label;
                }
            });
        }

        /// <summary>
        /// Maps the enum to one of the three thermometer fields. Any other value throws, so a new
        /// thermometer type needs a case here.
        /// </summary>
        private TermometerView GetTermometerView(LanraRioActivityTermometerType termometerType)
        {
            switch (termometerType)
            {
                case LanraRioActivityTermometerType.Engine:
                    return tempEngine;
                case LanraRioActivityTermometerType.Exhaust:
                    return tempExhaust;
                case LanraRioActivityTermometerType.Intake:
                    return tempIntake;
                default:
                    throw new Exception("Unhandled LanraRioActivityTermometerType");
            }
        }

        /// <summary>
        /// The thermometer setters all resolve their view on the UI thread, inside the posted
        /// action.
        /// </summary>
        public void SetTermometerValue(LanraRioActivityTermometerType termometerType, float value)
        {
            RunOnUiThread(() =>
            {
                GetTermometerView(termometerType)
                   .ShowValue(value);
            });
        }

        public void SetTermometerBackgroundBitmap(LanraRioActivityTermometerType termometerType, int resourceId)
        {
            RunOnUiThread(() =>
            {
                GetTermometerView(termometerType)
                   .SetBackgroundBitmap(resourceId);
            });
        }

        public void SetTermometerMinimumValue(LanraRioActivityTermometerType termometerType, float minimumValue)
        {
            RunOnUiThread(() =>
            {
                GetTermometerView(termometerType)
                   .MinimumValue = minimumValue;
            });
        }

        public void SetTermometerMaximumValue(LanraRioActivityTermometerType termometerType, float maximumValue)
        {
            RunOnUiThread(() =>
            {
                GetTermometerView(termometerType)
                   .MaximumValue = maximumValue;
            });
        }

        /// <summary>
        /// Maps the enum to one of the four gauge fields. Any other value throws.
        /// </summary>
        private GaugeView GetGaugeView(LanraRioActivityGaugeType gaugeType)
        {
            switch (gaugeType)
            {
                case LanraRioActivityGaugeType.Afr:
                    return gaugeAfr;
                case LanraRioActivityGaugeType.Pressure:
                    return gaugePressure;
                case LanraRioActivityGaugeType.Rpm:
                    return gaugeRpm;
                case LanraRioActivityGaugeType.Throttle:
                    return gaugeThrottle;
                default:
                    throw new Exception("Unhandled LanraRioActivityGaugeType");
            }
        }

        public void SetGaugeValue(LanraRioActivityGaugeType gaugeType, float value)
        {
            RunOnUiThread(() =>
            {
                GetGaugeView(gaugeType)
                   .ShowValue(value);
            });
        }

        public void SetGaugeMinimumValue(LanraRioActivityGaugeType gaugeType, float minimumValue)
        {
            RunOnUiThread(() =>
            {
                GetGaugeView(gaugeType)
                   .MinimumValue = minimumValue;
            });
        }

        public void SetGaugeMaximumValue(LanraRioActivityGaugeType gaugeType, float maximumValue)
        {
            RunOnUiThread(() =>
            {
                GetGaugeView(gaugeType)
                   .MaximumValue = maximumValue;
            });
        }

        public void SetGaugeBackgroundResource(LanraRioActivityGaugeType gaugeType, int gaugeBitmapResourceId)
        {
            RunOnUiThread(() =>
            {
                GetGaugeView(gaugeType)
                   .SetBackgroundBitmap(gaugeBitmapResourceId);
            });
        }

        /// <summary>
        /// Passes the scale through to the gauge unchanged. How it is applied is up to GaugeView.
        /// </summary>
        public void SetGaugeValueScale(LanraRioActivityGaugeType gaugeType, int valueScale)
        {
            RunOnUiThread(() =>
            {
                GetGaugeView(gaugeType)
                   .ValueScale = valueScale;
            });
        }

        /// <summary>
        /// GetResourceName gives a name such as package:id/bankLayout5. The last character, "5", is
        /// parsed as the index. This works only for single-digit indexes, which holds for the 0 to
        /// 7 range.
        /// </summary>
        private int GetBankIndexFromBankLayoutId(int bankLayoutId)
        {
            var bankLayoutName = Resources.GetResourceName(bankLayoutId);
            return int.Parse(bankLayoutName.Substring(bankLayoutName.Length - 1, 1));
        }

        public void ShowBankCommands(string commandsTitle, string[] commandsList)
        {
            ShowItemsList(commandsTitle, commandsList, HandleBankCommandSelected);
        }

        /// <summary>
        /// Shared cancelable list dialog. DialogClickEventArgs.Which is the position of the tapped
        /// entry in itemsList, and cancelling raises nothing.
        /// </summary>
        private void ShowItemsList(string itemsListTitle, string[] itemsList, EventHandler<DialogClickEventArgs> itemSelectedHandler)
        {
            RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle(itemsListTitle);
                builder.SetCancelable(true);
                builder.SetItems(itemsList, itemSelectedHandler);
                var alert = builder.Create();
                alert.Show();
            });
        }

        /// <summary>
        /// Pairs the stored bank with the chosen command. For example, tapping bankLayout3 and then
        /// the second command raises BankCommandSelected(3, 1).
        /// </summary>
        private void HandleBankCommandSelected(object sender, DialogClickEventArgs e)
        {
            if (BankCommandSelected != null)
            {
                BankCommandSelected(selectedBankIndex, e.Which);
            }
        }

        public void ShowBankValuesTypesSelection(string selectionTitle, string[] valuesTypesList)
        {
            ShowItemsList(selectionTitle, valuesTypesList, HandleBankValueTypeSelected);
        }

        /// <summary>
        /// Same pairing as HandleBankCommandSelected, but for the value-type list.
        /// </summary>
        private void HandleBankValueTypeSelected(object sender, DialogClickEventArgs e)
        {
            if (BankValueTypeSelected != null)
            {
                BankValueTypeSelected(selectedBankIndex, e.Which);
            }
        }

        /// <summary>
        /// Shows either the single large bank or the layouts holding the indexed banks, never both.
        /// It flips all three visibilities in one posted action.
        /// </summary>
        public void SetOneAndOnlyBankVisibility(bool oneAndOnlyVisible)
        {
            RunOnUiThread(() =>
            {
                var oneAndOnlyValueLayout = (LinearLayout)FindViewById(Resource.Id.oneAndOnlyValueBankLayout);
                var twoLinesValueLayout = (LinearLayout)FindViewById(Resource.Id.twoLinesBankLayout);
                var threeOuOfFourLinesValueLayout = (LinearLayout)FindViewById(Resource.Id.threeOutOfFourLinesBankLayout);

                oneAndOnlyValueLayout.Visibility = oneAndOnlyVisible
                   ? ViewStates.Visible
                   : ViewStates.Gone;
                twoLinesValueLayout.Visibility = oneAndOnlyVisible
                   ? ViewStates.Gone
                   : ViewStates.Visible;
                threeOuOfFourLinesValueLayout.Visibility = oneAndOnlyVisible
                   ? ViewStates.Gone
                   : ViewStates.Visible;
            });
        }

        /// <summary>
        /// Forwards each sample with its range to the chart view. ResetChart clears what it has
        /// drawn.
        /// </summary>
        public void AddChartValue(float value, float minValue, float maxValue)
        {
            RunOnUiThread(() => chartView.AddValue(value, minValue, maxValue));
        }

        public void ResetChart()
        {
            RunOnUiThread(() => chartView.Reset());
        }
        #endregion

        /// <summary>
        /// Called instead of recreation because of the ConfigurationChanges attribute, so the
        /// orientation-dependent layout must be reapplied here.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // Checks the orientation of the screen
            SetLayoutsOrientations();
        }

        /// <summary>
        /// Passes the stored bank index to the alarm screen. The matching result arrives in
        /// OnActivityResult under RequestCode.AlarmValue and is paired with selectedBankIndex
        /// again.
        /// </summary>
        public void ShowValueAlarmView()
        {
            var intent = new Intent(this, typeof(ValueAlarmActivity));
            intent.PutExtra(ValueAlarmActivity.BankIndex, selectedBankIndex);
            StartActivityForResult(intent, (int)RequestCode.AlarmValue);
        }

        public void ShowLambdaCalibrationView()
        {
            var intent = new Intent(this, typeof(LambdaCalibrationActivity));
            StartActivityForResult(intent, (int)RequestCode.LambdaCalibration);
        }

        /// <summary>
        /// Only the alarm and sign-in request codes are handled, and only on Result.Ok. Every other
        /// code and every cancelled result is ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            switch (requestCode)
            {
                case (int)RequestCode.AlarmValue:
                    if (resultCode == Result.Ok)
                    {
                        if (BankValueAlarmViewSaveButtonClicked != null)
                        {
                            // The alarm value is read as a float under
                            // ValueAlarmActivity.AlarmValue from the returned intent's extras.
                            BankValueAlarmViewSaveButtonClicked(selectedBankIndex, data.Extras.GetFloat(ValueAlarmActivity.AlarmValue));
                        }
                    }
                    break;
                case (int)RequestCode.SignInView:
                    if (resultCode == Result.Ok)
                    {
                        if (SignInViewFinishedOk != null)
                        {
                            SignInViewFinishedOk();
                        }
                    }
                    break;
            }
        }

        #region ILanraRioActivity members that interact with the UI

        /// <summary>
        /// Highlights a bank by routing the sentinel index to the single large layout and any other
        /// index to bankLayoutN.
        /// </summary>
        public void StartBankAnimation(int bankIndex)
        {
            RunOnUiThread(() =>
            {
                if (bankIndex == OneAndOnlyBankIndex)
                {
                    StartLayoutAnimation(GetOneAndOnlyValueBankLayout());
                }
                else
                {
                    StartLayoutAnimation(GetBankLayout(bankIndex));
                }
            });
        }

        public void StopBankAnimation(int bankIndex)
        {
            RunOnUiThread(() =>
            {
                if (bankIndex == OneAndOnlyBankIndex)
                {
                    StopLayoutAnimation(GetOneAndOnlyValueBankLayout());
                }
                else
                {
                    StopLayoutAnimation(GetBankLayout(bankIndex));
                }
            });
        }

        /// <summary>
        /// Turns the layout red and runs the click animation. StopLayoutAnimation puts the
        /// background back to white and clears the animation.
        /// </summary>
        private void StartLayoutAnimation(LinearLayout layout)
        {
            layout.SetBackgroundColor(new Android.Graphics.Color(255, 0, 0));
            layout.StartAnimation(valueAnimation);
        }

        private void StopLayoutAnimation(LinearLayout layout)
        {
            layout.SetBackgroundColor(new Android.Graphics.Color(255, 255, 255));
            layout.ClearAnimation();
        }

        /// <summary>
        /// Replaces the adapter on each call instead of updating the old one, so the list always
        /// shows the given list.
        /// </summary>
        public void ShowLogsList(List<Log> logsList)
        {
            RunOnUiThread(() => logsListView.Adapter = new LogsListAdapter(this, logsList));
        }

        public void ShowLogCommands(string logsCommandsTitle, string[] commandsList)
        {
            ShowItemsList(logsCommandsTitle, commandsList, HandleLogCommandSelected);
        }

        private void HandleLogCommandSelected(object sender, DialogClickEventArgs e)
        {
            if (LogCommandSelected != null)
            {
                LogCommandSelected(selectedLogIndex, e.Which);
            }
        }

        /// <summary>
        /// Stores the row position for later log commands, deletion and the chart or note screens
        /// before reporting the click.
        /// </summary>
        private void HandleLogListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            selectedLogIndex = e.Position;
            if (LogClicked != null)
            {
                LogClicked(selectedLogIndex);
            }
        }

        /// <summary>
        /// The confirm button deletes the log at the stored position, so the log must have been
        /// tapped before this dialog is shown.
        /// </summary>
        public void ShowDeleteLogConfirmDialog(DialogSettings dialogSettings)
        {
            ShowConfirmDialog(dialogSettings, ConfirmDeleteLogDialogHandler);
        }

        private void ConfirmDeleteLogDialogHandler(object sender, DialogClickEventArgs e)
        {
            if (DeleteLogConfirmed != null)
            {
                DeleteLogConfirmed(selectedLogIndex);
            }
        }

        /// <summary>
        /// Builds a new dialog on each call and keeps it in progressDialog. Indeterminate mode uses
        /// a spinner; otherwise a horizontal bar counts from 0 up to maxProgress. It cannot be
        /// cancelled by the user.
        /// </summary>
        public void ShowProgressDialog(string title, string message, bool indeterminate, int maxProgress)
        {
            RunOnUiThread(() =>
            {
                progressDialog = new ProgressDialog(this);
                progressDialog.SetTitle(title);
                progressDialog.SetMessage(message);
                progressDialog.Indeterminate = indeterminate;
                progressDialog.SetProgressStyle(indeterminate ? ProgressDialogStyle.Spinner : ProgressDialogStyle.Horizontal);
                progressDialog.Progress = 0;
                progressDialog.Max = maxProgress;
                progressDialog.SetCancelable(false);
                progressDialog.Show();
            });
        }

        /// <summary>
        /// Adds to the most recently shown dialog, so ShowProgressDialog must have been called
        /// first. With maxProgress 10, five calls of 2 fill the bar.
        /// </summary>
        public void IncrementProgressBy(int progress)
        {
            RunOnUiThread(() => progressDialog.IncrementProgressBy(progress));
        }

        /// <summary>
        /// The null and IsShowing checks let this run before any dialog exists or after it has
        /// already closed.
        /// </summary>
        public void DismissProgressDialog()
        {
            RunOnUiThread(() =>
            {
                if (progressDialog != null && progressDialog.IsShowing)
                {
                    progressDialog.Dismiss();
                }
            });
        }

        /// <summary>
        /// The enum's numeric value becomes the tab index. Setting it raises TabChanged, so
        /// switching to the map tab also raises MapTabSelected.
        /// </summary>
        public void ShowTab(LanraRioActivityTabType tabType)
        {
            RunOnUiThread(() => { tabHost.CurrentTab = (int)tabType; });
        }

        /// <summary>
        /// Swaps in the recording image before blinking. The stop method clears the animation
        /// before swapping back.
        /// </summary>
        public void StartRecordLogButtonAnimation()
        {
            RunOnUiThread(() =>
            {
                recordLogButton.SetImageResource(Resource.Drawable.recording_on_image);
                recordLogButton.StartAnimation(blinkAnimation);
            });
        }

        public void StopRecordLogButtonAnimation()
        {
            RunOnUiThread(() =>
            {
                recordLogButton.ClearAnimation();
                recordLogButton.SetImageResource(Resource.Drawable.recording_off_image);
            });
        }

        /// <summary>
        /// Copies the R, G and B channels into an opaque Android colour.
        /// </summary>
        public void SetEcuPowerLabelValueAndColor(string ecuPowerValueFormatted, CyraNor.Color ecuPowerColor)
        {
            RunOnUiThread(() =>
            {
                ecuPowerValue.Text = ecuPowerValueFormatted;
                ecuPowerValue.SetTextColor(new Android.Graphics.Color(ecuPowerColor.R, ecuPowerColor.G, ecuPowerColor.B));
            });
        }

        public void SetVINValue(string vinValueFormatted)
        {
            RunOnUiThread(() => vinValue.Text = vinValueFormatted);
        }

        public void SetEngineNumberValue(string engineNumberValueFromatted)
        {
            RunOnUiThread(() => engineNumberValue.Text = engineNumberValueFromatted);
        }

        public void ShowUserActions(List<UserAction> userActionsList)
        {
            RunOnUiThread(() => userActionsListView.Adapter = new UserActionsListAdapter(this, userActionsList));
        }

        /// <summary>
        /// Stores the position so children chosen later are reported against this parent action.
        /// </summary>
        private void HandleUserActionsListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            selectedUserActionIndex = e.Position;
            if (UserActionClicked != null)
            {
                UserActionClicked(selectedUserActionIndex);
            }
        }

        /// <summary>
        /// Public acknowledge dialog whose OK button does nothing beyond closing it.
        /// </summary>
        public void ShowAcknowledgeDialog(DialogSettings dialogSettings)
        {
            ShowAcknowledgeDialog(dialogSettings, VoidDialogHandler);
        }

        /// <summary>
        /// Has no cancel button and cannot be cancelled, so the dialog stays until OK is pressed.
        /// </summary>
        private void ShowAcknowledgeDialog(DialogSettings dialogSettings, EventHandler<DialogClickEventArgs> handler)
        {
            RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle(dialogSettings.Title);
                builder.SetMessage(dialogSettings.Message);
                builder.SetPositiveButton(dialogSettings.OkButtonText, handler);
                builder.SetCancelable(false);
                var alert = builder.Create();
                alert.Show();
            });
        }

        public void ShowUpdateProgramConfirmDialog(DialogSettings dialogSetting)
        {
            ShowConfirmDialog(dialogSetting, ConfirmUpdateProgramDialogHandler);
        }

        /// <summary>
        /// Shared confirm dialog. Cancel goes to the empty handler, OK goes to the given handler,
        /// and back or outside taps are blocked.
        /// </summary>
        private void ShowConfirmDialog(DialogSettings dialogSetting, EventHandler<DialogClickEventArgs> handler)
        {
            RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle(dialogSetting.Title);
                builder.SetMessage(dialogSetting.Message);
                builder.SetNegativeButton(dialogSetting.CancelButtonText, VoidDialogHandler);
                builder.SetPositiveButton(dialogSetting.OkButtonText, handler);
                builder.SetCancelable(false);
                var alert = builder.Create();
                alert.Show();
            });
        }

        private void ConfirmUpdateProgramDialogHandler(object sender, DialogClickEventArgs e)
        {
            if (ProgramUpdateConfirmed != null)
            {
                ProgramUpdateConfirmed();
            }
        }

        private void VoidDialogHandler(object sender, DialogClickEventArgs e)
        {
        }

        public void ShowAcknowledgeProgramUpdatedDialog(DialogSettings dialogSettings)
        {
            ShowAcknowledgeDialog(dialogSettings, AcknowledgeProgramUpdatedDialogHandler);
        }

        private void AcknowledgeProgramUpdatedDialogHandler(object sender, DialogClickEventArgs e)
        {
            if (ProgramUpdatedAcknowledged != null)
            {
                ProgramUpdatedAcknowledged();
            }
        }

        /// <summary>
        /// Shows the children with the same adapter as the main actions list. Which is the child's
        /// position in userActionChildrenList.
        /// </summary>
        public void ShowUserActionChildren(string userActionChildrenTitle, List<UserAction> userActionChildrenList)
        {
            RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle(userActionChildrenTitle);
                builder.SetCancelable(true);
                builder.SetAdapter(new UserActionsListAdapter(this, userActionChildrenList), HandleUserActionChildSelected);
                var alert = builder.Create();
                alert.Show();
            });
        }

        /// <summary>
        /// Raises the stored parent index with the child position. For example, parent 2 and the
        /// first child give UserActionChildSelected(2, 0).
        /// </summary>
        private void HandleUserActionChildSelected(object sender, DialogClickEventArgs e)
        {
            if (UserActionChildSelected != null)
            {
                UserActionChildSelected(selectedUserActionIndex, e.Which);
            }
        }

        public void SetUserAccountName(string username)
        {
            RunOnUiThread(() => userAccountTextView.Text = username);
        }

        public void ShowSignInView()
        {
            var intent = new Intent(this, typeof(SignInActivity));
            StartActivityForResult(intent, (int)RequestCode.SignInView);
        }

        /// <summary>
        /// The empty click delegate means tapping a code only closes the list.
        /// </summary>
        public void ShowDTCCodesList(string dtcCodesTitle, List<DTCCode> dtcCodesList)
        {
            RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle(dtcCodesTitle);
                builder.SetCancelable(true);
                builder.SetAdapter(new DTCCodesListAdapter(this, dtcCodesList), delegate { });
                var alert = builder.Create();
                alert.Show();
            });
        }

        /// <summary>
        /// Ends the whole process at once, so no further lifecycle callbacks such as OnStop run.
        /// </summary>
        public void Kill()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        private void HandleCloseApkClick(object sender, EventArgs e)
        {
            if (CloseButtonClicked != null) CloseButtonClicked();
        }

        public void ShowCloseConfirmDialog(DialogSettings dialogSetting)
        {
            ShowConfirmDialog(dialogSetting, ConfirmCloseDialogHandler);
        }

        private void ConfirmCloseDialogHandler(object sender, DialogClickEventArgs e)
        {
            if (CloseConfirmed != null)
            {
                CloseConfirmed();
            }
        }

        public void SetEngineCheckImage(bool on)
        {
            RunOnUiThread(() => engineCheck.SetImageResource(on ? Resource.Drawable.on_image : Resource.Drawable.off_image));
        }

        /// <summary>
        /// Passes the stored log position under LogsCollection.IndexKey for the chart screen to
        /// read.
        /// </summary>
        public void ShowAfrChart()
        {
            var intent = new Intent(this, typeof(AfrChartActivity));
            intent.PutExtra(LogsCollection.IndexKey, selectedLogIndex);
            StartActivityForResult(intent, (int)RequestCode.Charts);
        }

        public void ShowAddLogNoteView()
        {
            var intent = new Intent(this, typeof(LogNotesActivity));
            intent.PutExtra(LogsCollection.IndexKey, selectedLogIndex);
            StartActivityForResult(intent, (int)RequestCode.Charts);
        }

        public void ShowDialogWithLocationSourceSettings(DialogSettings dialogSetting)
        {
            ShowConfirmDialog(dialogSetting, ConfirmLocationSourceSettingsDialogHandler);
        }

        /// <summary>
        /// Opens the system location settings screen from the confirm button.
        /// </summary>
        private void ConfirmLocationSourceSettingsDialogHandler(object sender, DialogClickEventArgs e)
        {
            var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            StartActivityForResult(intent, (int)RequestCode.Charts);
        }

        /// <summary>
        /// Removes everything drawn on the map, including every user marker, before the markers are
        /// added again.
        /// </summary>
        public void ClearAllMapLocations()
        {
            RunOnUiThread(() =>
            {
                SetupMapIfNeeded();
                map.Clear();
            });
        }

        /// <summary>
        /// Adds one marker at the device's position, using a pin for this user and a friend pin for
        /// others. The title is the user name that MapOnMarkerClick reads back.
        /// </summary>
        public void SetUserLocationOnMap(RemoteDevice remoteDevice)
        {
            RunOnUiThread(() =>
            {
                SetupMapIfNeeded();
                var markerOptions = new MarkerOptions();
                markerOptions.SetPosition(new LatLng(remoteDevice.Location.Latitude, remoteDevice.Location.Longitude));

                // change the icon for this marker
                markerOptions.InvokeIcon(remoteDevice.Myself
                                            ? BitmapDescriptorFactory.FromResource(Resource.Drawable.pin)
                                            : BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_friend));
                
                markerOptions.SetTitle(remoteDevice.UserName);
                map.AddMarker(markerOptions);
            });
        }

        /// <summary>
        /// Replaces the messages adapter under the lock that the item-click handler takes.
        /// </summary>
        public void UpdateChatMessages(List<CyraNor.Message> messagesList)
        {
            RunOnUiThread(() =>
            {
                lock (this.chatMessagesListView)
                {
                    chatMessagesListView.Adapter = new ChatMessagesAdapter(this, messagesList);
                }
            });
        }

        /// <summary>
        /// Keeps the chosen recipient across a list refresh. It reads the selected recipient from
        /// the old adapter, installs the new list, then reselects that recipient by user name. The
        /// nested SetChatRecipient call can take the same lock again because C# monitors are
        /// re-entrant.
        /// </summary>
        public void UpdateChatRecipients(List<Recipient> recipientsList)
        {
            RunOnUiThread(() =>
            {
                lock (this.chatRecipientsSpinner)
                {
                    var selectedRecipientPosition = chatRecipientsSpinner.SelectedItemPosition;

                    Recipient selectedRecipient = null;
                    var chatRecipientsAdapter = (ChatRecipientsAdapter)this.chatRecipientsSpinner.Adapter;
                    // SelectedItemPosition is -1 when nothing is selected. A null adapter means
                    // this is the first fill, so there is nothing to restore.
                    if (selectedRecipientPosition != -1 && chatRecipientsAdapter != null)
                    {
                        selectedRecipient = chatRecipientsAdapter.GetRecipient(selectedRecipientPosition);
                    }

                    chatRecipientsSpinner.Adapter = new ChatRecipientsAdapter(this, recipientsList);

                    if (selectedRecipient != null)
                    {
                        SetChatRecipient(selectedRecipient.UserName);
                    }
                }
            });
        }

        /// <summary>
        /// Enables or disables all three chat inputs together.
        /// </summary>
        public void SetChatStatus(bool enabled)
        {
            RunOnUiThread(() =>
            {
                chatRecipientsSpinner.Enabled = enabled;
                chatMessageContentEditText.Enabled = enabled;
                chatSendButton.Enabled = enabled;
            });
        }

        public void ShowNewChatMessagesReceived(int messagesCount)
        {
            // Inserts the count into the resource format string before showing it as a toast.
            ShowMessage(String.Format(Text.ViewChatNewMessageReceived, messagesCount.ToString()));
        }

        public void ClearChatMessageContent()
        {
            RunOnUiThread(() => chatMessageContentEditText.Text = "");
        }

        /// <summary>
        /// Selects the recipient with this user name. A position of -1 means the name was not found
        /// and is skipped. The selection is left alone when it is already on that row, so no extra
        /// selection event fires.
        /// </summary>
        public void SetChatRecipient(string username)
        {
            RunOnUiThread(() =>
            {
                lock (this.chatRecipientsSpinner)
                {
                    var selectedRecipientPosition = chatRecipientsSpinner.SelectedItemPosition;
                    var recipientUserNamePosition = ((ChatRecipientsAdapter)chatRecipientsSpinner.Adapter).GetRecipientPosition(username);

                    if (recipientUserNamePosition != -1 && selectedRecipientPosition != recipientUserNamePosition)
                    {
                        chatRecipientsSpinner.SetSelection(recipientUserNamePosition, true);
                    }
                }
            });
        }

        /// <summary>
        /// The OK button starts a chat with the user whose marker was tapped last.
        /// </summary>
        public void ShowMapUserInfoDialog(DialogSettings dialogSettings)
        {
            ShowConfirmDialog(dialogSettings, MapUserInfoDialogDialogHandler);
        }

        private void MapUserInfoDialogDialogHandler(object sender, DialogClickEventArgs e)
        {
            if (MapUserChatClicked != null)
            {
                MapUserChatClicked(mapUsernameClicked);
            }
        }

        /// <summary>
        /// Centres the camera on the device at zoom level 13 with an animated move.
        /// </summary>
        public void NavigateToMapLocation(RemoteDevice remoteDevice)
        {
            RunOnUiThread(() =>
            {
                SetupMapIfNeeded();
                var userLatLng = new LatLng(remoteDevice.Location.Latitude, remoteDevice.Location.Longitude);
                map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(userLatLng, 13));
            });
        }

        /// <summary>
        /// Posts a notification with the default sound and a cyan light blinking 500 ms on and 500
        /// ms off. Every call uses id 1, so each one replaces the previous notification.
        /// </summary>
        public void PlaySoundNotification()
        {
            var notification = new Notification();
            notification.Flags |= NotificationFlags.ShowLights;
            notification.Defaults |= NotificationDefaults.Sound;
            notification.Flags |= NotificationFlags.AutoCancel;
            notification.LedARGB = (int)Android.Graphics.Color.Cyan;
            notification.LedOnMS = 500;
            notification.LedOffMS = 500;
            notificationManager.Notify(1, notification);
        }

        #endregion
    }
}
