/*
 * Defines replay keyframe records for protobuf-net and .NET serialization, each pairing a Float16
 * time stamp with one sampled value. The ProtoMember numbers are the wire tags, so changing them
 * stops data written with the old numbers from being read back into the right fields.
 */
using System;
using ProtoBuf;
using UnityEngine;
using ProtoBuf.Meta;
using ProtoBuf.UnityDataTypes;

namespace TordeRel.Replay.TordeRelReplay
{
    [ProtoContract]
    [Serializable]
    public struct StuntsPositionKeyframe
    {
        [ProtoMember(1)]
        public Float16 time;
        /// <summary>
        /// x keeps full float precision, while time, y and z are stored as half-precision Float16.
        /// </summary>
        [ProtoMember(2)]
        public float x;
        [ProtoMember(3)]
        public Float16 y;
        [ProtoMember(4)]
        public Float16 z;
    }

    [ProtoContract]
    [Serializable]
    public struct QuaternionKeyframe
    {
        [ProtoMember(1)]
        public Float16 time;
        [ProtoMember(2)]
        public SerializedQuaternion value;
    }

    [ProtoContract]
    [Serializable]
    public struct ParticlesKeyframe
    {
        [ProtoMember(1)]
        public Float16 time;
        [ProtoMember(2)]
        public SerializedParticle[] value;
    }

    [ProtoContract]
    [Serializable]
    public struct Vector3Keyframe
    {
        [ProtoMember(1)]
        public Float16 time;
        [ProtoMember(2)]
        public SerializedVector3 value;
    }

    [ProtoContract]
    [Serializable]
    public struct StringKeyframe
    {
        [ProtoMember(1)]
        public Float16 time;
        [ProtoMember(2)]
        public string value;
    }
}
