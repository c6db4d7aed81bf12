// Unity's part: the scene a game holds for the SolneVo SDK, built as Unity would load it.
// Each serialized field is filled the way the scene's inspector would: the scene object of
// that name, else the one scene object of that type, else a new child named after the field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolneVo;
using UnityEngine;
using UnityEngine.UI;

namespace SolneVo.Example
{
    /// <summary>
    /// Holds the options for one built scene: each field keeps its default unless Player's command
    /// line replaces it, and Load copies the values into the SDK components after filling them.
    /// </summary>
    public class SceneOptions
    {
        public string dataFolder = "data";
        /// <summary>
        /// Load uses this as the server name and appends paths to it for two more endpoints, so a
        /// trailing slash here would give doubled slashes in those.
        /// </summary>
        public string server = "http://127.0.0.1:8080";
        public string smartFoxHost = "127.0.0.1";
        public int smartFoxPort = 9933;
        public bool debug;
    }

    /// <summary>
    /// Builds the example scene in code. Load creates objects and registers them by name in named,
    /// fills every serialized field of their scripts by reflection, writes fixed settings, and only
    /// then activates the roots. Every root starts inactive, so no script wakes before its fields
    /// are filled.
    /// </summary>
    public class Scene
    {
        // Texts shown in a popup panel of their own, and objects the scene keeps hidden until the SDK opens them
        static readonly string[] popupTexts = { "requestSentMsg", "requestReceivedMsg", "requestDeclinedMsg", "cantSendRequestMsg",
            "offlinerequestSent", "genericMessage", "pauseMessage", "needMoreMatchPoints", "needMoreFreePoints", "notification" };
        /// <summary>
        /// These start inactive because they are also in hidden, and they are listed in Popups, so
        /// Player reports them once the SDK shows them.
        /// </summary>
        static readonly string[] hiddenPopups = { "selectPrize", "selectPrizeOffline", "cantLogin", "competitorNoLongerAvailable", "adReward",
            "yes_no_gameObject", "loading", "detailedMatchResult" };
        /// <summary>
        /// Create leaves any child with one of these names inactive, wherever it is placed.
        /// </summary>
        static readonly string[] hidden = hiddenPopups.Concat(new[] { "expandedView", "themes", "shareTheLove" }).ToArray();
        /// <summary>
        /// Child places objects with these names under a shared yes_no_gameObject instead of
        /// directly under the field's owner.
        /// </summary>
        static readonly string[] yesNoParts = { "yes_no_text", "yesButton", "noButton", "continuePlayingButton", "quitButton" };
        // This single game's scene has no game selection or tutorial menu
        static readonly string[] absent = { "gameTutorial", "gameSelection" };
        // Tabs and choices the menus' buttons hand over by name
        static readonly Dictionary<string, string[]> tabs = new Dictionary<string, string[]>
        {
            { "friends", new[] { "List", "Add", "Requests", "Incoming", "Outgoing", "PUBLIC DISPLAY NAME", "USERNAME", "EMAIL" } },
            { "rankings", new[] { "Friends", "Global" } },
        };
        // A menu's list rows (and lists) stand under the object that the menu shows and hides them by
        static readonly Dictionary<string, string> listParents = new Dictionary<string, string>
        {
            { "friends/friends", "friendsListTab" }, { "friends/requests", "requeststab" },
            { "notifications/parentCompletedMatches", "main" }, { "notifications/mainMatchResults", "main/parentCompletedMatches" },
            { "notifications/parentChallengeRequests", "main" }, { "notifications/mainChallengeRequests", "main/parentChallengeRequests" },
            { "notifications/parentFriendRequests", "main" }, { "notifications/mainFriendRequests", "main/parentFriendRequests" },
            { "notifications/parentPendingSmartMatches", "main" }, { "notifications/mainPendingSmartMatches", "main/parentPendingSmartMatches" },
        };

        /// <summary>
        /// These are the names Player.Screen reports as popups. Each popup text gets the Popup
        /// suffix that Child gives its wrapper, so notification becomes notificationPopup, and the
        /// hidden popups follow.
        /// </summary>
        public static readonly string[] Popups = popupTexts.Select(name => name + "Popup").Concat(hiddenPopups).ToArray();

        /// <summary>
        /// Holds objects made through Add, keyed by name, and Find looks fields up here. A second
        /// Add with the same name replaces the entry, and objects made by Child are never
        /// registered.
        /// </summary>
        readonly Dictionary<string, GameObject> named = new Dictionary<string, GameObject>();
        /// <summary>
        /// This one 1x1 sprite is shared by every Sprite field that Value finds empty, including
        /// each element of Sprite arrays.
        /// </summary>
        readonly Sprite blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));

        public static void Build(SceneOptions options)
        {
            Engine.Reset();
            Engine.DataPath = options.dataFolder;
            new Scene().Load(options);
        }

        void Load(SceneOptions options)
        {
            // The canvas is a root, so Create makes it inactive. Its children may be active
            // themselves but stay hidden until the canvas is switched on at the end of Load.
            GameObject canvas = Add("Canvas", null);
            Add("background", canvas, typeof(Image));
            Add("guiCamera", null, typeof(Camera), typeof(AudioListener));
            Add("music", null, typeof(AudioSource));
            Add("loading", canvas, typeof(Image), typeof(AnimatedSprite));
            Add("MenuManager", null, typeof(MenuManager));
            // These pair by index with menuFields, 13 entries each, and plain Menu serves three
            // screens. Canvas children whose type derives from Menu start inactive through
            // IsMenuOrBar.
            Type[] menus = { typeof(Menu), typeof(LobbyMenu), typeof(DemoGame), typeof(PlacedMenu), typeof(Menu), typeof(LoginMenu),
                typeof(FriendsMenu), typeof(Menu), typeof(RankingsMenu), typeof(ExtendedMenu), typeof(NotificationsMenu_CD), typeof(DemoGameEnd), typeof(RegisterMenu) };
            // Each menu object is named like the field that refers to it, so Find resolves such
            // fields straight from named.
            string[] menuFields = { "tiers", "lobby", "game", "placed", "main", "login", "friends", "store", "rankings", "extendedMenu", "notifications", "singlePlayerEnd", "register" };
            for (int i = 0; i < menus.Length; i++)
            {
                GameObject menu = Add(menuFields[i], canvas, menus[i]);
                string[] names;
                // Menus listed in tabs get one Toggle child per tab or choice, each switched on.
                if (tabs.TryGetValue(menuFields[i], out names))
                {
                    foreach (string name in names)
                    {
                        Add(name, menu, typeof(Toggle)).GetComponent<Toggle>().isOn = true;
                    }
                }
            }
            // bottomBar, topBar and detailedMatchResult start inactive through IsMenuOrBar, while
            // Alerts is an active canvas child.
            Add("bottomBar", canvas, typeof(BottomBarScript));
            Add("topBar", canvas, typeof(TopBarScript));
            Add("Alerts", canvas, typeof(Alerts));
            Add("detailedMatchResult", canvas, typeof(DetailedMatchResult));
            Type[] sdk = { typeof(SDK_Manager), typeof(SolneVoSettings), typeof(MultiplayerManager), typeof(RecordingManager), typeof(PushNotificationManager) };
            // This collects every MonoBehaviour type in Login's assembly that has a public Execute
            // method. They all go on the SDK object, so GetComponent on that object finds each
            // request component.
            Type[] api = typeof(Login).Assembly.GetTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && t.GetMethod("Execute") != null).ToArray();
            GameObject solneVo = Add("SolneVo", null, sdk.Concat(api).ToArray());

            // Fills the scripts of every registered object while all roots are still inactive.
            // Objects that Child creates along the way are filled by Child itself.
            foreach (GameObject go in named.Values.ToArray())
            {
                FillComponents(go);
            }

            // These settings are written after filling, so they replace whatever Fill put there;
            // the three server addresses all derive from the --server value.
            SolneVoSettings settings = solneVo.GetComponent<SolneVoSettings>();
            settings.zone = "SolneVo";
            settings.gameID = "1000";
            settings.serverName = options.server;
            settings.espServer = options.server + "/remote-endpoint.php";
            settings.pushServer = options.server + "/json/1.3/createMessage";
            settings.debugMode = options.debug;
            settings.aiEnabled = settings.adsEnabled = settings.pushNotificationsEnabled = settings.recordMatches.gif = settings.allowESP = true;
            settings.pushwooshApp = "SOLNEVO-EXAMPLE";
            settings.pushwooshAuth = "example-auth-token";
            MultiplayerManager multiplayer = solneVo.GetComponent<MultiplayerManager>();
            // The multiplayer host and port come from the --smartfox option, already split and
            // checked by Player.
            multiplayer.serverName = options.smartFoxHost;
            multiplayer.serverPort = options.smartFoxPort;
            multiplayer.maxAllowedLag = 500;
            multiplayer.pingTime = 5;
            multiplayer.lobbyFields.refreshRate = 2;
            RecordingManager.GifMakerParameters gif = solneVo.GetComponent<RecordingManager>().gifParameters;
            gif.framesPerSecond = 10;
            gif.gifWidth = 160;
            gif.gifHeight = 90;
            gif.quality = 1;
            AnimatedSprite spinner = named["loading"].GetComponent<AnimatedSprite>();
            spinner.rotate = true;
            spinner.rotationSpeed = 180;
            // dropMenu exists only because filling FriendsMenu created a child for its field of
            // that name, so transform.Find finds it here.
            named["friends"].transform.Find("dropMenu").GetComponent<Text>().text = "PUBLIC DISPLAY NAME";
            // What only the money region (2) shows: the bottom bar's match points and cash
            BottomBarScript bar = named["bottomBar"].GetComponent<BottomBarScript>();
            // bar.matchPoints and bar.cash were created while the bottom bar was filled, so their
            // objects already exist.
            named["Alerts"].GetComponent<Alerts>().region2Objects = new[] { bar.matchPoints.gameObject, bar.cash.gameObject };

            // The scene loads: MenuManager wakes first (Script Execution Order), then the rest
            named["MenuManager"].SetActive(true);
            // The SDK object is activated last, so SDK_Manager wakes with the canvas, camera and
            // music already switched on.
            foreach (GameObject root in new[] { canvas, named["guiCamera"], named["music"], solneVo })
            {
                root.SetActive(true);
            }
        }

        /// <summary>
        /// Creates the object and registers it by name, replacing any earlier entry of that name.
        /// </summary>
        GameObject Add(string name, GameObject parent, params Type[] components)
        {
            GameObject go = Create(name, parent, components);
            named[name] = go;
            return go;
        }

        /// <summary>
        /// Roots always start inactive. A child starts active unless its name is in hidden or it
        /// sits directly under Canvas with a menu or bar component. For example, background under
        /// Canvas with an Image is active, lobby with LobbyMenu is not, and loading is not because
        /// it is hidden. Components are added after the active state is set.
        /// </summary>
        static GameObject Create(string name, GameObject parent, params Type[] components)
        {
            GameObject go = new GameObject(name);
            if (parent == null)
            {
                go.SetActive(false);
            }
            else
            {
                go.transform.SetParent(parent.transform);
                go.SetActive(!hidden.Contains(name) && !(parent.name == "Canvas" && IsMenuOrBar(components)));
            }
            foreach (Type type in components)
            {
                go.AddComponent(type);
            }
            return go;
        }

        /// <summary>
        /// Fills each script on the object, skipping components whose type comes from the same
        /// assembly as MonoBehaviour.
        /// </summary>
        void FillComponents(GameObject go)
        {
            foreach (MonoBehaviour component in go.GetComponents<MonoBehaviour>())
            {
                if (component.GetType().Assembly != typeof(MonoBehaviour).Assembly)
                {
                    Fill(component, go);
                }
            }
        }

        static bool IsMenuOrBar(Type[] components)
        {
            return components.Any(t => typeof(Menu).IsAssignableFrom(t) || t == typeof(BottomBarScript) || t == typeof(TopBarScript) || t == typeof(DetailedMatchResult));
        }

        /// <summary>
        /// Walks from the object's own type up through its base types, stopping at MonoBehaviour or
        /// object. It reads declared fields at each level, so private serialized fields of base
        /// classes are covered. This also serves plain serializable objects, whose walk ends at
        /// object.
        /// </summary>
        void Fill(object target, GameObject owner)
        {
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields the inspector would show are filled: public or [SerializeField],
                    // not readonly and not [NonSerialized]. Fields named in absent stay null.
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute))
                        && !absent.Contains(field.Name))
                    {
                        object value = field.GetValue(target);
                        object filled = Value(field.FieldType, field.Name, value, owner);
                        // Value returns the very object it received when it keeps a value,
                        // including the boxed copy of a value type, so this reference check writes
                        // back only new values.
                        if (filled != value)
                        {
                            field.SetValue(target, filled);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value a serialized field should hold after loading. Strings become empty
        /// instead of null, a live existing value is kept, and a missing one is made up according
        /// to its type.
        /// </summary>
        object Value(Type type, string name, object value, GameObject owner)
        {
            if (type == typeof(string))
            {
                return value ?? string.Empty;
            }
            // A null value or a destroyed Unity object counts as missing; anything else is kept.
            if (value != null && !(value is UnityEngine.Object && !(UnityEngine.Object)value))
            {
                // A kept plain serializable class, that is not a Unity object, struct or
                // collection, has its own fields filled in turn.
                if (!(value is UnityEngine.Object) && type.IsDefined(typeof(SerializableAttribute)) && !type.IsValueType && !typeof(IEnumerable).IsAssignableFrom(type))
                {
                    Fill(value, owner);
                }
                return value;
            }
            if (type == typeof(Sprite))
            {
                return blank;
            }
            if (type == typeof(AudioClip))
            {
                return new AudioClip();
            }
            // A GameObject field takes a matching child or registered panel; otherwise it gets a
            // new child named after the field, so yesButton becomes a child holding a Button.
            if (type == typeof(GameObject))
            {
                // a button's object holds a Button
                return Find(name, null, owner) ?? (name.EndsWith("Button") ? Child(name, owner, typeof(Button)) : Child(name, owner));
            }
            // A component field takes the object Find picks, or else a new child carrying that
            // component, and the component itself is returned.
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject found = Find(name, type, owner);
                return (found ?? Child(name, owner, type)).GetComponent(type);
            }
            // Arrays are built full: Camera arrays stay empty, Sprite arrays get 4 elements, a
            // field named friends gets 8, and any other gets 3. Elements are named after the field
            // plus their index, so friendRows gets friendRows0 to friendRows2.
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                // FriendsMenu's search asks the server for 8 players a page: its scene has 8 rows
                int count = element == typeof(Camera) ? 0 : element == typeof(Sprite) ? 4 : name == "friends" ? 8 : 3;
                Array array = Array.CreateInstance(element, count);
                for (int i = 0; i < count; i++)
                {
                    array.SetValue(Value(element, name + i, null, owner), i);
                }
                return array;
            }
            // Lists start empty rather than null.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            // Other serializable classes with a parameterless constructor are created and filled;
            // any other missing value is returned unchanged.
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute)) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object created = Activator.CreateInstance(type);
                Fill(created, owner);
                return created;
            }
            return value;
        }

        /// <summary>
        /// Searches in this order. First, a direct child of owner with that name, holding the
        /// component if a type is given. Next, the registered object of that name, which must hold
        /// no Menu for a GameObject field and must hold the type for a component field. Last, for
        /// types outside Component's own assembly, the single registered holder of the type. For
        /// example, SDK_Manager.alerts has no child or entry named alerts, but Alerts is the only
        /// registered holder of its type.
        /// </summary>
        GameObject Find(string name, Type type, GameObject owner)
        {
            Transform own = owner.transform.Find(name);
            if (own != null && (type == null || own.GetComponent(type) != null))
            {
                return own.gameObject;
            }
            GameObject go;
            // a GameObject field is a panel, never one of the menus
            if (named.TryGetValue(name, out go) && (type == null ? go.GetComponent<Menu>() == null : go.GetComponent(type) != null))
            {
                return go;
            }
            // Component types from Component's own assembly are never matched across the scene, so
            // the caller makes a new child.
            if (type == null || type.Assembly == typeof(Component).Assembly)
            {
                return null;
            }
            // Two or more registered holders count as none, and the caller then creates a child.
            GameObject[] ofType = named.Values.Distinct().Where(g => g.GetComponent(type) != null).ToArray();
            return ofType.Length == 1 ? ofType[0] : null;
        }

        /// <summary>
        /// Picks the new object's parent by name, creates the object and fills its scripts, so a
        /// new row's own fields get filled too.
        /// </summary>
        GameObject Child(string name, GameObject owner, params Type[] components)
        {
            GameObject parent = owner;
            string list;
            // Trailing digits are dropped so that all elements of an array share one entry:
            // friends3 in the friends menu looks up friends/friends and goes under friendsListTab.
            if (listParents.TryGetValue(owner.name + "/" + name.TrimEnd("0123456789".ToCharArray()), out list))
            {
                // A missing list parent is made by Child itself, which resolves its own parent in
                // turn. For example, mainMatchResults0 needs main/parentCompletedMatches, so
                // parentCompletedMatches is created under main, and main is created under the
                // menu.
                parent = owner.transform.Find(list)?.gameObject ?? Child(list.Split('/').Last(), owner);
            }
            else if (yesNoParts.Contains(name))
            {
                // All yes/no parts share one yes_no_gameObject, found under the owner or in named,
                // or else created; it starts inactive because its name is in hidden.
                parent = Find("yes_no_gameObject", null, owner) ?? Child("yes_no_gameObject", owner);
            }
            else if (popupTexts.Contains(name))
            {
                // Each popup text gets its own wrapper, forced inactive and named as listed in
                // Popups.
                parent = Create(name + "Popup", owner);
                parent.SetActive(false);
            }
            else if (name == "notificationsCount")
            {
                parent = Create("notificationsBadge", owner);
            }
            else if (name == "expanded")
            {
                // expanded goes under viewport, which sits under expandedView; expandedView starts
                // inactive because its name is in hidden.
                parent = Create("viewport", Create("expandedView", owner));
            }
            GameObject child = Create(name, parent, components);
            FillComponents(child);
            return child;
        }
    }
}
