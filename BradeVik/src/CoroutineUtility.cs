/*
 * Runs steps in order on a MonoBehaviour: Chain starts one coroutine that yields each given
 * enumerator in turn, and Do and DelayForSeconds wrap plain actions as such steps.
 */
using UnityEngine;
using System;
using System.Collections;

public static class CoroutineUtility {
    public static void Chain (this MonoBehaviour monoBehavior, params IEnumerator [] actions) {
        monoBehavior.StartCoroutine (DoActions (actions));
    }

    public static IEnumerator DelayForSeconds (float delay, Action action) {
        yield return new WaitForSeconds (delay);

        action ();
    }

    public static IEnumerator Do (Action action) {
        action ();

        yield return 0;
    }

    static IEnumerator DoActions (IEnumerator [] actions) {
        foreach (IEnumerator action in actions) {
            // Yielding an enumerator makes Unity run it to completion before the loop continues.
            yield return action;
        }
    }
}
