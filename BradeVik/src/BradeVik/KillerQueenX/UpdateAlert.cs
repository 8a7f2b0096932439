/*
 * Shows the update notes overlay. Init reads updates.json through the platform, deserializes it
 * into a list of typed notes and joins them into one string for the text component. While the
 * overlay is open, the confirm control is reselected every frame. CloseUpdate stores a
 * player-prefs flag, saves it and closes the overlay.
 */
using System.Collections.Generic;
using BradeVik.KillerQueenX.Utility;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BradeVik.KillerQueenX {

    public class UpdateAlert : UIView
    {
        [SerializeField] AlertUI alertUI;
        public Animator animator;
        [System.Serializable]
        struct UpdateNote
        {
            public string type;
            public string text;
        }
        List<UpdateNote> updates;

        [SerializeField] DropShadowText updateText;
        [SerializeField] Selectable confirmSelectable;
        public override void Init()
        {
            GameManager gameManager = GameManager.GMInstance;
            var jsonStream = GamePlatform.Instance.LoadResource("updates.json", "");
            string levelJSONText = null;
            using (var json = new System.IO.StreamReader(jsonStream))
            {
                levelJSONText = json.ReadToEnd();
            }
            updates = JsonConvert.DeserializeObject<List<UpdateNote>>(levelJSONText);
            string textToDisplay = string.Empty;
            for (int noteCount = 0; noteCount < updates.Count; noteCount++)
            {
                // Bullet notes get a leading bullet and Paragraph notes get none. Each note is
                // followed by a blank line, and notes of any other type are dropped. So Bullet "A"
                // then Paragraph "B" gives "• A\n\nB\n\n".
                switch (updates[noteCount].type)
                {
                    case "Bullet":
                        textToDisplay += "• " + updates[noteCount].text + '\n' + '\n';
                        break;
                    case "Paragraph":
                        textToDisplay +=  updates[noteCount].text + '\n' + '\n';
                        break;

                }
            }

            updateText.SetText(textToDisplay);

            // This only sets the in-memory field; the stored flag is written later, in
            // CloseUpdate.
            gameManager.seenUpdate = true;
            UpdateUI();
            //Select the Close button when we open the panel.
            confirmSelectable.Select();
            confirmSelectable.OnSelect(null);
        }
        void Update()
        {
            //Make sure the Selectable always has focus.
            confirmSelectable.Select();
            confirmSelectable.OnSelect(null);
            UpdateUI();
        }
        public void CloseUpdate()
        {
            PlatformPlayerPrefs.SetInt("SEEN_UPDATE_GEMINI", 1);
            PlatformPlayerPrefs.Save();
            UIManager.Instance.CloseOverlay(false);
        }
    }
}
