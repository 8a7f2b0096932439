/*
 * Main menu view whose UpdateUI refreshes the shared navigation menu when UIManager has one. Calls
 * to SetBuildNumber are kept only in builds that define DEBUG; it writes a revision resource's
 * text into a GameObject named Build.
 */
using System.Diagnostics;
using TMPro;
using UnityEngine;
using BradeVik.KillerQueenX;

namespace BradeVik.KillerQueenX
{
    public class MainMenu : UIView
    {
	    protected override void Start()
	    {
		    base.Start();
		    
		    bool demo = GameLogic.Game.gameConfiguration.gameParams.switchDemo;
	    }

        public override void UpdateUI()
        {
            if (UIManager.Instance.navMenu != null)
            {
                UIManager.Instance.navMenu.UpdateUI();
            }
        }
	    
	    [Conditional( "DEBUG" )]
	    void SetBuildNumber()
	    {
		    TextMeshProUGUI buld = GameObject.Find( "Build" ).GetComponent<TextMeshProUGUI>();
		    TextAsset txt = Resources.Load<TextAsset>( RevisionUtility.versionFileName );

            // Without the revision file the label keeps its existing text.
            if (txt != null )
            {
			    buld.text = "Build " + txt.text;
            }
	    }
        
    }
}
