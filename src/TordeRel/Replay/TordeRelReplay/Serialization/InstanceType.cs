/*
 * Enumerates two serializable instance kinds, Level and Gui.
 */
using System;

namespace TordeRel.Replay.TordeRelReplay.Serialization
{
    [Serializable]
    public enum InstanceType
    {
        Level,
        Gui
    }
}
