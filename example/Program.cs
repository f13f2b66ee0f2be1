/*
 * Main starts the engine host with a scene holding a camera, a billboard quad whose
 * EvmevoTextureManager shows the "billboard" channel, and the ExampleGame behaviour. It then runs
 * 40 frames, pauses, resumes, runs two more frames and quits. ExampleGame calls EvmevoCore.Update
 * every frame and logs four things: SDK readiness, channel impressions, the first texture the
 * billboard's material gets, and the SDK state on pause and on quit.
 */
using System;
using evmevo;
using UnityEngine;

namespace Example
{
    /// <summary>The game's behaviour: it pumps the SDK and prints what the SDK brings.</summary>
    public class ExampleGame : MonoBehaviour
    {
        public Renderer Billboard;
        /// <summary>
        /// Keeps the texture message to a single print: it turns true at the first frame the
        /// material has a main texture and is never reset.
        /// </summary>
        private bool _textureShown = false;

        void Awake()
        {
            EvmevoCore.OnLogicReady += () => Console.WriteLine("Game: Evmevo is ready");
            ChannelEventManager.OnChannelImpression += id => Console.WriteLine("Game: impression on channel " + ChannelManager.GetChannelNameByID(id));
        }

        void Update()
        {
            EvmevoCore.Update();

            Texture texture = Billboard.material.mainTexture;
            if (!_textureShown && texture != null)
            {
                _textureShown = true;
                Console.WriteLine("Game: the billboard shows a " + texture.width + "x" + texture.height + " texture");
            }
        }

        void OnApplicationPause(bool paused)
        {
            EvmevoCore.SetPauseState(paused);
            Console.WriteLine("Game: " + (paused ? "paused" : "resumed") + ", SDK " + EvmevoCore.State);
        }

        void OnDestroy()
        {
            Console.WriteLine("Game: quit, SDK " + EvmevoCore.State);
        }
    }

    public static class Program
    {
        public static void Main()
        {
            EngineHost.Start(LoadScene);
            // Forty frames of 0.05 s each make two seconds of game time. The first frame sends
            // Start to every behaviour before any Update, so EvmevoTextureManager.Start already
            // tries to create its channel.
            EngineHost.RunFrames(40, 0.05f);
            EngineHost.Pause(true);
            EngineHost.Pause(false);
            EngineHost.RunFrames(2, 0.05f);
            // Destroying every game object runs OnDestroy, where ExampleGame logs the SDK state
            // and EvmevoTextureManager releases its channel.
            EngineHost.Quit();
        }

        /// <summary>A camera, a billboard quad that shows the "billboard" channel, and the game.</summary>
        private static void LoadScene()
        {
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 0, -10);

            GameObject billboard = new GameObject("Billboard");
            // With the unit quad's vertices this gives a 4 by 2 plane, aspect 2. Under
            // SHRINK_TO_FIT, 16:9 media (aspect about 1.78) scales x by 1.78 / 2, to about 3.56.
            billboard.transform.localScale = new Vector3(4, 2, 1);
            billboard.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) } };
            billboard.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0);
            Renderer billboardRenderer = billboard.AddComponent<MeshRenderer>();
            EvmevoChannelSO channel = ScriptableObject.CreateInstance<EvmevoChannelSO>();
            channel.ChannelData.ChannelName = "billboard";
            channel.ChannelData.FallbackClipPath = "fallback.png";
            // Channel has to be set before the first frame, because the manager's first Update
            // reads Channel.ChannelData.
            billboard.AddComponent<EvmevoTextureManager>().Channel = channel;

            // Billboard is assigned right after AddComponent and before any frame, so Update never
            // reads it unset.
            new GameObject("Game").AddComponent<ExampleGame>().Billboard = billboardRenderer;
        }
    }
}
