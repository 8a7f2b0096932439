/*
 * Gives named compile-time integers for Rewired input categories and actions, so the rest of the
 * game can use a name instead of a bare number. Category holds the category ids, and Action holds
 * the action ids. Each Action id carries Rewired's ActionIdFieldInfo attribute with a category
 * name and a display name. Neither class has state or logic. Because every member is const,
 * callers copy the value in when they compile, so a changed value only reaches code that is
 * rebuilt.
 */
namespace RewiredConsts
{
	/// <summary>
	/// The values are not contiguous: 1 and 4 to 7 are skipped. So a category id cannot be worked
	/// out from its position or used as a dense array index.
	/// </summary>
	public static class Category
	{
		public const int DEFAULT = 0;

		public const int CLASSIC = 2;

		public const int UI = 3;

		public const int ASSIGNMENT = 8;
		public const int VOICE = 9;
	}
	/// <summary>
	/// There are 47 ids and no two share a value, but they are neither sequential nor in
	/// declaration order. They run from 1 to 56 with gaps such as 18, 19 and 28, so always refer to
	/// an action by its constant.
	/// </summary>
	public static class Action
	{
		/// <summary>
		/// Constant names and friendlyName texts often differ, for example ACTION is labelled Jump
		/// Flap. The attribute only holds descriptive text; the integer is the identifier.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Jump Flap")]
		public const int ACTION = 1;

		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Throw Attack")]
		public const int SECONDARY_ACTION = 13;

		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Highlight Me")]
		public const int TERTIARY_ACTION = 21;

		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Quaternary Action")]
		public const int QUATERNARY_ACTION = 29;

		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Quinary Action")]
		public const int QUINARY_ACTION = 14;

		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Senary Action")]
		public const int SENARY_ACTION = 15;

		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Move Horizontal")]
		public const int MOVE_HORIZONTAL = 2;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Move Vertical")]
		public const int MOVE_VERTICAL = 4;

		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Morph")]
		public const int MORPH = 3;

		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Give Berry")]
		public const int GIVE_BERRY = 17;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Drop Berry")]
		public const int DROP_BERRY = 9;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Menu")]
		public const int PAUSE = 16;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="AxisAction")]
		public const int AXISACTION = 20;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Move Right")]
		public const int D_PAD_RIGHT = 22;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Move Left")]
		public const int D_PAD_LEFT = 25;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="D-Pad Up")]
		public const int D_PAD_UP = 24;
		/// <summary>
		/// D_PAD_DOWN is labelled Dive and D_PAD_RIGHT is labelled Move Right. Editing a
		/// friendlyName leaves the id, and every use of the constant, unchanged.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Dive")]
		public const int D_PAD_DOWN = 23;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Right Joystick X")]
		public const int RIGHT_JOYSTICK_X = 26;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Right Joystick Y")]
		public const int RIGHT_JOYSTICK_Y = 27;

		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Back")]
		public const int BACK = 30;
		/// <summary>
		/// TAB is labelled Show Pings. Use the constant name as it stands when searching for
		/// callers.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Show Pings")]
		public const int TAB = 31;
		/// <summary>
		/// The two hold actions are followed by four directional alerts and four directional
		/// emotes. Nothing in this class links them, so any pairing lives wherever these ids are
		/// read.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Hold for Alert")]
		public const int ALERTACTIVATION = 41;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Hold for Emote")]
		public const int EMOTEACTIVATION = 42;
		/// <summary>
		/// Alert ids 52 to 55 are out of declaration order: TOPALERT is 55, LEFTALERT 54,
		/// RIGHTALERT 52 and BOTTOMALERT 53. A direction cannot be computed as a base id plus an
		/// offset.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Gate Alert")]
		public const int TOPALERT = 55;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Blue Base Alert")]
		public const int LEFTALERT = 54;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Gold Base Alert")]
		public const int RIGHTALERT = 52;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Snail Alert")]
		public const int BOTTOMALERT = 53;
		/// <summary>
		/// Emote ids 43 to 46 are likewise unordered: LEFTEMOTE is 45 and RIGHTEMOTE is 44.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Anger Emote")]
		public const int TOPEMOTE = 43;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Love Emote")]
		public const int LEFTEMOTE = 45;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Confused Emote")]
		public const int RIGHTEMOTE = 44;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Gameplay", friendlyName="Taunt Emote")]
		public const int BOTTOMEMOTE = 46;



		
		/// <summary>
		/// UIActions ids share the Action class with the gameplay ids, so a new id must not collide
		/// with either group.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UIHorizontal")]
		public const int UIHORIZONTAL = 5;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UIVertical")]
		public const int UIVERTICAL = 6;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UISubmit")]
		public const int UISUBMIT = 7;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UICancel")]
		public const int UICANCEL = 8;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UITeamSwitch")]
		public const int UITEAMSWITCH = 10;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UILevelSwitchForward")]
		public const int UILEVELSWITCHFORWARD = 11;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UILevelSwitchBackward")]
		public const int UILEVELSWITCHBACKWARD = 12;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="DisconnectReconnectController")]
		public const int DISCONNECTRECONNECTCONTROLLER = 33;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UIInvite")]
		public const int UIINVITE = 35;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UIPlayAgain")]
		public const int UIPLAYAGAIN = 37;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UILeaveParty")]
		public const int UILEAVEPARTY = 38;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UIRefresh")]
		public const int UIREFRESH = 40;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UINavigationForward")]
		public const int UINAVIGATIONFORWARD = 47;
		[Rewired.Dev.ActionIdFieldInfo( categoryName="UIActions", friendlyName="UINavigationBack")]
		public const int UINAVIGATIONBACK = 48;
		/// <summary>
		/// ASSIGN is the only action tagged with the Assignment category name, and it is kept in
		/// Action rather than in its own class.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo( categoryName="Assignment", friendlyName="Assign")]
		public const int ASSIGN = 34;
		

        /// <summary>
        /// PUSHTOTALK holds 56, the highest id here, so a new id above 56 avoids every existing
        /// value.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo( categoryName="Voice", friendlyName="Push To Talk")]
        public const int PUSHTOTALK = 56;
	}
}
