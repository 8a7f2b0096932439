/*
 * Defines a tagged client command (an actor number, a type tag and an untyped payload) and encodes
 * it through one generic Serialize that either writes or reads, depending on the bit stream's
 * direction. The tag goes first, using just enough bits for the enum values below End. The switch
 * then chooses the payload encoding from that tag. Five types carry a raw byte array with a 32-bit
 * length prefix; the other four carry small classes whose own Serialize writes fixed 32-bit
 * fields. When reading, a fresh payload object is built and stored in command; when writing,
 * command must already hold the object matching the tag, or the cast throws.
 */
using GameLogic.Utility;
using GameLogic.Utility.Extensions;
using System;

namespace GameLogic.ClientCommands
{
    public class RematchCountCommand
    {
        /// <summary>
        /// The three fields are written in the order below, 96 bits in all, and read back in that
        /// same order, so writer and reader stay aligned only while that order is unchanged.
        /// </summary>
        public int rematchCount;
        public int shuffleCount;
        public int playerCountAtStart;
        
        /// <summary>
        /// Writes or reads each field in place through ref, so the same body handles both
        /// directions.
        /// </summary>
        public void Serialize<T>(T bs)
        where T:IBitStream
        {
            bs.SerializeInt( ref this.rematchCount, 32 );
            bs.SerializeInt( ref this.shuffleCount, 32 );
            bs.SerializeInt( ref this.playerCountAtStart, 32 );
        }
    }
    public struct ClientCommand
    {
        public enum Type
        {
            UpdateGameConfiguration     = 0,
            UpdateAnimationConfig       = 1,
            NonVerbalCommunication      = 2,
            PostMatchStats              = 3,
            RematchCount                = 4,
            TeamChatConnect             = 5,
            NearWinCondition            = 6,
            CustomMatchLobbyState       = 7,
            TutorialLevelComplete       = 8,
            PostMatchCommunicationCommand = 9,
            End                         = 10
        };

        /// <summary>
        /// The width is derived from End's value, so adding a type before End can widen the tag
        /// field, and every peer must then use the same enum to read it correctly.
        /// </summary>
        static int MaxBitsForClientCommandType = Extensions.NumberOfBitsRequiredForEnumExcludingEnd( (int)ClientCommand.Type.End );

        public const int EveryoneActorNr = -1;
        
        public int          actorNr;
        public Type         type;
        /// <summary>
        /// The runtime type must match the tag: byte[] for the five array types,
        /// NonVerbalCommunication, RematchCountCommand, TutorialLevelCompleteCommand or
        /// PostMatchCommunicationCommand for the rest.
        /// </summary>
        public object       command;

        public ClientCommand(int actorNr, Type type, object command)
        {
            this.actorNr = actorNr;
            this.type = type;
            this.command = command;
        }
        
        public void Serialize<T>(T bs)
        where T:IBitStream
        {
            if ( bs.IsWriting() )
            {
                // SerializeInt takes a ref int, so the enum is copied into a local int before
                // being written.
                int typeInt = (int)this.type;
                bs.SerializeInt( ref typeInt, MaxBitsForClientCommandType );
            }
            else
            {
                int typeInt = 0;
                bs.SerializeInt( ref typeInt, MaxBitsForClientCommandType );
                // The read value is cast without a range check; a tag with no matching case below
                // reads no payload and leaves command as it was.
                this.type = (Type)typeInt;
            }
            
            switch( this.type )
            {
				case Type.UpdateGameConfiguration:
				case Type.UpdateAnimationConfig:
				case Type.PostMatchStats:
                case Type.TeamChatConnect:
                case Type.CustomMatchLobbyState:
                {
                    if ( bs.IsWriting() )
                    {
                        byte[] str = (byte[])this.command;
                        int length = str.Length;
                        // The layout is a 32-bit length, then length*8 bits of data; a 5-byte
                        // payload takes 32 + 40 = 72 bits.
                        bs.SerializeInt32( ref length, 32 );
                        bs.SerializeByteArray( str, str.Length*8 );
                    }
                    else
                    {
                        int length = 0;
			
                        bs.SerializeInt32( ref length, 32 );

                        // A negative length is rejected, and for a BitStreamReader so is a length
                        // larger than the bytes left. For example, with a 100-byte stream and 10
                        // bytes processed, a length of 95 throws before any array is allocated.
                        // Other IBitStream readers get only the negative check.
                        if ( length < 0 || ( bs is BitStreamReader reader && length > reader.stream.Length - reader.GetBytesProcessed() ) )
                            throw new InvalidOperationException( "Invalid client command byte array length: " + length );
				
                        byte[] str = new byte[length];
			
                        bs.SerializeByteArray( str, length*8 );
                        this.command = str;
                    }
                }
                break;

                case Type.NonVerbalCommunication:
                {
                    if ( bs.IsWriting() )
                    {
                        NonVerbalCommunication c = (NonVerbalCommunication)this.command;
                        c.Serialize( bs );
                    }
                    else
                    {
                        // A new instance is filled in place by its own Serialize and then stored
                        // as the payload.
                        NonVerbalCommunication c = new NonVerbalCommunication();
                        c.Serialize( bs );
			
                        this.command = c;
                    }
                }
                break;

                case Type.RematchCount:
                {
                    if ( bs.IsWriting() )
                    {
                        RematchCountCommand c = (RematchCountCommand)this.command;
                        c.Serialize( bs );
                    }
                    else
                    {
                        RematchCountCommand c = new RematchCountCommand();
                        c.Serialize( bs );

                        this.command = c;
                    }
                }
                break;

                case Type.TutorialLevelComplete:
                {
                    if ( bs.IsWriting() )
                    {
                        TutorialLevelCompleteCommand c = (TutorialLevelCompleteCommand)this.command;
                        c.Serialize( bs );
                    }
                    else
                    {
                        TutorialLevelCompleteCommand c = new TutorialLevelCompleteCommand();
                        c.Serialize( bs );

                        this.command = c;
                    }
                }
                break;

                case Type.PostMatchCommunicationCommand:
                {
                    if ( bs.IsWriting() )
                    {
                        PostMatchCommunicationCommand c = (PostMatchCommunicationCommand)this.command;
                        c.Serialize( bs );
                    }
                    else
                    {
                        PostMatchCommunicationCommand c = new PostMatchCommunicationCommand();
                        c.Serialize( bs );

                        this.command = c;
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// The layout is a 32-bit int followed by a 32-bit float, in that order.
    /// </summary>
    public class TutorialLevelCompleteCommand
    {
        public int   levelId;
        public float time;

        public void Serialize<T>(T bs)
        where T:IBitStream
        {
            bs.SerializeInt( ref this.levelId, 32 );
            bs.SerializeFloat( ref this.time, 32 );
        }
    }

    public class PostMatchCommunicationCommand
    {
        public int inputID;
        /// <summary>
        /// This is carried inside the payload and is separate from the enclosing ClientCommand's
        /// actorNr.
        /// </summary>
        public int actorNr;       

        public void Serialize<T>(T bs)
            where T : IBitStream
        {
            bs.SerializeInt(ref this.inputID, 32);
            bs.SerializeInt(ref this.actorNr, 32);
        }
    }
}
