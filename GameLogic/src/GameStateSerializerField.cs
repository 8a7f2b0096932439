using System;
using GameLogic.Utility;

/// <summary>
/// Object field to enable serialization
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
public class GameStateSerializerField : Attribute
{
	/// <summary>
	/// Fields are sent by default; false keeps the field for serialization but leaves it out of
	/// state sync packets.
	/// </summary>
	public bool networkField = true;
	/// <summary>
	/// Optionally set a custom order for serialization instead of relying on
	/// the (sometimes brittle) GetFields() and GetProperties() call ordering.
	/// </summary>
	public int tag;

	/// <summary>
	/// Only allow sending 1-4 bits for enum values
	/// </summary>
	public bool bitSizeEnum;
	/// <summary>
	/// Only allow sending a defined number of bits for int or float values
	/// </summary>
	public int bitSize;

	/// <summary>
	/// When it is not set, this holds the enum's default value.
	/// </summary>
	public GameStateSerializer.DeltaEncodingType deltaEncodingType;

	public GameStateSerializerField() {}

	/// <param name="networkField">whether to include this field in the state sync packets or not.
	/// Defaults to true to maintain retro-compatibility.</param>
	public GameStateSerializerField(bool networkField, int tag = 0, bool bitSizeEnum = false, int bitSize = 0, GameStateSerializer.DeltaEncodingType deltaEncodingType = GameStateSerializer.DeltaEncodingType.Normal)
	{
		// An enum packed into 1-4 bits and an explicit bit width cannot both apply to one field.
		if (bitSizeEnum && bitSize != 0)
			throw new ArgumentException("bitSizeEnum and bitSize are mutually exclusive");
		
		this.bitSizeEnum = bitSizeEnum;
		this.tag = tag;
		this.networkField = networkField;
		this.bitSize = bitSize;
		this.deltaEncodingType = deltaEncodingType;
	}

	/// <summary>
	/// Which snapshot audience the field belongs to.
	/// </summary>
	public GameStateSerializerFieldTag fieldTag;
	/// <summary>
	/// Serialization group of the field within its audience.
	/// </summary>
	public int order;
	/// <summary>
	/// The field may be left out of a snapshot.
	/// </summary>
	public bool optional;

	public GameStateSerializerField(GameStateSerializerFieldTag tag, int order = 0, bool optional = false, GameStateSerializer.DeltaEncodingType deltaEncodingType = GameStateSerializer.DeltaEncodingType.Normal)
	{
		this.fieldTag = tag;
		this.order = order;
		this.optional = optional;
		this.deltaEncodingType = deltaEncodingType;
	}

	/// <summary>
	/// Used when only a tag is given; the field is always networked and enum bit packing is off.
	/// </summary>
	public GameStateSerializerField(int tag = 0)
	{
		this.bitSizeEnum = false;
		this.tag = tag;
		this.networkField = true;
	}
}

/// <summary>
/// The snapshot audience of a serialized field: every receiver, the controlling player, other
/// players, or the accurate physics state.
/// </summary>
public enum GameStateSerializerFieldTag
{
	Common,
	Controlled,
	Remote,
	AccuratePhysics,
}
