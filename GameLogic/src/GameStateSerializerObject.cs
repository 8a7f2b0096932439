using System;

/// <summary>
/// Types with the [GameStateSerializerObject] attribute are
/// serializable by GameStateSerializer.
/// </summary>
[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
public class GameStateSerializerObject : Attribute{}
