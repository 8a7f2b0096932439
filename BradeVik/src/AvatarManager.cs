/*
 * Assigns avatar sprites to UI images, either fetched through the avatar cache or taken from a
 * numbered set of placeholder sprites. The public GetAvatar picks the source. Fetches are tracked
 * per image game object, so one image never has two pending at once, and the completion callback
 * clears the tracking entry. A failed fetch, or a profile with no URL, falls back to the profile's
 * placeholder.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using GameLogic;
using BradeVik.KillerQueenX;

public class AvatarManager {
    /// <summary>
    /// Number of placeholder sprites; LoadDefaultAvatar wraps avatar numbers from 1 upward into the
    /// range 1 to this value.
    /// </summary>
    public const int MaxDefaultAvatarImages = 22;
    AvatarCache     avatarCache;

    /// <summary>
    /// Instance IDs of image game objects with a cache fetch pending; an ID is added before the
    /// fetch starts and removed in its completion callback.
    /// </summary>
    HashSet<int> gameObjectRequests;

    public AvatarManager (AvatarCache avatarCache) {
        this.avatarCache = avatarCache;
        this.gameObjectRequests = new HashSet<int> ();
    }

    public bool AvatarFetchInProgress (GameLogic.Profile profile, GameObject gameObject) {
        return gameObjectRequests.Contains (gameObject.GetInstanceID ());
    }

    void GetDefaultAvatar (int playerID, Image image, Action callback = null) {
        Sprite sprite = LoadDefaultAvatar (playerID);

        SafeUpdateImage (image, sprite);

        if (callback != null) {
            callback ();
        }
    }

    bool LDNActive() {
        return false;
    }

    bool CanShowProfilePic(GameLogic.Profile profile) {
        return true;
    }

    /// <summary>
    /// Returns false for a null profile or when the image already has a fetch pending, otherwise
    /// true. Slot 0, or any slot when useFirstPlayerAvatar is set, fetches the profile picture, and
    /// other slots get a placeholder.
    /// </summary>
    public bool GetAvatar (GameLogic.Profile profile, int defaultImageIndex, int inputID, Image image, bool useFirstPlayerAvatar, Action callback = null) {
        bool success = false;

        if (LDNActive() == true) {
            GetDefaultAvatar(defaultImageIndex + 1, image, callback);

            success = true;
        }

        else if (profile != null) {
            if ((CanShowProfilePic(profile) == true) && (inputID == 0 || useFirstPlayerAvatar == true)) {
                if (AvatarFetchInProgress (profile, image.gameObject) == false) {
                    int objectId = image.gameObject.GetInstanceID ();

                    gameObjectRequests.Add (objectId);

                    GetAvatar (profile, image, () => {
                        gameObjectRequests.Remove (objectId);
                        if (callback != null) {
                            callback ();
                        }
                    });

                    success = true;
                }
            } else {
                int playerID = profile.defaultAvatar;
                /// If the player is the same as the default, use the opponents avatar sprite id instead
                if (useFirstPlayerAvatar == false) {
                    // For example, defaultAvatar 5 with inputID 1 gives placeholder 6.
                    playerID = playerID + inputID;
                }
                GetDefaultAvatar(playerID, image, callback);
                success = true;
            }
        } else {
            success = false;
        }

        return success;
    }

    void LoadDefaultAvatar (GameLogic.Profile profile, Image image, Action callback) {
        Sprite sprite = LoadDefaultAvatar (profile.defaultAvatar);

        SafeUpdateImage (image, sprite);

        if (callback != null) {
            callback ();
        }
    }

    void GetAvatar (GameLogic.Profile profile, Image image, Action callback = null) {
        if (profile.avatarUrl == null) {
            LoadDefaultAvatar (profile, image, callback);
            return;
        }

        avatarCache.GetAvatar (profile, (Sprite sprite) => {
            SafeUpdateImage (image, sprite);

            if (callback != null) {
                callback ();
            }
        }, () => {
            // Failure path: the placeholder still goes through the same callback, so the pending
            // entry is removed.
            LoadDefaultAvatar (profile, image, callback);
        });
    }

    void SafeUpdateImage (Image image, Sprite sprite) {
        // Unity's overloaded null check also treats an image destroyed during the fetch as null.
        if (image != null) {
            image.sprite = sprite;
        }
    }

    Sprite LoadDefaultAvatar (int defaultAvatar) {
        // Example: 23 gives (22 % 22) + 1 = 1, while 22 stays 22.
        int iconIndex = ((defaultAvatar - 1) % MaxDefaultAvatarImages) + 1;
        string name = string.Format ("PlayerAvatar_Placeholder_{0}", iconIndex);

        return GameManager.GMInstance.assetSystem.LoadAsset<Sprite> (name, "Assets/Sprites/UI/HexPlaceholders/" + name + ".png");
    }
}
