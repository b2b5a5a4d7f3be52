/*
 * Checks with xUnit that save data comes back unchanged from protobuf-net: profile and level
 * progress, a bridge file made of a header plus links, and a replay whose track fills every
 * component record. Further tests cover the compact stored forms and their conversions to and from
 * the engine types, half-precision rounding at its limits, colour clamping and rounding, the
 * checked integer, and the defaults read from an empty message. Most tests go through RoundTrip,
 * which writes one message to memory and reads it back. The bridge test instead writes two
 * length-prefixed messages to one stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using ProtoBuf.UnityDataTypes;
using TordeRel.Replay.TordeRelReplay;
using TordeRel.Replay.TordeRelReplay.Serialization;
using UnityEngine;
using Xunit;

public class SaveDataTests
{
    /// <summary>
    /// Returns a new instance read from the serialized bytes, not the value that was passed in.
    /// </summary>
    private static T RoundTrip<T>(T value)
    {
        using (var stream = new MemoryStream())
        {
            Serializer.Serialize(stream, value);
            // Rewinds the stream to its start. Without this, Deserialize would begin at the end of
            // the written data and return a default object.
            stream.Position = 0;
            return Serializer.Deserialize<T>(stream);
        }
    }

    [Fact]
    public void ProfileAndLevelProgressReadBackUnchanged()
    {
        // A newly made header is expected to carry the Initial version.
        Assert.Equal(SerializedProfileHeader.Version.Initial, RoundTrip(new SerializedProfileHeader()).version);
        // airTime is a TimeSpan; 12.5 seconds must come back exactly.
        var statistics = RoundTrip(new SerializedStatistics { flips = 3, redExplosiveBarrelsDestroyed = 2, airTime = TimeSpan.FromSeconds(12.5) });
        Assert.Equal(3, statistics.flips);
        Assert.Equal(2, statistics.redExplosiveBarrelsDestroyed);
        Assert.Equal(TimeSpan.FromSeconds(12.5), statistics.airTime);
        Assert.True(RoundTrip(new SerializedTutorialState { levelId = "intro", isTutorialFinished = true }).isTutorialFinished);
        Assert.True(RoundTrip(new SerializedLevelPackage { package = "Basics", isUnlocked = true }).isUnlocked);

        var autosave = new SerializedBridgeSavegame { id = "a", name = "Autosave", lastWriteTimeTicks = 42 };
        var level = new SerializedLevel { package = "Basics", level = "1", score = 900, collectedUnlockItems = 2, isPassed = true, autosaveSerializedBridgeSavegame = autosave };
        level.serializedBridgeSavegames.Add(new SerializedBridgeSavegame { id = "b" });
        level.serializedBridgeSavegames.Add(autosave);
        level.serializedReplaySavegames.Add(new SerializedReplaySavegame
        {
            id = "r", scoringResult = ScoringResult.Success, score = 700,
            positionMin = new float3 { x = -1.25f, y = 0.1f }, positionMax = new float3 { x = 80.3f, z = 2f },
        });

        var read = RoundTrip(level);
        Assert.Equal(("Basics", "1", 900, 2, true), (read.package, read.level, read.score, read.collectedUnlockItems, read.isPassed));
        // Checks that the list order b, a is kept after the round trip.
        Assert.Equal(new[] { "b", "a" }, read.serializedBridgeSavegames.ConvertAll(s => s.id));
        Assert.Same(read.serializedBridgeSavegames[1], read.autosaveSerializedBridgeSavegame);
        Assert.Equal(42, read.autosaveSerializedBridgeSavegame.lastWriteTimeTicks);
        var replay = Assert.Single(read.serializedReplaySavegames);
        Assert.Equal((ScoringResult.Success, 700), (replay.scoringResult, replay.score));
        Assert.Equal((-1.25f, 0.1f, 0f), (replay.positionMin.x, replay.positionMin.y, replay.positionMin.z));
        Assert.Equal((80.3f, 0f, 2f), (replay.positionMax.x, replay.positionMax.y, replay.positionMax.z));
    }

    [Fact]
    public void BridgeSaveReadsBackHeaderAndLinks()
    {
        var bridge = new BridgeSaveData();
        // One Cable link with a negative y coordinate and the NoTrack mode, so that non-default
        // values can be checked on read.
        bridge.links.Add(new BridgeLinkSaveData(BridgeLinkType.Cable, new Vector2(1.5f, -2f), new Vector2(3f, 0.25f), BuildTrackMode.NoTrack));
        var stream = new MemoryStream();
        Serializer.SerializeWithLengthPrefix(stream, new BridgeSaveDataHeader { version = BridgeSaveDataHeader.Version.ExplicitTracks }, PrefixStyle.Base128);
        Serializer.SerializeWithLengthPrefix(stream, bridge, PrefixStyle.Base128);
        // Rewinds the stream so the two prefixed messages are read in the order they were written:
        // header first, then body.
        stream.Position = 0;

        Assert.Equal(BridgeSaveDataHeader.Version.ExplicitTracks, Serializer.DeserializeWithLengthPrefix<BridgeSaveDataHeader>(stream, PrefixStyle.Base128).version);
        var link = Assert.Single(Serializer.DeserializeWithLengthPrefix<BridgeSaveData>(stream, PrefixStyle.Base128).links);
        Assert.Equal((BridgeLinkType.Cable, BuildTrackMode.NoTrack), (link.linkType, link.isTrack));
        Vector2 from = link.posFrom;
        Vector2 to = link.posTo;
        Assert.Equal((1.5f, -2f, 3f, 0.25f), (from.x, from.y, to.x, to.y));
    }

    [Fact]
    public void ReplayReadsBackEveryComponentRecord()
    {
        // One keyframe object is placed in two colour lists. Both lists are then checked, through
        // their g and b channels.
        var color = new ColorKeyframe { time = 0.5f, value = new SerializedColor32(10, 20, 30, 255) };
        // Every component record is filled, so that each one must survive the replay round trip.
        var track = new GameObjectTrack
        {
            instanceType = InstanceType.Gui,
            gameObject = new SerializedGameObject { name = "Car" },
            transform = new SerializedTransform(),
            particleSystem = new SerializedParticleSystem(),
            uiText = new SerializedUiText(),
            audioSource = new SerializedAudioSource { audioItem = "engine", isLooping = true },
            activateCameraBlur = new SerializedActivateCameraBlur(),
            skinnedMeshRenderer = new SerializedSkinnedMeshRenderer(),
            vehicleCollisionEffectsMaterialColor = new SerializedVehicleCollisionEffectsMaterialColor(),
            bridgeLinkColor = new SerializedBridgeLinkColor { isBatchable = true, isTrack = true, bridgeLinkType = BridgeLinkType.Steel },
        };
        track.gameObject.isActiveKeyframes.Add(new BooleanKeyframe { time = 0.1f, value = true });
        track.transform.positionKeyframes.Add(new StuntsPositionKeyframe { time = 1.5f, x = 1234.567f, y = 2.5f, z = -3f });
        track.transform.rotationKeyframes.Add(new QuaternionKeyframe { time = 1.5f, value = new Quaternion(0f, 0.5f, 0f, 0.75f) });
        track.transform.scaleKeyframes.Add(new Vector3Keyframe { time = 2f, value = new Vector3(1f, 2f, 3f) });
        track.particleSystem.particlesKeyframes.Add(new ParticlesKeyframe { time = 0.25f, value = new[] { new SerializedParticle { position = new Vector3(1f, 2f, 3f), size = 0.5f, color = new SerializedColor32(1, 2, 3, 4), randomSeed = 99 } } });
        track.uiText.textKeyframes.Add(new StringKeyframe { time = 3f, value = "GO!" });
        track.audioSource.pitchKeyframes.Add(new FloatKeyframe { time = 1f, value = 1.25f });
        track.audioSource.volumeKeyframes.Add(new FloatKeyframe { time = 1f, value = 0.5f });
        track.activateCameraBlur.isBlurredKeyframes.Add(new BooleanKeyframe { time = 4f, value = true });
        track.skinnedMeshRenderer.blendShapes.Add(new SerializedBlendShape());
        track.skinnedMeshRenderer.blendShapes[0].weightKeyframes.Add(new FloatKeyframe { time = 0.5f, value = 75f });
        track.vehicleCollisionEffectsMaterialColor.colorKeyframes.Add(color);
        track.bridgeLinkColor.colorKeyframes.Add(color);

        var read = RoundTrip(new Replay(new List<GameObjectTrack> { track, track, new GameObjectTrack() }, 0.05f));

        Assert.Equal(0.05f, read.recordingInterval);
        Assert.Equal(3, read.gameObjectTracks.Count);
        Assert.Same(read.gameObjectTracks[0], read.gameObjectTracks[1]);
        Assert.Null(read.gameObjectTracks[2].transform);
        var t = read.gameObjectTracks[0];
        Assert.Equal(InstanceType.Gui, t.instanceType);
        Assert.Equal(("Car", 0.1f, true), (t.gameObject.name, t.gameObject.isActiveKeyframes[0].time, t.gameObject.isActiveKeyframes[0].value));
        var position = t.transform.positionKeyframes[0];
        // x is compared as it was stored, while time, y and z are cast to float before the
        // comparison.
        Assert.Equal((1.5f, 1234.567f, 2.5f, -3f), ((float)position.time, position.x, (float)position.y, (float)position.z));
        Quaternion rotation = t.transform.rotationKeyframes[0].value;
        Assert.Equal((0f, 0.5f, 0f, 0.75f), (rotation.x, rotation.y, rotation.z, rotation.w));
        Vector3 scale = t.transform.scaleKeyframes[0].value;
        Assert.Equal((2f, 1f, 2f, 3f), ((float)t.transform.scaleKeyframes[0].time, scale.x, scale.y, scale.z));
        var particle = Assert.Single(t.particleSystem.particlesKeyframes[0].value);
        Vector3 particlePosition = particle.position;
        Assert.Equal((1f, 2f, 3f, 0.5f, (byte)4, 99u), (particlePosition.x, particlePosition.y, particlePosition.z, (float)particle.size, particle.color.a, particle.randomSeed));
        Assert.Equal("GO!", t.uiText.textKeyframes[0].value);
        Assert.Equal(("engine", true, 1.25f, 0.5f), (t.audioSource.audioItem, t.audioSource.isLooping, (float)t.audioSource.pitchKeyframes[0].value, (float)t.audioSource.volumeKeyframes[0].value));
        Assert.True(t.activateCameraBlur.isBlurredKeyframes[0].value);
        Assert.Equal(75f, (float)t.skinnedMeshRenderer.blendShapes[0].weightKeyframes[0].value);
        Assert.Equal((byte)20, t.vehicleCollisionEffectsMaterialColor.colorKeyframes[0].value.g);
        Assert.Equal((true, true, BridgeLinkType.Steel, (byte)30), (t.bridgeLinkColor.isBatchable, t.bridgeLinkColor.isTrack, t.bridgeLinkColor.bridgeLinkType, t.bridgeLinkColor.colorKeyframes[0].value.b));
    }

    [Fact]
    public void CompactValuesConvertToStoredFormAndBack()
    {
        // Each value is cast to its stored form, round-tripped, and turned back into the engine
        // type by assignment, which tests the conversions in both directions.
        Vector3 vector3 = RoundTrip((SerializedVector3)new Vector3(1.5f, -2f, 1000f));
        Assert.Equal((1.5f, -2f, 1000f), (vector3.x, vector3.y, vector3.z));
        Vector4 vector4 = RoundTrip((SerializedVector4)new Vector4(0.25f, 8f, -0.5f, 3f));
        Assert.Equal((0.25f, 8f, -0.5f, 3f), (vector4.x, vector4.y, vector4.z, vector4.w));
        Quaternion quaternion = RoundTrip((SerializedQuaternion)new Quaternion(0.1f, 0.2f, 0.3f, 0.9f));
        // The quaternion is checked only within 0.001, unlike the other values, which must match
        // exactly.
        Assert.Equal(0.1f, quaternion.x, 0.001f);
        Assert.Equal(0.9f, quaternion.w, 0.001f);
        Color color = RoundTrip((SerializedColor)new Color(0.1f, 0.2f, 0.3f, 1f));
        Assert.Equal((0.1f, 0.2f, 0.3f, 1f), (color.r, color.g, color.b, color.a));
        Color32 color32 = RoundTrip((SerializedColor32)new Color32 { r = 1, g = 2, b = 3, a = 4 });
        Assert.Equal((1, 2, 3, 4), (color32.r, color32.g, color32.b, color32.a));
        Vector2 point = RoundTrip((float2)new Vector2(5.5f, -6f));
        Assert.Equal((5.5f, -6f), (point.x, point.y));
    }

    [Fact]
    public void Float16RoundsClampsAndKeepsSpecialValues()
    {
        // 0.1 becomes the nearest half-precision value, 0.099975586. 65520 rounds down to 65504,
        // while 70000 becomes positive infinity.
        Assert.Equal(0.099975586f, (float)new Float16(0.1f));
        Assert.Equal(65504f, (float)new Float16(65520f));
        Assert.Equal(float.PositiveInfinity, (float)new Float16(70000f));
        Assert.Equal(float.NegativeInfinity, (float)new Float16(float.NegativeInfinity));
        // The Float16 is passed straight to float.IsNaN, which relies on its conversion to float;
        // NaN must stay NaN.
        Assert.True(float.IsNaN(new Float16(float.NaN)));
        // 1e-7 comes out as two steps of 2^-24, about 1.19e-7.
        Assert.Equal(2 * MathF.Pow(2, -24), (float)new Float16(1e-7f));
        // -1e-9 is too small to store and becomes zero, but its sign must be kept, giving negative
        // zero.
        float negativeZero = new Float16(-1e-9f);
        Assert.Equal(0f, negativeZero);
        Assert.True(float.IsNegative(negativeZero));
    }

    [Fact]
    public void Color32FromColorClampsAndRounds()
    {
        // Each channel is scaled by 255, clamped, then rounded. 0.5 gives 127.5, which the test
        // expects to become 128. 1.5 clamps to 255, and -0.5 clamps to 0.
        SerializedColor32 stored = new Color(0.5f, 1.5f, -0.5f, 1f);
        Assert.Equal((128, 255, 0, 255), (stored.r, stored.g, stored.b, stored.a));
        Color color = stored;
        Assert.Equal(1f, color.a);
    }

    [Fact]
    public void HackerSafeIntGivesBackWhatWasSet()
    {
        var value = new HackerSafeInt();
        value.Set(1234);
        int result = 0;
        // Get writes the value into result and returns true when the stored parts still agree
        // after the round trip.
        Assert.True(RoundTrip(value).Get(ref result));
        Assert.Equal(1234, result);
    }

    [Fact]
    public void HackerSafeIntRefusesTamperingAndWrapsAtTheEnds()
    {
        int result = 7;
        var tampered = RoundTrip(new HackerSafeInt(500));
        // Changing only i2 after reading must make Get return false.
        tampered.i2 += 1;
        Assert.False(tampered.Get(ref result));
        Assert.Equal(7, result);

        // The two ends of the int range must come back unchanged through the constructor.
        foreach (int end in new[] { int.MinValue, int.MaxValue })
        {
            Assert.True(new HackerSafeInt(end).Get(ref result));
            Assert.Equal(end, result);
        }
    }

    [Fact]
    public void BridgeLinkColorFromEmptyMessageHasDefaults()
    {
        // An empty stream holds no fields, so every field keeps its default: BridgeLinkType.None,
        // and false for both flags.
        var color = Serializer.Deserialize<SerializedBridgeLinkColor>(new MemoryStream());
        Assert.Equal((BridgeLinkType.None, false, false), (color.bridgeLinkType, color.isBatchable, color.isTrack));
    }
}
