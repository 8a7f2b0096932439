/*
 * Defines the commands that are sent to the server and the wrapper that carries them. Each command
 * class's Pack wraps the object itself in a ServerCommand tagged with the matching enum value.
 * Serialize works for both directions: every IBitStream call takes its field by ref, so the same
 * field order both writes values and reads them back. Lobby controls break this pattern: the base
 * Serialize writes the subtype only when writing, so a reader has to read it first with
 * SerializeType, build the matching object with Create, and only then call Serialize.
 */
using System;
using System.Collections.Generic;
using GameLogic.Utility;

namespace GameLogic.ServerCommands
{
	/// <summary>
	/// The type tag and the boxed command object travel together; in every Pack here, the object's
	/// class matches the tag.
	/// </summary>
	public struct ServerCommand
	{
		/// <summary>
		/// Members take their integer values from their position, so inserting a member shifts the
		/// value of every member after it.
		/// </summary>
		public enum Type
		{
			InputCommand,
			TeamSelectionCommand,
			SkinSelectionCommand,
			NonVerbalCommunication,
			
			DEBUGPromoteQueen,
			DEBUGPromoteBlackTeam,
			
			EndMatch,
			
			ClientLoaded,
			PostMatchReady,
			
			SpectateCommand,

			StartTutorial,

			PauseGame,

			LocalPlayerJoined,
			LocalPlayerLeft,

			DEBUGStartRoleSelect,
			DEBUGStartCustomMatch,

			UpdateRoleSelect,

			WaitForRecording,

			CustomMatchLobbyControl,

			PostMatchCommunication,

			LeaveMatch,

			DEBUGSelectLevelCommand,
			DEBUGUpdateGameConfiguration,
			DEBUGUpdateAnimationConfig,
			DEBUGRecording,
			DEBUGEnableAudio,
			DEBUGDisableAudio,
			DEBUGSwitchTeam,
			DEBUGSwapUpgrades,
			DEBUGLoadPostMatchData,
			DEBUGReadyAll,
			
			End
		};
		
		public Type type;
		public object command;
		
		/// <summary>
		/// Lets a command be wrapped without going through a Pack method, in which case nothing
		/// checks that type matches the object.
		/// </summary>
		public ServerCommand(Type type, object command)
		{
			this.type = type;
			this.command = command;
		}
	};

	public class LocalPlayerJoinedCommand
	{
		public ByteString playerId;

		/// <summary>
		/// The wrapper keeps a reference to this object, so changes made after packing are visible
		/// through it.
		/// </summary>
		public ServerCommand Pack()
		{
			return new ServerCommand
				{
					type = ServerCommand.Type.LocalPlayerJoined,
					command = this
				};
		}
		
		public void Serialize<T>(T bs) where T : IBitStream
		{
			// 100 is passed as the limit argument of SerializeByteString.
			bs.SerializeByteString(ref playerId, 100);
		}
	}

	public class LocalPlayerLeftCommand
	{
		public int inputID;

		public ServerCommand Pack()
		{
			return new ServerCommand
				{
					type = ServerCommand.Type.LocalPlayerLeft,
					command = this
				};
		}

		public void Serialize<T>(T bs) where T : IBitStream
		{
			// The same ref call writes inputID when the stream is writing and fills it when
			// reading.
			bs.SerializeInt(ref inputID, 32);
		}
	}

	public class DEBUGSelectLevelCommand
	{
		public int levelID;
		public bool immediate;

		public ServerCommand Pack()
		{
			return new ServerCommand
				{
					type = ServerCommand.Type.DEBUGSelectLevelCommand,
					command = this
				};
		}

		public void Serialize<T>(T bs) where T : IBitStream
		{
			// levelID comes before immediate, and the reading side must use this same order.
			bs.SerializeInt(ref levelID, 32);
			bs.SerializeBool(ref immediate);
		}
	}

	public class DEBUGRecordingCommand
	{
		public enum Type
		{
			StartRecording,
			StopRecording,
			StartPlayback,
			StopPlayback
		}

		public Type recordingType;
		public string recordingName;
		public UInt32 startTick;
		public UInt32 endTick;
		public bool recordSnapshotIntervals;

		public ServerCommand Pack()
		{
			return new ServerCommand
				{
					type = ServerCommand.Type.DEBUGRecording,
					command = this
				};
		}

		public void Serialize<T>(T bs) where T : IBitStream
		{
			// The enum goes through an int because the stream has only int calls, and assigning it
			// back stores the decoded value when reading; when writing, it restores the value
			// unchanged.
			int typeInt = (int)recordingType;
			bs.SerializeInt(ref typeInt, 32);
			recordingType = (Type)typeInt;
			// A missing name travels as an empty one.
			byte[] name = bs.IsWriting() ? System.Text.Encoding.UTF8.GetBytes(recordingName ?? "") : null;
			bs.SerializeString(ref name, 1024);
			// When reading, name holds the bytes the stream received; when writing, decoding the
			// bytes just made gives back the name, with null turned into "".
			recordingName = System.Text.Encoding.UTF8.GetString(name);
			bs.SerializeUInt32(ref startTick);
			bs.SerializeUInt32(ref endTick);
			bs.SerializeBool(ref recordSnapshotIntervals);
		}
	}

	public class DEBUGSwapUpgradesCommand
	{
		public Upgrade.Type upgrade;

		public ServerCommand Pack()
		{
			return new ServerCommand
				{
					type = ServerCommand.Type.DEBUGSwapUpgrades,
					command = this
				};
		}

		public void Serialize<T>(T bs) where T : IBitStream
		{
			// The same int round-trip as the recording type, which keeps upgrade in step with the
			// stream.
			int typeInt = (int)upgrade;
			bs.SerializeInt(ref typeInt, 32);
			upgrade = (Upgrade.Type)typeInt;
		}
	}

	public class DEBUGSwitchTeamCommand
	{
		public int actorNr;
		public int inputID;
		public Team.Color team;

		public ServerCommand Pack()
		{
			return new ServerCommand
				{
					type = ServerCommand.Type.DEBUGSwitchTeam,
					command = this
				};
		}

		public void Serialize<T>(T bs) where T : IBitStream
		{
			// Team goes first, then actorNr and inputID, and both ends must keep that order.
			var iTeam = (int)team;
			bs.SerializeInt(ref iTeam, 32);
			team = (Team.Color)iTeam;

			bs.SerializeInt(ref actorNr, 32);
			bs.SerializeInt(ref inputID, 32);
		}
	}

	public class NonVerbalCommunicationCommand
	{
		public NonVerbalCommunication command;
		
		public ServerCommand Pack()
		{
			return new ServerCommand
				{
					type = ServerCommand.Type.NonVerbalCommunication,
					command = this
				};
		}
		
		public void Serialize<T>(T bs) where T : IBitStream
		{
			// The value is serialized through a local copy and then stored back, so values read by
			// its own Serialize end up in the field.
			var com = command;
			com.Serialize(bs);
			command = com;
		}
	};
	
	public class PromoteQueenCommand
	{
		public int actorNr;
		public int inputID;
		
		public ServerCommand Pack()
		{
			return new ServerCommand
				{
					type = ServerCommand.Type.DEBUGPromoteQueen,
					command = this
				};
		}
		
		public void Serialize<T>(T bs) where T : IBitStream
		{
			// actorNr goes before inputID.
			bs.SerializeInt(ref actorNr, 32);
			bs.SerializeInt(ref inputID, 32);
		}
	};
	
	public class PromoteBlackTeamCommand
	{
		public int team;
		
		public ServerCommand Pack()
		{
			return new ServerCommand
				{
					type = ServerCommand.Type.DEBUGPromoteBlackTeam,
					command = this
				};
		}
		
		public void Serialize<T>(T bs) where T : IBitStream
		{
			bs.SerializeInt(ref team, 32);
		}
	};

    public class PostMatchReadyCommand
    {
        public bool wantsRematch;
        public int inputID;

        public ServerCommand Pack()
        {
            return new ServerCommand
                {
                    type = ServerCommand.Type.PostMatchReady,
                    command = this
                };
        }

        public void Serialize<T>(T bs) where T : IBitStream
        {
            // wantsRematch goes first, then inputID.
            bs.SerializeBool(ref wantsRematch);
            bs.SerializeInt(ref inputID, 32);
        }
    };
	
	public class SpectateCommand
	{
		public enum Type
		{
			StartRecording
			,StopRecording
			,StopPlayback
		}

        /// <summary>
        /// This nested Type shadows the outer enum name inside this class, so ServerCommand.Type in
        /// Pack has to be written out in full.
        /// </summary>
        public Type type;
		public string recordingPath;

        public ServerCommand Pack()
        {
            return new ServerCommand
                {
                    type = ServerCommand.Type.SpectateCommand,
                    command = this
                };
        }
	}

    public class CustomMatchLobbyControl
    {
        public enum Type
        {
            MovePlayer,
            SetReady,
            AddBot,
            FillBots,
            ShuffleTeams,
            RemovePlayer,
			AddReservedPlayer,
            SetLevelsActive,
            StartSkinSelect,
            AddLocalPlayer,
            RemoveLocalPlayer,
		}

        public Type type;
		public int inputID;

        /// <summary>
        /// Subclasses pass their own Type here, which keeps type matched to the concrete class.
        /// </summary>
        public CustomMatchLobbyControl(Type type)
        {
            this.type = type;
        }

        public ServerCommand Pack()
        {
            return new ServerCommand
                {
                    type = ServerCommand.Type.CustomMatchLobbyControl,
                    command = this
                };
        }

        /// <summary>
        /// Static so a reader can get the subtype before any object exists and then hand it to
        /// Create.
        /// </summary>
        public static void SerializeType<T>(T bs, ref Type type) where T : IBitStream
		{
            var typeInt = (int)type;
            bs.SerializeInt(ref typeInt, 32);
            type = (Type)typeInt;
		}

        /// <summary>
        /// Maps each subtype to a new, empty object for Serialize to fill. StartSkinSelect uses the
        /// base class because it carries only inputID. Any value not listed asserts and then
        /// returns null.
        /// </summary>
        public static CustomMatchLobbyControl Create(Type type)
        {
            switch (type)
            {
                case Type.MovePlayer: return new CustomMatchLobbyControlMovePlayer();
                case Type.SetReady: return new CustomMatchLobbyControlSetReady();
                case Type.AddBot: return new CustomMatchLobbyControlAddBot();
                case Type.FillBots: return new CustomMatchLobbyControlFillWithBots();
                case Type.ShuffleTeams: return new CustomMatchLobbyControlShuffleTeams();
                case Type.RemovePlayer: return new CustomMatchLobbyControlRemovePlayer();
				case Type.SetLevelsActive: return new CustomMatchLobbyControlSetLevelsActive();
				case Type.StartSkinSelect: return new CustomMatchLobbyControl(Type.StartSkinSelect);
				case Type.AddReservedPlayer: return new CustomMatchLobbyControlAddReservedPlayer();
                case Type.AddLocalPlayer: return new CustomMatchLobbyControlAddLocalPlayer();
                case Type.RemoveLocalPlayer: return new CustomMatchLobbyControlRemoveLocalPlayer();
			}

            Game.staticPlatform.Assert(false, "Invalid CustomMatchLobbyControlCommand");
            return null;
        }

        public virtual void Serialize<T>(T bs) where T : IBitStream
        {
            // The type is written only when writing, because on reading it was already consumed
            // through SerializeType to pick the class.
            if(bs.IsWriting()) SerializeType(bs, ref type);
			bs.SerializeInt(ref inputID, 32);
		}
    }

    public class CustomMatchLobbyControlMovePlayer : CustomMatchLobbyControl
    {
        public Team.Color team;
		public int playerIndex = -1;
        public int slotIndex;
        public bool finishMove;

        public CustomMatchLobbyControlMovePlayer() : base(Type.MovePlayer) { }

        /// <summary>
        /// base.Serialize has to run first so that type and inputID come before the subclass fields
        /// on the stream.
        /// </summary>
        public override void Serialize<T>(T bs)
        {
            base.Serialize(bs);
            var iTeam = (int)team;
            bs.SerializeInt(ref iTeam, 32);
            team = (Team.Color)iTeam;
			bs.SerializeInt(ref playerIndex, 32);
			bs.SerializeInt(ref slotIndex, 32);
			bs.SerializeBool(ref finishMove);
		}
    }

    public class CustomMatchLobbyControlSetReady : CustomMatchLobbyControl
    {
        public bool ready;
		public int playerIndex = -1;

		public CustomMatchLobbyControlSetReady() : base(Type.SetReady) { }

        /// <summary>
        /// playerIndex goes before ready, which is a different order from the field declarations.
        /// </summary>
        public override void Serialize<T>(T bs)
        {
            base.Serialize(bs);
			bs.SerializeInt(ref playerIndex, 32);
            bs.SerializeBool(ref ready);
        }
    }

    /// <summary>
    /// Nothing is added beyond the base fields: the type when writing, and inputID.
    /// </summary>
    public class CustomMatchLobbyControlFillWithBots : CustomMatchLobbyControl
    {
        public CustomMatchLobbyControlFillWithBots() : base(CustomMatchLobbyControl.Type.FillBots) { }
    }

    public class CustomMatchLobbyControlShuffleTeams : CustomMatchLobbyControl
    {
        public CustomMatchLobbyControlShuffleTeams() : base(CustomMatchLobbyControl.Type.ShuffleTeams) { }
    }

    public class CustomMatchLobbyControlAddBot : CustomMatchLobbyControl
    {
        public Team.Color team;
        public int slotIndex;

        public CustomMatchLobbyControlAddBot() : base(Type.AddBot) { }

        public override void Serialize<T>(T bs)
        {
            base.Serialize(bs);
            var iTeam = (int)team;
            bs.SerializeInt(ref iTeam, 32);
            team = (Team.Color)iTeam;
            bs.SerializeInt(ref slotIndex, 32);
        }
    }
    public class CustomMatchLobbyControlSetLevelsActive : CustomMatchLobbyControl
    {
        public int count;
        public List<int> activeLevels;

        public CustomMatchLobbyControlSetLevelsActive() : base(Type.SetLevelsActive)
		{
			activeLevels = new List<int>();
		}

		/// <summary>
		/// The list goes out as a count followed by that many 32-bit indices. For [3, 7] the stream
		/// holds 2, 3, 7.
		/// </summary>
		public override void Serialize<T>(T bs)
		{
			base.Serialize(bs);
			// Reading appends to activeLevels, so entries already in the list stay. A count of
			// zero or less reads no indices.
			if (bs.IsReading())
			{
				int levelCount = 0;
				bs.SerializeInt(ref levelCount, 32);
				for (int i = 0; i < levelCount; ++i)
				{
					int levelIndex = 0;
					bs.SerializeInt(ref levelIndex, 32);
					activeLevels.Add(levelIndex);
				}
			}
			else
			{
				// The count comes from the list, not from the count field.
				int levelCount = activeLevels.Count;
				bs.SerializeInt(ref levelCount, 32);
				for (int i = 0; i < levelCount; ++i)
				{
					var levelIndex = activeLevels[i];
					bs.SerializeInt(ref levelIndex, 32);
				}
			}
		}
	}
	
	public class CustomMatchLobbyControlRemovePlayer : CustomMatchLobbyControl
    {
        public int playerIndex;

        public CustomMatchLobbyControlRemovePlayer() : base(Type.RemovePlayer) { }

        public override void Serialize<T>(T bs)
		{
			base.Serialize(bs);
			bs.SerializeInt(ref playerIndex, 32);
		}
	}

	public class CustomMatchLobbyControlAddReservedPlayer : CustomMatchLobbyControl
	{
		public ByteString playerId;

		public CustomMatchLobbyControlAddReservedPlayer() : base(Type.AddReservedPlayer) { }

		public override void Serialize<T>(T bs)
		{
			base.Serialize(bs);
			// The same 100 limit as the other player id fields.
			bs.SerializeByteString(ref playerId, 100);
		}
	}
    
    public class CustomMatchLobbyControlAddLocalPlayer : CustomMatchLobbyControl
    {
        public ByteString playerId;

        public CustomMatchLobbyControlAddLocalPlayer() : base(Type.AddLocalPlayer) { }

        public override void Serialize<T>(T bs)
        {
            base.Serialize(bs);
            bs.SerializeByteString(ref playerId, 100);
        }
    }

    public class CustomMatchLobbyControlRemoveLocalPlayer : CustomMatchLobbyControl
    {
        /// <summary>
        /// Only the base fields are serialized, as with FillBots.
        /// </summary>
        public CustomMatchLobbyControlRemoveLocalPlayer() : base(Type.RemoveLocalPlayer) { }
    }

	public class StartTutorialCommand
	{
		public int levelID;

		public ServerCommand Pack()
		{
			return new ServerCommand
				{
					type = ServerCommand.Type.StartTutorial,
					command = this
				};
		}
		
		/// <summary>
		/// levelID is the only field on the stream.
		/// </summary>
		public void Serialize<T>(T bs) where T : IBitStream
		{
			bs.SerializeInt(ref levelID, 32);
		}
	}
}
