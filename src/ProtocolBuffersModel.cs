/*
 * Protobuf contracts for saved profile data: a version header, player statistics, tutorial and
 * level-package progress, and per-level records holding score and lists of saved bridges and
 * replays. The ProtoMember numbers identify fields in stored data, so they must stay fixed while
 * names may change; SerializedLevel leaves gaps between its groups of tags.
 */
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.UnityDataTypes;
using UnityEngine;

[ProtoContract]
public class SerializedBridgeSavegame
{
    [ProtoMember(1)]
    public string id;
    [ProtoMember(2)]
    public string name;
    [ProtoMember(3)]
    public long lastWriteTimeTicks;
};

[System.Serializable]
[ProtoContract]
public class SerializedProfileHeader
{
    public enum Version
    {
        Initial = 1
    }
    /// <summary>
    /// newestVersion and the version default both name Initial, the only defined value, so a newly
    /// created header is already current.
    /// </summary>
    public const Version newestVersion = Version.Initial;

    [ProtoMember(1)] public Version version = Version.Initial;
};

[System.Serializable]
[ProtoContract]
public class SerializedStatistics
{
    [ProtoMember(1)]
    public int flips;
    [ProtoMember(2)]
    public int pickupDestructions;
    [ProtoMember(3)]
    public int collectedGreenStars;
    [ProtoMember(4)]
    public int destructionScore;
    [ProtoMember(5)]
    public int redExplosiveBarrelsDestroyed;
    [ProtoMember(6)]
    public System.TimeSpan airTime;
};

[System.Serializable]
[ProtoContract]
public class SerializedTutorialState
{
    [ProtoMember(1)]
    public string levelId;
    [ProtoMember(2)]
    public bool isTutorialFinished;
};

[System.Serializable]
[ProtoContract]
public class SerializedLevelPackage
{
    [ProtoMember(1)]
    public string package;
    [ProtoMember(2)]
    public bool isUnlocked;
};

[System.Serializable]
[ProtoContract]
public class SerializedLevel
{
    [ProtoMember(1)]
    public string package;
    [ProtoMember(2)]
    public string level;
    [ProtoMember(3)]
    public int score;
    [ProtoMember(4)]
    public int collectedUnlockItems;
    [ProtoMember(5)]
    public bool isPassed;

    /// <summary>
    /// AsReference lets the autosave and a list entry share one serialized
    /// SerializedBridgeSavegame instance instead of writing it twice; removing it on an
    /// existing field changes the wire format of saves already on disk.
    /// </summary>
    [ProtoMember(10, AsReference = true)]
    public SerializedBridgeSavegame autosaveSerializedBridgeSavegame;

    /// <summary>
    /// The lists start empty rather than null, so code can add entries to a new level without a
    /// null check.
    /// </summary>
    [ProtoMember(11, AsReference = true)]
    public List<SerializedBridgeSavegame> serializedBridgeSavegames = new List<SerializedBridgeSavegame>();

    [ProtoMember(20, AsReference = true)]
    public List<SerializedReplaySavegame> serializedReplaySavegames = new List<SerializedReplaySavegame>();
};

[ProtoContract]
public class SerializedReplaySavegame
{
    [ProtoMember(1)]
    public string id;
    [ProtoMember(2)]
    public string name;
    [ProtoMember(3)]
    public long lastWriteTimeTicks;
    /// <summary>
    /// protobuf-net stores enums by number, so Undecided 0, Failure 1 and Success 2 must keep those
    /// values.
    /// </summary>
    [ProtoMember(4)]
    public ScoringResult scoringResult;
    [ProtoMember(5)]
    public int score;

    /// <summary>
    /// float3 has no Vector3 conversion, so callers fill x, y and z one by one.
    /// </summary>
    [ProtoMember(6)] public float3 positionMin;
    [ProtoMember(7)] public float3 positionMax;
};
