/*
 * Protobuf contracts for small Unity values. float2 and float3 hold plain coordinates, and float2
 * converts implicitly to and from Vector2. The third class stores an integer as two parts plus a
 * checksum. Writes must go through Set, and reads through Get, which refuses the value when the
 * parts no longer match the checksum.
 */
using System;
using ProtoBuf;
using UnityEngine;


namespace ProtoBuf
{
namespace UnityDataTypes
{
    [Serializable]
    [ProtoContract]
    public class float2
    {
        public float2() { x = 0; y = 0; }
        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        [ProtoMember(1)] public float x { get; set; }
        [ProtoMember(2)] public float y { get; set; }

        public static implicit operator Vector2(float2 v) { return new Vector2(v.x, v.y); }
        public static implicit operator float2(Vector2 v) { return new float2(v.x, v.y); }
    }

    [Serializable]
    [ProtoContract]
    public class float3
    { 
        public float3() {
            x = 0;
            y = 0;
            z = 0;
        }

        [ProtoMember(1)] public float x { get; set; }
        [ProtoMember(2)] public float y { get; set; }
        [ProtoMember(3)] public float z { get; set; }
    }

    [Serializable]
    [ProtoContract]
    public class HackerSafeInt
    {
        // Disguise serialized value
        [ProtoMember(1)] public int i1;
        [ProtoMember(2)] public int i2;
        [ProtoMember(3)] public int checksum;

        public HackerSafeInt()
        {
            Set(0);
        }

        public HackerSafeInt(int intValue)
        {
            Set(intValue);
        }

        /// <summary>
        /// Returns false and leaves intValue untouched when the checksum recomputed from i1 and i2
        /// differs from the stored one.
        /// </summary>
        public bool Get(ref int intValue)
        {
            if (checksum != _ComputeChecksum())
            {
                return false;
            }
            else
            {
                intValue = GetCurrentValue();
                return true;
            }
        }

        private int GetCurrentValue()
        {
            return i1 + i2;
        }

        public void Set(int intValue)
        {
            // Choose a new random number
            i1 = _RandomInt();

            // Obfuscate new number among the previuos one
            i2 = intValue - i1;

            // i1 + i2 gives back intValue even when intValue - i1 overflowed, because default
            // unchecked integer arithmetic wraps both ways.
            checksum = _ComputeChecksum();
        }

        private int _ComputeChecksum()
        {
            // simple Xor method should be enough
            return i1 ^ i2 ^ 0xABCDE;
        }

        private int _RandomInt()
        {
            // Range excludes its integer upper bound; any value works here, since only the sum of
            // the two parts matters.
            return UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
        }
    }
}
}
