/*
 * Keeps a party and controller panel in step with sign-in status, party membership, the online
 * friend count and pending invites, and switches between keyboard and gamepad control layouts.
 * Awake takes the managers from the GameManager singleton and subscribes to party, auth,
 * friend-list and invite events and to the first input player's last-active-controller change.
 * OnDestroy removes those same subscriptions. Party and auth changes both lead into UpdateUI,
 * which rereads the current state and raises OnUIUpdated at the end. The controller handler shows
 * one of the two PartyControls canvas groups and hides the other.
 */
using System.Collections.Generic;
using GameLogic;
using JetBrains.Annotations;
using Rewired;
using Player = Rewired.Player;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BradeVik.KillerQueenX
{
    using Profile = GameLogic.Profile;
    public class ControllerPanel : MonoBehaviour
    {
        public PartyControls keyboardPartyControls;
        public PartyControls controllerPartyControls;

        public TextMeshProUGUI signingInText;
        
        public GameObject partyControls;
	    
	    public PartyWidget partyWidget;

	    [SerializeField] private Animator animator;
	    
	    public CanvasGroup partyWidgetCanvasGroup;

        public TextMeshProUGUI friendsListCount;
        public Button friendsListButton;
        
        public GameObject friendsListControllerImages;
	    
	    GameManager gameManager;
	    PartyManager partyManager;
	    IPlatformClient platformClient;
	    InputManager inputManager;
	    
		bool hideStartToJoin;

        [SerializeField]
        private NewsTicker newsTicker;

        [SerializeField]
        private GameObject pendingInvitesContainer;
        
        InputManager.PlayerMap mainInputPlayer;
        
        public delegate void UIUpdated( ControllerPanel panel );
	    /// <summary>
	    /// Initialised with an empty handler, so raising it needs no null check even with no
	    /// subscribers.
	    /// </summary>
	    public event UIUpdated OnUIUpdated = a => { };
	    
	    /// <summary>
	    /// Must run before Start, because UpdateUI reads the manager fields set here.
	    /// </summary>
	    void Awake()
	    {
		    gameManager = GameManager.GMInstance;
		    partyManager = gameManager.partyManager;
		    platformClient = gameManager.platformClient;
		    inputManager = gameManager.inputManager;
		    partyManager.OnPartyUpdated += OnPartyUpdated;
		    platformClient.OnAuthStatusUpdated += AuthStatusUpdated;
            platformClient.OnFriendListUpdated += OnFriendListUpdated;
            platformClient.OnPendingInvitesUpdated += OnPendingInvitesUpdated;

            mainInputPlayer = GameManager.GMInstance.inputManager.PlayerByInputId( 0 );
            mainInputPlayer.player.controllers.AddLastActiveControllerChangedDelegate( UpdateControllerType );

            // Called once directly so the invite indicator reflects invites that already exist
            // before any update event fires.
            OnPendingInvitesUpdated();

			// Applies the currently active controller right away instead of waiting for the next
			// change.
			UpdateControllerType( mainInputPlayer.player, mainInputPlayer.player.controllers.GetLastActiveController() );
	    }

	    void Start()
	    {
		    UpdateUI();
	    }

	    void OnDestroy()
	    {
		    partyManager.OnPartyUpdated -= OnPartyUpdated;
		    platformClient.OnAuthStatusUpdated -= AuthStatusUpdated;
            platformClient.OnFriendListUpdated -= OnFriendListUpdated;
            platformClient.OnPendingInvitesUpdated -= OnPendingInvitesUpdated;
            // Skips the Rewired unsubscription when ReInput is not ready, for example when it has
            // already shut down.
            if(ReInput.isReady) {
                mainInputPlayer.player.controllers.RemoveLastActiveControllerChangedDelegate( UpdateControllerType );
            }
        }

        public void ToggleFriendsListButton( bool val )
        {
            // The animator bool is the inverse of val: enabling the button sets ToggleFriends to
            // false.
            animator.SetBool( "ToggleFriends", !val );
            friendsListButton.interactable = val;
        }

        public void ShowPartyControls( bool show )
        {
            friendsListButton.gameObject.SetActive( show );
            partyControls.SetActive( show );
            partyWidget.SetControlsEnabled( show );
            partyWidget.SetInteractable( show );
        }
        
        public void ToggleControllerPanel( bool val )
        {
            if( val )
	        {
		        animator.SetTrigger( "Intro" );
	        }
	        else
	        {
		        animator.SetTrigger( "Outro" );
	        }
        }

        public void LeaveParty()
        {
            SoundManager.PlaySFX( GameManager.GMInstance.assetSystem.LoadAudioEvent( AudioEventConfig.Instance.friendGroupDisband ) );

	        gameManager.partyManager.LeaveParty();
        }

		/// <summary>
		/// Only hexIcons 1 and 2 are rewired, so hexIcons must have at least three entries.
		/// </summary>
		public void UpdateHexReturnNavigation( Selectable returnSelection )
		{
			// Skip the first hex because its the player hex that will never be interactable
			for( int i = 1; i < 3; i++ )
			{
				Button button = partyWidget.hexIcons[i].GetComponent<Button>();
				// Navigation is a struct, so it is copied, edited and assigned back; changing a
				// field of the returned copy would not update the button.
				Navigation navigation = button.navigation;
				navigation.selectOnLeft = returnSelection;
				button.navigation = navigation;
			}
		}
		
		/// <summary>
		/// Returns the Button on the hex at index 1 when that hex is active, and null otherwise;
		/// the player's own hex at index 0 is never returned.
		/// </summary>
		public Selectable GetFirstSelectable()
		{
			Selectable firstSelected = null;
			FindMatchPlayerHexIcon firstHexIcon = partyWidget.hexIcons[1];

			if( firstHexIcon.gameObject.activeSelf )
			{
				firstSelected = firstHexIcon.GetComponent<Button>();
			}

			return firstSelected;
		}

        /// <summary>
        /// Counts friends whose online flag is set, so five friends with two online shows "2"; a
        /// null list shows "0".
        /// </summary>
        void FriendListUpdated( List<Profile> friends )
        {
            if (friends != null)
            {
                var onlineFriends = friends.FindAll( x => x.online );
                friendsListCount.text = onlineFriends.Count.ToString();
            }
            else
            {
                friendsListCount.text = "0";
            }
        }

        void OnFriendListUpdated( object sender, FriendListUpdatedEventArgs args )
        {
            FriendListUpdated( args.friends );
        }

        void OnPendingInvitesUpdated()
        {
            if( platformClient.GetPendingInvitations().Count > 0 )
            {
                pendingInvitesContainer.gameObject.SetActive( true );
            }
            else
            {
                pendingInvitesContainer.gameObject.SetActive( false );
            }
        }

	    /// <summary>
	    /// UI is refreshed first, and the news ticker is started only on Authed; other statuses do
	    /// not start it.
	    /// </summary>
	    void AuthStatusUpdated( AuthStatus authStatus )
	    {
		    UpdateUI();
            if( authStatus == AuthStatus.Authed )
            {
                newsTicker.Run();
            }
	    }
	    
	    void OnPartyUpdated( Party party )
	    {
		    UpdateUI();
	    }
	    
	    void UpdateUI()
	    {
            // With either manager missing nothing is updated and OnUIUpdated is not raised.
            if (platformClient == null || partyManager == null)
		    {
			    return;
		    }
		    
            AuthStatus authStatus = platformClient.authStatus;

            Party party = partyManager.GetActiveParty();
		    
		    // The ticker line reads the activeSelf value set just before it, so these two lines
		    // must stay in this order; the ticker and the signing-in text are never shown
		    // together.
		    signingInText.gameObject.SetActive( authStatus == AuthStatus.WaitingForAuth );
            newsTicker.gameObject.SetActive( !signingInText.gameObject.activeSelf );
            // Zero without a party; the count reaches CheckPartyCount even when signed out.
            int partyCount = party == null ? 0 : party.partyMembers.Count;
		    
		    if( authStatus == AuthStatus.Authed )
		    {
			    FriendListUpdated( platformClient.GetFriends() );

                // Leader or member controls appear only for a remote party; a local or missing
                // party hides the buttons on both control sets.
                if (party != null && party.isRemoteParty)
                {
                    bool isLeader = partyManager.isPartyLeader;

                    keyboardPartyControls.SetLeaderControls(isLeader);
                    controllerPartyControls.SetLeaderControls(isLeader);
                }
                else
                {
                    keyboardPartyControls.SetButtonsActive(false);
                    controllerPartyControls.SetButtonsActive(false);
                }
            }
		    else
		    {
                // Signed out shows empty text, unlike the null-list case in FriendListUpdated,
                // which shows "0".
                friendsListCount.text = string.Empty;
                
                keyboardPartyControls.SetButtonsActive( false );
                controllerPartyControls.SetButtonsActive( false );
		    }
		    
		    keyboardPartyControls.CheckPartyCount( partyCount );
		    
		    OnUIUpdated( this );
	    }

        public void UpdateControllerType( Player player, Controller controller )
        {	        
	        // A null controller leaves the current layout unchanged.
	        if( controller != null )
	        {
		        ForceUpdateControllerType( controller.type );
	        }
        }
        
        /// <summary>
        /// Keyboard and Mouse select the keyboard layout; Joystick and any other type select the
        /// controller layout and show the friends-list controller images.
        /// </summary>
        void ForceUpdateControllerType( ControllerType controllerType )
        {
	        switch( controllerType )
	        {
		        case ControllerType.Keyboard:
		        case ControllerType.Mouse:
                    keyboardPartyControls.canvasGroup.alpha = 1f;
			        keyboardPartyControls.canvasGroup.interactable = true;
			        keyboardPartyControls.canvasGroup.blocksRaycasts = true;

			        controllerPartyControls.canvasGroup.alpha = 0f;
			        controllerPartyControls.canvasGroup.interactable = false;
			        controllerPartyControls.canvasGroup.blocksRaycasts = false;
                    
                    friendsListControllerImages.SetActive(false);
                    break;
		        case ControllerType.Joystick:
                    keyboardPartyControls.canvasGroup.alpha = 0f;
			        keyboardPartyControls.canvasGroup.interactable = false;
			        keyboardPartyControls.canvasGroup.blocksRaycasts = false;

			        controllerPartyControls.canvasGroup.alpha = 1f;
			        controllerPartyControls.canvasGroup.interactable = true;
			        controllerPartyControls.canvasGroup.blocksRaycasts = true;
                    
                    friendsListControllerImages.SetActive(true);
                    break;
		        default:
			        keyboardPartyControls.canvasGroup.alpha = 0f;
			        keyboardPartyControls.canvasGroup.interactable = false;
			        keyboardPartyControls.canvasGroup.blocksRaycasts = false;

			        controllerPartyControls.canvasGroup.alpha = 1f;
			        controllerPartyControls.canvasGroup.interactable = true;
			        controllerPartyControls.canvasGroup.blocksRaycasts = true;

                    friendsListControllerImages.SetActive(true);
                    break;
	        }
        }
    }
}
