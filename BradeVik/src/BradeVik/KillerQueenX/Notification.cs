/*
 * Runs one on-screen notification card through three phases, using the state, position and
 * remaining time held in its NotificationData: it bounces in to x 759, holds, then slides out to x
 * 1200. Play can start at any phase, so a card can pick up where its saved data left off. While a
 * tween runs, MoveNote writes the current position and a shrinking remainingTime back into data.
 * Finish removes the data from the manager and destroys the card. Type decides whether the icon
 * and player avatar are shown.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BradeVik.KillerQueenX
{
    public class Notification : MonoBehaviour
    {
        public enum Type
        {
            General,
            Invitation,
            FriendAdded,
        }

        [SerializeField]
        private Image iconImage;
        [SerializeField]
        private Image playerImage;
        [SerializeField]
        private Sprite invitationSprite;
        [SerializeField]
        private Sprite friendAddedSprite;
        [SerializeField]
        GameObject playerHexParent;

        private GameManager gameManager;
        private RectTransform rectTransform;
        private AvatarManager avatarManager;

        public NotificationManager.NotificationData data;
        public DropShadowText titleText;
        public TMPro.TextMeshProUGUI bodyText;

        Type type = Type.General;

        void Awake()
        {
            gameManager = GameManager.GMInstance;
            rectTransform = gameObject.GetComponent<RectTransform>();
        }

        public void Play(NotificationManager.NotificationData data, AvatarCache avatarCache)
        {
            this.data = data;
            this.titleText.SetText(this.data.title);
            this.bodyText.SetText(this.data.body);
            // Restoring the saved position first lets a resumed card continue its slide from where
            // it stopped rather than from the prefab's default.
            this.rectTransform.anchoredPosition = this.data.position;
            type = this.data.type;
            avatarManager = new AvatarManager(avatarCache);

            Vector3 p = gameObject.transform.position;
            p.z = 0;
            gameObject.transform.position = p;

            switch (this.data.state)
            {
                case NotificationManager.NotificationData.State.Opening:
                    Vector2 moveRight = new Vector2(759.0f, rectTransform.anchoredPosition.y);
                    // The duration is the stored remainingTime, so a resumed opening uses only the
                    // time it had left; the hold that follows is always 2 seconds.
                    DOTween.To(() => rectTransform.anchoredPosition, x => rectTransform.anchoredPosition = x, moveRight, this.data.remainingTime)
                        .SetEase(Ease.OutBounce)
                        .OnUpdate(() => MoveNote(rectTransform.anchoredPosition))
                        .OnComplete(() => StartStationary(2.0f))
                        .Play();
                    break;
                case NotificationManager.NotificationData.State.Stationary:
                    // The hold counts down the remainingTime already in data, not a fresh 2
                    // seconds.
                    StartCoroutine(StartStationaryEnumerator());
                    break;
                case NotificationManager.NotificationData.State.Closing:
                    StartClose();
                    break;
            }

            // Both parts are switched on before the type switch so that only General turns them
            // off again; Invitation and FriendAdded keep them visible.
            playerHexParent.gameObject.SetActive(true);
            iconImage.transform.parent.gameObject.SetActive(true);
            switch (type)
            {
                case Type.General:
                    {
                        playerHexParent.gameObject.SetActive(false);
                        iconImage.transform.parent.gameObject.SetActive(false);
                        break;
                    }
                case Type.Invitation:
                case Type.FriendAdded:
                    {
                        iconImage.sprite = type == Type.FriendAdded ? friendAddedSprite : invitationSprite;
                        // With no profile, no avatar is requested and playerImage keeps whatever
                        // sprite it already shows.
                        if (this.data.profile != null)
                            avatarManager.GetAvatar(this.data.profile, 0, 0, playerImage, false, null);
                        break;
                    }
            }
        }

        private void StartStationary(float delay)
        {
            data.state = NotificationManager.NotificationData.State.Stationary;
            data.remainingTime = delay;
            StartCoroutine(StartStationaryEnumerator());
        }

        private IEnumerator StartStationaryEnumerator()
        {
            // The countdown is per frame, so a 2.0-second hold at 60 fps lasts about 120 frames,
            // until the value reaches zero or below.
            while (data.remainingTime > 0.0f)
            {
                data.remainingTime -= Time.deltaTime;
                yield return null;
            }
            // This value becomes the duration of the closing slide.
            data.remainingTime = 0.5f;
            StartClose();
        }

        private void StartClose()
        {
            data.state = NotificationManager.NotificationData.State.Closing;
            // Only x changes, so the card leaves sideways at its current height.
            Vector2 moveRight = new Vector2(1200, rectTransform.anchoredPosition.y);

            DOTween.To(() => rectTransform.anchoredPosition, x => rectTransform.anchoredPosition = x, moveRight, data.remainingTime)
                .OnUpdate(() => MoveNote(rectTransform.anchoredPosition))
                .OnComplete(() => Finish())
                .Play();
        }

        private void MoveNote(Vector2 position)
        {
            this.data.position = position;
            // Subtracting each frame keeps remainingTime close to the time the tween has left, so
            // a card resumed from Play tweens for roughly the time that remained.
            this.data.remainingTime -= Time.deltaTime;
        }

        void Finish()
        {
            // The data is removed before the object is destroyed.
            GameManager.GMInstance.notificationManager.Remove(data);
            Destroy(gameObject);
        }
    }
}
