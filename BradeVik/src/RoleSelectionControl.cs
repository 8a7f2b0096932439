/*
 * Drives one player's three-way role picker (worker, either, queen) over a UI container whose
 * parts are found by child name. The constructor wires the Role components and controller icons,
 * then highlights the starting index. Move, MoveTo and SetSelection change currentRoleIndex and
 * redraw through HighlightCurrentSelection, which toggles each role's Selected and Unselected
 * children. ConfirmSelection then takes over: single mode only confirms and plays a per-role
 * spotlight, while multi mode can confirm or unconfirm, moving a shared spotlight and blocking
 * raycasts while confirmed. Controller-change delegates registered in the constructor hide the
 * controller icons for keyboard and mouse, and OnDestroy removes them.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Player = Rewired.Player;
using GameLogic.WebService.Model;
using TMPro;

public class RoleSelectionControl
{
    /// <summary>
    /// Index order matches left-to-right movement: Move(1) goes from Worker to Either, then to
    /// Queen, and the roles array is filled in this order.
    /// </summary>
    private const int WorkerIndex = 0;
    private const int EitherIndex = 1;
    private const int QueenIndex = 2;

    public enum Type
    {
        Single,
        Multi
    }

    public delegate void MousePointerEnter(RoleSelectionControl control);
    /// <summary>
    /// Starts with an empty handler; TriggerMousePointerEnter passes this control to every
    /// subscriber.
    /// </summary>
    public event MousePointerEnter OnMousePointerEnter = delegate (RoleSelectionControl a) {};

    public Transform[] roles;
    /// <summary>
    /// Any index outside 0 to 2 reads as Worker.
    /// </summary>
    public PreferredRole preferredRole
    {
        get
        {
            switch(currentRoleIndex)
            {
                case WorkerIndex:
                    return PreferredRole.Worker;
                case EitherIndex:
                    return PreferredRole.Either;
                case QueenIndex:
                    return PreferredRole.Queen;
                default:
                    return PreferredRole.Worker;
            }
        }
    }
    /// <summary>
    /// Index into roles; nothing assigns it before the constructor highlights it, so it starts at 0
    /// (Worker).
    /// </summary>
    public int currentRoleIndex;
    /// <summary>
    /// Assigned last in ConfirmSelection; while it is true, Move and MoveTo ignore input.
    /// </summary>
    public bool confirmed;
    public GameLogic.Player.ID id;

    Type type;

    bool locallyControlled;

    GameObject spotlightGO;
    CanvasGroup canvasGroup;
    TextMeshProUGUI userNameText;
    TextMeshProUGUI userNameTextBG;
    int rowIndex;

    Color userColor;

    float timeSincelastInput;

    Button button;

    public RoleSelectionControl(Type type, GameObject roleSelectionContainer, string displayName, GameLogic.Player.ID id, bool locallyControlled, int rowIndex = 0)
    {
        this.type = type;
        this.rowIndex = rowIndex;
        this.id = id;
        this.locallyControlled = locallyControlled;
        this.canvasGroup = roleSelectionContainer.GetComponent<CanvasGroup>();

        // The container must have children named Worker, Either and Queen; Find returns null
        // otherwise, and the GetComponent and Find calls on roles would then throw.
        roles = new Transform[3];
        roles[WorkerIndex] = roleSelectionContainer.transform.Find("Worker");
        roles[EitherIndex] = roleSelectionContainer.transform.Find("Either");
        roles[QueenIndex] = roleSelectionContainer.transform.Find("Queen");

        // Multi mode uses siblings of the container under its parent: a Spotlight object that
        // stays hidden until confirm, and a two-layer name label (top text over shadow text) that
        // is tinted by row.
        if (type == Type.Multi)
        {
            spotlightGO = roleSelectionContainer.transform.parent.Find("Spotlight").gameObject;
            spotlightGO.SetActive(false);
            userNameText = roleSelectionContainer.transform.parent.Find("Name/Shadow/Top").GetComponent<TextMeshProUGUI>();
            userNameTextBG = roleSelectionContainer.transform.parent.Find("Name/Shadow").GetComponent<TextMeshProUGUI>();
            userColor = ColorForUserIndex();
            userNameText.color = userColor;
            SetYAdjustment();

            string stringToUse = GameManager.GMInstance.stringSanitizer.SanitizeString(displayName);
            userNameText.text = stringToUse;
            userNameTextBG.text = stringToUse;

            // Only a local player gets input-driven Role components and a listener on their own
            // Rewired player's last active controller; remote rows have Role and Button disabled
            // so they cannot be operated.
            if (locallyControlled)
            {
                InitRoleComponents(id.inputID);

                var playerMap = GameManager.GMInstance.inputManager.PlayerByInputId(id.inputID);
                playerMap.player.controllers.AddLastActiveControllerChangedDelegate(UpdateControllerType);
                // Called once directly so the controller icons match the current device before any
                // change event fires.
                UpdateControllerType(playerMap.player, playerMap.player.controllers.GetLastActiveController());
                roles[WorkerIndex].Find("Selected/NameControllerContainer/Controller").GetComponent<ControllerUI>().SetPlayer(playerMap.rewiredPlayerId);
                roles[EitherIndex].Find("Selected/NameControllerContainer/Controller").GetComponent<ControllerUI>().SetPlayer(playerMap.rewiredPlayerId);
                roles[QueenIndex].Find("Selected/NameControllerContainer/Controller").GetComponent<ControllerUI>().SetPlayer(playerMap.rewiredPlayerId);
            }
            else
            {
                roles[WorkerIndex].GetComponent<Role>().enabled = false;
                roles[EitherIndex].GetComponent<Role>().enabled = false;
                roles[QueenIndex].GetComponent<Role>().enabled = false;

                roles[WorkerIndex].GetComponent<Button>().enabled = false;
                roles[EitherIndex].GetComponent<Button>().enabled = false;
                roles[QueenIndex].GetComponent<Button>().enabled = false;
            }
        }
        else
        {
            // Single mode listens to the last active controller across all Rewired input, not to
            // one player.
            InitRoleComponents(id.inputID);
            ReInput.controllers.AddLastActiveControllerChangedDelegate(UpdateControllerType);
            UpdateControllerType(ReInput.controllers.GetLastActiveController());
        }

        // Shows Worker as selected, because currentRoleIndex is still 0 here.
        HighlightCurrentSelection();
    }

    public void TriggerMousePointerEnter()
    {
        if (OnMousePointerEnter != null)
            OnMousePointerEnter(this);
    }

    void InitRoleComponents(int inputID)
    {
        roles[WorkerIndex].GetComponent<Role>().Init(this, WorkerIndex, inputID);
        roles[EitherIndex].GetComponent<Role>().Init(this, EitherIndex, inputID);
        roles[QueenIndex].GetComponent<Role>().Init(this, QueenIndex, inputID);
    }


    /// <summary>
    /// Sets the same Animator trigger on all three roles; CheckTimeSinceLastInput uses it for Idle.
    /// </summary>
    public void TriggerRoleSelectionAnimation(string animationName)
    {
        for (int i = 0; i < roles.Length; i++)
        {
            roles[i].GetComponent<Animator>().SetTrigger(animationName);
        }
    }

    /// <summary>
    /// Rows 0 to 2 each get their own tint; any other row, negatives included, falls to the default
    /// colour.
    /// </summary>
    Color ColorForUserIndex()
    {
        Color c;
        switch(rowIndex)
        {
            case 0:
                c = new Color32(212, 41, 255, 255);
                break;
            case 1:
                c = new Color32(255, 60, 213, 255);
                break;
            case 2:
                c = new Color32(159, 58, 252, 255);
                break;
            default:
                c = new Color32(206, 106, 252, 255);
                break;
        }
        return c;
    }

    /// <summary>
    /// When currentRoleIndex is 0 to 2, exactly one role shows Selected. In single mode userColor
    /// is never assigned, so any Highlight image gets the zero default Color.
    /// </summary>
    void HighlightCurrentSelection()
    {
        for (int i = 0; i < roles.Length; i++)
        {
            Transform role = roles[i];
            var selected = role.Find("Selected");
            var unselected = role.Find("Unselected");

           if (i == currentRoleIndex)
            {
                // Highlighte unit that's selected
                selected.gameObject.SetActive(true);
                unselected.gameObject.SetActive(false);

                // Selected must have an Icon child, since that Find is unguarded; only Highlight
                // may be absent.
                var highlight = selected.Find("Icon").Find("Highlight");
                if (highlight != null)
                {
                    highlight.GetComponent<Image>().color = userColor;
                }
            }
            else
            {
                // Unhighlight units that are not selected
                selected.gameObject.SetActive(false);
                unselected.gameObject.SetActive(true);
            }
        }
    }

    public void MoveRight()
    {
        Move(1);
    }

    public void MoveLeft()
    {
        Move(-1);
    }

/// <summary>
/// Casts the enum straight to an index, so PreferredRole's numeric values must match the index
/// constants. An out-of-range value leaves the index and highlight unchanged, but the confirm step
/// still runs, and the confirmed flag is not checked first.
/// </summary>
public void SetSelection(PreferredRole role, bool confirmed)
{
    bool isValid = false;
    int roleId = (int)role;

    if (roleId >= 0 && roleId < roles.Length)
    {
        // Potentially a valid selection! :P
        currentRoleIndex = roleId;
        isValid = true;
    }

    if (isValid)
    {
        HighlightCurrentSelection();
    }

    ConfirmSelection(confirmed);
}

    /// <summary>
    /// In single mode a false value returns early, leaving confirmed and the delegates untouched;
    /// multi mode passes the value on, so a row can be unconfirmed.
    /// </summary>
    public void ConfirmSelection(bool val)
    {
        if (type == Type.Single)
        {
            if (!val) return;
            ConfirmSingle();
        }
        else
        {
            ConfirmMulti(val);
        }
       
        // Stops this player's controller icon updates once ConfirmSelection runs, whether val is
        // true or false.
        if (locallyControlled)
        {
            var playerMap = GameManager.GMInstance.inputManager.PlayerByInputId(id.inputID);
            playerMap.player.controllers.RemoveLastActiveControllerChangedDelegate(UpdateControllerType);
        }

        confirmed = val;
    }

    /// <summary>
    /// Lights the chosen role's own spotlight, fires its Select trigger and stops the canvas group
    /// taking pointer input; nothing in this class undoes it.
    /// </summary>
    void ConfirmSingle()
    {
        Animator anim = roles[currentRoleIndex].GetComponent<Animator>();
        roles[currentRoleIndex].Find("Spotlight").gameObject.SetActive(true);
        anim.SetTrigger("Select");
        canvasGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// Select is a bool here, so passing false plays the role back out and restores raycasts. The
    /// name text turns white on both confirm and unconfirm.
    /// </summary>
    void ConfirmMulti(bool val)
    {
        Transform role = roles[currentRoleIndex];
        ShowMultiSpotlight(role, val);
        UpdateMultiNameColor(role);
        canvasGroup.blocksRaycasts = !val;
        role.GetComponent<Animator>().SetBool("Select", val);
    }

    void UpdateController(Transform t)
    {
        t.Find("Selected/NameControllerContainer/Name").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
    }

    void UpdateMultiNameColor(Transform t)
    {
        userNameText.color = Color.white;
    }

    void ShowMultiSpotlight(Transform t, bool val)
    {
        Transform selected = t.Find("Selected");

        if (rowIndex == 1 || rowIndex == 2)
        {
            // Rows 1 and 2 swap in a different spotlight sprite loaded through the asset system.
            spotlightGO.GetComponent<Image>().sprite = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("Purple_Spotlight_2_3", "Assets/Sprites/UI/RolePreference/Purple_Spotlight_2_3.png");
        }

        float preference_x_offset = -33;
        // The spotlight is first placed at the Selected child's world x, then its anchored x is
        // moved by -33; for example, a Selected x of 500 puts it at 500 before that shift.
        spotlightGO.transform.position = new Vector3(selected.position.x, spotlightGO.transform.position.y, spotlightGO.transform.position.z);
        Vector2 spotlightAnchoredPos = spotlightGO.GetComponent<RectTransform>().anchoredPosition;
        spotlightGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(spotlightAnchoredPos.x + preference_x_offset, spotlightAnchoredPos.y);
        // Drives the Select bool on the role's grandparent Animator, which must exist in the
        // hierarchy.
        t.parent.parent.GetComponent<Animator>().SetBool("Select", val);
    }

    /// <summary>
    /// Runs once at construction and shifts the spotlight's anchored y by a per-row amount: row 0
    /// goes up 22 and row 3 down 15, while rows outside 0 to 3 stay put.
    /// </summary>
    void SetYAdjustment()
    {
        float yAmount = 0f;

        switch(rowIndex)
        {
            case 0:
                yAmount = 22f;
                break;
            case 1:
                yAmount = 4.2f;
                break;
            case 2:
                yAmount = 5f;
                break;
            case 3:
                yAmount = -15f;
                break;
        }

        Vector2 spotlightAnchoredPos = spotlightGO.GetComponent<RectTransform>().anchoredPosition;
        spotlightGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(spotlightAnchoredPos.x, spotlightAnchoredPos.y + yAmount);
    }

    /// <summary>
    /// Clamped to 0 to 2 with no wrap: moving right from Queen (2) or left from Worker (0) changes
    /// nothing and skips the redraw.
    /// </summary>
    void Move(int direction)
    {
        if (confirmed) return;
        
        bool moved = false;

        if (direction > 0 && currentRoleIndex + 1 < roles.Length)
        {
            currentRoleIndex++;
            moved = true;
        }
        else if (direction < 0 && currentRoleIndex > 0)
        {
            currentRoleIndex--;
            moved = true;
        }

        if (moved)
        {
            HighlightCurrentSelection();
        }
    }
    
    /// <summary>
    /// Any index is accepted as given; outside 0 to 2, every role shows Unselected and
    /// preferredRole reads Worker.
    /// </summary>
    public void MoveTo(int roleIndex)
    {
        if (confirmed) return;

        currentRoleIndex = roleIndex;
        HighlightCurrentSelection();
    }

    /// <summary>
    /// Adds Time.unscaledDeltaTime on each call, so it counts real time only if called once per
    /// frame. True resets the timer; after more than 10 such seconds without input, every role gets
    /// Idle and the timer restarts, so Idle repeats about every 10 s.
    /// </summary>
    public void CheckTimeSinceLastInput(bool input)
    {
        if (input) timeSincelastInput = 0;

        if (timeSincelastInput > 10f)
        {
            timeSincelastInput = 0;
            TriggerRoleSelectionAnimation("Idle");
        }
        else
        {
            timeSincelastInput += Time.unscaledDeltaTime;
        }
    }

    /// <summary>
    /// Overload for the per-player Rewired event. A null controller leaves the icons as they are;
    /// keyboard or mouse hides the Controller icon under every role, and any other type shows it.
    /// </summary>
    public void UpdateControllerType(Player player, Controller controller)
    {
        if (controller != null)
        {
            bool toggle = true;

            switch (controller.type)
            {
                case ControllerType.Keyboard:
                case ControllerType.Mouse:
                    toggle = false;
                    break;
            }

            for (int i = 0; i < roles.Length; i++)
            {
                roles[i].Find("Selected/NameControllerContainer/Controller").gameObject.SetActive(toggle);
            }
        }
    }

    /// <summary>
    /// Same rule for the global last-active-controller event used in single mode.
    /// </summary>
    public void UpdateControllerType(Controller controller)
    {
        if (controller != null)
        {
            bool toggle = true;

            switch (controller.type)
            {
                case ControllerType.Keyboard:
                case ControllerType.Mouse:
                    toggle = false;
                    break;
            }

            for (int i = 0; i < roles.Length; i++)
            {
                roles[i].Find("Selected/NameControllerContainer/Controller").gameObject.SetActive(toggle);
            }
        }
    }

    /// <summary>
    /// The class is not a MonoBehaviour, so this runs only when its owner calls it. The global
    /// unsubscribe is skipped if Rewired is not ready; the per-player one runs only for local
    /// players.
    /// </summary>
    public void OnDestroy()
    {
        if(ReInput.isReady)
            ReInput.controllers.RemoveLastActiveControllerChangedDelegate(UpdateControllerType);
        if (locallyControlled)
        {
            var playerMap = GameManager.GMInstance.inputManager.PlayerByInputId(id.inputID);
            playerMap.player.controllers.RemoveLastActiveControllerChangedDelegate(UpdateControllerType);
        }
    }
}
