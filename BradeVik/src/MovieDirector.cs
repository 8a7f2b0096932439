/*
 * A MonoBehaviour whose Start and Update contain no statements.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Video;

public class MovieDirector : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
