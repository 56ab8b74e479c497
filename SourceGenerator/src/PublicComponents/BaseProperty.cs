/*
 * Base for node properties. JSON writes a "$type" discriminator, "Bit" or "Channel", so reading it
 * back restores the right subclass.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SourceGenerator.PublicComponents
{
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
    [JsonDerivedType(typeof(BitProperty), "Bit")]
    [JsonDerivedType(typeof(ChannelProperty), "Channel")]

    public abstract class BaseProperty
    {
        /// <summary>
        /// Required, so the object cannot be built without an Id.
        /// </summary>
        public required int Id { get; init; }

        public string Value { get; init; }

        public bool? ForcedAsInput { get; init; }

        public string SyncTask { get; init; }

    }
}
