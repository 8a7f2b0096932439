/*
 * Shows one party member's hexagon: it stores the member and highlight flag, tints the outer hex
 * while that member speaks in voice chat, and tells the animator whether a profile sprite is set.
 * UpdateWithPartyMember subscribes to the voice chat speaking event on its first call only, and
 * OnDestroy unsubscribes only if that happened.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BradeVik.KillerQueenX
{
	public class FindMatchPlayerHexIcon : MonoBehaviour
	{
		public Image playerImage;
		[SerializeField] private Animator _animator;
		
		
		public event System.EventHandler SpriteChanged;
		
		Color speakingHighlightColor = new Color32( 38, 223, 255, 255 );

        private bool _isHighlighted;
        public bool isHighlighted
        {
            get
            {
                return _isHighlighted;
            }
            set
            {
                _isHighlighted = value;
            }
        }
        public PartyMember partyMember;
        public Image outterHexImage;

        [HideInInspector]
        public TextMeshProUGUI nameTextMesh;

        bool subscribedToSpeaking = false;
        
        void OnDestroy()
        {
			if( subscribedToSpeaking )
			{
				GameManager.GMInstance.voiceChatManager.OnVoiceSessionMemberSpeaking -= HighlightSpeaking;
			}
        }
        
        public void UpdateWithPartyMember( PartyMember partyMember, bool isHighlighted )
        {
	        if( !subscribedToSpeaking )
	        {
		        GameManager.GMInstance.voiceChatManager.OnVoiceSessionMemberSpeaking += HighlightSpeaking;
		        subscribedToSpeaking = true;
	        }
            
            this.partyMember = partyMember;
            this.isHighlighted = isHighlighted;
        }

        void HighlightSpeaking( string userId, bool speaking )
        {
	        // Events for other users are ignored; this reads partyMember, so UpdateWithPartyMember
	        // must have set it before any speaking event arrives.
	        if( userId == partyMember.playerId )
	        {
		        if( speaking )
		        {
			        outterHexImage.color = speakingHighlightColor;
		        }
		        else
		        {
			        outterHexImage.color = Color.white;
		        }
	        }
        }

		public void CheckHasImage()
		{
			if( _animator != null )
			{
				// HasProfile is true exactly when a sprite is assigned; without an animator
				// nothing changes.
				_animator.SetBool( "HasProfile", playerImage.sprite != null );
			}
		}
		

	}
}
