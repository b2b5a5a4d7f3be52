/*
 * Writes three kinds of save data to files in the temporary folder with protobuf-net, reads each
 * one back and prints what came out: a level's progress holding one bridge savegame, a bridge of
 * two links, and a replay of one track with two position keyframes. The level file holds a single
 * message. The bridge and replay files each hold a header message and then a body message, both
 * length-prefixed, and they must be read back in that same order. Each file is closed before it is
 * reopened for reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using TordeRel.Replay.TordeRelReplay;
using TordeRel.Replay.TordeRelReplay.Serialization;
using UnityEngine;

// Plays the game's part: writes a level's progress, a bridge and a replay to files, reads them back.
public static class Program
{
    public static void Main()
    {
        // The file names are fixed, and File.Create truncates an existing file, so each run
        // overwrites the files of the last run.
        string folder = Path.GetTempPath();

        var autosave = new SerializedBridgeSavegame { id = "autosave", name = "Autosave", lastWriteTimeTicks = DateTime.UtcNow.Ticks };
        var level = new SerializedLevel { package = "Basics", level = "Level 1", score = 1200, isPassed = true };
        // The same object is both the autosave field and the list entry, so the read-back output
        // can show whether that sharing survives.
        level.autosaveSerializedBridgeSavegame = autosave;
        level.serializedBridgeSavegames.Add(autosave);
        string levelPath = Path.Combine(folder, "example-level.bin");
        using (var file = File.Create(levelPath))
        {
            Serializer.Serialize(file, level);
        }
        using (var file = File.OpenRead(levelPath))
        {
            var read = Serializer.Deserialize<SerializedLevel>(file);
            // The last value is true only if the autosave field and the first list entry come back
            // as one instance; the tests expect this sharing to be kept.
            Console.WriteLine("Level {0}/{1}: score {2}, {3} bridge savegame(s), autosave is the list entry: {4}",
                read.package, read.level, read.score, read.serializedBridgeSavegames.Count,
                ReferenceEquals(read.autosaveSerializedBridgeSavegame, read.serializedBridgeSavegames[0]));
        }

        var bridge = new BridgeSaveData();
        bridge.links.Add(new BridgeLinkSaveData(BridgeLinkType.Wood, new Vector2(0f, 0f), new Vector2(2f, 0.5f), BuildTrackMode.Track));
        bridge.links.Add(new BridgeLinkSaveData(BridgeLinkType.Steel, new Vector2(2f, 0.5f), new Vector2(4f, 0f), BuildTrackMode.Auto));
        string bridgePath = Path.Combine(folder, "example-bridge.bin");
        using (var file = File.Create(bridgePath))
        {
            // The Base128 length prefix marks where each message ends, so two messages can follow
            // each other in one file. Without it, Deserialize would read to the end of the stream.
            // The header is written first, so it must also be read first.
            Serializer.SerializeWithLengthPrefix(file, new BridgeSaveDataHeader { version = BridgeSaveDataHeader.Version.ExplicitTracks }, PrefixStyle.Base128);
            Serializer.SerializeWithLengthPrefix(file, bridge, PrefixStyle.Base128);
        }
        using (var file = File.OpenRead(bridgePath))
        {
            var header = Serializer.DeserializeWithLengthPrefix<BridgeSaveDataHeader>(file, PrefixStyle.Base128);
            var read = Serializer.DeserializeWithLengthPrefix<BridgeSaveData>(file, PrefixStyle.Base128);
            Console.WriteLine("Bridge version {0}: {1} link(s)", header.version, read.links.Count);
            foreach (var link in read.links)
            {
                Vector2 from = link.posFrom;
                Vector2 to = link.posTo;
                Console.WriteLine("  {0} link from ({1}, {2}) to ({3}, {4}), {5}", link.linkType, from.x, from.y, to.x, to.y, link.isTrack);
            }
        }

        var track = new GameObjectTrack { instanceType = InstanceType.Level, gameObject = new SerializedGameObject { name = "Car" }, transform = new SerializedTransform() };
        track.transform.positionKeyframes.Add(new StuntsPositionKeyframe { time = 0f, x = 0f, y = 1f, z = 0f });
        track.transform.positionKeyframes.Add(new StuntsPositionKeyframe { time = 0.5f, x = 3.25f, y = 1.5f, z = 0f });
        // 0.05 is stored as the replay's recordingInterval. With that interval, the keyframes at 0
        // and 0.5 seconds lie ten intervals apart.
        var replay = new Replay(new List<GameObjectTrack> { track }, 0.05f);
        string replayPath = Path.Combine(folder, "example-replay.bin");
        using (var file = File.Create(replayPath))
        {
            // A default header is written, and its version is printed after reading.
            Serializer.SerializeWithLengthPrefix(file, new ReplayHeader(), PrefixStyle.Base128);
            Serializer.SerializeWithLengthPrefix(file, replay, PrefixStyle.Base128);
        }
        using (var file = File.OpenRead(replayPath))
        {
            var header = Serializer.DeserializeWithLengthPrefix<ReplayHeader>(file, PrefixStyle.Base128);
            var read = Serializer.DeserializeWithLengthPrefix<Replay>(file, PrefixStyle.Base128);
            Console.WriteLine("Replay version {0}: {1} track(s), interval {2}", header.version, read.gameObjectTracks.Count, read.recordingInterval);
            foreach (var readTrack in read.gameObjectTracks)
            {
                Console.WriteLine("  {0} ({1})", readTrack.gameObject.name, readTrack.instanceType);
                foreach (var key in readTrack.transform.positionKeyframes)
                {
                    // time, y and z are cast to float before printing, while x is printed as it
                    // stands; the tests compare these fields the same way.
                    Console.WriteLine("    at {0}s: ({1}, {2}, {3})", (float)key.time, key.x, (float)key.y, (float)key.z);
                }
            }
        }
    }
}
