// Stands in for the Unity engine: Camera, AudioSource, ParticleSystem, Animator, CanvasGroup.
namespace UnityEngine
{
    /// <summary>
    /// Screen-space only: world units are screen pixels.
    /// </summary>
    public class Camera : Behaviour
    {
        // The first enabled Camera active in the hierarchy.
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>()) { if (c.enabled) return c; }
                return null;
            }
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }
    }

    /// <summary>
    /// Prints each play so a run shows which sound played.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }

        string ClipName(AudioClip c) { return c == null ? "null" : c.name; }
        public void Play() { isPlaying = true; Debug.Log("[sound] Play " + ClipName(clip)); }
        public void PlayOneShot(AudioClip c) { Debug.Log("[sound] PlayOneShot " + ClipName(c)); }
        public void Pause() { isPlaying = false; Debug.Log("[sound] Pause " + ClipName(clip)); }
        public void UnPause() { isPlaying = true; Debug.Log("[sound] UnPause " + ClipName(clip)); }
        public void Stop() { isPlaying = false; Debug.Log("[sound] Stop " + ClipName(clip)); }
    }

    // Nothing is drawn, so the start colour is not kept.
    public class ParticleSystem : Component
    {
        public MainModule main { get { return new MainModule(); } }
        public void Play() { }
        public void Emit(int count) { }

        public struct MainModule
        {
            public MinMaxGradient startColor { set { } }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color min, Color max) { }
        }
    }

    public class Animator : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
