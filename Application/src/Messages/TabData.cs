/*
 * Identifies one open document tab by unique id, URN and title; it is the element of the
 * unsaved-tab lists in save messages.
 */
using System;
using UniformResourceName;

namespace Application.Messages
{
    public sealed class TabData
    {
        public TabData(Guid uniqueId, Urn urn, string title)
        {
            UniqueId = uniqueId;
            Urn = urn;
            Title = title;
        }

        public Guid UniqueId { get; }

        public Urn Urn { get; }

        public string Title { get; }
    }
}
