/*
 * Builds and animates the screen shown before each game of a match. Init takes the combined match
 * points as the index of the game about to start. It then shows either a stored background or a
 * coloured overlay of the level, and outside the tutorial it adds one frame per map in the pool
 * plus the score badges. PlayIntro and PlayFrameIntroAnims drive the animations afterwards, using
 * currentGameNumber and frameAnimators as Init left them. isActive, outroPlaying and outroComplete
 * are plain flags that this class sets and exposes but does not read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class NextLevel : MonoBehaviour
{
    public Sprite[] blueScoreSprites;
    public Sprite[] goldScoreSprites;
    public Sprite[] blackScoreSprites;
    
    [SerializeField] Image background;
    [SerializeField] Image levelOverlay;
    [SerializeField] GameObject frame;
    [SerializeField] GameObject parent;
    [SerializeField] Animator _animator;

    bool _isActive;
    public bool isActive
    {
        get{return _isActive;}
    }

    bool isTutorial;

    List<Animator> frameAnimators = new List<Animator>();

    [HideInInspector] public bool outroPlaying;
    [HideInInspector] public bool outroComplete;

    int currentGameNumber;

    public void Init(GameLogic.GameState gameState)
    {
        _isActive = false;
        Sprite bg = null;

        // Two points each gives game index 4, so the background comes from nextLevelSprites[3].
        currentGameNumber = gameState.redTeam.matchPoints + gameState.blueTeam.matchPoints;

        if (currentGameNumber > 0)
            bg = GameManager.GMInstance.nextLevelSprites[currentGameNumber - 1];

        // When there is no stored sprite, or on the first game, the parent is hidden and the level
        // image is shown tinted gold for ranked matches and blue otherwise; any stored sprites are
        // cleared.
        if (bg == null)
        {
            parent.SetActive(false);
            levelOverlay.gameObject.SetActive(true);
            GameManager.GMInstance.ClearNextLevelSprites();
            var level = GameLogic.Level.GetLevelById(GameManager.GMInstance.levelId);
			Sprite levelOverlaySprite = LevelUtility.GetColoredBackgroundImage(gameState.matchType == GameLogic.MatchType.Ranked ? LevelUtility.Color.Gold : LevelUtility.Color.Blue, level, out var colorData);

			if (levelOverlaySprite != null) {
				levelOverlay.sprite = levelOverlaySprite;
				colorData.PushValues(levelOverlay);
			}
        }else
        {
            frame.gameObject.SetActive(false);
            levelOverlay.gameObject.SetActive(false);
            background.sprite = bg;
        }

        // The tutorial returns here, so no frames or score badges are built and the outro flags
        // are not reset.
        if(gameState.gameMode == GameLogic.GameState.GameMode.Tutorial)
        {
            _animator.SetBool("IsTutorial", true);
            isTutorial = true;
            return;
        }

        Transform framesParent = transform.Find("Left");
        
        GameObject inactivePrefab = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("Inactive", "Assets/Prefabs/NextLevel/Inactive.prefab");
        GameObject activePrefab = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("Active", "Assets/Prefabs/NextLevel/Active.prefab");

        Image blueScore = transform.Find("Header/BlueScore/Score").GetComponent<Image>();
        Image goldScore = transform.Find("Header/GoldScore/Score").GetComponent<Image>();

        TextMeshProUGUI mapName = transform.Find("Header/Map/Text").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI mapNameShadow = transform.Find("Header/Map/Shadow").GetComponent<TextMeshProUGUI>();

        for(var i = 0; i < gameState.mapPool.Length; i++)
        {
            var level = GameLogic.Level.GetLevelById(gameState.mapPool[i]);
            // Reuses the sprite stored for this map slot; on the first game, or when none is
            // stored, the level's image is loaded from its asset path instead.
            var levelImageName = GameManager.GMInstance.nextLevelSprites[i];
            
            if(levelImageName == null || currentGameNumber == 0) 
			{
                levelImageName = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>(level.levelImageName, $"Assets/Sprites/UI/Background/{level.levelImageName}.png");
            }

            GameObject frame = null;
            
            // Only the frame of the game about to be played uses the active prefab and supplies
            // the map name in the header.
            if(i == currentGameNumber)
            {
               frame = Instantiate(activePrefab);
                mapName.text = level.name;
                mapNameShadow.text = level.name;
            }else
            {
                frame = Instantiate(inactivePrefab);
            }

            
            frame.transform.Find("Obj").Find("Image").GetComponent<Image>().sprite = levelImageName;
			frameAnimators.Add(frame.transform.GetComponent<Animator>());
            // Passing false keeps the prefab's local layout instead of its world position.
            frame.transform.SetParent(framesParent.transform, false);
        }

        // Change sprite if blue team is a black team
        if(gameState.blueTeam.blackTeam) {
            transform.Find("Header/BlueScore/Background").GetComponent<Image>().sprite = GameManager.GMInstance.assetSystem.
                                            LoadAsset<Sprite>("Score_Black_Base_NextLevel", "Assets/Sprites/UI/NextLevel/Score/Score_Black_Base_NextLevel.png");
        }

        // Badge sprites are indexed by points minus one, so two points show element 1; a black
        // blue team draws from the black set.
        if(gameState.blueTeam.matchPoints > 0)
        {
            Sprite[] scoreSpriteArray;
            if (gameState.blueTeam.blackTeam) {
                scoreSpriteArray = blackScoreSprites;
            } else {
                scoreSpriteArray = blueScoreSprites;
            }
            
            blueScore.sprite = scoreSpriteArray[gameState.blueTeam.matchPoints - 1];
            blueScore.gameObject.SetActive(true);
        }else
        {
            blueScore.gameObject.SetActive(false);
        }

        if(gameState.redTeam.matchPoints > 0)
        {
            goldScore.sprite = goldScoreSprites[gameState.redTeam.matchPoints - 1];
            goldScore.gameObject.SetActive(true);
        }else
        {
            goldScore.gameObject.SetActive(false);
        }

        outroPlaying = false;
        outroComplete = false;
    }

    public void PlayIntro()
    {
        StartCoroutine(PlayIntroEnumerator());
    }

    IEnumerator PlayIntroEnumerator()
    {
        if(!isTutorial) {
            // Real-time waits keep the timing independent of time scale; the loaded command goes
            // out about four seconds after the call.
            yield return new WaitForSecondsRealtime(2f);
            SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.levelStart), 0f, MatchManager.EntityRelation.None);
            _animator.SetTrigger("Intro");
            yield return new WaitForSecondsRealtime(2f);
            GameManager.GMInstance.SendClientLoadedCommand();
        } else {
            yield return new WaitForSecondsRealtime(1f);
            _animator.SetTrigger("Intro");
        }
    }

    void DisableParent()
    {
        parent.gameObject.SetActive(false);
    }

    public void PlayFrameIntroAnims()
    {
        // On the first game the frames play their intro in turn. On later games, the previous
        // game's frame takes the inactive scale and the next frame takes the active scale.
        // Meanwhile the parent moves to the previous frame and shrinks to 0.2 scale over 0.2
        // seconds, then DisableParent hides it.
        if(currentGameNumber == 0)
        {
            StartCoroutine(PlayFrameIntroAnimsEnumerator());
        }else
        {
            for(int i = 0; i < frameAnimators.Count; i++)
            {
                if(i == currentGameNumber - 1)
                {
                    frameAnimators[i].SetTrigger("ScaleInactive");
                    // Shows the frame object that Init hid when a stored background was used.
                    frame.SetActive(true);

                    var seq = DOTween.Sequence();
                    seq.Insert(0f, parent.transform.DOMove(frameAnimators[i].transform.position, .2f).SetEase(Ease.Linear));
                    seq.Insert(0f, parent.transform.DOScale(new Vector3(.2f, .2f, 1f), .2f).SetEase(Ease.Linear));
                    seq.OnComplete(DisableParent);
                    seq.Play();
                }else if(i == currentGameNumber)
                {
                    frameAnimators[i].SetTrigger("ScaleActive");
                }else
                {
                    frameAnimators[i].SetTrigger("BasePosition");
                }
            }

        }
    }

    IEnumerator PlayFrameIntroAnimsEnumerator()
    {
        // Starts from the last frame with 0.025 s between triggers, so with five frames the last
        // trigger comes 0.1 s after the first.
        for (int i = frameAnimators.Count - 1; i > -1; i--)
        {
            frameAnimators[i].SetTrigger("Intro");
            yield return new WaitForSecondsRealtime(.025f);
        }
    }

    public void PlayFrameOutroAnims()
    {
        for(int i = frameAnimators.Count - 1; i > -1; i--)
        {
            frameAnimators[i].SetTrigger("Outro");
        }
    }

    /// <summary>
    /// Only marks the outro complete; the object itself is not destroyed here.
    /// </summary>
    public void Destroy()
    {
        outroComplete = true;
    }

    public void SetActive()
    {
        _isActive = true;
    }

    public void SetInactive()
    {
        _isActive = false;
    }
}
