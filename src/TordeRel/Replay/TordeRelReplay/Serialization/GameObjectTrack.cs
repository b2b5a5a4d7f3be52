using System;
using ProtoBuf;

namespace TordeRel.Replay.TordeRelReplay.Serialization
{
    /// <summary>
    /// One recorded game object: its instance type and the records of its components. A record
    /// stays null where the object has no such component.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class GameObjectTrack
    {
        [ProtoMember(1)] public InstanceType instanceType;
        [ProtoMember(2)] public SerializedGameObject gameObject;
        [ProtoMember(3)] public SerializedTransform transform;
        [ProtoMember(4)] public SerializedParticleSystem particleSystem;
        [ProtoMember(5)] public SerializedUiText uiText;
        [ProtoMember(6)] public SerializedAudioSource audioSource;
        [ProtoMember(7)] public SerializedActivateCameraBlur activateCameraBlur;
        [ProtoMember(8)] public SerializedSkinnedMeshRenderer skinnedMeshRenderer;
        [ProtoMember(9)] public SerializedVehicleCollisionEffectsMaterialColor vehicleCollisionEffectsMaterialColor;
        [ProtoMember(10)] public SerializedBridgeLinkColor bridgeLinkColor;
    }
}
