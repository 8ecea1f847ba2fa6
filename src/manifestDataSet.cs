/*
 * Data holders serialized with MessagePack, where each numeric Key fixes a member's place in the
 * serialized form, so changing a number breaks reading existing data.
 */
using MessagePack;
using System.Collections.Generic;
using UnityEngine;

[MessagePackObject]
public class LazyElemData
{
    [Key(0)]
    public Dictionary<int, string> elemset { get; set; }

    [Key(1)]
    public Dictionary<int, int> elem2RealtimeBase { get; set; }

    [Key(2)]
    public Dictionary<int, int> elem2circle { get; set; }

    [Key(3)]
    public Dictionary<int, int> elem2MatenBase { get; set; }
}

[MessagePackObject]
public class ManifestData
{
    [Key(0)]
    public Dictionary<string, string> mamanifests { get; set; }
}
