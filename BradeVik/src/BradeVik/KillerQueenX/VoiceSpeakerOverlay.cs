/*
 * Keeps one speaker cell for each voice-channel member who matches a local player in the game
 * state. Cells are created as members appear and destroyed when the voice manager reports that a
 * member left. Awake takes its references from the game manager, subscribes to the scene-load and
 * member-left events and hides the object. Initialize shows the overlay only when voice is enabled
 * and both preferences are on. The overlay is hidden when a scene load starts and checked again
 * when the load completes; OnDestroy removes the subscriptions.
 */
using System.Collections.Generic;
using GameLogic;
using BradeVik.KillerQueenX.Utility;
using UnityEngine;

namespace BradeVik.KillerQueenX {
    public class VoiceSpeakerOverlay : MonoBehaviour {

        public GameObject voiceSpeakersCellPrefab;
        public VoiceChatManager voiceChatManager;
        public AvatarManager avatarManager;
        public ProfileCache profileCache;
        List<VoiceSpeakerCell> voiceSpeakerCells;
        GameManager gameManager;
        IPlatformClient platformClient;

        void Awake()
        {
            gameManager = GameManager.GMInstance;
            voiceChatManager = gameManager.voiceChatManager;
            platformClient = gameManager.platformClient;
            avatarManager = new AvatarManager(gameManager.avatarCache);
            profileCache = gameManager.profileCache;

            voiceSpeakerCells = new List<VoiceSpeakerCell>();
            gameManager.OnLoadSceneStart += SceneLoadStart;
            gameManager.OnLoadSceneComplete += SceneLoadComplete;
            voiceChatManager.OnVoiceSessionMemberLeft += VoiceSessionMemberLeft;
            // Starting inactive keeps Update from running until Initialize decides to show the
            // overlay. The event subscriptions above stay in place while it is hidden.
            gameObject.SetActive(false);
        }   

        public void Initialize() {
            if(!voiceChatManager.VoiceEnabled()
                || !voiceChatManager.connectToVoicePreference
                || !voiceChatManager.inGameOverlayPreference) {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
        }

        private void Update() {
            GameManager manager = GameManager.GMInstance;
            // Nothing happens during a scene load. Otherwise this runs every frame, matching
            // channel members to players and adding cells for new ones.
            if(!manager.loadingScene) {
                GameState gameState = manager.currentClient.gameLogic.gameState;

                //go through channel settings
                for(int ch = 0; ch < voiceChatManager.currentChannelVoiceSettings.Count; ch++) {
                    VoiceChatManager.PlayerVoiceSettings playerVoiceSettings = voiceChatManager.currentChannelVoiceSettings[ch];
                    Player p = GetPlayer(gameState, playerVoiceSettings);
                    if(p != null) {
                        //ok we found a player that matches the vivox id.
                        bool foundExisting = false;
                        VoiceSpeakerCell speakerCell = null;
                        for(int i = 0; i < voiceSpeakerCells.Count; i++) {
                            speakerCell = voiceSpeakerCells[i];
                            // Cells are matched by vivox id. If none matches, the variable still
                            // holds the last cell checked, so foundExisting decides whether a new
                            // cell is made.
                            if(speakerCell.vivoxId == playerVoiceSettings.vivoxId) {
                                foundExisting = true;
                                break;
                            }
                        }

                        if(!foundExisting) {
                            GameObject newGO = Instantiate(voiceSpeakersCellPrefab, transform);
                            speakerCell = newGO.GetComponent<VoiceSpeakerCell>();
                            voiceSpeakerCells.Add(speakerCell);
                            speakerCell.InitCell(p, playerVoiceSettings, voiceChatManager);
                        }
                        
                        //if we don't have a profile picture we should try and get one.
                        if(speakerCell.playerHexImage.sprite == null) {
                            speakerCell.UpdatePlayerAvatar(avatarManager, profileCache);
                        }
                    }
                }
            }
        }

        Player GetPlayer(GameState gameState, VoiceChatManager.PlayerVoiceSettings voiceSettings) {
            Player p = null;
            for(int i = 0; i < gameState.playerCount; i++) {
                Player player = gameState.players[i];
                // A member matches the first player whose ID starts with the vivox id and whose
                // inputID is 0. Other inputs sharing that prefix are skipped, and null is returned
                // when no player fits.
                if(player.playerId != null && player.playerId.StartsWith(voiceSettings.vivoxId)) {
                    if(player.inputID == 0) {
                        p = player;
                        break;
                    }
                }
            }
            return p;
        }

        void VoiceSessionMemberLeft(VoiceChatManager.PlayerVoiceSettings voiceSettings) {
            VoiceSpeakerCell speakerCell = null;
            int idx = 0;
            for(int i = 0; i < voiceSpeakerCells.Count; i++) {
                if(voiceSpeakerCells[i].vivoxId == voiceSettings.vivoxId) {
                    speakerCell = voiceSpeakerCells[i];
                    idx = i;
                    break;
                }
            }
            if(speakerCell != null) {
                // The cell is removed from the list as well as destroyed, so Update never reaches
                // a destroyed cell.
                voiceSpeakerCells.RemoveAt(idx);
                Destroy(speakerCell.gameObject);
            }
        }

        private void SceneLoadStart() {
            gameObject.SetActive(false);
        }

        private void SceneLoadComplete() {
            gameObject.SetActive(true);
            // Initialize may hide the object again right after it is shown, if voice or a
            // preference is off.
            Initialize();
        }

        private void OnDestroy() {
            if(voiceChatManager != null) {
                voiceChatManager.OnVoiceSessionMemberLeft -= VoiceSessionMemberLeft;
            }
            gameManager.OnLoadSceneStart -= SceneLoadStart;
            gameManager.OnLoadSceneComplete -= SceneLoadComplete;
        }
    }
}
