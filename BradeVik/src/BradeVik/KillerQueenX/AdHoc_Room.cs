using UnityEngine;

namespace BradeVik.KillerQueenX
{
    /// <summary>
    /// One room entry in the ad hoc room list.
    /// </summary>
    public class AdHoc_Room : MonoBehaviour
    {
    }
}
