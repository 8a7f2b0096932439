/*
 * Stores copies of game states in a reused ring of GameState objects, keyed by sim tick, so a
 * later lookup can find the state an actor saw at a given tick.
 */
using System;

namespace GameLogic.Utility
{
    public class GameHistory : CircularBuffer<GameState>
    {
        public GameHistory(int maxHistory) : base(maxHistory)
        {
        }

        /// <summary>
        /// Returns the first stored state in which the given actor has this sim tick, or null;
        /// states without that actor are skipped.
        /// </summary>
        public GameState GameStateForActorSimTick(int actorNr, uint simTick)
        {
            for (int i = 0; i < count; i++)
            {
                GameState gameState = circularBuffer[i];
                Actor serverActor = gameState.GetActor(actorNr);
                if (serverActor != null && serverActor.simTick == simTick)
                {
                    return gameState;
                }
            }
            return null;
        }

        public GameState AddHistory(GameState gameState)
        {
            // A state already stored for the same server tick is overwritten in place, so each
            // tick appears at most once.
            GameState gameStateCopy = GameStateForActorSimTick(Game.ServerActorNr, gameState.GetActor(Game.ServerActorNr).simTick);
			
			if(gameStateCopy != null)
			{
				gameState.CopyTo(gameStateCopy);			
			}
			else
			{	
	            gameStateCopy = Add();
	            gameState.CopyTo(gameStateCopy);
			}

            return gameStateCopy;
        }
    }
}
