/*
 * Enums for user reporting: the platform type, Default or Async, and the states from Idle through
 * SubmittingForm.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public enum UserReportingPlatformType
{
	Default,
	Async
};

public enum UserReportingState
{
	Idle,
	CreatingUserReport,
	ShowingForm,
	SubmittingForm,
}
