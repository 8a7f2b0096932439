/*
 * Drives the gameplay camera. Each LateUpdate it reapplies the default 16:9-fitted view unless
 * something has locked the camera; if the debug controls or player-follow have taken over, it only
 * clamps the view inside the configured viewBounds. Screen shake and the end-game hex set
 * cameraLocked so that reset is skipped while they animate. StartEndGameAnimation stores targets
 * in endGameAnimation and plays a victory sound. The hex clip then moves and resizes from the view
 * onto the hex center, after which the camera zooms in and the match score UI is shown. CloseHex
 * and OpenHexToWorld reuse the stored hex end values, and OpenHexToWorld finishes with Reset.
 */
using DG.Tweening;
using GameLogic;
using GameLogic.Utility;
using UnityEngine;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Extensions;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Orthographic half-height for a 16:9 view; SetCameraToDefault scales it for other aspects,
    /// and StartEndGameAnimation derives its zoom factor from it.
    /// </summary>
    public const float defaultCameraSize = 12.27f;

    enum EndGameActorWinState
    {
        WinningTeam,
        LosingTeam
    }

    enum EndGameAnimationState
    {
        None,
        Hex,
        CameraZoom
    }

    /// <summary>
    /// Targets for the end-game sequence, filled by StartEndGameAnimation and read by the hex and
    /// zoom tweens and by CloseHex and OpenHexToWorld.
    /// </summary>
    struct EndGameAnimation
    {
        public Vector3 cameraPos;
        public float cameraZoom;
        
        public Vector3 hexStartPos;
        public Vector3 hexEndPos;
        
        public float hexStartRadius;
        public float hexEndRadius;

        public EndGameActorWinState actorWinState;
    }

    private Camera mainCamera;

    private HexClip hexClip;

    /// <summary>
    /// True while a shake or the end-game hex is running; LateUpdate then skips the per-frame reset
    /// to default so the tweened position is not overwritten.
    /// </summary>
    private bool cameraLocked;

    private Rect viewBounds;

    private Vector3 defaultCameraPos;

    private EndGameAnimation endGameAnimation;
    private Tweener cameraShake;

    /// <summary>
    /// Set by StartEndGameAnimation and cleared by Reset; lets CameraShakeComplete start the hex
    /// once a shake ends.
    /// </summary>
    private bool endGame;


    void Start()
    {
        // A zero-duration scale tween to the current scale gives cameraShake a value before
        // CameraShake is first called, so StartEndGameAnimation can Kill it.
        cameraShake = transform.DOScale(transform.localScale, 0);
        hexClip = gameObject.GetComponentInChildren<HexClip>();
        hexClip.gameObject.SetActive(false);
        mainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
        // Captured before SetCameraToDefault, which moves the camera to this position.
        defaultCameraPos = mainCamera.transform.position;
        SetCameraToDefault(mainCamera);
        viewBounds = Game.gameConfiguration.hex.viewBounds.ToUnityRect();
    }

    /// <summary>
    /// Returns the combined collider bounds of the entities that matter for framing, with success
    /// telling whether any were found.
    /// </summary>
    private Rect GetBoundingRectAroundImportantObjects(MatchManager matchManager, out bool success)
    {
        success = false;
        GameLogic.Math.Vector2 min = new GameLogic.Math.Vector2(float.MaxValue, float.MaxValue);
        GameLogic.Math.Vector2 max = new GameLogic.Math.Vector2(float.MinValue, float.MinValue);


        GameLogic.GameState gs = matchManager.currentGameState;

        // Scans a fixed 500 entity slots; only in-use player entities and transform gates that are
        // occupied or activating widen the rectangle.
        for (int i = 0; i < 500; ++i)
        {
            GameLogic.Entity e = gs.entities[i];
            if(e.inUse)
            {

                if(e.isPlayerEntity || ((e.isOccupied || e.isActivating) && e.isTransformGate))
                {
                    min = GameLogic.Math.Vector2.Min(min, e.colliderRect.min);
                    max = GameLogic.Math.Vector2.Max(max, e.colliderRect.max);
                    success = true;
                }
            }
        }

        // With no match, success stays false and min/max still hold the MaxValue/MinValue seeds,
        // so the rectangle is inverted and should not be used.
        return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }


    public void Reset()
    {
        hexClip.gameObject.SetActive(false);
        endGame = false;
    }

    /// <summary>
    /// Orthographic size is half the view height. Example: size 12.27, aspect 16/9, camera at the
    /// origin gives x -21.81, y -12.27, width 43.63, height 24.54.
    /// </summary>
    public Rect GetCameraBounds(Camera camera)
    {
        float cameraHeight = camera.orthographicSize * 2;
        float cameraWidth = cameraHeight * camera.aspect;
        Vector3 bottomLeft = camera.transform.position - new Vector3(cameraWidth * 0.5f, cameraHeight * 0.5f, 0);
        return new Rect(
            bottomLeft.x, 
            bottomLeft.y, 
            cameraWidth, 
            cameraHeight);
    }

    public void StartEndGameAnimation(GameState gameState)
    {
        if (gameState.matchState.endGameState.endGameSnapshot != GameState.EndGameSnapshot.None) {
            Debug.Log("---- SNAPSHOT: " + gameState.matchState.endGameState.endGameSnapshot);
        }

        endGame = true;

        endGameAnimation = new EndGameAnimation();

        // The local client's team colour is compared with the winning team recorded in the
        // end-game state.
        if (gameState.GetActorTeamColor(MatchManager.Instance.currentClient.actorNr) == gameState.matchState.endGameState.team)
        {
            endGameAnimation.actorWinState = EndGameActorWinState.WinningTeam;
        }
        else
        {
            endGameAnimation.actorWinState = EndGameActorWinState.LosingTeam;
        }

        float cameraHeight = Camera.main.orthographicSize * 2;
        // Width comes from the screen pixel ratio rather than camera.aspect; at 1920x1080 and size
        // 12.27 the rectangle is about 43.63 by 24.54 around the camera.
        float cameraWidth = cameraHeight * Screen.width / Screen.height;


        Rect cameraRect = new Rect(Camera.main.transform.position.x - cameraWidth / 2.0f, Camera.main.transform.position.y - cameraHeight / 2.0f, cameraWidth, cameraHeight);
        Vector3 hexCenter = gameState.matchState.endGameState.hexCenter.ToUnityV2();
 
        float targetHeight = 6.135f;
        float cameraZoomFactor = targetHeight / defaultCameraSize;
        float fudgeFactor = 0.9f;
        // 6.135 / 12.27 = 0.5, so the final zoom shows half the default height; 0.9 × 0.5 = 0.45
        // is then added to the hex center's y as the camera target's upward offset.
        float cameraMoveLerpAlpha = fudgeFactor * cameraZoomFactor;
        float hexRadius = Game.gameConfiguration.hex.radius;
        


        Vector3 newCameraPos = new Vector3(hexCenter.x, hexCenter.y + cameraMoveLerpAlpha, Camera.main.transform.position.z);

        endGameAnimation.cameraPos = newCameraPos;
        endGameAnimation.cameraZoom = targetHeight;

        // The hex starts at the default camera position with a radius that HexUtility.FitToRect
        // derives from the current view rectangle, and ends at the hex center with the configured
        // hex radius.
        endGameAnimation.hexStartPos = defaultCameraPos;
        endGameAnimation.hexEndPos = hexCenter;

        endGameAnimation.hexStartRadius = HexUtility.FitToRect(cameraRect.ToGLRect());
        endGameAnimation.hexEndRadius = hexRadius;

        // Every win condition plays a victory sound and ends the level sequence; any other
        // condition falls back to the military sound.
        switch(gameState.matchState.endGameState.winCondition)
        {
            case GameState.WinCondition.Military:
                SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.victoryMilitary), 0, MatchManager.EntityRelation.None);
                SoundManager.EndLevelSequence();
                break;
            case GameState.WinCondition.Economy:
                SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.victoryEconomic), 0, MatchManager.EntityRelation.None);
                SoundManager.EndLevelSequence();
                break;
            case GameState.WinCondition.Snail:
                SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.victorySnail), 0, MatchManager.EntityRelation.None);
                SoundManager.EndLevelSequence();
                break; 
            default:
                SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.victoryMilitary), 0, MatchManager.EntityRelation.None);
                SoundManager.EndLevelSequence();
                break;
        }

        // Non-military wins start the hex at once. Kill(false) does not complete the shake, so
        // CameraShakeComplete is not invoked and cameraLocked is cleared here instead. A military
        // win only sets endGame here, so its hex starts when CameraShakeComplete next runs.
        if (gameState.matchState.endGameState.winCondition != GameState.WinCondition.Military)
        {
            if(cameraLocked)
            {
                cameraShake.Kill(false);
                cameraLocked = false;
            }

            EnterEndGameAnimationState(EndGameAnimationState.Hex);
        }
    }
    
    /// <summary>
    /// Called every frame by the Hex tween with t eased by OutCubic from 0 to 1; moves the clip
    /// from hexStartPos to hexEndPos and blends the radius from start to end.
    /// </summary>
    private void UpdateHex(float t)
    {
        Vector3 center = Vector3.Lerp(endGameAnimation.hexStartPos, endGameAnimation.hexEndPos, t);
        // GameLogic.Math.Mathf.Lerp takes t as its middle argument, not the last.
        float radius = GameLogic.Math.Mathf.Lerp( endGameAnimation.hexStartRadius, t, endGameAnimation.hexEndRadius);

        hexClip.SetPositionAndRadius(center, radius);
    }

    /// <summary>
    /// Linear 0.5 s tween from 0 to 1; onComplete runs after the last update.
    /// </summary>
    public void CloseHex(System.Action onComplete)
    {
        float t = 0;

        float duration = 0.5f;
        DOTween.To( () => t,  x=> t = x, 1, duration).SetEase(Ease.Linear).OnUpdate(() =>
        {
            // The hex shrinks from the end radius to 0 at the end position over 0.5 s.
            CloseHexUpdate(t);
        }).OnComplete(() =>
        {
            CloseHexOnComplete(onComplete);
        }).Play();
    }

    private void CloseHexOnComplete(System.Action onComplete)
    {
        onComplete();
    }

    private void CloseHexUpdate(float t)
    {
        float radius = GameLogic.Math.Mathf.Lerp(endGameAnimation.hexEndRadius, t, 0);

        hexClip.SetPositionAndRadius(endGameAnimation.hexEndPos, radius);
    }

    /// <summary>
    /// Removes the score UI and restores the default camera. It then grows the hex from radius 0 at
    /// the world origin, keeping the stored end z, over one second. When done, onComplete runs and
    /// Reset hides the clip.
    /// </summary>
    public void OpenHexToWorld(System.Action onComplete)
    {
        MatchManager.Instance.DestroyMatchScoreUI();

        SetCameraToDefault(mainCamera);
        Vector3 hexCenter = new Vector3(0, 0, endGameAnimation.hexEndPos.z);
        hexClip.SetPositionAndRadius(hexCenter, 0);

        float t = 0;

        float duration = 1.0f;
        DOTween.To( () => t,  x=> t = x, 1, duration).SetEase(Ease.Linear).OnUpdate(() =>
        {
            OpenHexToWorldUpdate(t);
        }).OnComplete(() =>
        {
            OpenHexToWorldComplete(onComplete);
        }).Play();
    }

    private void OpenHexToWorldComplete(System.Action onComplete)
    {
        // onComplete runs before Reset, so the clip is still active and endGame still set during
        // the callback.
        onComplete();
        Reset();
    }

    private void OpenHexToWorldUpdate(float t)
    {
        // With the middle-argument convention, the radius rises linearly from 0 toward 50 as t
        // goes from 0 to 1.
        float radius = GameLogic.Math.Mathf.Lerp(0, t, 50);
        Vector3 hexCenter = new Vector3(0, 0, endGameAnimation.hexEndPos.z);

        hexClip.SetPositionAndRadius(hexCenter, radius);
    }

    void OnHexAnimationEnd()
    {
        EnterEndGameAnimationState(EndGameAnimationState.CameraZoom);
    }

    void OnEndGameAnimationComplete()
    {
        MatchManager.Instance.matchScoreUI.Show();
    }

    /// <summary>
    /// Hex locks the camera, shows the clip and runs a 0.5 s OutCubic tween that ends in
    /// OnHexAnimationEnd, which enters CameraZoom. CameraZoom starts a 1.5 s size tween and a 0.5 s
    /// move together; only the zoom's completion shows the score UI, so the move finishes first.
    /// </summary>
    void EnterEndGameAnimationState(EndGameAnimationState state)
    {
        switch(state)
        {
            case EndGameAnimationState.Hex:
                cameraLocked = true;
                hexClip.gameObject.SetActive(true);

                float t = 0;
                float duration = 0.5f;
                DOTween.To(() => t, x => t = x, 1, duration).SetEase(Ease.OutCubic).OnUpdate(() =>
                {
                    UpdateHex(t);
                }).OnComplete(() =>
                {
                    OnHexAnimationEnd();
                }).Play();
                break;

            case EndGameAnimationState.CameraZoom:

                // OutBack briefly overshoots past the target size before settling on it.
                var zoomTween = Camera.main.DOOrthoSize(endGameAnimation.cameraZoom, 1.5f).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    OnEndGameAnimationComplete();
                });

                var posTween = Camera.main.transform.DOMove(endGameAnimation.cameraPos, 0.5f).SetEase(Ease.OutCubic);

                zoomTween.Play();
                posTween.Play();
                break;
        }
    }


    /// <summary>
    /// Bounds are measured once before any change. If the view is wider or taller than viewBounds,
    /// both opposite checks fire and the min-side one, run last, decides that axis.
    /// </summary>
    private void ClipCameraToScreenBounds(Camera camera)
    {
        Rect cameraBounds = GetCameraBounds(camera);
        Vector3 pos = camera.transform.position;

        if(cameraBounds.xMax > viewBounds.xMax)
        {
            pos.x = viewBounds.xMax - cameraBounds.width * 0.5f;
            camera.transform.position = pos;
        }
        if(cameraBounds.xMin < viewBounds.xMin)
        {
            pos.x = viewBounds.xMin + cameraBounds.width * 0.5f;
            camera.transform.position = pos;
        }
        if(cameraBounds.yMax > viewBounds.yMax)
        {
            pos.y = viewBounds.yMax - cameraBounds.height * 0.5f;
            camera.transform.position = pos;
        }
        if(cameraBounds.yMin < viewBounds.yMin)
        {
            pos.y = viewBounds.yMin + cameraBounds.height * 0.5f;
            camera.transform.position = pos;
        }
    }

    /// <summary>
    /// Shake strength comes from config (xPos, yPos) with vibrato 10, randomness 90 and snapping
    /// on; cameraLocked keeps LateUpdate from resetting the camera mid-shake.
    /// </summary>
    public void CameraShake()
    {
        cameraLocked = true;
        Vector3 pos = new Vector3(Game.gameConfiguration.screenShake.xPos, Game.gameConfiguration.screenShake.yPos);
        cameraShake = Camera.main.DOShakePosition(Game.gameConfiguration.screenShake.duration, pos, 10, 90, true).OnComplete(()=> {  CameraShakeComplete(); });
        cameraShake.Play();
    }

    /// <summary>
    /// Runs from the shake tween's OnComplete; if the end game has begun, the hex sequence starts
    /// here, which is how a military win reaches it.
    /// </summary>
    public void CameraShakeComplete()
    {
        cameraLocked = false;

        if (endGame)
        {
            EnterEndGameAnimationState(EndGameAnimationState.Hex);
        }
    }

    /// <summary>
    /// Keeps the visible width of a 16:9 view: size = 12.27 × (16/9) / aspect. At 4:3 that is 12.27
    /// × 1.333 ≈ 16.36, so the same 43.6-unit width shows more height.
    /// </summary>
    public void SetCameraToDefault(Camera camera)
    {
        float targetAspect = 16.0f / 9.0f;

        float desiredAspect = camera.aspect;
        float scale = targetAspect / desiredAspect;

        camera.orthographicSize = defaultCameraSize * scale;
        SetCameraPos(camera, defaultCameraPos);
    }

    public void SetCameraPos(Camera camera, Vector3 pos)
    {
        // Only x and y are taken from pos; the camera keeps its current z depth.
        camera.transform.position = new Vector3(pos.x, pos.y, camera.transform.position.z);
    }
    
    /// <summary>
    /// Cleared by any debug-camera action or by following a player, and set back by R. While true,
    /// LateUpdate forces the default view each frame; otherwise it only clamps to viewBounds.
    /// </summary>
    private bool useDefaultCamera = true;
    void LateUpdate()
    {
        MatchManager mm = MatchManager.Instance;
        GameManager gm = GameManager.GMInstance;
        
        // With a nonzero actor number, the camera tracks that player's visuals each frame. If the
        // player no longer exists, the follow target is cleared; a dead player leaves the camera
        // where it is.
        if (gm != null && mm != null && gm.debugCamFollowPlayerActorNr != 0)
        {
            Game gameLogic = mm.currentClient.gameLogic;
            
            if (gameLogic.gameState.GetPlayer(gm.debugCamFollowPlayerActorNr, gm.debugCamFollowPlayerInputID) == null)
            {
                gm.debugCamFollowPlayerActorNr = 0;
                gm.debugCamFollowPlayerInputID = 0;
            }
            else
            {
                var player = gameLogic.gameState.GetEntityByActorNr(gm.debugCamFollowPlayerActorNr, gm.debugCamFollowPlayerInputID);
                if (player != null)
                {
                    var playerVisuals = mm.GetGameObjectByEntityID(player.id);
                    if (playerVisuals != null)
                    {
                        if (!player.died)
                        {
                            useDefaultCamera = false;
                            
                            if (player != null)
                            {
                                SetCameraPos(mainCamera, playerVisuals.transform.position);
                            }
                        }
                    }
                }
            }
        }
        
        if (gm.cvars.debugCam)
        {
            float moveSpeed = 0.05f;
            
            float zoomSpeed = 0.1f;
            
            bool leftShiftKey = false;

            // Holding left shift doubles the move speed to 0.1 per frame and makes = or - zoom
            // continuously by 0.1 per frame. Without shift, releasing = halves the size and
            // releasing - doubles it.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                moveSpeed = 0.1f;
                leftShiftKey = true;
            }
            
            if (leftShiftKey)
            {
                if (Input.GetKey(KeyCode.Equals))
                {
                    mainCamera.orthographicSize -= zoomSpeed;
                    useDefaultCamera = false;
                }
                else if (Input.GetKey(KeyCode.Minus))
                {
                    mainCamera.orthographicSize += zoomSpeed;
                    useDefaultCamera = false;
                }
            }
            else
            {
                if (Input.GetKeyUp(KeyCode.Equals))
                {
                    mainCamera.orthographicSize *= 0.5f;
                    useDefaultCamera = false;
                }
                else if (Input.GetKeyUp(KeyCode.Minus))
                {
                    mainCamera.orthographicSize *= 2.0f;
                    useDefaultCamera = false;
                }
            }

                // WASD moves the camera each frame and cancels any player follow.
                if (Input.GetKey(KeyCode.W))
                {
                    mainCamera.transform.position += new Vector3(0, moveSpeed, 0);
                    gm.debugCamFollowPlayerActorNr = 0;
                    gm.debugCamFollowPlayerInputID = 0;
                    useDefaultCamera = false;
                }
                if (Input.GetKey(KeyCode.D))
                {
                    mainCamera.transform.position += new Vector3(moveSpeed, 0, 0);
                    gm.debugCamFollowPlayerActorNr = 0;
                    gm.debugCamFollowPlayerInputID = 0;
                    useDefaultCamera = false;
                }
                if (Input.GetKey(KeyCode.S))
                {
                    mainCamera.transform.position += new Vector3(0, -moveSpeed, 0);
                    gm.debugCamFollowPlayerActorNr = 0;
                    gm.debugCamFollowPlayerInputID = 0;
                    useDefaultCamera = false;
                }
                if (Input.GetKey(KeyCode.A))
                {
                    mainCamera.transform.position += new Vector3(-moveSpeed, 0, 0);
                    gm.debugCamFollowPlayerActorNr = 0;
                    gm.debugCamFollowPlayerInputID = 0;
                    useDefaultCamera = false;
                }
                // R returns to the automatic default view. Z restores the default size but keeps
                // the current position. P jumps to defaultCameraPos without re-enabling the
                // default view, so the camera stays clamped rather than reset.
                if (Input.GetKeyUp(KeyCode.R))
                {
                    gm.debugCamFollowPlayerActorNr = 0;
                    gm.debugCamFollowPlayerInputID = 0;
                    useDefaultCamera = true;
                }
                else if (Input.GetKeyUp(KeyCode.Z))
                {
                    Vector3 cameraPos = mainCamera.transform.position;
                    SetCameraToDefault(mainCamera);
                    SetCameraPos(mainCamera, cameraPos);
                }
                else if (Input.GetKeyUp(KeyCode.P))
                {
                    gm.debugCamFollowPlayerActorNr = 0;
                    gm.debugCamFollowPlayerInputID = 0;
                    mainCamera.transform.position = defaultCameraPos;
                }
            }
            
        // Runs after the debug input so its result wins: the default view unless the camera is
        // locked, otherwise a clamp to viewBounds.
        if (useDefaultCamera)
        {
            if(!cameraLocked)
            {
                SetCameraToDefault(mainCamera);
            }
        }
        else
        {
            ClipCameraToScreenBounds(mainCamera);
        }
    }
}
