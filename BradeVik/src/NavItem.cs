/// <summary>
/// Read-only description of a menu entry: a Type tag, display texts, an optional target view and
/// two party flags. The static instances fill the private fields through object initialisers inside
/// the class, and the public properties only read them.
/// </summary>
public class NavItem
{
    public enum Type
    {
        Online,
        Local,
        Spectate,
        Profile,
        Options,
        QuickPlay,
        Ranked,
        CustomMatch,
        LocalPlay,
        LocalWireless,
        Tutorial,
        Back,
        Quit,
        None
    }

    private Type _type;
    public Type type { get { return _type; } }
    /// <summary>
    /// Static initialisers run in declaration order when the class is first used. Each instance
    /// sets only the fields it names, and the rest keep their defaults.
    /// </summary>
    public static NavItem Online = new NavItem { _type = Type.Online, _mainText = "Online", _partyLeaderOnly = true, _disableForRemoteParty = false };
    public static NavItem Local = new NavItem { _type = Type.Local, _mainText = "Local", _partyLeaderOnly = true, _disableForRemoteParty = true };
    public static NavItem Spectate = new NavItem { _type = Type.Spectate, _mainText = "Spectate", _targetView = "Spectate", _partyLeaderOnly = true, _disableForRemoteParty = true };
    public static NavItem Profile = new NavItem { _type = Type.Profile, _mainText = "Profile", _targetView = "Profile", _partyLeaderOnly = false, _disableForRemoteParty = false };
    public static NavItem Options = new NavItem { _type = Type.Options, _mainText = "Options", _targetView = "Options", _partyLeaderOnly = false, _disableForRemoteParty = false };
    public static NavItem QuickPlay = new NavItem { _type = Type.QuickPlay, _mainText = "Quick Play", _partyLeaderOnly = true, _disableForRemoteParty = false };
    public static NavItem Ranked = new NavItem { _type = Type.Ranked, _mainText = "Ranked", _partyLeaderOnly = true, _disableForRemoteParty = false };
    public static NavItem CustomMatch = new NavItem { _type = Type.CustomMatch, _mainText = "Custom Match", _partyLeaderOnly = true, _disableForRemoteParty = false };
    public static NavItem LocalPlay = new NavItem { _type = Type.LocalPlay, _mainText = "Local Play", _partyLeaderOnly = true, _disableForRemoteParty = true };
    public static NavItem LocalWireless = new NavItem { _type = Type.LocalWireless, _mainText = "Local Wireless", _partyLeaderOnly = true, _disableForRemoteParty = true };
    public static NavItem Tutorial = new NavItem { _type = Type.Tutorial, _mainText = "Tutorial", _targetView = "Tutorial", _partyLeaderOnly = true, _disableForRemoteParty = true };
    /// <summary>
    /// Back and Quit leave _disableForRemoteParty false and _targetView null. None also leaves
    /// partyLeaderOnly false and has empty main text.
    /// </summary>
    public static NavItem Back = new NavItem { _type = Type.Back, _mainText = "Back", _partyLeaderOnly = false };
    public static NavItem Quit = new NavItem { _type = Type.Quit, _mainText = "Quit", _partyLeaderOnly = false };
    public static NavItem None = new NavItem { _type = Type.None, _mainText = "" };


    private string _mainText;
    /// <summary>
    /// No static instance sets this, so subText is null for each of them.
    /// </summary>
    private string _subText;
    /// <summary>
    /// Set only for Spectate, Profile, Options and Tutorial; null for the rest.
    /// </summary>
    private string _targetView;
    /// <summary>
    /// False for Profile, Options, Back, Quit and None; true for every other instance.
    /// </summary>
    private bool _partyLeaderOnly;
    /// <summary>
    /// True for Local, Spectate, LocalPlay, LocalWireless and Tutorial; false for the rest.
    /// </summary>
    private bool _disableForRemoteParty;

    public string mainText { get { return _mainText; } }
    public string subText { get { return _subText; } }

    public string targetView { get { return _targetView; } }

    public bool partyLeaderOnly { get { return _partyLeaderOnly; } }

    public bool disableForRemoteParty { get { return _disableForRemoteParty; } }
}
