/*
 * Identifies the component being debugged by its id and plugin Urn, compared by value on both.
 */
namespace OnlineMode.Application.Domain.Session
{
    using System;
    using System.Collections.Generic;
    using AgentModel;
    using UniformResourceName;

    internal sealed class DebuggingComponent : ValueObject<DebuggingComponent>
    {
        public DebuggingComponent(Guid componentUId, Urn pluginUrn)
        {
            ComponentUId = componentUId;
            PluginUrn = pluginUrn;
        }

        public Guid ComponentUId { get; }
        public Urn PluginUrn { get; }

        /// <summary>
        /// The same id paired with a different plugin Urn gives an unequal component.
        /// </summary>
        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return ComponentUId;
            yield return PluginUrn;
        }
    }
}
