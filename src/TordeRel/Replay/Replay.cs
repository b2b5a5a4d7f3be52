/*
 * Protobuf contracts for recorded replays and saved bridges. Unity colors, vectors and quaternions
 * are held in Serialized structs whose implicit conversions let callers assign Unity values
 * directly. Vectors, quaternions and most keyframe values pass through Float16, which halves their
 * size at the cost of precision. A Replay holds game object tracks and the recording interval,
 * while per-component classes hold keyframe lists for transforms, particles, audio, blend shapes,
 * blur, UI text and colors.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.UnityDataTypes;
using UnityEngine;

namespace TordeRel.Replay
{
namespace TordeRelReplay.Serialization
{
[Serializable]
[ProtoContract]
public class ReplayHeader
{
	public enum Version
	{
		Initial = 1
	}
	private const Version currentVersion = Version.Initial;

	[ProtoMember(1)] public Version version = Version.Initial;
}
}

namespace TordeRelReplay
{
[Serializable]
[ProtoContract]
public struct SerializedColor
{
	[ProtoMember(1)] public float r;
	[ProtoMember(2)] public float g;
	[ProtoMember(3)] public float b;
	[ProtoMember(4)] public float a;

	public SerializedColor(float r, float g, float b, float a)
	{
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

	/// <summary>
	/// Both conversions copy the four float channels unchanged, so values outside 0..1 survive the
	/// round trip, unlike SerializedColor32.
	/// </summary>
	public static implicit operator Color(SerializedColor c) { return new Color(c.r, c.g, c.b, c.a); }
	public static implicit operator SerializedColor(Color c) { return new SerializedColor { r = c.r, g = c.g, b = c.b, a = c.a }; }
}

[Serializable]
[ProtoContract]
public struct SerializedColor32
{
	[ProtoMember(1)] public byte r;
	[ProtoMember(2)] public byte g;
	[ProtoMember(3)] public byte b;
	[ProtoMember(4)] public byte a;

	public SerializedColor32(byte r, byte g, byte b, byte a)
	{
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

	public static implicit operator SerializedColor32(Color32 c) { return new SerializedColor32 { r = c.r, g = c.g, b = c.b, a = c.a }; }
	public static implicit operator Color32(SerializedColor32 c) { return new Color32 { r = c.r, g = c.g, b = c.b, a = c.a }; }

	/// <summary>
	/// Multiplying each byte by 1/255 maps 0..255 onto 0..1, so a stored 64 reads back as about
	/// 0.251.
	/// </summary>
	public static implicit operator Color(SerializedColor32 c) { return new Color(c.r * (1.0f / 255.0f), c.g * (1.0f / 255.0f), c.b * (1.0f / 255.0f), c.a * (1.0f / 255.0f)); }
	/// <summary>
	/// Each channel is clamped to 0..1 before scaling and rounding, so out-of-range colors are cut
	/// to the nearest bound; for example 0.25 becomes 63.75 and rounds to 64, and 1.5 becomes 255.
	/// </summary>
	public static implicit operator SerializedColor32(Color c) { return new SerializedColor32 { r = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.r) * byte.MaxValue), g = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.g) * byte.MaxValue), b = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.b) * byte.MaxValue), a = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.a) * byte.MaxValue) }; }
}

[Serializable]
[ProtoContract]
public struct SerializedVector3
{
	/// <summary>
	/// Assigning a float rounds each component to half precision; between 64 and 128 the step is
	/// 0.0625, so 100.3 is kept as 100.3125.
	/// </summary>
	[ProtoMember(1)] public Float16 x;
	[ProtoMember(2)] public Float16 y;
	[ProtoMember(3)] public Float16 z;
	
	public SerializedVector3(float x, float y, float z) {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static implicit operator Vector3(SerializedVector3 v) { return new Vector3(v.x, v.y, v.z); }
	public static implicit operator SerializedVector3(Vector3 v) { return new SerializedVector3(v.x, v.y, v.z); }
}

[Serializable]
[ProtoContract]
public struct SerializedVector4
{
	[ProtoMember(1)] public Float16 x;
	[ProtoMember(2)] public Float16 y;
	[ProtoMember(3)] public Float16 z;
	[ProtoMember(4)] public Float16 w;

	public SerializedVector4(float x, float y, float z, float w) {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

	public static implicit operator Vector4(SerializedVector4 v) { return new Vector4(v.x, v.y, v.z, v.w); }
	public static implicit operator SerializedVector4(Vector4 v) { return new SerializedVector4(v.x, v.y, v.z, v.w); }
}

[Serializable]
[ProtoContract]
public struct SerializedQuaternion
{
	/// <summary>
	/// Unit quaternion components lie in -1..1, where half-precision steps are at most about
	/// 0.0005, and the read-back Quaternion is built from the rounded components without
	/// renormalizing.
	/// </summary>
	[ProtoMember(1)] public Float16 x;
	[ProtoMember(2)] public Float16 y;
	[ProtoMember(3)] public Float16 z;
	[ProtoMember(4)] public Float16 w;

	public SerializedQuaternion(float x, float y, float z, float w)
	{
		this.x = x;
		this.y = y;
		this.z = z;
		this.w = w;
	}

	public static implicit operator Quaternion(SerializedQuaternion q) { return new Quaternion(q.x, q.y, q.z, q.w); }
	public static implicit operator SerializedQuaternion(Quaternion q) { return new SerializedQuaternion(q.x, q.y, q.z, q.w); }
}

[Serializable]
[ProtoContract]
public struct FloatKeyframe
{
	/// <summary>
	/// time is a Float16, so long recordings lose time resolution, and times of 65536 or more
	/// become infinity; BooleanKeyframe keeps a full float time.
	/// </summary>
	[ProtoMember(1)] public Float16 time;
	[ProtoMember(2)] public Float16 value;
}

[Serializable]
[ProtoContract]
public struct BooleanKeyframe
{
	[ProtoMember(1)] public float time;
	[ProtoMember(2)] public bool value;
}

namespace Serialization
{
[Serializable]
[ProtoContract]
public class Replay
{
	/// <summary>
	/// AsReference makes protobuf-net write each track object once and restore shared references
	/// when the same track appears more than once.
	/// </summary>
	[ProtoMember(2, AsReference = true)] public List<GameObjectTrack> gameObjectTracks
        = new List<GameObjectTrack>();
	[ProtoMember(3)] public float recordingInterval = 0.0f;

    public Replay() { }
    
    public Replay(
        List<GameObjectTrack> gameObjectTracks, 
        float recordingInterval)
    {
        this.gameObjectTracks = gameObjectTracks;
        this.recordingInterval = recordingInterval;
    }
}
}
}
}

namespace TordeRel.Replay
{
namespace TordeRelReplay
{
[Serializable]
[ProtoContract]
public class SerializedGameObject
{
	[ProtoMember(1)] public List<BooleanKeyframe> isActiveKeyframes = new List<BooleanKeyframe>();

	[ProtoMember(2)] public string name = "";
}

[Serializable]
[ProtoContract]
public class SerializedUiText
{
	[ProtoMember(1)] public List<StringKeyframe> textKeyframes = new List<StringKeyframe>();
}

[Serializable]
[ProtoContract]
public class SerializedTransform
{
	/// <summary>
	/// The capacities 256, 256 and 32 only presize the lists to cut early reallocations; they do
	/// not limit how many keyframes are stored.
	/// </summary>
	[ProtoMember(1)] public List<StuntsPositionKeyframe> positionKeyframes
	    = new List<StuntsPositionKeyframe>(256);

	[ProtoMember(2)] public List<QuaternionKeyframe> rotationKeyframes
	    = new List<QuaternionKeyframe>(256);

	[ProtoMember(3)] public List<Vector3Keyframe> scaleKeyframes
	    = new List<Vector3Keyframe>(32);
}

[Serializable]
[ProtoContract]
public class SerializedParticleSystem
{
    [ProtoMember(1)] public List<ParticlesKeyframe> particlesKeyframes
	    = new List<ParticlesKeyframe>(32);
}

[Serializable]
[ProtoContract]
public class SerializedParticle
{
	/// <summary>
	/// Position, velocity, rotation, size and lifetimes are Float16-based, while randomSeed stays a
	/// full uint, so the seed is kept exactly.
	/// </summary>
	[ProtoMember(1)] public SerializedVector3 position;
	[ProtoMember(2)] public Float16 rotation;
	[ProtoMember(3)] public Float16 size;
	[ProtoMember(4)] public Float16 startLifetime;
	[ProtoMember(5)] public Float16 lifetime;
	[ProtoMember(6)] public SerializedColor32 color;
	[ProtoMember(7)] public SerializedVector3 axisOfRotation;
	[ProtoMember(8)] public uint randomSeed;
	[ProtoMember(9)] public SerializedVector3 velocity;
	[ProtoMember(10)] public Float16 angularVelocity;
}

[Serializable]
[ProtoContract]
public struct ColorKeyframe
{
	/// <summary>
	/// Both the Float16 time and the byte color are rounded when stored, so reading a keyframe back
	/// yields rounded time and color.
	/// </summary>
	[ProtoMember(1)] public Float16 time;
	[ProtoMember(2)] public SerializedColor32 value;
}

[Serializable]
[ProtoContract]
public class SerializedAudioSource
{
	[ProtoMember(1)] public string audioItem;
	[ProtoMember(2)] public List<FloatKeyframe> pitchKeyframes = new List<FloatKeyframe>();
	[ProtoMember(3)] public List<FloatKeyframe> volumeKeyframes = new List<FloatKeyframe>();
	[ProtoMember(4)] public bool isLooping;
}

[Serializable]
[ProtoContract]
public class SerializedActivateCameraBlur
{
	[ProtoMember(1)] public List<BooleanKeyframe> isBlurredKeyframes = new List<BooleanKeyframe>();
}

[Serializable]
[ProtoContract]
public class SerializedSkinnedMeshRenderer
{
	[ProtoMember(1)] public List<SerializedBlendShape> blendShapes = new List<SerializedBlendShape>();
}

[Serializable]
[ProtoContract]
public class SerializedBlendShape
{
	[ProtoMember(1)] public List<FloatKeyframe> weightKeyframes = new List<FloatKeyframe>();
}

[Serializable]
[ProtoContract]
public class SerializedVehicleCollisionEffectsMaterialColor
{
	[ProtoMember(1)] public List<ColorKeyframe> colorKeyframes = new List<ColorKeyframe>();
}

[Serializable]
[ProtoContract]
public class SerializedBridgeLinkColor
{
	[ProtoMember(1)] public bool isBatchable;
	[ProtoMember(2)] public bool isTrack;
	[ProtoMember(3)] public BridgeLinkType bridgeLinkType;
	[ProtoMember(4)] public List<ColorKeyframe> colorKeyframes = new List<ColorKeyframe>(128);

	public SerializedBridgeLinkColor()
	{
		isBatchable = false;
		isTrack = false;
		bridgeLinkType = BridgeLinkType.None;
	}
}
}
}

[ProtoContract]
public class BridgeSaveDataHeader
{
    private const Version currentVersion = Version.Initial;
    private const Version minimalSupportedVersion = Version.Initial;
    
    /// <summary>
    /// Stored under tag 21; the enum's numbers rather than its names are written, so Initial 1,
    /// Older 3, Old 4 and ExplicitTracks 5 must keep their values for existing saves to read.
    /// </summary>
    [ProtoMember(21)] public Version version;
    
    public enum Version
    {
        Initial = 1,
		Older = 3,
		Old = 4,
        ExplicitTracks = 5
    }
}

[ProtoContract]
public class BridgeSaveData
{
    [ProtoMember(1)] public List<BridgeLinkSaveData> links = new List<BridgeLinkSaveData>();
}

public enum BridgeLinkType
{
    None = 0,
    Wood = 1,
    Steel = 2,
    Cable = 3
};

public enum BuildTrackMode
{
	Auto = 0,
	Track = 1,
	NoTrack = 2
};

[Serializable]
[ProtoContract]
public class BridgeLinkSaveData
{
    public BridgeLinkSaveData() { }

    /// <summary>
    /// Assigning the Vector2 end points to posFrom and posTo goes through float2's implicit
    /// operator.
    /// </summary>
    public BridgeLinkSaveData(BridgeLinkType _type, Vector2 _posFrom, Vector2 _posTo, BuildTrackMode _isTrack)
    {
        linkType = _type;
        posFrom = _posFrom;
        posTo = _posTo;
		isTrack = _isTrack;
    }

    [ProtoMember(1)] public BridgeLinkType linkType { get; set; }
    [ProtoMember(2)] public float2 posFrom { get; set; }
    [ProtoMember(3)] public float2 posTo { get; set; }
    [ProtoMember(4)] public BuildTrackMode isTrack { get; set; }
};

public enum ScoringResult
{
	Undecided = 0,
	Failure = 1,
	Success = 2
}

namespace ProtoBuf
{
namespace UnityDataTypes
{
[Serializable]
[ProtoContract]
public struct Float16
{
	/// <summary>
	/// float16 holds raw IEEE 754 half-precision bits: 1 sign bit, 5 exponent bits and 10 mantissa
	/// bits.
	/// </summary>
	[ProtoMember(1)]
	public UInt16 float16;

	public Float16(float f)
	{
		this.float16 = From32To16(f);
	}

	public static implicit operator float(Float16 f16)
	{
		return From16To32(f16.float16);
	}

	public static implicit operator Float16(float f)
	{
		return new Float16(f);
	}
	
	/// <summary>
	/// Widens half bits to single bits by rebasing the exponent and moving the mantissa up 13
	/// places; for example 0x3C00 has exponent bits 0x3C00, adding 0x1C000 gives 0x1FC00, and
	/// shifting left 13 gives 0x3F800000, which is 1.0f.
	/// </summary>
	private static float From16To32(UInt16 hbits)
	{
		int mant = hbits & 0x03ff; // 10 bits mantissa
		int exp = hbits & 0x7c00; // 5 bits exponent
		if (exp == 0x7c00) // NaN/Inf
			exp = 0x3fc00;					// -> NaN/Inf
		else if (exp != 0)                  // normalized value
		{
			exp += 0x1c000;                 // exp - 15 + 127
		}
		else if (mant != 0)                  // && exp==0 -> subnormal
		{
			exp = 0x1c400;                  // make it normal
			do
			{
				mant <<= 1;                 // mantissa * 2
				exp -= 0x400;               // decrease exp by 1
			} while ((mant & 0x400) == 0);  // while not normal

			mant &= 0x3ff;					// discard subnormal bit
		}											// else +/-0 -> +/-0

		// Writing the integer to bytes and reading them back as a float reinterprets its bits;
		// both calls use the same byte order, so the result does not depend on endianness.
		return BitConverter.ToSingle(BitConverter.GetBytes(              // integer reinterpreted as single
           (hbits & 0x8000) << 16			// sign bit
           | (exp | mant) << 13), 0);			// value
	}

	/// <summary>
	/// Narrows single to half, rounding by adding 0x1000, half of the 13 dropped mantissa bits; for
	/// example 1.0f is 0x3F800000, adding 0x1000 and subtracting 0x38000000 gives 0x07801000, and
	/// shifting right 13 gives 0x3C00.
	/// </summary>
	private static UInt16 From32To16(float fval)
	{
		int fbits = BitConverter.ToInt32(BitConverter.GetBytes(fval), 0);
		int sign = fbits >> 16 & 0x8000; // sign only
		int val = (fbits & 0x7fffffff) + 0x1000; // rounded value

		// Magnitudes of 65536 (0x47800000) or more become infinity, while values that only reach
		// it through rounding are capped at 65504 (0x7BFF).
		if (val >= 0x47800000) // might be or become NaN/Inf
		{									// avoid Inf due to rounding
			if ((fbits & 0x7fffffff) >= 0x47800000)
			{									// is or must become NaN/Inf
				if (val < 0x7f800000)			// was value but too large
					return (ushort)(sign | 0x7c00);	// make it +/-Inf
				return (ushort)(sign | 0x7c00 |	// remains +/-Inf or NaN
						 (fbits & 0x007fffff) >> 13); // keep NaN (and Inf) bits
			}
			else
				return (ushort)(sign | 0x7bff);	// unrounded not quite Inf
		}
		if (val >= 0x38800000)		// remains normalized value
		{
			return (ushort)(sign | (val - 0x38000000) >> 13); // exp - 127 + 15
		}
		// Below 2^-25 (0x33000000), even the smallest subnormal half would round away, so the
		// result is a signed zero.
		if (val < 0x33000000)		// too small for subnormal
		{
			return (ushort)(sign);	// becomes +/-0
		}
		// Between 2^-25 and 2^-14 the result is subnormal: the hidden bit is restored, a rounding
		// bit matched to the shift is added, and the mantissa is shifted right by 126 minus the
		// exponent.
		val = (fbits & 0x7fffffff) >> 23;  // tmp exp for subnormal calc
		return (ushort)(sign | ((fbits & 0x7fffff | 0x800000) // add subnormal bit
		   + (0x800000 >> (val - 102)) // round depending on cut off
		   ) >> (126 - val)); // div by 2^(1-(exp-127+15)) and >> 13 | exp=0
	}
}
}
}
