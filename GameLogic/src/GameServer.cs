/*
 * Hosts one match: it opens a NetLib server on the first port in the configured range that starts,
 * then runs a fixed 60 Hz loop on the calling thread until a shutdown clears isRunning. Work from
 * other threads enters through QueueEvent and is drained under a lock at the top of each frame.
 * Network events map client indices to Actor records: a handshake is validated before players are
 * assigned, and later messages become command lists, keyed by actor number, that the next
 * simulation tick consumes. After ticks, snapshots and client commands go out, and one shared 1 MB
 * buffer and bit writer serve the snapshot, error and connect replies, so each write is sent
 * before the next begins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Threading;

using Newtonsoft.Json;

using GameLogic.Utility;
using GameLogic.Math;

namespace GameLogic
{
	public class GameServer
	{
		/// <summary>
		/// Both are in seconds of totalTimeElapsed; the first is the time a matchmade reserved
		/// player has to connect after match data arrives.
		/// </summary>
		public const double CreateMatchTimeoutSeconds = 60.0;
		public const double ActorConnectionTimeoutSeconds = 60.0;

		List<Actor> actors = new List<Actor>();
		/// <summary>
		/// Numbers handed out by AddActor start just above the server's own actor number and only
		/// grow, so a reconnecting client gets a new number.
		/// </summary>
		int nextActorNr = Game.ServerActorNr + 1;

		/// <summary>
		/// Per sender, the command lists received since the last tick; RunSim hands the whole map
		/// to the game, and ClearCommandQueue then returns the lists to serverCommandPool.
		/// </summary>
		Dictionary<int, List<List<ServerCommands.ServerCommand>>> serverCommandsBySender =
			new Dictionary<int, List<List<ServerCommands.ServerCommand>>>();

		BitStreamWriter bitStreamWriter = new BitStreamWriter();
		BitStreamReader bitStreamReader = new BitStreamReader();

		GameStateSerializer gameStateSerializer = new GameStateSerializer();
		ClientCommandSerializer clientCommandSerializer = new ClientCommandSerializer();
		List<ClientCommands.ClientCommand> clientCommands = new List<ClientCommands.ClientCommand>();

		ServerCommandSerializer serverCommandSerializer = new ServerCommandSerializer();
		ObjectPool<List<ServerCommands.ServerCommand>> serverCommandPool =
			ObjectPoolFactory.Create<List<ServerCommands.ServerCommand>>();

		/// <summary>
		/// Shared with any thread through QueueEvent; each access is done under a lock on the queue
		/// itself.
		/// </summary>
		Queue<ServerEvent> serverEventQueue = new Queue<ServerEvent>();

		public double totalTimeElapsed;
		public Game game;
		public GameHistory gameHistory;
		public StartupConfig startupConfig;

		public MatchData matchData = null;
		public bool isRunning = false;
		public string webserviceUrl;
		public GameSparksHelper.GameSparksConfig.Environment gamesparksEnv;

		Interfaces.IGameLiftManager gameLiftManager;
		Interfaces.IPlayerStatsUpdater playerStatsUpdater;
		Interfaces.ISpectateManager spectateManager;
		Interfaces.IRankedDataReporter rankedDataReporter;
		Interfaces.IErrorReporter errorReporter;
		Interfaces.ITimeoutPunishmentManager timeoutPunishmentManager;

		NetLib.Server server;
		const int maxClientCount = 20;

		Interfaces.ILogger gameLog;
		Interfaces.IPlatform gamePlatform;
		Interfaces.IStringSanitizer stringSanitizer;

		/// <summary>
		/// memoryStream wraps memoryBuffer, so bytes the bit writer flushes land in memoryBuffer,
		/// which the send calls then pass on with a byte count.
		/// </summary>
		MemoryStream memoryStream;
		byte[] memoryBuffer;

		public void Start(StartupConfig config, NetLib.ServerConfig serverConfig)
		{
			startupConfig = config;

			gameLog = config.logger;
			gamePlatform = config.platform;
			stringSanitizer = config.stringSanitizer;
			gameLiftManager = config.gameLiftManager;
			spectateManager = config.spectateManager;
			playerStatsUpdater = config.playerStatsUpdater;
			timeoutPunishmentManager = config.timeoutPunishmentManager;
			errorReporter = config.errorReporter;
			rankedDataReporter = config.rankedDataReporter;

			string ipstring = config.ipAddress;
			ushort startPort = config.startPort;
			ushort endPort = config.endPort;
			string bindAddress = config.bindAddress;

			memoryBuffer = new byte[1024 * 1024];
			memoryStream = new MemoryStream(memoryBuffer);

			// The loop stops at the first port where both construction and Start succeed; for
			// example, with range 7000 to 7002 and 7000 busy, the server ends up on 7001.
			for (ushort port = startPort;
			     server == null && port <= endPort;
			     port++)
			{
				try
				{
					server = new NetLib.Server(serverConfig, ipstring, port, bindAddress, 1234605616436508552ul, serverConfig.netcodePrivateKey, 0.0);
					server.Start(config.loopback);
				}
				catch
				{
					// If the constructor itself throws, server is still null here: Stop only
					// a server that was built, and go on to the next port.
					server?.Stop();
					server = null;
				}

				if (server != null)
				{
					gameLog.Debug("Started server on " + ipstring + ":" + port);

					// Done once the server is up, whichever path then starts the game: the
					// manager's Init, or the locally queued StartServer event when no manager is
					// configured.
					server.ConnectLoopbackClient(config.sendLoopbackPacketCallback);

					if (gameLiftManager != null)
						gameLiftManager.Init(this, port);
					else
						QueueEvent(ServerEvent.Type.StartServer);

					isRunning = true;

					// MainGameLoop blocks until isRunning is false; an exception escaping it is
					// logged and the game torn down, and Start then returns instead of trying more
					// ports.
					try
					{
						MainGameLoop();
					} 
					catch (Exception exception)
					{
						gameLog.Debug(exception);
						LogException(exception, game);

						if (game != null)
							Kill();	// Clean up the game if it was exited forcibly by an exception
					}

					// Start returns here after the loop ends, and only reaches the throw below
					// when every port in the range failed.
					return;
				}
			}

			gameLog.Debug("Failed to find an open port to listen on!");
			throw new InvalidOperationException();
		}

		public unsafe void ProcessClientLoopbackPacket(
				IntPtr context, int clientIndex, byte* packetData, int packetBytes, ulong packetSequence)
		{
			// Hands a packet from the in-process loopback client straight to the server; the
			// context and client index are not used.
			server.ProcessLoopbackPacket(packetData, packetBytes, packetSequence);
		}

		public void AcceptPlayerConnections()
		{
			if (gameLiftManager != null)
				gameLiftManager.CheckBackfilling(this);
		}

		public void DisallowPlayerConnections()
		{
			if (gameLiftManager != null)
				gameLiftManager.CancelBackfilling(this);
		}

		/// <summary>
		/// clientIndex is read before DisconnectClient so ClientDisconnected can still find the
		/// actor by that index; ClientDisconnected removes the actor from the game and from actors.
		/// A null actor is ignored.
		/// </summary>
		public void DisconnectActor(Actor actor, bool allowReconnect)
		{
			if (actor != null)
			{
				int clientIndex = actor.clientIndex;
				server.DisconnectClient(actor.clientIndex);
				ClientDisconnected(clientIndex, allowReconnect);
			}
		}

		/// <summary>
		/// Linear search by actor number; returns null when no actor has it, which callers such as
		/// SendClientCommands check.
		/// </summary>
		public Actor GetActor(int actorNr)
		{
			foreach (Actor actor in actors)
				if (actor.actorNr == actorNr)
					return actor;
			return null;
		}

		public void ApplyTimeoutPunishment(string externalPlayerId)
		{
			timeoutPunishmentManager.SetTimeout(this, externalPlayerId);
		}

		public List<ReservedPlayer> GetReservedPlayers() { return game.reservedPlayers; }
		public ReservedPlayer GetReservedPlayer(string playerId) { return game.ReservedPlayerByPlayerID(playerId); }

		/// <summary>
		/// Sends one 8-bit error code on the Error channel and schedules the actual drop five
		/// seconds later, which UpdateActors carries out through DisconnectActor.
		/// </summary>
		public void SendErrorCode(Actor actor, NetLib.NetChannelError errorCode)
		{
			actor.disconnectAt = totalTimeElapsed + 5.0;

			// Rewinds the shared buffer, so whatever was written there before is overwritten by
			// this message.
			memoryStream.Seek(0, SeekOrigin.Begin);
			bitStreamWriter.SetStream(memoryStream);

			byte error = (byte)errorCode;
			bitStreamWriter.SerializeByte(ref error, 8);

			bitStreamWriter.Flush();
			SendMessageWithType(actor, memoryBuffer, bitStreamWriter.GetBytesProcessed(), NetLib.NetChannel.Error);
		}

		public void SendErrorCodeToAllActors(NetLib.NetChannelError errorCode)
		{
			foreach (Actor actor in actors)
				SendErrorCode(actor, errorCode);
		}


		//////////////////////////////////////////////////////////////////////////////////
		// Server Event Queue
		//////////////////////////////////////////////////////////////////////////////////

		public struct ServerEvent
		{
			public enum Type
			{
				StartServer,
				UpdateMatchData,
				ActorJoined,
				RemoveActorWithError,
				UpdatePlayerStats,
				CheckToRecord,
				StartRecording,
				Shutdown,
				ShutdownWithReason,
				ActorQuitMatch,
				LogException
			}

			public Type type;
			public Object data;
			public double when;	// 0 == instant

			public ServerEvent(Type type, object data = null, double when = 0.0)
			{
				this.type = type;
				this.data = data;
				this.when = when;
			}
		}

		/// <summary>
		/// Any thread may call this. Events are dequeued only by the main loop, so a handler runs
		/// at the next frame, or at the first frame where totalTimeElapsed reaches when.
		/// </summary>
		public void QueueEvent(ServerEvent.Type serverEvent, object data = null, double when = 0.0)
		{
			// NOTE: Who knows what threads this can be run on.  Go lock crazy.
			lock (serverEventQueue)
			{
				ServerEvent evt = new ServerEvent(serverEvent, data, when);
				serverEventQueue.Enqueue(evt);
			}
		}

		/// <summary>
		/// Destroys the game, stops the network server and the helper services, and clears
		/// isRunning so MainGameLoop exits at its next check.
		/// </summary>
		private void Kill()
		{
			gameLog.Debug("(Kill) Terminating server process...");

			if (game != null)
			{
				gameLog.Info("Stopping simulation.");
				game.Destroy();
			}

			if (server != null)
			{
				gameLog.Info("Stopping NetLib server");
				server.Stop();
			}

			// These four services are stopped without a null check, so Kill expects them to be
			// configured; only the timeout punishment manager is optional here.
			playerStatsUpdater.Stop();
			spectateManager.Stop();
			errorReporter.Stop();
			rankedDataReporter.Stop();
			if (timeoutPunishmentManager != null)
				timeoutPunishmentManager.Stop();

			isRunning = false;
		}
		/// <summary>
		/// Returns the first due event and reports whether one was found; serverEvent is the
		/// default struct when none is due.
		/// </summary>
		bool TryDequeueServerEvent(out ServerEvent serverEvent)
		{
			// NOTE: Who knows what threads this can be run on.  Go lock crazy.

			bool success = false;
			serverEvent = new ServerEvent();

			lock (serverEventQueue)
			{
				// Go through the queue and return the first item with (when - timeElapsed) <= zero
				int queueSize = 0;
				// Each entry is looked at once: a due one is taken, and one not yet due is moved
				// to the back. For example, with queue [A due at 5, B due at 0] and time 1, A is
				// rotated behind B and B is returned, leaving [A]; due events can thus come out of
				// queue order.
				while (queueSize++ < serverEventQueue.Count)
				{
					ServerEvent e = serverEventQueue.Peek();
					if (totalTimeElapsed >= e.when)
					{
						serverEvent = serverEventQueue.Dequeue();
						success = true;
						break;
					}

					// Dequeue, and enqueue at the back
					serverEventQueue.Enqueue(serverEventQueue.Dequeue());
				}
			}

			return success;
		}

		public bool IsMatchmakerMatch()
		{
			bool result = false;
			if (game != null)
				result = game.IsMatchmakerMatch();

			return result;
		}

		public bool IsUnrankedMatch()
		{
			bool result = false;
			if (game != null)
				result = game.IsUnrankedMatch();

			return result;
		}

		public bool IsRankedMatch()
		{
			bool result = false;
			if (game != null)
				result = game.IsRankedMatch();

			return result;
		}

		/// <summary>
		/// Starts a fresh match state: actors, clock and pending commands are reset before the new
		/// Game and its history are built.
		/// </summary>
		private void CreateNewGame()
		{
			actors.Clear();
			totalTimeElapsed = 0.0;
			ClearCommandQueue();

			game = new Game(gameLog, gamePlatform, stringSanitizer, false);

			gameHistory = new GameHistory(300);
		}

		private void ProcessServerCommands(List<ServerCommands.ServerCommand> serverCommands, int actorNr)
		{
			QueueServerCommands(serverCommands, actorNr);
		}

		/// <summary>
		/// Creates the sender's list on first use; lists are appended in arrival order, so several
		/// messages from one actor within a frame all reach the next tick.
		/// </summary>
		private void QueueServerCommands(List<ServerCommands.ServerCommand> serverCommands, int actorNr)
		{
			if (!serverCommandsBySender.ContainsKey(actorNr))
			{
				var commands = new List<List<ServerCommands.ServerCommand>>();
				serverCommandsBySender[actorNr] = commands;
			}

			serverCommandsBySender[actorNr].Add(serverCommands);
		}

		/// <summary>
		/// Spectators get the Spectator color; otherwise the first reserved player's team is used,
		/// or None when the list is empty.
		/// </summary>
		private Team.Color GetActorTeam(Actor actor, List<ReservedPlayer> reservedPlayers)
		{
			Team.Color color = Team.Color.None;
			if (actor.isSpectator)
				color = Team.Color.Spectator;
			else if (reservedPlayers.Count > 0)
				color = reservedPlayers[0].team;

			return color;
		}

		/// <summary>
		/// Marks the actor Connected first, so later messages go to ReceiveGameMessage even if
		/// assignment fails and an error code is sent; the five-second disconnect then applies.
		/// </summary>
		private void HandleActorJoin(Actor actor, List<ReservedPlayer> reservedPlayers)
		{
			gameLog.Debug(actor.actorDesignation + " joined");
			actor.state = ActorState.Connected;

			// Without reserved players the actor's input ids decide the players; otherwise the reserved
			// 		players do
			if (reservedPlayers.Count == 0)
			{
				// Casual game
				if (!game.AssignPlayers(actor.actorNr, actor.inputIDs, actor.nickname, GetActorTeam(actor, reservedPlayers)))
				{
					SendErrorCode(actor, NetLib.NetChannelError.ServerFull);
					return;
				}
			}
			else
			{
				// Matchmaking game
				if (!game.AssignReservedPlayers(actor.actorNr, reservedPlayers, actor.nickname))
				{
					gameLog.Debug("Could not assign players to team");
					SendErrorCode(actor, NetLib.NetChannelError.General);
					return;
				}
				// Connected: the reserved players' connect (or reconnect) time-out no longer runs.
				reservedPlayers.ForEach(r => r.connectionTimeoutTime = 0);
			}
		}

		/// <summary>
		/// Pending commands are dropped before the game removes the actor, so RunSim never
		/// processes commands from an actor the game no longer has.
		/// </summary>
		private void HandleActorLeave(Actor actor, bool allowReconnect)
		{
			gameLog.Debug(actor.actorDesignation + " left");

			// Clean out all the old commands
			serverCommandsBySender.Remove(actor.actorNr);

			game.RemoveActor(actor.actorNr, allowReconnect);
		}

		/// <summary>
		/// The per-sender lists are emptied but their dictionary entries stay, so senders keep
		/// their outer list across ticks.
		/// </summary>
		private void ClearCommandQueue()
		{
			// Return the command lists to the serverCommandPool
			foreach (var commands in serverCommandsBySender.Values)
			{
				foreach (var command in commands)
					serverCommandPool.Free(command);
				commands.Clear();
			}
		}

		/// <summary>
		/// Converts a Stopwatch tick difference to seconds; for example, 20,000 ticks at a
		/// frequency of 10,000,000 gives 0.002 s.
		/// </summary>
		double TimeDifference(long ticks, long lastTicks)
		{
			return (ticks - lastTicks) / (double)Stopwatch.Frequency;
		}

		double TimeFromCurrent(Stopwatch watch, long ticks)
		{
			return TimeDifference(watch.ElapsedTicks, ticks);
		}

		/// <summary>
		/// Returns null once maxClientCount actors exist, which ClientConnected answers by dropping
		/// the client.
		/// </summary>
		Actor AddActor(int clientIndex)
		{
			Actor actor = null;
			if (actors.Count < maxClientCount)
			{
				actor = new Actor();
				actors.Add(actor);
				actor.actorNr = nextActorNr++;
				actor.clientIndex = clientIndex;
			}

			return actor;
		}

		void RemoveActor(Actor actor, bool allowReconnect)
		{
			HandleActorLeave(actor, allowReconnect);

			actors.Remove(actor);

			// Player sessions are released only on a final removal; when reconnection is allowed
			// the sessions are kept for the returning player.
			if (gameLiftManager != null && !allowReconnect)
			{
				foreach (var player in actor.players)
				{
					string playerSessionId = player.playerSessionId.stringValue;
					gameLog.Debug("Removing player session " + playerSessionId);
					gameLiftManager.RemovePlayerSession(playerSessionId);
				}
			}
		}

		Actor GetActorFromClientIndex(int clientIndex)
		{
			Actor retActor = null;
			foreach (Actor actor in actors)
			{
				if (actor.clientIndex == clientIndex)
				{
					retActor = actor;
					break;
				}
			}
			return retActor;
		}

		/// <summary>
		/// A client index that already has an actor reuses that record; otherwise a new actor is
		/// made if there is room.
		/// </summary>
		private void ClientConnected(int clientIndex)
		{
			Actor actor = GetActorFromClientIndex(clientIndex);

			if (actor == null)
				actor = AddActor(clientIndex);

			if (actor != null)
			{
				if (game.AcceptingPlayerConnections())
				{
					// On acceptance the reply is the actor's 32-bit number, written into the
					// shared buffer and sent on the reliable channel below.
					memoryStream.Seek(0, SeekOrigin.Begin);
					bitStreamWriter.SetStream(memoryStream);
					bitStreamWriter.SerializeInt(ref actor.actorNr, 32);
					bitStreamWriter.Flush();
				}
				else
				{
					gameLog.Debug("Client connected while game is not accepting connections!");
					SendErrorCode(actor, NetLib.NetChannelError.General);
				}

				SendMessageWithType(actor, memoryBuffer, bitStreamWriter.GetBytesProcessed(), NetLib.NetChannel.Reliable);
			}
			else
			{
				server.DisconnectClient(clientIndex);
			}
		}

		private void ClientDisconnected(int clientIndex, bool allowReconnect)
		{
			Actor actor = GetActorFromClientIndex(clientIndex);
			if (actor != null)
			{
				gameLog.Debug("ClientDisconnected: Dropping actor " + actor.nickname + " ---- ALLOW RECONNECT: " + allowReconnect);
				RemoveActor(actor, allowReconnect);
			}
		}

		/// <summary>
		/// With a lift manager present, the manager takes over after validation; without one, each
		/// handshake player is matched to an existing reservation by player id, or gets a new one
		/// with no team and either role, and the join then runs at once.
		/// </summary>
		private void ProcessHandshake(Actor actor, byte[] data)
		{
			gameLog.Debug("Processing handshake...");

			NetLib.NetChannelError errorCode = NetLib.NetChannelError.None;

			// Get info from handshake and send object to ValidateHandshake for validation
			ConnectionHandshake handshake;
			errorCode = ValidateHandshake(actor, data, out handshake);

			string handshakeJson = JsonConvert.SerializeObject(handshake);
			gameLog.Debug(handshakeJson);

			if (errorCode == NetLib.NetChannelError.None)
			{
				if (gameLiftManager != null)
					gameLiftManager.ProcessHandshake(this, actor, handshake);
				else
				{
					// Convert List<Player> to List<ReservedPlayer>
					List<ReservedPlayer> reservedPlayers = new List<ReservedPlayer>();
					for (int i = 0; i < handshake.players.Count; i++)
					{
						ConnectionHandshake.Player p = handshake.players[i];
						ReservedPlayer reservedPlayer = game.ReservedPlayerByPlayerID(p.playerId.stringValue);
						if (reservedPlayer != null)
							reservedPlayers.Add(reservedPlayer);
						else
						{
							var rp = new ReservedPlayer();
							rp.actorNr = actor.actorNr;
							rp.team = Team.None;
							rp.preferredRole = WebService.Model.PreferredRole.Either;
							rp.SetPlayerId(p.playerId.stringValue);
							// Only when the game has no reservations yet does an entry with
							// inputId 0 become party leader; these new reservations are passed
							// only to HandleActorJoin here.
							if (game.reservedPlayers.Count == 0 && rp.inputId == 0)
								rp.partyLeader = true;

							reservedPlayers.Add(rp);
						}
					}

					HandleActorJoin(actor, reservedPlayers);
				}
			}
			else
			{
				gameLog.Debug("Dropping connection because of error: " + errorCode);
				SendErrorCode(actor, errorCode);
			}
		}

		/// <summary>
		/// Until the handshake is done, only channel 1 data is read and anything else is dropped;
		/// after it, data on any channel is treated as game commands.
		/// </summary>
		private void ClientReceivedData(int clientIndex, byte[] data, int channelIndex)
		{
			Actor actor = GetActorFromClientIndex(clientIndex);
			switch (actor.state)
			{
				case ActorState.AwaitingHandshake:
					{
						if (channelIndex == 1)
							ProcessHandshake(actor, data);
						break;
					}

				case ActorState.Connected:
					{
						ReceiveGameMessage(actor, data);
						break;
					}
			}
		}

		/// <summary>
		/// Reads the handshake from data. It returns General when parsing fails or when there are
		/// more than four players outside a lobby match, and InvalidClientVersion when the version
		/// string differs. On a version mismatch the actor's fields are still filled in and the
		/// handshake is still returned.
		/// </summary>
		private NetLib.NetChannelError ValidateHandshake(Actor actor, byte[] data, out ConnectionHandshake handshake)
		{
			NetLib.NetChannelError errorCode = NetLib.NetChannelError.None;

			bitStreamReader.SetContent(data, 0);

			ConnectionHandshake serverHandshake = new ConnectionHandshake();
			if (serverHandshake.Serialize(bitStreamReader))
			{
				// The handshake players are kept on the actor only when a lift manager exists;
				// RemoveActor later uses them to release their player sessions.
				if (gameLiftManager != null)
					actor.players.AddRange(serverHandshake.players);

				int numPlayers = serverHandshake.players.Count;
				if ((numPlayers > 4) && (!game.IsLobbyMatch()))
				{
					gameLog.Debug("----- PLAYER COUNT TOO HIGH " + numPlayers);
					handshake = null;
					errorCode = NetLib.NetChannelError.General;
				}
				else
				{
					int[] inputIDs = new int[numPlayers];
					for (int i = 0; i < numPlayers; i++)
					{
						ConnectionHandshake.Player p = serverHandshake.players[i];
						inputIDs[i] = p.GetInputId();
					}

					actor.inputIDs = inputIDs;
					actor.isSpectator = serverHandshake.isSpectator;
					actor.nickname = serverHandshake.nickname.stringValue;

					handshake = serverHandshake;

					if (handshake.version.stringValue != Utility.Version.GetVersion(gamePlatform))
						errorCode = NetLib.NetChannelError.InvalidClientVersion;
				}
			}
			else
			{
				gameLog.Debug("Failed to deserialize connection handshake");
				handshake = null;
				errorCode = NetLib.NetChannelError.General;
			}

			return errorCode;
		}

		/// <summary>
		/// Takes a list from the pool and deserializes the message into it; a failed parse or an
		/// exception disconnects the actor with reconnection refused, and the payload is logged in
		/// Base64.
		/// </summary>
		private void ReceiveGameMessage(Actor actor, byte[] data)
		{
			var commands = serverCommandPool.New();

			bitStreamReader.SetContent(data, 0);

			try
			{
				if (serverCommandSerializer.Deserialize(bitStreamReader, commands))
					ProcessServerCommands(commands, actor.actorNr);
				else
					DisconnectActor(actor, false);
			}
			catch (Exception exception)
			{
				string payload = Convert.ToBase64String(data);
				gameLog.Debug(exception.GetType() + " occured while deserializing commands from actor "
					+ actor.actorNr + "(" + actor.nickname + "). Exception: " + exception);
				gameLog.Debug("Bad payload bytes");
				gameLog.Debug(payload);

				DisconnectActor(actor, false);
			}
		}

		/// <summary>
		/// Drops reservations whose connect time-out has passed; a time of zero means no time-out
		/// is running. The loop runs backwards because RemoveReservedPlayer shrinks the list it
		/// walks.
		/// </summary>
		void CheckReservedSlots()
		{
			int reservedSlotsLeft = 0;
			for (int i = game.reservedPlayers.Count - 1; i >= 0; i--)
			{
				ReservedPlayer reserved = game.reservedPlayers[i];
				if (reserved.connectionTimeoutTime > 0.0 && totalTimeElapsed >= reserved.connectionTimeoutTime)
				{
					gameLog.Debug("Reserved slot timed out: " + reserved.playerId);

					if (matchData != null)
						gameLiftManager.RemovePlayerSessionByPlayerId(matchData.gameSessionId, reserved.playerId);

					game.RemoveReservedPlayer(reserved.playerId, false);
					reservedSlotsLeft++;
				}
			}

			// Shuts down only when this pass removed at least one reservation, no reservations
			// remain, and no players are in the game; an empty start with no reservations never
			// triggers it.
			if (game.reservedPlayers.Count == 0 && reservedSlotsLeft > 0 && game.gameState.playerCount == 0)
			{
				gameLog.Debug("All reserved players have timed out. Terminating game session...");
				QueueEvent(ServerEvent.Type.Shutdown);
			}
		}

		/// <summary>
		/// Reconnects are allowed only in ranked matches that have already left the
		/// WaitingForConnections mode.
		/// </summary>
		bool AllowReconnect()
		{
			return game.IsRankedMatch() && !(game.gameState.gameMode == GameState.GameMode.WaitingForConnections);
		}

		/// <summary>
		/// Walks backwards because DisconnectActor removes entries from actors during the loop.
		/// </summary>
		void UpdateActors()
		{
			for (int i = actors.Count - 1; i >= 0; i--)
			{
				var a = actors[i];
				if (a.disconnectAt > 0.0 && totalTimeElapsed > a.disconnectAt)
				{
					bool allowReconnect = AllowReconnect();
					DisconnectActor(a, allowReconnect);
				}
				else
				{
					// Actors not yet due for disconnection get their ping refreshed from the
					// server's round-trip time, if the game state knows them.
					var actor = game.gameState.GetActor(a.actorNr);
					if (actor != null)
						actor.ping = (uint)server.ClientRoundTripTime(a.clientIndex);
				}
			}
		}

		/// <summary>
		/// Called twice per frame: once with zero ticks to service the network, check time-outs and
		/// handle events without sending, and again after simulation ticks, when SendMessages also
		/// runs.
		/// </summary>
		private void NetworkUpdate(double time, int ticksProcessed)
		{
			server.Service(time);

			if (ticksProcessed > 0)
				SendMessages();

			CheckReservedSlots();
			UpdateActors();

			NetLib.NetworkEvent e;
			while (server.GetEvent(out e))
			{
				switch (e.type)
				{
					case NetLib.NetworkEvent.Type.Connect:
						ClientConnected(e.clientIndex);
						break;
					case NetLib.NetworkEvent.Type.Receive:
						ClientReceivedData(e.clientIndex, e.message.data, e.message.channel);
						break;
					case NetLib.NetworkEvent.Type.Disconnect:
						{
							bool allowReconnect = AllowReconnect();
							gameLog.Debug($"---- NetworkUpdate: Disconnecting client - allowReconnect: {allowReconnect}");
							ClientDisconnected(e.clientIndex, allowReconnect);
							break;
						}
				}

				// Every event taken from the server is handed back with FreeEvent after it is
				// handled, whatever its type.
				server.FreeEvent(e);
			}
		}

		/// <summary>
		/// Pads the frame to 1/60 s: it sleeps whole milliseconds, then spins on the stopwatch for
		/// the rest. For example, a 0.010 s frame gives td ≈ 0.00667 s, a 6 ms sleep, then a spin
		/// until 0.00667 s has passed; that elapsed time is returned.
		/// </summary>
		private double WaitForFrame(Stopwatch stopWatch, double frameTime)
		{
			// frame_time <= 1/60 (if running less than 60Hz, we will wait to keep it at 60Hz)
			int ms;
			double td = 0.0;

			const double targetFixedTime = 1f / 60f;

			if (frameTime < targetFixedTime)
			{
				const int extraMs = 0;
				td = targetFixedTime - frameTime;
				// Truncation to whole milliseconds leaves the fraction to the spin below, so the
				// sleep alone never reaches td.
				ms = ((int)(td * 1000.0)) - extraMs;
				ms = System.Math.Max(ms, 0);
			}
			else
			{
				ms = 0;
			}

			long timerstart = stopWatch.ElapsedTicks;
			double delta = 0;

			if (ms > 0)
				Thread.Sleep(ms);
			// When frameTime is already 1/60 s or more, td is 0 and this runs once, returning a
			// tiny delta.
			do
			{
				delta = TimeFromCurrent(stopWatch, timerstart);
			} while (delta < td);

			return delta;
		}

		/// <summary>
		/// Runs on the main loop thread, so handlers can touch the game and actors without locks;
		/// each event's data is cast to the type its sender queued.
		/// </summary>
		private void ProcessServerEvent(ServerEvent @event)
		{
			switch (@event.type)
			{
				case ServerEvent.Type.StartServer:
				{
					CreateNewGame();

					// Match data can come with StartServer; it is processed before the match type
					// check, since reservations and the matchmaker type are taken from it.
					if (@event.data != null)
						ProcessMatchData((MatchData)@event.data);

					if (game.IsMatchmakerMatch())
					{
						gameLog.Debug("Activating game session");
						gameLiftManager.ActivateGameSession();
					}
					else
					{
						// If not a matchmaker match, set the match type manually
						game.SetMatchType(startupConfig.matchType);
					}

					// Check to make sure this platform can record data
					if (gamePlatform.CanRecordMatches())
					{
						// For recordable match types, recording is decided by a later event that
						// carries the reservation count at this moment.
						if (game.IsRankedMatch() || game.IsUnrankedMatch())
						{
							QueueEvent(ServerEvent.Type.CheckToRecord, game.reservedPlayers.Count);
						}
					}

					break;
				}

				case ServerEvent.Type.ActorJoined:
				{
					var e = (ActorJoinedServerEvent)@event.data;
					HandleActorJoin(e.actor, e.reservedPlayers);
					break;
				}

				case ServerEvent.Type.RemoveActorWithError:
				{
					var actor = (Actor)@event.data;
					SendErrorCode(actor, NetLib.NetChannelError.General);
					break;
				}

				case ServerEvent.Type.ActorQuitMatch:
				{
					ActorQuitMatch((int)@event.data);
					break;
				}

				case ServerEvent.Type.UpdateMatchData:
				{
					var newMatchData = (MatchData)@event.data;
					ProcessMatchData(newMatchData);

					gameLiftManager.ResetBackfilling();

					break;
				}

				case ServerEvent.Type.Shutdown:
				{
					if (gameLiftManager != null)
						gameLiftManager.ResetBackfilling();
					Kill();
					break;
				}

				case ServerEvent.Type.ShutdownWithReason:
				{
					ShutdownWithReason((NetLib.NetChannelError)@event.data);
					break;
				}

				case ServerEvent.Type.LogException:
				{
					var ex = (Exception)@event.data;
					errorReporter.ReportError(ex);
					break;
				}

				case ServerEvent.Type.UpdatePlayerStats:
				{
					var response = (WebService.Model.UpdatePlayerStats.Response)@event.data;
					if (response.status == WebService.Model.UpdatePlayerStats.Response.Status.SUCCESS)
					{
						gameLog.Debug("Update ranked stats success");

						if (game.statTracker.matchType == MatchType.Ranked)
						{
							var matchResults = Ranking.Data.MatchResults.Create(game, response.originalProfiles);
							rankedDataReporter.Upload(matchResults);
						}

						game.ReceiveUpdatedPlayerProfiles(response);
					}
					else
					{
						ShutdownWithReason(NetLib.NetChannelError.StatsUpdate);
					}

					break;
				}

				case ServerEvent.Type.CheckToRecord:
				{
					// Check if we should record
					gameLog.Debug("Checking to see if should record");
					spectateManager.CheckToRecord(this, (int)@event.data);
					break;
				}

				case ServerEvent.Type.StartRecording:
				{
					// Start recording
					string gameSessionId = (string)@event.data;
					gameLog.Debug("Starting recording: " + gameSessionId);

					game.SetupGameForRecording(gameSessionId);
					break;
				}
			}
		}

		/// <summary>
		/// Every actor gets the error and a five-second disconnect, and the actual shutdown is
		/// queued one second later, so the error messages are sent before Kill stops the server.
		/// </summary>
		private void ShutdownWithReason(NetLib.NetChannelError error)
		{
			SendErrorCodeToAllActors(error);

			QueueEvent(ServerEvent.Type.Shutdown, null, totalTimeElapsed + 1.0);
		}

		/// <summary>
		/// Turns matchmaking teams into reservations: a team named "gold" maps to Red and any other
		/// name to Blue. Each reservation must connect within CreateMatchTimeoutSeconds of now.
		/// </summary>
		private void ProcessMatchData(MatchData matchData)
		{
			// Enqueue any time the server is given match data
			// This could be on start up, or later when matchmaking reserves server

			if (matchData.matchmakingData != null)
			{
				// Parse player data into reserved players
				List<ReservedPlayer> reservedPlayers = new List<ReservedPlayer>();
				foreach (var matchmakingTeam in matchData.matchmakingData.teams)
				{
					Team.Color teamColor = matchmakingTeam.name == "gold" ? Team.Color.Red : Team.Color.Blue;
					foreach (var matchmakingPlayer in matchmakingTeam.players)
					{
						gameLog.Debug("Adding reserved player with player id " + matchmakingPlayer.playerId);

						// If we've gotten data about the players, we're going to wait for 60
						// seconds for them to actually show up and connect
						ReservedPlayer reservedPlayer = new ReservedPlayer();
						reservedPlayer.SetPlayerId(matchmakingPlayer.playerId);
						reservedPlayer.team = teamColor;
						reservedPlayer.preferredRole = matchmakingPlayer.preferredRole;
						reservedPlayer.connectionTimeoutTime = totalTimeElapsed + CreateMatchTimeoutSeconds;
						reservedPlayer.partyLeader = matchmakingPlayer.partyLeader;
						reservedPlayer.skill = matchmakingPlayer.skill;
						reservedPlayer.partyId = matchmakingPlayer.partyId;

						reservedPlayers.Add(reservedPlayer);
					}
				}
				game.AddReservedPlayers(reservedPlayers);

				// The match type is set only from the first match data; later updates that reuse a
				// server add reservations but keep the type.
				if (this.matchData == null)
				{
					game.SetMatchmakerMatchType(matchData.matchType);
				}
			}

			this.matchData = matchData;
		}

		/// <summary>
		/// Runs until isRunning is false: events are drained, the frame is padded to 1/60 s, and
		/// the simulation is stepped in fixed 1/60 s ticks driven by the accumulator.
		/// </summary>
		private void MainGameLoop()
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();

			double accumulator = 0.0;
			long lastTicks = stopwatch.ElapsedTicks;
			double physics_dt = 1f / 60f;
			// Caps the accumulator at two ticks, so a long stall yields at most two ticks instead
			// of a burst.
			const double maxFrameTime = 2f / 60f;

			isRunning = true;
			while (isRunning)
			{
				// Process server events; some events require completion immediately (like loading) to avoid
				// collision with descrepant match data
				ServerEvent evt;
				while (TryDequeueServerEvent(out evt))
					ProcessServerEvent(evt);

				// A Shutdown event handled just above has already run Kill, so the loop stops
				// before touching the network again.
				if (!isRunning)
					break;

				long ticks = stopwatch.ElapsedTicks;

				double frameTime = TimeDifference(ticks, lastTicks);
				double delta = WaitForFrame(stopwatch, frameTime);
				frameTime += delta;

				// The clock advances by the real frame length, and every time-out and queued event
				// time in this class is measured against it.
				totalTimeElapsed += frameTime;

				// cap max frame time
				accumulator += frameTime;
				// The accumulator is held between one and two ticks, so each frame runs at least
				// one tick; for example, a 0.05 s frame is capped at ≈0.0333 s and runs two ticks.
				if (accumulator > maxFrameTime)
					accumulator = maxFrameTime;
				else if (accumulator < physics_dt)
					accumulator = physics_dt;

				// capture last tick
				lastTicks = stopwatch.ElapsedTicks;

				if (game != null)
					NetworkUpdate(totalTimeElapsed, 0);

				if (game != null)
				{
					// process fixed time physics
					int ticksProcessed = 0;
					// The Approximately test lets a value a hair below one tick still count as a
					// full tick despite floating-point rounding.
					while (accumulator >= physics_dt || Mathf.Approximately(accumulator - physics_dt, 0.0))
					{
						RunSim();

						if (game.spectateRecorder.isRecording)
							game.spectateRecorder.Record(game, gameHistory);

						accumulator -= physics_dt;
						ticksProcessed++;
					}

					if (ticksProcessed > 0)
					{
						NetworkUpdate(totalTimeElapsed, ticksProcessed);
					}
				}
			}

			gameLog.Debug("Main game loop terminating");
		}


		/// <summary>
		/// The length is given in bytes and handed to the server in bits; for example, a 12-byte
		/// message becomes 96.
		/// </summary>
		private void SendMessageWithType(Actor actor, byte[] msg, int length, byte netChannel)
		{
			server.SendMessage(actor.clientIndex, netChannel, msg, length * 8);
		}

		/// <summary>
		/// Broadcast form: only actors in the Connected state receive it, so clients still in the
		/// handshake are skipped.
		/// </summary>
		private void SendMessageWithType(byte[] msg, int length, byte netChannel)
		{
			foreach (Actor a in actors)
			{
				if (a.state == ActorState.Connected)
					SendMessageWithType(a, msg, length, netChannel);
			}
		}

		private void SendGameStateToActor(GameLogic.Actor actor)
		{
			memoryStream.Seek(0, SeekOrigin.Begin);
			bitStreamWriter.SetStream(memoryStream);

			int bytesProcessed;
			// The snapshot is built for the tick the actor last reported through serverSimTick,
			// using gameHistory; its byte count is what gets sent on the unreliable channel.
			gameStateSerializer.GenerateSnapshotForActor(
					bitStreamWriter, game, gameHistory, actor.actorNr,
					actor.serverSimTick, false, out bytesProcessed);

			var a = GetActor(actor.actorNr);
			bitStreamWriter.Flush();
			SendMessageWithType(a, memoryBuffer, bytesProcessed, NetLib.NetChannel.Unreliable);
		}

		/// <summary>
		/// Game-produced commands are serialized one by one: actor number -1 goes to every
		/// connected actor, and any other number goes only to that actor if it still exists. The
		/// game's list is cleared afterwards either way.
		/// </summary>
		private void SendClientCommands()
		{
			game.GetClientCommands(clientCommands);

			if (clientCommands.Count != 0)
			{
				foreach (ClientCommands.ClientCommand clientCommand in clientCommands)
				{
					byte[] msg = clientCommandSerializer.SerializeToBytes(clientCommand);

					if (clientCommand.actorNr == -1)
						SendMessageWithType(msg, msg.Length, NetLib.NetChannel.Reliable);
					else
					{
						var a = GetActor(clientCommand.actorNr);
						if (a != null)
							SendMessageWithType(a, msg, msg.Length, NetLib.NetChannel.Reliable);
					}
				}
			}

			game.ClearClientCommands();
		}

		private void SendMessages()
		{
			// Index 0 of the game state's actor list is skipped.
			for (int i = 1; i < game.gameState.actorCount; i++)
			{
				var actor = game.gameState.actors[i];
				var serverActor = GetActor(actor.actorNr);
				if (serverActor != null)
					serverActor.ticksSinceSnapshot++;
				// The counter advances once per SendMessages call, which happens once per frame
				// that ran ticks; for example, with an interval of 3 an actor gets every third
				// call's snapshot.
				if (serverActor != null && serverActor.state == ActorState.Connected && serverActor.ticksSinceSnapshot >= Game.gameConfiguration.gameParams.snapshotSendInterval)
				{
					serverActor.ticksSinceSnapshot = 0;					
					SendGameStateToActor(actor);
				}
			}

			SendClientCommands();
		}

		/// <summary>
		/// Logs directly when a game exists, and always queues a LogException event so the error
		/// reporter is called from the main loop.
		/// </summary>
		private void LogException(Exception e, Game game)
		{
			if (game != null)
				Game.splunkLogger.Info(Utility.LogEvent.Type.Error, game, null, null, e);

			QueueEvent(ServerEvent.Type.LogException, e);
		}

		/// <summary>
		/// One fixed step: commands are applied, the game ticks, its state is saved to history, and
		/// the used command lists go back to the pool. A failure while processing commands is
		/// logged, and the tick still runs.
		/// </summary>
		private void RunSim()
		{
			try
			{
				game.ProcessCommands(serverCommandsBySender);
			}
			catch (Exception exception)
			{
				gameLog.Debug(exception.GetType() + " occured while processing commands. Exception: " + exception);
				LogException(exception, game);
			}
			game.Tick(Game.UpdateInterval);

			gameHistory.AddHistory(game.gameState);

			ClearCommandQueue();
		}

		/// <summary>
		/// Empties that actor's pending list without returning the lists to the pool.
		/// </summary>
		private void ClearCommandQueueForActor(int actorNr)
		{
			if (serverCommandsBySender.ContainsKey(actorNr))
				serverCommandsBySender[actorNr].Clear();
		}

		public void UpdatePlayerStats(Stats.Tracker tracker)
		{
			playerStatsUpdater.UpdateStats(this, tracker);
		}

		/// <summary>
		/// Gives a dropped ranked player's reservation a fresh 60-second window to reconnect; after
		/// that CheckReservedSlots removes it.
		/// </summary>
		public void RankedPlayerDisconnect(ReservedPlayer disconnectedPlayer)
		{
			for (int i = 0; i < game.reservedPlayers.Count; i++)
			{
				var reservedPlayer = game.reservedPlayers[i];
				if (reservedPlayer.playerId == disconnectedPlayer.playerId)
				{
					int connectionAttemptTime = 60;
					reservedPlayer.connectionTimeoutTime = totalTimeElapsed + connectionAttemptTime;
				}
			}
		}

		/// <summary>
		/// Quitting is a final disconnect: reconnection is refused, so RemoveActor also releases
		/// the player's sessions.
		/// </summary>
		public void ActorQuitMatch(int actorNr)
		{
			var actor = GetActor(actorNr);
			DisconnectActor(actor, false);
		}

		public void UploadRandomSpectateRecording(string recordingId, string recordingFileName, Stats.Tracker tracker)
		{
			spectateManager.UploadRecording(recordingId, recordingFileName, tracker);
		}


	#region Structs & Classes

	/// <summary>
	/// Passed to Start; the interfaces become the server's services, and the address and port range
	/// decide where it listens. matchType applies only when the match is not from the matchmaker.
	/// </summary>
	public class StartupConfig
	{
		public Interfaces.IPlatform platform;
		public Interfaces.ILogger logger;
		public Interfaces.IStringSanitizer stringSanitizer;
		public Interfaces.IGameLiftManager gameLiftManager;
		public Interfaces.ISpectateManager spectateManager;
		public Interfaces.IErrorReporter errorReporter;
		public Interfaces.IPlayerStatsUpdater playerStatsUpdater;
		public Interfaces.ITimeoutPunishmentManager timeoutPunishmentManager;
		public Interfaces.IRankedDataReporter rankedDataReporter;

		public string ipAddress;
		public ushort startPort;
		public ushort endPort;
		public string bindAddress;

		public bool loopback;
		public NetLib.Server.SendLoopbackPacketDelegate sendLoopbackPacketCallback;

		public MatchType matchType = MatchType.Unranked;
	}

	public enum ActorState
	{
		AwaitingHandshake,
		Connected
	}

	/// <summary>
	/// One player from the matchmaking JSON; the attribute values are nested one level inside
	/// "valueAttribute" fields, and the helpers below read them.
	/// </summary>
	public class MatchmakingPlayer
	{

		public string playerId;
		public string team;

		[JsonProperty]
		protected Attributes attributes;

		#region Attributes container object

		public class Attributes
		{
			public StringList preferredRole;
			public StringValue partyLeader;
			public StringValue partyId;
			public DoubleValue skill;

			public class StringValue
			{
				public string valueAttribute;
			}

			public class DoubleValue
			{
				public double valueAttribute;
			}

			public class StringList
			{
				public List<string> valueAttribute;
			}
		}

		#endregion

		#region helpers

		/// <summary>
		/// Maps the team name, which MatchmakingData.Deserialize copies onto each player: "gold"
		/// gives Red and "none" gives None, while "blue" or any other name gives Blue.
		/// </summary>
		[JsonIgnore]
		public Team.Color teamColor
		{
			get
			{
				Team.Color color;
				switch (team)
				{
					case "gold": color = Team.Color.Red; break;
					case "blue": color = Team.Color.Blue; break;
					case "none": color = Team.Color.None; break;
					default: color = Team.Color.Blue; break;
				}
				return color;
			}
		}

		[JsonIgnore]
		public WebService.Model.PreferredRole preferredRole
		{
			get
			{
				// Uses only the first listed preference, and any value other than worker, either
				// or queen falls back to Either.
				string preference = attributes.preferredRole.valueAttribute[0];

				WebService.Model.PreferredRole result;
				switch (preference)
				{
					case "worker":
						result = WebService.Model.PreferredRole.Worker;
						break;
					case "either":
						result = WebService.Model.PreferredRole.Either;
						break;
					case "queen":
						result = WebService.Model.PreferredRole.Queen;
						break;
					default:
						// Should be "either", won't be anything else
						result = WebService.Model.PreferredRole.Either;
						break;
				}

				return result;
			}
		}

		[JsonIgnore]
		public double skill
		{
			get
			{
				double skill_ = 0.0;
				if (attributes.skill != null)	// Custom matches might not have skill values
					skill_ = attributes.skill.valueAttribute;

				return skill_;
			}
		}

		[JsonIgnore]
		public bool partyLeader
		{
			// A party leader only when the attribute exists and its value is exactly "True"; other
			// casing counts as false.
			get { return attributes.partyLeader != null && attributes.partyLeader.valueAttribute == "True"; }
		}

		[JsonIgnore]
		public string preferredRoleString
		{
			get { return attributes.preferredRole.valueAttribute[0]; }
		}

		[JsonIgnore]
		public string partyId
		{
			get { return attributes.partyId.valueAttribute; }
		}

		#endregion
	}

	public class MatchmakingTeam
	{
		public string name;
		public List<MatchmakingPlayer> players;
	}

	public class MatchmakingData
	{
		public string matchmakingConfigurationArn;
		public List<MatchmakingTeam> teams;

		/// <summary>
		/// After parsing, each player's team field is set from the team that lists it, which
		/// teamColor relies on; null JSON gives null.
		/// </summary>
		public static MatchmakingData Deserialize(string json)
		{
			var data = JsonConvert.DeserializeObject<MatchmakingData>(json);
			if (data != null)
			{
				foreach (var t in data.teams)
				{
					foreach (var p in t.players)
					{
						p.team = t.name;
					}
				}
			}
			return data;
		}

		/// <summary>
		/// Scans every team without stopping early, so with a duplicate player id the last match is
		/// returned; null means not found.
		/// </summary>
		public MatchmakingPlayer GetPlayerByPlayerId(string playerId)
		{
			MatchmakingPlayer reservedPlayer = null;
			foreach (var mmTeam in teams)
			{
				foreach (var mmPlayer in mmTeam.players)
				{
					if (mmPlayer.playerId == playerId)
						reservedPlayer = mmPlayer;
				}
			}
			return reservedPlayer;
		}
	}

	/// <summary>
	/// The server's record of one network client: its actor number, client index, handshake data
	/// and the snapshot and disconnect counters used by the main loop.
	/// </summary>
	public class Actor
	{

		public ActorState state;
		public int actorNr;
		public int[] inputIDs;
		public List<ConnectionHandshake.Player> players = new List<ConnectionHandshake.Player>();
		public bool isSpectator;
		public string nickname;
		public int ticksSinceSnapshot = 0;
		/// <summary>
		/// Zero means no disconnect is scheduled; SendErrorCode sets it to a future
		/// totalTimeElapsed.
		/// </summary>
		public double disconnectAt = 0;
		public int clientIndex;

		public string actorType
		{
			get
			{
				if (!isSpectator)
					return "Actor"; 
				else
					return "Spectator";
			}
		}

		/// <summary>
		/// Falls back to the actor number as text when no nickname was received.
		/// </summary>
		public string actorName
		{
			get
			{
				if (nickname == null)
					return (actorNr).ToString();
				return nickname;
			}
		}

		public string actorDesignation { get { return actorType + " " + actorName; } }

	}

	/// <summary>
	/// Data for an ActorJoined event, letting HandleActorJoin run on the main loop with the
	/// reservations chosen elsewhere.
	/// </summary>
	public struct ActorJoinedServerEvent
	{
		public Actor actor;
		public List<ReservedPlayer> reservedPlayers;

		public ActorJoinedServerEvent(Actor actor, List<ReservedPlayer> reservedPlayers)
		{
			this.actor = actor;
			this.reservedPlayers = reservedPlayers;
		}
	}

	public class MatchData
	{
		public MatchmakingData matchmakingData;
		public string gameSessionId;
		public string matchmakingConfigurationArn;
		public MatchType matchType;

		/// <summary>
		/// Takes the fourth colon-separated field of gameSessionId; for "p0:p1:p2:p3:rest" that is
		/// "p3". With fewer than four fields it returns null.
		/// </summary>
		public string GetRegion()
		{
			string region = null;
			string[] splitArn = gameSessionId.Split(':');
			if (splitArn.Length >= 4)
				region = splitArn[3];

			return region;
		}
	}

	#endregion
	}
}
