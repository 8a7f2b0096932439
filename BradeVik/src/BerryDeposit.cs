/*
 * Keeps a sprite in step with a game-logic deposit entity. Each frame, Update moves the transform
 * to the entity's position, and UpdateFX picks the sprite from the entity's state: the team's hole
 * sprite while open or activating, and the berry sprite once occupied. UpdateFX also plays the
 * deposit sound on the frame the entity becomes occupied, comparing against wasOccupied from the
 * previous frame. Because firstUpdateComplete is set only after the first UpdateFX call, a deposit
 * that is already occupied when first seen makes no sound.
 */
using UnityEngine;
using BradeVik.KillerQueenX.Extensions;
using Vector2 = GameLogic.Math.Vector2;

public class BerryDeposit : MonoBehaviour
{
    enum State
    {
        Open,
        Activating,
        Occupied
    }

	private EntityState entityState;
	private SpriteRenderer spriteRenderer;

	public Sprite GoldHole;
	public Sprite BlueHole;
    public Sprite BlackHole;
    public Sprite berrySprite;

    bool wasOccupied;
    AudioEvent depositEvent;
    bool firstUpdateComplete;

	private void Awake()
	{
		entityState = GetComponent<EntityState>();
		spriteRenderer = GetComponent<SpriteRenderer>();

        depositEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.depositBerry);
	}

    void Update()
	{
		// Nothing happens until the entity state has a snapshot for visuals.
		var entity = entityState.entityStateForVisuals;

		if (entity != null)
		{
			if (spriteRenderer.sprite == null)
				updateSpriteForTeam(entity);

			transform.position = entity.pos.ToUnityV2();
			UpdateFX(entity);

            firstUpdateComplete = true;
        }
    }

    State GetState(GameLogic.Entity entity)
    {
        if (entity.isActivating)
            return State.Activating;
        else if (entity.isOccupied)
            return State.Occupied;
        else
            return State.Open;
    }

	void updateSpriteForTeam(GameLogic.Entity entity)
	{
        var team = entityState.game.GetEntityTeam(entity);
        Sprite sprite;
        // A black team takes precedence over colour; otherwise Red maps to the gold hole and any
        // other colour maps to the blue one.
        if (team.blackTeam)
            sprite = BlackHole;
        else
            sprite = team.color == GameLogic.Team.Red ? GoldHole : BlueHole;
		spriteRenderer.sprite = sprite;
	}

	void UpdateFX(GameLogic.Entity entity)
	{
		switch (GetState(entity))
		{
		case State.Open:
		case State.Activating:
                updateSpriteForTeam(entity);
                spriteRenderer.color = Color.white;
				break;

		case State.Occupied:
                spriteRenderer.color = Color.white;
                spriteRenderer.sprite = berrySprite;
				break;
		}

        if(firstUpdateComplete && !wasOccupied && entity.isOccupied)
        {
            SoundManager.PlaySFX(depositEvent);
        }
        wasOccupied = entity.isOccupied;
    }

    public void OnDestroy()
    {
        
    }
}
