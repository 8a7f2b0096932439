/*
 * Encodes server command lists into a bit stream and decodes them back, writing each command as a
 * type id of fixed width followed by a payload chosen by that type. Serialize and Deserialize must
 * handle the same payload per type in the same order, because the reader only finds the end of a
 * command by decoding its payload. The count travels as one byte capped at 250. Deserialize
 * returns false on a read failure, an oversized count, an unknown type or a bad path length.
 * PackInputCommands wraps raw input commands so they can go through the same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLogic.ServerCommands;
using GameLogic.Utility.Extensions;

namespace GameLogic.Utility
{
    public class ServerCommandSerializer
    {
        /// <summary>
        /// Kept at or below 255 so the count fits the single byte written ahead of the commands,
        /// and Deserialize rejects any larger count it reads.
        /// </summary>
        public const byte MaxServerCommandsToSerialize = 250;
        public void Serialize( BitStreamWriter bs, List<ServerCommand> commands )
        {
            byte numCommands;
            // Lists longer than the cap are truncated rather than rejected: with 300 commands, 250
            // is written as the count and only the first 250 are encoded, while the rest are
            // dropped after the warning.
            if ( commands.Count > MaxServerCommandsToSerialize )
            {
                Game.staticLogger.Warning("Tried to serialize > " + MaxServerCommandsToSerialize);
                numCommands = MaxServerCommandsToSerialize;
            }
            else
            {
                // The cast cannot overflow because this branch only runs for counts of 250 or
                // less.
                numCommands = (byte)commands.Count();
            }

            bs.SerializeByte( ref numCommands, 8 );

            numCommands = System.Math.Min( numCommands, MaxServerCommandsToSerialize);

            for ( int i = 0; i < numCommands; ++i )
            {
                ServerCommand command = commands[i];
                // The type id is written with the same bit width that Deserialize reads, so the
                // two field widths must stay equal.
                int commandType = (int)command.type;
                bs.SerializeInt(ref commandType, MaxBitsForServerCommandType);
                switch (command.type)
                {
                    case ServerCommand.Type.InputCommand:
                        InputCommand cmd = (InputCommand)command.command;
                        // Input commands go through InputCommandSerializer, and Deserialize makes
                        // the same call, so both sides share one layout.
                        InputCommandSerializer.Serialize(bs, ref cmd);
                        break;
                    case ServerCommand.Type.NonVerbalCommunication:
                        ((NonVerbalCommunicationCommand)command.command).Serialize(bs);
                        break;
                    case ServerCommand.Type.PostMatchReady:
                        ((PostMatchReadyCommand)command.command).Serialize(bs);
                        break;
                    case ServerCommand.Type.PostMatchCommunication:
                        ((PostMatchCommunicationCommand)command.command).Serialize(bs);
                        break;
                    case ServerCommand.Type.UpdateRoleSelect:
                        ((UpdateRoleSelectCommand)command.command).Serialize(bs);
                        break;
                    case ServerCommand.Type.SkinSelectionCommand:
                        ((SkinSelectionCommand)command.command).Serialize(bs);
                        break;
                    case ServerCommand.Type.CustomMatchLobbyControl:
                        ((CustomMatchLobbyControl)command.command).Serialize(bs);
                        break;
                    case ServerCommand.Type.StartTutorial:
                        ((StartTutorialCommand)command.command).Serialize(bs);
                        break;
                    case ServerCommand.Type.PauseGame:
                        ((PauseGameCommand)command.command).Serialize(bs);
                        break;
                    case ServerCommand.Type.DEBUGSelectLevelCommand:
                        ((DEBUGSelectLevelCommand)command.command).Serialize(bs);
                        break;
                    case ServerCommand.Type.DEBUGRecording:
                        ((DEBUGRecordingCommand)command.command).Serialize(bs);
                        break;
                    case ServerCommand.Type.LocalPlayerJoined:
                        ((LocalPlayerJoinedCommand)command.command).Serialize(bs);
                        break;
                    case ServerCommand.Type.LocalPlayerLeft:
                        ((LocalPlayerLeftCommand)command.command).Serialize(bs);
                        break;
                    case ServerCommand.Type.SpectateCommand:
                    {
                        // The spectate payload is written inline: a 32-bit subtype, then, only for
                        // StartRecording, a 32-bit byte length and the path bytes. Other subtypes
                        // carry nothing after the subtype.
                        var spectateCmd = (SpectateCommand)command.command;
                        int spectateType = (int)spectateCmd.type;
                        bs.SerializeInt(ref spectateType, 32);
                        if (spectateCmd.type == SpectateCommand.Type.StartRecording)
                        {
                            // The path is encoded as ASCII and its bit count is the byte length
                            // times eight, so a 12-character path writes 12 as the length followed
                            // by 96 bits.
                            var recordingBytes = System.Text.Encoding.ASCII.GetBytes(spectateCmd.recordingPath);
                            int length = recordingBytes.Length;
                            bs.SerializeInt32(ref length, 32);
                            bs.SerializeByteArray(recordingBytes, recordingBytes.Length * 8);
                        }

                        break;
                    }
                    // Types with no case here, such as EndMatch or LeaveMatch, write only their
                    // type id, and Deserialize accepts those ids with no payload.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Clears the list first, then appends one entry per decoded command. On a false return the
        /// list still holds the commands decoded before the failure, so its contents are partial.
        /// </summary>
        public bool Deserialize( BitStreamReader bs, List<ServerCommand> commands )
        {
            commands.Clear();

            byte numCommands = 0;
            if ( !bs.SerializeByte( ref numCommands, 8 ) )
            {
                return false;
            }

            // A count above the cap that Serialize uses is treated as a malformed stream, and
            // nothing is decoded.
            if ( numCommands > MaxServerCommandsToSerialize )
            {
                Game.staticLogger.Warning("ServerCommandSerializer received more than 60 commands!");
                return false;
            }

            for (int i = 0; i < numCommands; ++i)
            {
                var command = new ServerCommand();

                int tempType = 0;
                if ( !bs.SerializeInt( ref tempType, MaxBitsForServerCommandType ) )
                {
                    return false;
                }
                // The cast does not validate the id: values with no matching case fall through to
                // the default branch and fail the whole decode.
                command.type = (ServerCommand.Type)tempType;
                switch (command.type)
                {
                    case ServerCommand.Type.InputCommand:
                        InputCommand cmd = new InputCommand();
                        InputCommandSerializer.Serialize(bs, ref cmd);
                        command.command = cmd;
                        break;
                    case ServerCommand.Type.NonVerbalCommunication:
                        var nvcCmd = new NonVerbalCommunicationCommand();
                        nvcCmd.Serialize(bs);
                        command.command = nvcCmd;
                        break;
                    case ServerCommand.Type.PostMatchReady:
                        var pmCmd = new PostMatchReadyCommand();
                        pmCmd.Serialize(bs);
                        command.command = pmCmd;
                        break;
                    case ServerCommand.Type.PostMatchCommunication:
                        var pmCommCmd = new PostMatchCommunicationCommand();
                        pmCommCmd.Serialize(bs);
                        command.command = pmCommCmd;
                        break;
                    case ServerCommand.Type.UpdateRoleSelect:
                        var rsCmd = new UpdateRoleSelectCommand();
                        rsCmd.Serialize(bs);
                        command.command = rsCmd;
                        break;
                    case ServerCommand.Type.SkinSelectionCommand:
                        var skinSelCmd = new SkinSelectionCommand();
                        skinSelCmd.Serialize(bs);
                        command.command = skinSelCmd;
                        break;
                    case ServerCommand.Type.CustomMatchLobbyControl:
                        // MovePlayer is only the initial value passed by reference to
                        // SerializeType. The subtype it yields then selects the instance that
                        // Create builds.
                        var cmType = CustomMatchLobbyControl.Type.MovePlayer;
                        CustomMatchLobbyControl.SerializeType(bs, ref cmType);
                        var cmCmd = CustomMatchLobbyControl.Create(cmType);
                        // When Create returns null, no payload is read and the command is still
                        // added with its command field left at its default.
                        if (cmCmd != null)
                        {
                            cmCmd.Serialize(bs);
                            command.command = cmCmd;
                        }
                        break;
                    case ServerCommand.Type.StartTutorial:
                        var startTutorialCmd = new StartTutorialCommand();
                        startTutorialCmd.Serialize(bs);
                        command.command = startTutorialCmd;
                        break;
                    case ServerCommand.Type.SpectateCommand:
                    {
                        var spectateCmd = new SpectateCommand();
                        int spectateType = 0;
                        // Mirrors the write side: a 32-bit subtype, then, for StartRecording, a
                        // 32-bit length and that many bytes.
                        bs.SerializeInt(ref spectateType, 32);
                        spectateCmd.type = (SpectateCommand.Type) spectateType;
                        if (spectateCmd.type == SpectateCommand.Type.StartRecording)
                        {
                            int length = 0;
                            bs.SerializeInt32(ref length, 32);

                            // arbitrary limit on a file path length
                            if ( length >= 0 && length <= 1024 )
                            {
                                // Reaching this point means the length lies in 0..1024, so the
                                // buffer is at most 1024 bytes. A length of 2000 or -1 takes the
                                // else branch instead and fails the whole decode before any buffer
                                // is allocated.
                                var recordingBytes = new byte[length];
                                bs.SerializeByteArray( recordingBytes, length * 8); 
                                // Bytes are decoded as UTF-8, and the ASCII bytes written by
                                // Serialize decode to the same characters.
                                spectateCmd.recordingPath = System.Text.Encoding.UTF8.GetString( recordingBytes);
                            }
                            else
                            {
                                return false;
                            }

                        }
                        command.command = spectateCmd;
                        break;
                    }
                    case ServerCommand.Type.PauseGame:
                        var pauseCmd = new PauseGameCommand();
                        pauseCmd.Serialize(bs);
                        command.command = pauseCmd;
                        break;
                    case ServerCommand.Type.DEBUGSelectLevelCommand:
                        var selectLevelCmd = new DEBUGSelectLevelCommand();
                        selectLevelCmd.Serialize(bs);
                        command.command = selectLevelCmd;
                        break;
                    case ServerCommand.Type.DEBUGRecording:
                        var recordingCmd = new DEBUGRecordingCommand();
                        recordingCmd.Serialize(bs);
                        command.command = recordingCmd;
                        break;
                    case ServerCommand.Type.LocalPlayerJoined:
                        var playerJoinedCmd = new LocalPlayerJoinedCommand();
                        playerJoinedCmd.Serialize(bs);
                        command.command = playerJoinedCmd;
                        break;
                    case ServerCommand.Type.LocalPlayerLeft:
                        var playerLeftCmd = new LocalPlayerLeftCommand();
                        playerLeftCmd.Serialize(bs);
                        command.command = playerLeftCmd;
                        break;
                    // These types carry no payload: only the type id was read, and the command is
                    // added with no command object.
                    case ServerCommand.Type.EndMatch:
                    case ServerCommand.Type.ClientLoaded:
                    case ServerCommand.Type.WaitForRecording:
                    case ServerCommand.Type.LeaveMatch:
                        break;
                    default:
                        Game.staticLogger.Warning("Received unknown server command: " + tempType);
                        return false;
                }

                commands.Add(command);
            }
            return true;
        }

        /// <summary>
        /// Wraps each input command in a ServerCommand of type InputCommand. It appends to
        /// serverCommands when one is given and returns that same list, otherwise it uses a new
        /// list. An empty input returns the given or new list unchanged.
        /// </summary>
        public static List<ServerCommand> PackInputCommands(
            List<InputCommand> inputCommands, List<ServerCommand> serverCommands = null )
        {
            List<ServerCommand> returnCommands;
            if ( serverCommands != null )
            {
                returnCommands = serverCommands;
            }
            else
            {
                returnCommands = new List<ServerCommand>();
            }

            foreach ( InputCommand inputCommand in inputCommands )
            {
                var cmd = new ServerCommand();
                cmd.type = ServerCommand.Type.InputCommand;
                cmd.command = inputCommand;

                returnCommands.Add( cmd );
            }

            return returnCommands;
        }

        /// <summary>
        /// Computed once per serializer instance, and every type id written or read uses this
        /// width.
        /// </summary>
        private int MaxBitsForServerCommandType = Utility.Extensions.Extensions.NumberOfBitsRequiredForEnumExcludingEnd(31);
    }
}
