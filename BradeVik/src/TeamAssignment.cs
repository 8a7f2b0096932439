/*
 * Holds a team color and an order number on a Unity object.
 */
using GameLogic;

public class TeamAssignment : UnityEngine.MonoBehaviour {
    public Team.Color team;
    public int order;
}
