using GameLogic.Math;

namespace GameLogic.ServerCommands
{
	public static class ServerCommandData
	{
		/// <summary>
		/// The button bits of an InputCommand (InputCommand.Flags). It converts to and from int, so
		/// callers can cast it and test it with an int key mask.
		/// </summary>
		public struct Mask
		{
			private int value;

			public static implicit operator int(Mask mask) { return mask.value; }
			public static implicit operator Mask(int value) { return new Mask { value = value }; }
		}
	}

	/// <summary>
	/// One player's input for one tick. Only the quantized fields, the two ticks, the button mask
	/// and throttle go on the wire (InputCommandSerializer), so every other member reads and
	/// writes those.
	/// </summary>
	public struct InputCommand
	{
		/// <summary>
		/// The button bits of mask. Btn, Button and Action name the same bits.
		/// </summary>
		public static class Flags
		{
			public const int Action = 1 << 0;
			public const int SecondaryAction = 1 << 1;
			public const int Up = 1 << 2;
			public const int Left = 1 << 3;
			public const int Right = 1 << 4;
			public const int Down = 1 << 5;
			public const int TertiaryAction = 1 << 6;
			public const int QuaternaryAction = 1 << 7;
			public const int Back = 1 << 8;
			public const int Pause = 1 << 9;
			public const int Tab = 1 << 10;
			public const int QuinaryAction = 1 << 11;
			public const int SenaryAction = 1 << 12;
			public const int Emote = 1 << 13;
			public const int Alert = 1 << 14;
			// Menu names: confirm is the action button, cancel the secondary one.
			public const int Submit = Action;
			public const int Cancel = SecondaryAction;
		}

		public static class Btn
		{
			public const int JUMP = Flags.Action;
			public const int DOWN = Flags.Down;
			public const int SECONDARY_ACTION = Flags.SecondaryAction;
			public const int QUATERNARY_ACTION = Flags.QuaternaryAction;
		}

		public static class Button
		{
			public const int JUMP = Flags.Action;
		}

		public static class Action
		{
			public const int PrimaryAction = Flags.Action;
		}

		/// <summary>
		/// Seconds are sent as whole microseconds in 20 bits (up to about 1.05 s), and each stick
		/// axis as -127..127 in 8 bits.
		/// </summary>
		const float DeltaTimeScale = 1000000f;
		const float AnalogScale = 127f;

		public int inputID;
		public int deltaTimeQuantized;
		public int leftAnalogXQuantized;
		public int leftAnalogYQuantized;
		public uint clientSimTick;
		public uint serverSimTick;
		public ServerCommandData.Mask mask;
		public float throttle;
		/// <summary>
		/// Read locally only; not sent.
		/// </summary>
		public float rightAnalogX;
		public float rightAnalogY;

		public float deltaTime
		{
			get { return deltaTimeQuantized / DeltaTimeScale; }
			set { deltaTimeQuantized = (int)(value * DeltaTimeScale + 0.5f); }
		}

		public float leftAnalogX
		{
			get { return (sbyte)leftAnalogXQuantized / AnalogScale; }
			set { leftAnalogXQuantized = QuantizeAnalog(value); }
		}

		public float leftAnalogY
		{
			get { return (sbyte)leftAnalogYQuantized / AnalogScale; }
			set { leftAnalogYQuantized = QuantizeAnalog(value); }
		}

		public Vector2 leftAnalogVector { get { return new Vector2(leftAnalogX, leftAnalogY); } }

		public bool action { get { return Get(Flags.Action); } set { Set(Flags.Action, value); } }
		public bool secondaryAction { get { return Get(Flags.SecondaryAction); } set { Set(Flags.SecondaryAction, value); } }
		public bool tertiaryAction { get { return Get(Flags.TertiaryAction); } set { Set(Flags.TertiaryAction, value); } }
		public bool quaternaryAction { get { return Get(Flags.QuaternaryAction); } set { Set(Flags.QuaternaryAction, value); } }
		public bool quinaryAction { get { return Get(Flags.QuinaryAction); } set { Set(Flags.QuinaryAction, value); } }
		public bool senaryAction { get { return Get(Flags.SenaryAction); } set { Set(Flags.SenaryAction, value); } }
		public bool up { get { return Get(Flags.Up); } set { Set(Flags.Up, value); } }
		public bool down { get { return Get(Flags.Down); } set { Set(Flags.Down, value); } }
		public bool left { get { return Get(Flags.Left); } set { Set(Flags.Left, value); } }
		public bool right { get { return Get(Flags.Right); } set { Set(Flags.Right, value); } }
		public bool back { get { return Get(Flags.Back); } set { Set(Flags.Back, value); } }
		public bool pause { get { return Get(Flags.Pause); } set { Set(Flags.Pause, value); } }
		public bool tab { get { return Get(Flags.Tab); } set { Set(Flags.Tab, value); } }
		public bool emote { get { return Get(Flags.Emote); } set { Set(Flags.Emote, value); } }
		public bool alert { get { return Get(Flags.Alert); } set { Set(Flags.Alert, value); } }
		public bool alertOrEmote { get { return Get(Flags.Alert | Flags.Emote); } }

		/// <summary>
		/// A default command (no buffered input) has tick 0; real commands start at tick 1.
		/// </summary>
		public bool IsValid()
		{
			return clientSimTick != 0;
		}

		public static bool ButtonPressed(int buttonMask, InputCommand current, InputCommand last)
		{
			return (current.mask & buttonMask) != 0 && (last.mask & buttonMask) == 0;
		}

		public static bool ButtonReleased(int buttonMask, InputCommand current, InputCommand last)
		{
			return (current.mask & buttonMask) == 0 && (last.mask & buttonMask) != 0;
		}

		bool Get(int bits)
		{
			return (mask & bits) != 0;
		}

		void Set(int bits, bool on)
		{
			mask = on ? (mask | bits) : (mask & ~bits);
		}

		static int QuantizeAnalog(float value)
		{
			return (int)System.Math.Round(Mathf.Clamp(-1f, value, 1f) * AnalogScale) & 0xFF;
		}
	}
}
