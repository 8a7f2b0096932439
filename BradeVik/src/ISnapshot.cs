/*
 * Intro shows an end-game snapshot with the winning team, and Outro ends that display.
 */
using GameLogic;
using UnityEngine;

public interface ISnapshot
{
	void Intro(GameState.EndGameSnapshot snapshot, Team winningTeam);
	void Outro();
}
