/*
 * Holds the scene references, manager handles, a pooled set of room entries and an error record
 * for a UI view that lists rooms. The class body contains only field declarations.
 */
using System;
using GameLogic;
using GameLogic.Utility;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace BradeVik.KillerQueenX
{
    public class AdHoc : UIView
    {
        /// <summary>
        /// Value type with a message and two flags; as a struct field, error starts with a null
        /// message and both fatal and rescan false.
        /// </summary>
        public struct Error
        {
            public string message;
            public bool fatal;
            public bool rescan;
        }
        
        [SerializeField]
        private DropShadowText roomsText = null;
        [SerializeField]
        private AdHoc_Room adHocRoomPrefab = null;
	    [SerializeField]
	    private Transform scrollParent = null;
	    [SerializeField]
	    private UnityEngine.UI.Button createRoomButton = null;
        [SerializeField]
        private CanvasGroup canvasGroup = null;
		[SerializeField]	
        private CancelContainer cancelContainer = null;
        [SerializeField]
        private GameObject findingRoomObj = null;
        [SerializeField]
        private GameObject roomObj = null;

	    GameManager gameManager;
	    AvatarManager avatarManager;
        InputManager inputManager;
        PartyManager partyManager;
        
	    ObjectPool<AdHoc_Room> adhocRoomPool;
        Error error;
        /// <summary>
        /// Starts true, so the view accepts interaction until something clears it.
        /// </summary>
        bool canInteract = true;
    }
}
