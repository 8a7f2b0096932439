/*
 * Debug component that stays inactive until Initialize enables it, fetching the AI manager only in
 * local matches, and draws yellow gizmo arrows with heads built from the segment direction.
 */
using System;
using System.Collections.Generic;
using GameLogic;
using GameLogic.AI;
using GameLogic.Utility;
using BradeVik.KillerQueenX;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class AIGraphVisualizer : MonoBehaviour
{
	public bool showRunnerGraph;
	public bool showFlyingGraph;
	public bool showBotPath;
	public MatchClient currentClient;
	public GameState currentGameState;

	private Dictionary<int, Color> pathColors = new Dictionary<int, Color>();
	private AIManager aIManager;

	void Awake()
	{
		gameObject.SetActive(false);
	}

	public void Initialize()
	{
		if (GameManager.GMInstance.isLocalMatch)
		{
			// Stays null when the match is not local.
			aIManager = GameManager.GMInstance.localSim.game.aiManager;
		}

		gameObject.SetActive(true);
	}

	private Vector3 GetPointAngle(Vector3 p, float angle)
	{
		// Each barb is a quarter of the segment length; negating the direction rotated by 30
		// degrees points it back from the tip.
		float m = 0.25f * p.magnitude;
		float a = Mathf.Atan2(p.y, p.x) + (angle * Mathf.Deg2Rad);
		return -m * new Vector3(Mathf.Cos(a), Mathf.Sin(a));
	}

	private void DrawArrow(Vector3 p1, Vector3 p2)
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(p1, p2);
		var d = p2 - p1;
		var a1 = GetPointAngle(d, 30);
		var a2 = GetPointAngle(d, -30);
		// p1 + d equals p2, so each barb hangs off the arrow tip.
		Gizmos.DrawLine(p2, a1 + p1 + d);
		Gizmos.DrawLine(p2, a2 + p1 + d);
	}
}
