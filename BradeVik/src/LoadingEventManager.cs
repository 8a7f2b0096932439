/*
 * Broadcasts loading milestones to subscribers and buffers text messages, both gated by an enabled
 * flag that is false until Enable is called. While disabled, events are dropped, new messages are
 * ignored and the queue reads as empty.
 */
using System.Collections.Generic;

public class LoadingEventManager {
    public delegate void LoadingEventReceived (LoadEvent e);

    /// <summary>
    /// Starts with an empty handler, so raising the event works with no subscribers.
    /// </summary>
    public event LoadingEventReceived OnLoadEvent = (LoadEvent a) => { };


    public enum LoadEvent {
        AssetsLoadedShared,
        AssetsLoadedPlayerSprites,
        AssetsLoadedMain,
        LoginComplete,
        VoiceSetupComplete,
    }

    bool                 enabled;
    Queue<string>        messageQueue = new Queue<string>();

    public void SendEvent (LoadEvent e) {
        if (this.Enabled () && OnLoadEvent != null) {
            OnLoadEvent (e);
        }
    }

    public void QueueMessage (string message) {
        if (this.Enabled () == false) {
            return;
        }

        this.messageQueue.Enqueue (message);
    }

    public bool HasMessagesRemaining () {
        if (this.Enabled () == false) {
            return false;
        }

        return (this.messageQueue.Count > 0);
    }

    /// <summary>
    /// Returns null when disabled or when the queue is empty.
    /// </summary>
    public string DequeueMessage () {
        string message = null;

        if (HasMessagesRemaining ()) {
            message = this.messageQueue.Dequeue ();
        }

        return message;
    }

    #region Enabled
    public bool Enabled () { return this.enabled; }

    public void Enable  () { this.enabled =  true; }

    /// <summary>
    /// Clears the queue first, so messages from before Disable never appear after a later Enable.
    /// </summary>
    public void Disable () { this.messageQueue.Clear (); this.enabled = false; }
    #endregion
}
