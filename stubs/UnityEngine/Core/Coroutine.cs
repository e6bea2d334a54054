// Stands in for Unity's Coroutine, YieldInstruction and WaitForSeconds (stepped by EngineLoop).
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int lastFrame;    // the frame it last stepped in: it steps at most once a frame
        internal object waitFor;   // null (next frame), a Coroutine, or the game time to wait for (double)
    }
}
