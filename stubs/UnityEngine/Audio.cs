// Stands in for Unity's audio. The console stands in for the sound device: each Play, Stop and
// PlayOneShot writes one line naming the clip.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        // A silent clip.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Console.WriteLine("[audio] play " + clip?.name + (loop ? " (loop)" : ""));
        }

        public void Stop()
        {
            isPlaying = false;
            Console.WriteLine("[audio] stop " + clip?.name);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
            => Console.WriteLine("[audio] one shot " + clip.name + " at volume " + volumeScale);
    }
}
