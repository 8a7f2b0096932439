/*
 * Declares the network layer a match talks through: connection state, actor number, error
 * retrieval, time advancement, sending server commands and receiving game state with client
 * commands.
 */
using System.Collections.Generic;
using GameLogic;
using GameLogic.ClientCommands;
using GameLogic.ServerCommands;

namespace BradeVik.KillerQueenX
{
	public interface INetworkManager
	{
		NetLib.NetChannelError PeekLastError();
		NetLib.NetChannelError GetLastError();

		int actorNr { get; set; }
		bool connected { get; }

		void Disconnect();
		void AdvanceTime(float dT);
		void DispatchServerCommands();
		bool ReceiveGameState(Game game, List<ClientCommand> clientCommands);
		/// <summary>
		/// Both send methods take a SendCommandFlags value, Reliable or Unreliable, declared with
		/// the platform client types.
		/// </summary>
		void SendCommands(List<ServerCommand> commands, SendCommandFlags flags);
		void SendCommand(ServerCommand command, SendCommandFlags flags);
		void OnDestroy();
		void SetNickname(string nickname);
		void Reset();
	}
}
