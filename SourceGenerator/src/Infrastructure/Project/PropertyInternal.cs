/*
 * Turns a component's public property list into read-only per-channel records that the internal
 * tree nodes keep. Channel properties come first, each with its sub-properties converted one level
 * deep, followed by bit properties carrying their bit numbers. Properties of any other kind are
 * dropped, and channel properties with no value, no default and no sub-properties are skipped.
 */
using SourceGenerator.PublicComponents;

namespace SourceGenerator.Infrastructure.Project;

/// <summary>
/// One converted property. BitNumber is filled only for bit properties and for sub-properties that
/// are not channel properties, and DefaultValue only comes from channel properties.
/// </summary>
internal class PropertyDataForOneChannel
{
    // Id Канала для которого записано значение
    public int IdOfChannel;

    public string Value
    {
        get;
        init;
    }

    // Default Value - Значение по умолчанию на тот случай если кто-то обратился к SybeLix.IOData.nameOneChannelData.Value без
    // учета того затерто значение Value или нет
    public string? DefaultValue
    {
        get;
        init;
    }

    public bool? ForcedAsInput
    {
        get;
        init;
    }
    
    /// <summary>
    /// Always null for bit properties and for sub-properties, so nesting stops after one level.
    /// </summary>
    public IReadOnlyCollection< PropertyDataForOneChannel >? SubProperties
    {
        get;
        init;
    }

    // Номер бита
    public int? BitNumber
    {
        get;
        init;
    }

    public string? SyncTask
    {
        get;
        init;
    }
}

internal static class PropertyToPropertyInternal
{
    /// <summary>
    /// Null input and an empty list both give null, so nodes must handle null Properties. Example:
    /// [Channel 1 with Value "5", Channel 2 with nothing set, Bit 3 with BitNumber 4, Channel 4
    /// with two sub-properties] gives records for 1, 4 and then 3. Channel 2 is skipped, and bit
    /// records always follow channel records whatever the input order.
    /// </summary>
    public static IReadOnlyCollection< PropertyDataForOneChannel >? ToInternal( IReadOnlyCollection< BaseProperty >? Properties )
    {
        if ( Properties is { Count: 0 } )
        {
            return null;
        }

        // Keeps a ChannelProperty only if it has a value, a default or sub-properties. A
        // sub-property that is itself a ChannelProperty keeps its default but loses any deeper
        // sub-properties, while any other sub-property keeps its bit number if it is a
        // BitProperty. The query is deferred, so nothing runs until a ToList below.
        var forChannelType = Properties?.Where( OneProperty => ( OneProperty is ChannelProperty ) &&
                                                               ( ( OneProperty as ChannelProperty )?.Value is not null ||
                                                                ( OneProperty as ChannelProperty )?.DefaultValue is not null ||
                                                                ( OneProperty as ChannelProperty )?.SubProperties is not null ) )
                                           .Select( ChProperty => new PropertyDataForOneChannel()
                                                                  {
                                                                      IdOfChannel  = ChProperty.Id,
                                                                      Value        = ChProperty.Value,
                                                                      DefaultValue = ( ChProperty as ChannelProperty )?.DefaultValue,
                                                                      SyncTask     = ChProperty.SyncTask,
                                                                      ForcedAsInput = ChProperty.ForcedAsInput,
                                                                      SubProperties = ( ChProperty as ChannelProperty )
                                                                                     ?.SubProperties
                                                                                     ?.Select( OneSubChannelProperty =>
                                                                                               OneSubChannelProperty is ChannelProperty SubChannelProperty
                                                                                                ? new PropertyDataForOneChannel()
                                                                                                  {
                                                                                                      IdOfChannel  = OneSubChannelProperty.Id,
                                                                                                      DefaultValue = SubChannelProperty?.DefaultValue,
                                                                                                      Value        = OneSubChannelProperty.Value,
                                                                                                      SyncTask     = OneSubChannelProperty.SyncTask,
                                                                                                      ForcedAsInput = OneSubChannelProperty.ForcedAsInput,
                                                                                                      SubProperties =
                                                                                                          null /* Будем считать что субсвойства на субсвойства не должны быть*/
                                                                                                  }
                                                                                                : new PropertyDataForOneChannel()
                                                                                                  {
                                                                                                      IdOfChannel = OneSubChannelProperty.Id,
                                                                                                      Value       = OneSubChannelProperty.Value,

                                                                                                      SyncTask = OneSubChannelProperty.SyncTask,
                                                                                                      ForcedAsInput = OneSubChannelProperty
                                                                                                         .ForcedAsInput,
                                                                                                      BitNumber = ( OneSubChannelProperty as
                                                                                                          BitProperty )?.BitNumber,
                                                                                                      SubProperties = null
                                                                                                  } //Про bit subchannels задачу не ставили
                                                                                              )
                                                                                     ?.ToList()
                                                                                     ?.AsReadOnly()
                                                                  } );
        // Every BitProperty is kept, even one with a null value, and its DefaultValue is left
        // null.
        var forBitType = Properties?.Where( OneProperty => OneProperty is BitProperty )
                                   .Select( OneProperty => new PropertyDataForOneChannel()
                                                           {
                                                               IdOfChannel = OneProperty.Id,
                                                               Value       = OneProperty.Value,
                                                               SyncTask    = OneProperty.SyncTask,
                                                               ForcedAsInput = OneProperty.ForcedAsInput,
                                                               BitNumber = ( OneProperty
                                                                   as BitProperty )?.BitNumber,
                                                               SubProperties = null
                                                           } );

        // Null here only when Properties itself was null.
        if ( forChannelType is null && forBitType is null )
        {
            return null;
        }

        if ( forChannelType is not null && forBitType is null )
        {
            return forChannelType?.ToList()?.AsReadOnly();
        }

        if ( forChannelType is null && forBitType is not null )
        {
            return forBitType?.ToList()?.AsReadOnly();
        }

        // Channel records come first and bit records after, each group in input order; ToList runs
        // both deferred queries once, and the caller gets a read-only wrapper over that new list.
        return forChannelType?.Concat( forBitType ?? Array.Empty< PropertyDataForOneChannel >() )?.ToList()?.AsReadOnly();
    }
};
