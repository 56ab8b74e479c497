/*
 * The project id and revision of the application information reply.
 */
using PlcCommunicationLibrary.Public;

namespace PlcCommunicationLibrary.Domain;

internal sealed record ApplicationInformation(string? ProjectID, string? ProjectRevision) : IApplicationInformation;
