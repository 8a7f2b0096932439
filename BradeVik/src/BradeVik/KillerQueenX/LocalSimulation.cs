/*
 * Runs the server game logic inside this process. Each incoming bit stream is decoded into a
 * pooled list of server commands and queued under the sending actor's number. Tick hands every
 * queued batch to the game, advances it, then returns the lists to the pool. The calls run in the
 * order: ReceiveCommands any number of times, then Tick, then EndFrame to clear the game's client
 * commands.
 */
using System.Collections.Generic;
using GameLogic;
using GameLogic.ServerCommands;
using GameLogic.Utility;
using BradeVik.KillerQueenX.Utility;
using Logger = BradeVik.KillerQueenX.Utility.Logger;

namespace BradeVik.KillerQueenX 
{
    public class LocalSimulation
    {
        /// <summary>
        /// Maps each actor number to that actor's command batches in arrival order; a key is added
        /// on the actor's first batch and is later only emptied, never removed.
        /// </summary>
        public Dictionary<int, List<List<ServerCommand>>> serverCommandsBySender { get; private set; }

        public Game game;
        ServerCommandSerializer serverCommandSerializer = new ServerCommandSerializer();
        /// <summary>
        /// Supplies the lists that ReceiveCommands fills; they go back through Free when a queue is
        /// cleared.
        /// </summary>
        private ObjectPool<List<ServerCommand>> serverCommandPool = ObjectPoolFactory.Create<List<ServerCommand>>();

        public LocalSimulation()
        {
            serverCommandsBySender = new Dictionary<int, List<List<ServerCommand>>>();
            game = new Game(new Logger("Server"), GamePlatform.Instance, GameManager.GMInstance.stringSanitizer);
        }

        public void RemoveActor(int actorNr)
        {
            game.RemoveActor(actorNr, false);
            // The queue is indexed directly, so the actor must have sent at least one batch before
            // this call or the dictionary throws KeyNotFoundException.
            serverCommandsBySender[actorNr].Clear();
        }
        public void ReceiveCommands(BitStreamReader bitStreamReader, int actorNr)
        {
            List<ServerCommand> inputCommands = serverCommandPool.New();
            serverCommandSerializer.Deserialize(bitStreamReader, inputCommands);
            QueueInput(inputCommands, actorNr);
        }

        public GameState Tick(float dT)
        {
            // Commands are processed before ClearInputQueue frees their lists, because the pool
            // can hand a freed list out again.
            game.ProcessCommands(serverCommandsBySender);
            game.Tick(dT);
            ClearInputQueue();
            return null;
        }

        public void EndFrame()
        {
            game.ClearClientCommands();
        }

        private void QueueInput(List<ServerCommand> inputCommands, int actorNr)
        {
            if (!serverCommandsBySender.ContainsKey(actorNr))
            {
                List<List<ServerCommand>> actorInputQueue = new List<List<ServerCommand>>();
                serverCommandsBySender[actorNr] = actorInputQueue;
            }
            serverCommandsBySender[actorNr].Add(inputCommands);
        }

        private void ClearInputForActor(int actorNr)
        {
            foreach (List<ServerCommand> inputCommands in serverCommandsBySender[actorNr])
            {
                serverCommandPool.Free(inputCommands);
            }
            serverCommandsBySender[actorNr].Clear();
        }

        private void ClearInputQueue()
        {
            foreach (List<List<ServerCommand>> inputQueue in serverCommandsBySender.Values)
            {
                foreach (List<ServerCommand> inputCommands in inputQueue)
                {
                    serverCommandPool.Free(inputCommands);
                }
                inputQueue.Clear();
            }
        }
    }
}
