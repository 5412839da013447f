// A stand-in for the Unity engine, written for this project: an Animator that plays named clips and
// sends their start and end events.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Component
    {
        /// <summary>The clips' lengths in seconds: scene assets, given by whoever builds the scene.</summary>
        public readonly Dictionary<string, float> clips = new Dictionary<string, float>();
        private string playing;
        private float startedAt;
        private int startedFrame;
        private bool startSent;

        /// <summary>A name with no clip plays nothing.</summary>
        public void Play(string stateName)
        {
            if (!clips.ContainsKey(stateName)) return;
            playing = stateName;
            startedAt = Time.time;
            startedFrame = Time.frameCount;
            startSent = false;
        }

        /// <summary>
        /// OnAnimationStart goes to the object's behaviours on the frame after Play, OnAnimationEnd
        /// once the clip's length has passed in game time.
        /// </summary>
        internal void Advance()
        {
            if (playing == null || startedFrame == Time.frameCount) return;
            if (!startSent)
            {
                startSent = true;
                gameObject.SendMessage("OnAnimationStart");
            }
            if (Time.time - startedAt >= clips[playing])
            {
                playing = null;
                gameObject.SendMessage("OnAnimationEnd");
            }
        }
    }
}
