/*
 * Sets up the option buttons for a selected custom match lobby slot from its occupant type and the
 * match type, then selects and highlights the button that should get focus. DeactivateOptions
 * clears the highlight on the add-bot and invite buttons when the options are left.
 */
using UnityEngine;
using UnityEngine.UI;
using BradeVik.KillerQueenX;

public class CustomMatch_Options : MonoBehaviour
{
    [SerializeField] private Selectable _inviteButton;
    [SerializeField] private Selectable _addBot;
    [SerializeField] private Selectable _fillWithBots;
    [SerializeField] private DropShadowText _inviteLabel;
    [SerializeField] private DropShadowText _addLabel;
    /// <summary>
    /// Bot slots offer removal, empty slots offer adding a bot plus an invite only in Custom
    /// matches, and player slots hide add-bot and offer Remove Player when the rules below allow
    /// it.
    /// </summary>
    public void SetOptions(GameLogic.MatchType matchType, CustomMatchUI_Slot slot)
    {
        Selectable button = null;
        // Only the Custom match type counts as private, and only there can a player be invited
        // into an empty slot.
        bool isPrivate = matchType == GameLogic.MatchType.Custom;
        var slotType = slot.occupantType;

        switch (slotType)
        {
            case CustomMatchUI_Slot.OccupantTypes.Bot:
                _addBot.gameObject.SetActive(true);
                _addLabel.SetText("Remove Bot");
                _inviteButton.gameObject.SetActive(false);

                button = _addBot;
                break;

            case CustomMatchUI_Slot.OccupantTypes.Empty:
                _addBot.gameObject.SetActive(true);
                _addLabel.SetText("Add Bot");
                if (isPrivate)
                {
                    _inviteButton.gameObject.SetActive(true);
                    _inviteLabel.SetText("Invite Player");
                    button = _inviteButton;
                }
                else
                {
                    _inviteButton.gameObject.SetActive(false);
                    // Without an invite button, focus falls to the add-bot button.
                    button = _addBot;
                }
                
                break;

            case CustomMatchUI_Slot.OccupantTypes.Player:

                _addBot.gameObject.SetActive(false);


                MatchClient client = MatchManager.Instance.currentClient;

                if (client != null)
                {
                    // In local matches every player slot, including the local one, can be removed.
                    // In other match types only other actors' slots can.
                    if (matchType == GameLogic.MatchType.Local || client.actorNr != slot.player.actorNr)
                    {
                        _inviteButton.gameObject.SetActive(true);
                        _inviteLabel.SetText("Remove Player");

                        button = _inviteButton;
                    }
                    else
                    {
                        _inviteButton.gameObject.SetActive(false);
                        // On the local player's own slot in a non-local match no removal is
                        // offered, so focus goes to fill-with-bots.
                        button = _fillWithBots;
                    }
                }

                break;
        }

        // Selecting alone does not draw ButtonUI's highlight, so OnSelect is called directly as
        // well.
        button.Select();
        button.GetComponent<ButtonUI>().OnSelect(null);
    }

    public void DeactivateOptions()
    {
        _addBot.GetComponent<ButtonUI>().OnDeselect(null);
        _inviteButton.GetComponent<ButtonUI>().OnDeselect(null);
    }
}
