using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace evmevo
{
    /// <summary>
    /// Allows evmevo code to run a coroutine. Makes it work for code that is run from the editor during build
    /// (when MonoBehaviors are not available).
    /// The problem is that you can't use StartCoroutine from the core EvmevoCore class, since it doesn't subclass MonoBehaviour.
    /// Instead this class will create a dummy MonoBehaviour to run the coroutine, and when the coroutine finishes, destroy the game object.
    /// </summary>
    static class CoroutineRunner
    {
        /// <summary>Spawns a dummy MonoBehaviour which we will use to run the coroutine.</summary>
        public static void Run(IEnumerator coroutine)
        {
            GameObject dummy = new GameObject("EvmevoCoroutineRunner");
            EvmevoCoroutineRunnerBehaviour runner = dummy.AddComponent<EvmevoCoroutineRunnerBehaviour>();
            runner.StartCoroutine(WaitForCoroutineToFinish(runner, coroutine));
        }

        static IEnumerator WaitForCoroutineToFinish(MonoBehaviour monoBehaviour, IEnumerator coroutine)
        {
            yield return monoBehaviour.StartCoroutine(coroutine);
            GameObject.Destroy(monoBehaviour.gameObject);
        }

        class EvmevoCoroutineRunnerBehaviour : MonoBehaviour
        {
        }
    }
}
