/*
 * Smooths the visible jump when a new prediction moves an entity. CalculateCorrections measures
 * the offset from the previous predicted position to the current one. CalculatePosition then draws
 * the entity at the current position plus that offset, shrinking it linearly to zero over runTime
 * as Time.deltaTime accumulates. The fields are changed in place, so the methods must be called on
 * the stored struct and not on a copy.
 */
using BradeVik.KillerQueenX;
using UnityEngine;

public struct PredictionCorrection
{
  //using the error to guide rendering
  public GameLogic.Math.Vector2 errorNormal;
  public float errorMagnitude;
  public float runTime;
  public float currentTime;

  public void Reset()
  {
    errorNormal = GameLogic.Math.Vector2.zero;
    errorMagnitude = 0f;
    runTime = 0f;
    currentTime = 0f;
  }

  /// <summary>
  /// The correction lasts magnitude/5 seconds, capped at 0.5. For example, an error of 1 lasts 0.2
  /// s, while an error of 4 would need 0.8 s and is capped at 0.5 s.
  /// </summary>
  public void SetError(GameLogic.Math.Vector2 errorNormal, float errorMagnitude)
  {
    this.errorNormal = errorNormal;
    this.errorMagnitude = errorMagnitude;
    this.currentTime = 0f;

    float speed = 5.0f;
    float maxRunTime = 0.5f;
    runTime = Mathf.Min(errorMagnitude / speed, maxRunTime);
  }

  public void CalculateCorrections(GameLogic.Entity previousPrediction, GameLogic.Entity currentPrediction)
  {
    if (currentPrediction == null)
    {
      return;
    }

    if (previousPrediction == null)
    {
      return;
    }

    // A correction is started only when the position changed and tweenBreak matches. If tweenBreak
    // differs, the stored error is left unchanged.
    if (previousPrediction != null && previousPrediction.pos != currentPrediction.pos && previousPrediction.tweenBreak == currentPrediction.tweenBreak)
    {
      GameLogic.Math.Vector2 displacement = previousPrediction.pos - currentPrediction.pos;
      GameLogic.Math.Vector2 normal = displacement.normalized;
      float magnitude = displacement.magnitude;
      this.SetError(normal, magnitude);

      if (magnitude > 5f) //Dash movement can be quite far apart between one server tick to another so if we detect its a dash move we can jump the queen to her location
      {
        runTime = 0;
      }
    }
  }

  /// <summary>
  /// For example, with errorMagnitude 2, runTime 0.4 and currentTime 0.1, progress is 0.75 and the
  /// entity is drawn 1.5 units along errorNormal from its true position. Once currentTime reaches
  /// runTime, runTime is zeroed and later calls return the position unchanged.
  /// </summary>
  public GameLogic.Math.Vector2 CalculatePosition(GameLogic.Entity currentState)
  {
    
    GameLogic.Math.Vector2 originalPosition = currentState.pos;
    GameLogic.Math.Vector2 correctedPosition = originalPosition;

    if(runTime > 0)
    {
      if (currentTime < runTime)
      {
        var progress = 1f - (currentTime / runTime);
        var correctionMag = errorMagnitude * progress;
        correctedPosition = originalPosition + (errorNormal * correctionMag);
        currentTime += Time.deltaTime;
      }
      else
        this.runTime = 0;
    }
    

    


    return correctedPosition;
  }
}
