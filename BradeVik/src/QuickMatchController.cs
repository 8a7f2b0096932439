/*
 * Declares a MonoBehaviour component that has no fields or methods of its own.
 */
using GameLogic;
using GameLogic.WebService;
using GameLogic.WebService.Model;
using UnityEngine;
using UnityEngine.UI;

public class QuickMatchController : MonoBehaviour
{

}
