// Stand-in for the BroAudio package, which is not served here (audio is a device): it prints each play
// and stop and keeps the set of sounds playing, each with its type, so that Stop(types) stops those.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ami.BroAudio
{
    [Flags]
    public enum BroAudioType { None = 0, Music = 1, UI = 2, Ambience = 4, SFX = 8, VoiceOver = 16 }

    public struct SoundID
    {
        public string name;
        public BroAudioType type;
        public SoundID(string name, BroAudioType type) { this.name = name; this.type = type; }
    }

    public static class BroAudio
    {
        static readonly HashSet<SoundID> playing = new();

        public static void Play(SoundID id) => Start(id, "");
        public static void Play(SoundID id, Vector3 position) => Start(id, $" at {position}");

        static void Start(SoundID id, string where)
        {
            playing.Add(id);
            Console.WriteLine($"audio: play {id.name}{where}");
        }

        public static void Stop(SoundID id)
        {
            playing.Remove(id);
            Console.WriteLine($"audio: stop {id.name}");
        }

        public static void Stop(BroAudioType types)
        {
            Console.WriteLine($"audio: stop all of {types}");
            foreach (var id in playing.Where(s => (s.type & types) != 0).ToList()) Stop(id);
        }
    }
}
