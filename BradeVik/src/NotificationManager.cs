/*
 * Shows at most six on-screen notifications in fixed slots and queues the rest. Notifications are
 * queued during gameplay, before Initialize, or when all slots are full. The queue is drained only
 * when Remove frees a slot or the active scene changes. On a scene change, a fresh view is
 * instantiated for every occupied slot in the new scene's container.
 */
using System.Collections.Generic;
using GameLogic;
using BradeVik.KillerQueenX;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NotificationManager
{
    public const float OPEN_CLOSE_DURATION = 0.5f;

    public GameObject contentContainer;
    public GameObject notificationPrefab;

    /// <summary>
    /// Slot array indexed by NotificationData.index; a null entry is a free slot.
    /// </summary>
    private NotificationData[] notifications;
    private Queue<NotificationData> pendingNotifications;

    private AvatarCache avatarCache;
    private bool initialized;

    private const int MAX_NOTIFICATIONS_COUNT = 6;

    public class NotificationData
    {
        public enum State
        {
            Opening,
            Stationary,
            Closing
        }

        public Notification.Type type;
        public int index;
        public State state;
        public float remainingTime;
        public Vector2 position;

        public string title;
        public string body;
        public GameLogic.Profile profile;
    }

    public NotificationManager(AvatarCache avatarCache)
    {
        initialized = false;
        notifications = new NotificationData[MAX_NOTIFICATIONS_COUNT];
        // 10 is only the initial capacity; the queue grows as needed.
        pendingNotifications = new Queue<NotificationData>(10);
        this.avatarCache = avatarCache;

        // Subscribes to scene changes; the handler rebuilds the notification views in the new
        // scene's container.
        LoadContainerIfNecessary();

        SceneManager.activeSceneChanged += ChangedActiveScene;
    }

    public void Initialize()
    {
        initialized = true;

        // A prefab assigned from outside is kept; only a missing one is loaded.
        if (notificationPrefab == null)
        {
            notificationPrefab = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("Notification", "Assets/Prefabs/UI/Notification.prefab");
        }
    }

    private void LoadContainerIfNecessary()
    {
        if (contentContainer == null)
        {
            contentContainer = GameObject.Find("Canvas/Container");
        }
    }

    public void ShowNotification(string title, string body, Notification.Type notificationType = Notification.Type.General, GameLogic.Profile profile = null)
    {
        GameManager gm = GameManager.GMInstance;
        
        NotificationData data = new NotificationData()
        {
            title = title,
            body = body,
            profile = profile,
            type = notificationType
        };

        // During gameplay or before Initialize, every notification waits in the queue.
        if (gm.inGameplay || !initialized)
        {
            pendingNotifications.Enqueue(data);
            return;
        }

        LoadContainerIfNecessary();

        // When no container can be found, the notification is neither shown nor queued.
        if (contentContainer != null)
        {
            if (AvailableSlots() == 0)
            {
                pendingNotifications.Enqueue(data);
                return;
            }

            ShowNewNotification(data);
        }
    }

    private void ShowNewNotification(NotificationData data)
    {
        int index = GetNotificationSlot();
        data.index = index;
        data.remainingTime = OPEN_CLOSE_DURATION;
        data.state = NotificationData.State.Opening;

        // Slots stack downward 130 units apart from y 390: slot 0 sits at 390 and slot 5 at -260,
        // all at x 1200.
        float y = 390 - index * 130;
        Vector2 position = new Vector2(1200, y);
        data.position = position;

        notifications[index] = data;

        // The new view is given the same data object that the slot holds.
        var newNotification = GameObject.Instantiate(notificationPrefab, contentContainer.transform);
        newNotification.GetComponent<Notification>().Play(data, avatarCache);
    }

    /// <summary>
    /// Frees the slot recorded in data.index, then at once tries to fill free slots from the queue.
    /// </summary>
    public void Remove(NotificationData data)
    {
        notifications[data.index] = null;

        CheckPendingNotifications();
    }

    private void CheckPendingNotifications()
    {
        if (initialized && contentContainer != null)
        {
            int pendingCount = pendingNotifications.Count;
            int availableCount = AvailableSlots();
            // Shows min(pending, free) items in queue order; with 3 queued and 2 free, two are
            // shown and one stays queued.
            for (int i = 0; i < pendingCount && availableCount > 0; availableCount--, i++)
            {
                NotificationData data = pendingNotifications.Dequeue();
                ShowNewNotification(data);
            }
        }
    }

    /// <summary>
    /// Returns the lowest free slot, or 0 when none is free, so callers check AvailableSlots first.
    /// </summary>
    private int GetNotificationSlot()
    {
        int newIndex = 0;
        for (int i = 0; i < notifications.Length; i++)
        {
            if (notifications[i] == null)
            {
                newIndex = i;
                break;
            }
        }

        return newIndex;
    }

    private int AvailableSlots()
    {
        int availableSlots = 0;
        for (int i = 0; i < notifications.Length; i++)
        {
            if (notifications[i] == null)
            {
                availableSlots++;
            }
        }

        return availableSlots;
    }

    /// <summary>
    /// A container destroyed with the old scene compares equal to null in Unity, so
    /// LoadContainerIfNecessary looks it up again before each occupied slot's view is recreated.
    /// </summary>
    private void ChangedActiveScene(Scene current, Scene next)
    {
        LoadContainerIfNecessary();

        for (int i = 0; i < notifications.Length; i++)
        {
            var data = notifications[i];
            if (data != null && contentContainer != null)
            {
                var newNotification = GameObject.Instantiate(notificationPrefab, contentContainer.transform);
                newNotification.GetComponent<Notification>().Play(data, avatarCache);
            }
        }

        CheckPendingNotifications();
    }
}
